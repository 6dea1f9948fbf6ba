using System;
using System.Collections.Generic;
using System.Linq;

public class SvAccount
{
    public int Id { get; set; }

    public string Username { get; set; }

    public DateTime LastLogin { get; set; }

    public float CurrentX { get; set; }

    public float CurrentY { get; set; }

    public string Room { get; set; }

    public int Money { get; set; }

    public int Techtron { get; set; }

    public int Role { get; set; }

    public EnumPremiumType PremiumType { get; set; }

    public string CountryCode { get; set; }

    public SkSkinConfig SkinConfig { get; set; }

    public int Gender { get; set; }

    public int XP { get; set; }

    public float HP { get; internal set; }

    public float Energy { get; internal set; }

    public bool IsPVPMode { get; internal set; }

    public int PopularityRank { get; set; }

    public int Level { get; set; }

    public int NextLevelXP { get; set; }

    public int PreviousLevelXP { get; set; }

    public List<GdbCharacterQuest> QuestsProgress { get; internal set; }

    public List<GdbCharacterInventoryItem> ItemsInventory { get; internal set; }

    public List<GdbCharacterPet> OwnedPets { get; internal set; }

    public List<GdbCharacterAchievement> CharacterAchievements { get; internal set; }

    public SpellCatalog.ActionBarSlotDto[] ActionBarSlots { get; set; }

    /// <summary>
    /// Spell tree — points per node.
    /// </summary>
    public Dictionary<string, int> SkillPoints { get; set; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Per-skill XP.</summary>
    public Dictionary<string, int> ProfessionXp { get; set; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    public float GetSkillBonusPercent(string skillId)
    {
        return SkillCatalog.GetBonusPercent(SkillPoints, skillId);
    }

    public float GetClothAffixBonusPercent(string affixId)
    {
        // A null Wardrobe passes null rather than throwing, leaving the null case to
        // ClothAffixRuntime.
        return ClothAffixRuntime.GetBonusPercent(SkinConfig, Wardrobe != null ? Wardrobe.ToSkWardrobe() : null, affixId);
    }

    public float GetPlayerMaxHP()
    {
        // Skill and cloth bonuses for "max_hp" are summed before the formula, so 10 + 5 gives a 15
        // percent input.
        return GameFormula.GetPlayerMaxHP(GetSkillBonusPercent("max_hp") + GetClothAffixBonusPercent("max_hp"));
    }

    public SvWardrobe Wardrobe = new SvWardrobe();

    public int GetSpentSkillPoints()
    {
        int total = 0;
        if (SkillPoints == null)
            return 0;
        foreach (KeyValuePair<string, int> kv in SkillPoints)
            total += Math.Max(0, kv.Value);

        return total;
    }

    public int GetAvailableSkillPoints()
    {
        // Clamped at 0 so overspent trees (e.g. after a level change) report 0 rather than a
        // negative amount.
        return Math.Max(0, SkillCatalog.TotalPointsForLevel(Level) - GetSpentSkillPoints());
    }

    public void AddTechtron(int techtron)
    {
    }

    public bool RemoveTechtron(int qty)
    {
        return false;
    }

    public void AddMoneyBackendOnly(int money)
    {
        // Money is capped at 9999 after adding; 9990 + 50 ends at 9999 and the excess is dropped.
        // A negative argument lowers Money without a floor.
        Money += money;
        Money = Math.Min(Money, 9999);
    }

    public void RemoveMoneyBackendOnly(int money)
    {
        // Subtract first, then undo and throw if it went below zero, so a failed removal leaves
        // Money unchanged. Example: 30 − 50 restores 30 and throws.
        this.Money -= money;
        if (this.Money < 0)
        {
            this.Money += money;
            throw new Exception("not enough money !!");
        }
    }

    #region stats

    // Persistent stats container
    public SvCharacterStats CharacterStats = new SvCharacterStats();

    // Daily stats container - tracks stats by day for leaderboard
    public SvCharacterDailyStats CharacterDailyStats = new SvCharacterDailyStats();
    #endregion

    // Game Session
    public static string GenerateUuid()
    {
        return Guid.NewGuid().ToString();
    }

    // Stats increment methods - updates both total and daily stats
    public void IncrementStat(string statKey)
    {
        // Each stat counts toward both the all-time total and today's UTC bucket; a null container
        // is skipped without affecting the other.
        if (CharacterStats != null)
        {
            CharacterStats.IncrementStat(statKey);
        }
        
        if (CharacterDailyStats != null)
        {
            CharacterDailyStats.IncrementStat(statKey); // Use current date (UTC)
        }
    }

    public void IncrementStat(string statKey, ulong value)
    {
        if (CharacterStats != null)
        {
            CharacterStats.IncrementStat(statKey, value);
        }
        
        if (CharacterDailyStats != null)
        {
            CharacterDailyStats.IncrementStat(statKey, value); // Use current date (UTC)
        }
    }

    public ulong GetStat(string statKey)
    {
        // Reads only the all-time total; per-day values must be read from CharacterDailyStats.
        if (CharacterStats != null)
        {
            return CharacterStats.GetStat(statKey);
        }
        return 0;
    }

    internal int CountTotalItemByTypeAndSpriteId(string type, string spriteId)
    {
        // A spriteId that does not parse as an int returns 0 instead of throwing.
        if (ItemsInventory == null || !int.TryParse(spriteId, out int spriteIdInt))
            return 0;

        // Handle null type - match any type with this sprite_id
        if (string.IsNullOrEmpty(type) || type == "resource")
        {
            // An empty type or "resource" matches every item with that sprite id, summing
            // quantities across types.
            return ItemsInventory.Where(item => item != null && item.sprite_id == spriteIdInt)
                                 .Sum(item => item.quantity);
        }
        
        // Match exact type and sprite_id
        return ItemsInventory.Where(item => item != null && item.type == type && item.sprite_id == spriteIdInt)
                             .Sum(item => item.quantity);

    }
    internal void AddOrSubtractInventoryItemToBackendOnly(List<GdbCharacterInventoryItem> items, bool isSubtracting = false)
    {
        foreach (GdbCharacterInventoryItem p in items)
        {
            // When subtracting, each quantity is negated so the single-item overload takes the
            // removal branch.
            AddOrSubtractInventoryItemToBackendOnly(p.type, p.sprite_id.ToString(), isSubtracting ? (-p.quantity) : p.quantity, p.metadata);
        }
    }

    internal void AddOrSubtractInventoryItemToBackendOnly(string SkChestGain_TYPE_, string spriteId, int quantityPositiveOrNegative, string metadataJsonString)
    {
        // int.Parse throws on non-numeric sprite ids, unlike the counting method which returns 0.
        int SkChestGain_Value_ = int.Parse(spriteId);
        // A quantity of zero matches neither branch: nothing changes and no stat is recorded.
        if (quantityPositiveOrNegative < 0)
        {
            // The stat records the requested amount, whatever RemoveInventoryItemMemoryOnly
            // actually removed.
            int purged = Math.Abs(quantityPositiveOrNegative);
            CommonUtilityInventory.RemoveInventoryItemMemoryOnly(this.ItemsInventory, SkChestGain_TYPE_, SkChestGain_Value_, purged);
            
            // Track stat
            ulong u64 = (ulong)purged;
            IncrementStat(SvCharacterStatsKeyStats.ITEMS_REMOVED_FROM_INVENTORY, u64);
            // Per-sprite stat key is the suffix plus the raw spriteId string, so "007" and "7"
            // become different keys.
            IncrementStat(SvCharacterStatsKeyStats.ITEMS_REMOVED_FROM_INVENTORY_SUFFIX + spriteId, u64);
        }
        else if (quantityPositiveOrNegative > 0)
        {
            SkChestGain SkChestGain = new SkChestGain()
            {
                Type = SkChestGain_TYPE_,
                Value = spriteId,
                Quantity = quantityPositiveOrNegative,
                Metadata = metadataJsonString
            };
            CommonUtilityInventory.AddInventoryResourceItemMemoryOnly(this.ItemsInventory, this.Username, new SkChestGain[] { SkChestGain });
            
            // Track stat
            ulong u64 = (ulong)quantityPositiveOrNegative;
            IncrementStat(SvCharacterStatsKeyStats.ITEMS_ADDED_TO_INVENTORY, u64);
            IncrementStat(SvCharacterStatsKeyStats.ITEMS_ADDED_TO_INVENTORY_SUFFIX + spriteId, u64);
        }
    }

}

/// <summary>
/// Daily statistics container for characters.
/// Stores stat values per UTC date, with dirty tracking for saving.
/// </summary>
public class SvCharacterDailyStats
{
    /// <summary>
    /// Stat key -> UTC date -> value.
    /// </summary>
    private Dictionary<string, Dictionary<DateTime, ulong>> _dailyStats = new Dictionary<string, Dictionary<DateTime, ulong>>();

    /// <summary>
    /// Track which daily stats have changed since load/last save for optimized persistence
    /// </summary>
    private bool _isDirty = false;

    /// <summary>
    /// Dirty tracking: specific (statKey, date) pairs that have been modified since last save
    /// Uses composite key format: "statKey|yyyy-MM-dd"
    /// Example: "world_boss_damage_dealt|2026-01-15"
    /// </summary>
    private HashSet<string> _dirtyKeys = new HashSet<string>();

    /// <summary>
    /// Get current UTC date (normalized to midnight).
    /// </summary>
    private DateTime GetCurrentUtcDate()
    {
        // Buckets roll over at UTC midnight, not the player's local midnight.
        return DateTime.UtcNow.Date;
    }

    /// <summary>
    /// Create composite key from statKey and date.
    /// </summary>
    private string GetCompositeKey(string statKey, DateTime date)
    {
        // The "|" separator is split on when reading dirty keys, so a stat key containing "|"
        // yields three parts and is dropped from GetDirtyStats.
        return $"{statKey}|{date:yyyy-MM-dd}";
    }

    /// <summary>
    /// Increment a stat for the current UTC date.
    /// </summary>
    public void IncrementStat(string statKey)
    {
        if (string.IsNullOrEmpty(statKey))
            return;

        DateTime today = GetCurrentUtcDate();
        IncrementStat(statKey, today, 1);
    }

    /// <summary>
    /// Increment a stat by a specific value for the current UTC date.
    /// </summary>
    public void IncrementStat(string statKey, ulong value)
    {
        if (string.IsNullOrEmpty(statKey) || value == 0)
            return;

        DateTime today = GetCurrentUtcDate();
        IncrementStat(statKey, today, value);
    }

    /// <summary>
    /// Increment a stat for a specific date.
    /// </summary>
    private void IncrementStat(string statKey, DateTime date, ulong value)
    {
        if (string.IsNullOrEmpty(statKey) || value == 0)
            return;

        // Normalize date to UTC midnight
        date = date.Date;

        if (!_dailyStats.ContainsKey(statKey))
        {
            _dailyStats[statKey] = new Dictionary<DateTime, ulong>();
        }

        if (_dailyStats[statKey].ContainsKey(date))
        {
            // ulong addition wraps on overflow in the default unchecked context.
            _dailyStats[statKey][date] += value;
        }
        else
        {
            _dailyStats[statKey][date] = value;
        }
        
        _isDirty = true;

        // Track this specific key as dirty for granular persistence
        string compositeKey = GetCompositeKey(statKey, date);
        _dirtyKeys.Add(compositeKey);
    }

    /// <summary>
    /// Get stat value for current UTC date.
    /// </summary>
    public ulong GetStat(string statKey)
    {
        return GetStat(statKey, GetCurrentUtcDate());
    }

    /// <summary>
    /// Get stat value for a specific date.
    /// </summary>
    public ulong GetStat(string statKey, DateTime date)
    {
        if (string.IsNullOrEmpty(statKey))
            return 0;

        // Normalize date
        date = date.Date;

        if (!_dailyStats.ContainsKey(statKey))
            return 0;

        if (!_dailyStats[statKey].ContainsKey(date))
            return 0;

        return _dailyStats[statKey][date];
    }

    /// <summary>
    /// Set stat value for current UTC date.
    /// </summary>
    public void SetStat(string statKey, ulong value)
    {
        SetStat(statKey, GetCurrentUtcDate(), value);
    }

    /// <summary>
    /// Set stat value for a specific date.
    /// </summary>
    public void SetStat(string statKey, DateTime date, ulong value)
    {
        if (string.IsNullOrEmpty(statKey))
            return;

        // Normalize date
        date = date.Date;

        if (!_dailyStats.ContainsKey(statKey))
        {
            _dailyStats[statKey] = new Dictionary<DateTime, ulong>();
        }

        // Setting marks dirty even when the value is unchanged, including 0.
        _dailyStats[statKey][date] = value;
        
        _isDirty = true;

        // Track this specific key as dirty for granular persistence
        string compositeKey = GetCompositeKey(statKey, date);
        _dirtyKeys.Add(compositeKey);
    }

    /// <summary>
    /// Get all daily stats as a dictionary keyed by (statKey, date) tuples.
    /// </summary>
    public Dictionary<(string statKey, DateTime date), ulong> GetAllStats()
    {
        Dictionary<(string, DateTime), ulong> result = new Dictionary<(string, DateTime), ulong>();
        
        foreach (KeyValuePair<string, Dictionary<DateTime, ulong>> kvp in _dailyStats)
        {
            foreach (KeyValuePair<DateTime, ulong> dateKvp in kvp.Value)
            {
                result[(kvp.Key, dateKvp.Key)] = dateKvp.Value;
            }
        }
        
        return result;
    }

    /// <summary>
    /// Get only the dirty (changed) daily stats since last save.
    /// Returns composite keys as (statKey, date) tuples.
    /// </summary>
    public Dictionary<(string statKey, DateTime date), ulong> GetDirtyStats()
    {
        Dictionary<(string, DateTime), ulong> result = new Dictionary<(string, DateTime), ulong>();
        
        // Return only the specific keys that were changed
        foreach (string dirtyKey in _dirtyKeys)
        {
            // Parse "statKey|yyyy-MM-dd"
            string[] parts = dirtyKey.Split('|');
            if (parts.Length == 2)
            {
                string statKey = parts[0];
                // Uses the current culture's calendar via a null provider; the key was written
                // with the same format so round-trips in matching cultures.
                if (DateTime.TryParseExact(parts[1], "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out DateTime date))
                {
                    date = date.Date; // Normalize to midnight UTC
                    
                    // Get the current value
                    if (_dailyStats.ContainsKey(statKey) && _dailyStats[statKey].ContainsKey(date))
                    {
                        result[(statKey, date)] = _dailyStats[statKey][date];
                    }
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// Load daily stats from a dictionary.
    /// Expects composite keys as (statKey, date) tuples.
    /// </summary>
    public void LoadStats(Dictionary<(string statKey, DateTime date), ulong> stats)
    {
        // Replaces all data and drops pending dirty keys, so unsaved changes are lost.
        _dailyStats.Clear();
        _dirtyKeys.Clear(); // Clear dirty keys on load
        if (stats != null)
        {
            foreach (KeyValuePair<(string, DateTime), ulong> kvp in stats)
            {
                string statKey = kvp.Key.Item1;
                // Two incoming entries on the same day of one stat collapse into one, the later
                // value winning.
                DateTime date = kvp.Key.Item2.Date; // Normalize
                
                if (!_dailyStats.ContainsKey(statKey))
                {
                    _dailyStats[statKey] = new Dictionary<DateTime, ulong>();
                }
                _dailyStats[statKey][date] = kvp.Value;
            }
        }
        _isDirty = false; // Mark as clean after load
    }

    /// <summary>
    /// Check if stats have been modified since last load/save.
    /// </summary>
    public bool IsDirty()
    {
        return _isDirty;
    }

    /// <summary>
    /// Mark stats as clean (e.g., after saving to file).
    /// </summary>
    public void MarkClean()
    {
        _isDirty = false;
        // Clears both the flag and the per-key set; callers should save GetDirtyStats before
        // calling this.
        _dirtyKeys.Clear(); // Clear dirty keys on save
    }

    /// <summary>
    /// Get count of total (statKey, date) entries.
    /// </summary>
    public int Count => _dailyStats.Values.Sum(dict => dict.Count);
}
