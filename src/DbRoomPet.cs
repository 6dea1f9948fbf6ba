/*
 * Maps one row of the room_pets table through SQLite attributes: where a pet sits, how it looks,
 * its HP, XP and feeding state. List-valued data (aggro players, favourite and usual food) is
 * stored as JSON strings. Get/Set pairs decode these strings on every read and store null for an
 * empty list, and the internal properties forward to those pairs. Freeze and mark timers are plain
 * fields where a default DateTime means unset, and they are compared against DateTime.UtcNow.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;

[Table("room_pets")]
public class DbRoomPet
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public int RoomId { get; set; }

    public string WorldName { get; set; }
    public int TileX { get; set; }
    public int TileY { get; set; }

    public string Race { get; set; }
    public string SkinConfig { get; set; }
    public int EyeStyle { get; set; }
    public float EyeHue { get; set; }

    public float HP { get; set; }
    public float CurrentHP { get; set; }

    public DateTime CreatedAt { get; set; }

    public float InitialX { get; set; }
    public float InitialY { get; set; }
    public int Seed { get; set; }

    // XP gained by the pet — the level is derived via GameFormula.GetLevelFromXP(XP).
    public int XP { get; internal set; }

    public DateTime LastFoodFedAt { get; set; }
    public float FriendlyPercentage { get; set; }
    public float FullPercentage { get; set; }
    public string FavFoodItemsJson { get; set; }
    public string UsualFoodItemsJson { get; set; }

    public string AdditionalRewardsJson { get; set; }

    public string CurrentPlayernameTarget { get; internal set; }

    /// <summary>
    /// A default value means no freeze. IsFrozenNow compares this against DateTime.UtcNow, so it
    /// must hold a UTC time or the window shifts by the local offset.
    /// </summary>
    [NonSerialized]
    public DateTime FrozenUntil;

    // ---------- Marker ----------
    // Marked for a given player until MarkedUntil (default = not marked).
    [NonSerialized]
    public DateTime MarkedUntil;
    [NonSerialized]
    public string MarkedByPlayername;
    [NonSerialized]
    public float MarkBonusPercent;
    [NonSerialized]
    public DateTime NaturalDespawnAt;

    [NonSerialized]
    public EnumWildPetRarity AppearanceRarity;

    // JSON list of the players aggroed onto this pet.
    public string AggroPlayersJson { get; set; }

    public bool IsFrozenNow()
    {
        return FrozenUntil != default(DateTime) && DateTime.UtcNow < FrozenUntil;
    }

    /// <summary>
    /// True only while MarkedUntil is set and still in the future and the marker's name matches
    /// ignoring case, so a mark by "abc" counts for "ABC". Two null names also match.
    /// </summary>
    public bool IsMarkedNowFor(string playername)
    {
        return MarkedUntil != default(DateTime)
            && DateTime.UtcNow < MarkedUntil
            && string.Equals(MarkedByPlayername, playername, StringComparison.OrdinalIgnoreCase);
    }

    public List<string> GetAggroPlayers()
    {
        if (string.IsNullOrEmpty(AggroPlayersJson))
        {
            // Lazy migrate: legacy single-target column may have a value written
            // before AggroPlayersJson existed. Promote it once on read.
            if (!string.IsNullOrEmpty(CurrentPlayernameTarget))
            {
                // Reading has a side effect: the legacy target is copied into AggroPlayersJson and
                // CurrentPlayernameTarget is cleared, so each later read takes the JSON path and
                // the value is not promoted twice.
                var seeded = new List<string> { CurrentPlayernameTarget };
                AggroPlayersJson = JsonConvert.SerializeObject(seeded);
                CurrentPlayernameTarget = null;
                return seeded;
            }
            return new List<string>();
        }
        try
        {
            // A JSON null decodes to null and is replaced by an empty list, and malformed text
            // lands in the catch. Each call builds a new list, so editing the result changes
            // nothing until it goes through SetAggroPlayers.
            return JsonConvert.DeserializeObject<List<string>>(AggroPlayersJson) ?? new List<string>();
        }
        catch
        {
            return new List<string>();
        }
    }

    public void SetAggroPlayers(List<string> value)
    {
        // A null or empty list is stored as null, which GetAggroPlayers reads back as an empty
        // list, so both forms mean no aggro.
        AggroPlayersJson = (value != null && value.Count > 0)
            ? JsonConvert.SerializeObject(value)
            : null;
    }

    internal List<string> AggroPlayers
    {
        get => GetAggroPlayers();
        set => SetAggroPlayers(value);
    }

    // First aggroed player, or null when the list is empty.
    internal string PrimaryTarget
    {
        get
        {
            // Each access decodes the whole JSON list again; the entry at index 0 is the primary
            // target.
            var list = GetAggroPlayers();
            return list.Count > 0 ? list[0] : null;
        }
    }

    public string GetPrimaryTarget() => this.PrimaryTarget;

    // True when at least one player is in the aggro list.
    internal bool HasBeenInteractedWith => GetAggroPlayers().Count > 0;

    public bool GetHasBeenInteractedWith() => this.HasBeenInteractedWith;

    // ---------- Food serialization helpers ----------

    [NonSerialized]
    public int SpawnSlotIndex = -1;

    public GdbCharacterInventoryItem[] GetFavFoodItems()
    {
        // Same decode rule as the aggro list: null, empty, a JSON null or malformed text all give
        // an empty array, never null.
        if (string.IsNullOrEmpty(FavFoodItemsJson))
            return new GdbCharacterInventoryItem[0];
        try
        {
            return JsonConvert.DeserializeObject<GdbCharacterInventoryItem[]>(FavFoodItemsJson)
                ?? new GdbCharacterInventoryItem[0];
        }
        catch
        {
            return new GdbCharacterInventoryItem[0];
        }
    }

    public void SetFavFoodItems(GdbCharacterInventoryItem[] value)
    {
        // Null and empty arrays both store null, so a round trip through the getter returns an
        // empty array.
        FavFoodItemsJson = (value == null || value.Length == 0)
            ? null
            : JsonConvert.SerializeObject(value);
    }

    public GdbCharacterInventoryItem[] GetUsualFoodItems()
    {
        if (string.IsNullOrEmpty(UsualFoodItemsJson))
            return new GdbCharacterInventoryItem[0];
        try
        {
            return JsonConvert.DeserializeObject<GdbCharacterInventoryItem[]>(UsualFoodItemsJson)
                ?? new GdbCharacterInventoryItem[0];
        }
        catch
        {
            return new GdbCharacterInventoryItem[0];
        }
    }

    public void SetUsualFoodItems(GdbCharacterInventoryItem[] value)
    {
        UsualFoodItemsJson = (value == null || value.Length == 0)
            ? null
            : JsonConvert.SerializeObject(value);
    }

    /// <summary>
    /// These wrappers re-decode on every get, so editing an element of the returned array changes
    /// the pet only if the array is assigned back.
    /// </summary>
    internal GdbCharacterInventoryItem[] FavFoodItems
    {
        get => GetFavFoodItems();
        set => SetFavFoodItems(value);
    }
    internal GdbCharacterInventoryItem[] UsualFoodItems
    {
        get => GetUsualFoodItems();
        set => SetUsualFoodItems(value);
    }
}
