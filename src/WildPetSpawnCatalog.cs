/*
 * Holds a fixed catalogue of wild spawn entries, built once when the type initializes and
 * converted to the server model, together with a current map tile and per-tile quotas for wild
 * spawns. Tile queries return the catalogue entries for a tile, then append entries from an
 * optional overlay whose content is new. Those results feed a weighted pick by rate. Other methods
 * find the nearest spawn tile, resolve an instance's colour, eyes and capped rarity, and merge
 * spawn and colour rewards into JSON. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Spawns de fusions sauvages statiques par case.
/// </summary>
public static class WildPetSpawnCatalog
{
    /// <summary>
    /// Quota returned by GetMaxWildForTile for any tile that has no stored entry.
    /// </summary>
    public const int DefaultMaxWildPerMap = 4;

    public static IReadOnlyList<RaMonsterSpawnSettings> All => _all;

    /// <summary>
    /// Current-map state read by TryGetCurrentMap; _hasCurrentMap stays false until SetCurrentMap
    /// is first called.
    /// </summary>
    private static int _currentTileX;
    private static int _currentTileY;
    private static bool _hasCurrentMap;
    private static string _currentWorld = "Map";
    /// <summary>
    /// Keys come from MakeTileKey, so world names match without regard to case; values are clamped
    /// to zero or more.
    /// </summary>
    private static readonly Dictionary<string, int> _maxWildByTile = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Declared last so that, when Build runs during static initialization, the map fields and the
    /// quota dictionary above already hold their initial values.
    /// </summary>
    private static readonly RaMonsterSpawnSettings[] _all = Build();

    /// <summary>Quota sauvages par case (découverte).</summary>
    public static void SetCurrentMap(int tileX, int tileY, int? maxWild = null)
    {
        SetCurrentMap("Map", tileX, tileY, maxWild);
    }

    /// <summary>Quota sauvages par case avec world_name explicite.</summary>
    public static void SetCurrentMap(string worldName, int tileX, int tileY, int? maxWild = null)
    {
        _currentWorld = string.IsNullOrEmpty(worldName) ? "Map" : worldName;
        _currentTileX = tileX;
        _currentTileY = tileY;
        _hasCurrentMap = true;
        // When maxWild is omitted, any quota already stored for the tile is kept. A negative value
        // such as -3 is stored as 0.
        if (maxWild.HasValue)
            _maxWildByTile[MakeTileKey(_currentWorld, tileX, tileY)] = Math.Max(0, maxWild.Value);
    }

    public static int GetMaxWildForTile(string worldName, int tileX, int tileY)
    {
        // The world name is normalized through MakeTileKey, so a lookup with "" finds a quota
        // stored under "Map".
        if (_maxWildByTile.TryGetValue(MakeTileKey(worldName, tileX, tileY), out var max))
            return max;
        return DefaultMaxWildPerMap;
    }

    private static string MakeTileKey(string worldName, int tileX, int tileY)
    {
        // For example, (null, 2, -1) gives "Map|2|-1".
        return (string.IsNullOrEmpty(worldName) ? "Map" : worldName) + "|" + tileX + "|" + tileY;
    }

    internal static bool TryGetCurrentMap(out string worldName, out int tileX, out int tileY)
    {
        worldName = _currentWorld;
        tileX = _currentTileX;
        tileY = _currentTileY;
        // When this returns false, the out values still carry the defaults: "Map", 0, 0.
        return _hasCurrentMap;
    }

    public static List<RaMonsterSpawnSettings> GetForTile(string worldName, int tileX, int tileY, RaMonsterSpawnSettings[] apiOverlay = null)
    {
        var matched = new List<RaMonsterSpawnSettings>();
        // Keyed by ContentKey, which leaves out uuid. An overlay entry with the same content as a
        // catalogue entry is therefore dropped even if its uuid differs.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        for (var i = 0; i < _all.Length; i++)
        {
            var entry = _all[i];
            if (!MatchesTile(entry, worldName, tileX, tileY))
                continue;
            matched.Add(entry);
            // Duplicates inside the catalogue are all kept; the set only filters overlay entries.
            seen.Add(ContentKey(entry));
        }

        if (apiOverlay != null)
        {
            for (var i = 0; i < apiOverlay.Length; i++)
            {
                var entry = apiOverlay[i];
                // Overlay entries may be null and are skipped, and each added overlay key also
                // blocks later repeats within the overlay.
                if (entry == null || !MatchesTile(entry, worldName, tileX, tileY))
                    continue;
                var key = ContentKey(entry);
                if (seen.Contains(key))
                    continue;
                matched.Add(entry);
                seen.Add(key);
            }
        }

        return matched;
    }

    /// <summary>
    /// Case la plus proche (distance Manhattan) où un fusion sauvage peut spawn.
    /// raceFilter null/"" = toutes races.
    /// </summary>
    public static bool TryGetNearestSpawnTile(int fromTileX, int fromTileY, string raceFilter,
        out string worldName, out int tileX, out int tileY, out int distance)
    {
        worldName = "Map";
        tileX = 0;
        tileY = 0;
        distance = int.MaxValue;
        var found = false;

        // "any" in any letter case counts as no filter.
        var wantRace = !string.IsNullOrEmpty(raceFilter) && !string.Equals(raceFilter, "any", StringComparison.OrdinalIgnoreCase);

        for (var i = 0; i < _all.Length; i++)
        {
            var e = _all[i];
            if (e == null)
                continue;
            if (wantRace && !string.Equals(e.race, raceFilter, StringComparison.OrdinalIgnoreCase))
                continue;
            // The distance below uses tile coordinates only, so entries from every world compete;
            // an empty world is reported as "Map".
            var w = string.IsNullOrEmpty(e.world_name) ? "Map" : e.world_name;
            var d = Math.Abs(e.tile_x - fromTileX) + Math.Abs(e.tile_y - fromTileY);
            // The comparison is strict, so on equal distance the earliest entry in catalogue order
            // wins.
            if (!found || d < distance)
            {
                found = true;
                distance = d;
                worldName = w;
                tileX = e.tile_x;
                tileY = e.tile_y;
            }
        }

        return found;
    }

    /// <summary>
    /// SkinSetting effective pour l'instance : skin du spawn ou couleur tirée au hasard.
    /// </summary>
    public static string ResolveSkinSettings(RaMonsterSpawnSettings spawn, Func<int, int, int> randomRange = null)
    {
        // Goes through the overload that caps rarity at Rare.
        ResolveAppearance(spawn, randomRange, out var skin, out _, out _, out _);
        return skin;
    }

    /// <summary>
    /// Apparence instance : couleur (skin_settings), récompense couleur, style + teinte des yeux.
    /// </summary>
    public static void ResolveAppearance(RaMonsterSpawnSettings spawn, Func<int, int, int> randomRange,
        out string skinSettings, out RewardSetting[] colorAdditionalRewards, out int eyeStyle, out float eyeHue)
    {
        ResolveAppearance(spawn, randomRange, EnumWildPetRarity.Rare, out skinSettings, out colorAdditionalRewards,
            out eyeStyle, out eyeHue, out _);
    }

    /// <summary>
    /// Apparence instance : rareté effective = min(rareté tirée, <paramref name="maxAllowedRarity"/>).
    /// </summary>
    public static void ResolveAppearance(RaMonsterSpawnSettings spawn, Func<int, int, int> randomRange,
        EnumWildPetRarity maxAllowedRarity, out string skinSettings, out RewardSetting[] colorAdditionalRewards,
        out int eyeStyle, out float eyeHue, out EnumWildPetRarity rarity)
    {
        skinSettings = "";
        colorAdditionalRewards = Array.Empty<RewardSetting>();
        eyeStyle = 0;
        // Default eye hue, kept when no eye entry is found for the race.
        eyeHue = 0.56f;
        rarity = EnumWildPetRarity.Common;

        if (spawn == null)
            return;

        WildPetColorCatalog.ColorEntry chosenColor = null;
        if (!string.IsNullOrEmpty(spawn.skin_settings))
        {
            skinSettings = spawn.skin_settings;
            chosenColor = WildPetColorCatalog.FindByColors(spawn.race, spawn.skin_settings);
            rarity = WildPetRarityRules.FromColorEntry(chosenColor);
            // A fixed skin above the cap is replaced by an eligible colour. If none qualifies, the
            // original skin string is kept and the rarity is reported as Common.
            if (rarity > maxAllowedRarity)
            {
                chosenColor = PickColorAtOrBelow(spawn.race, maxAllowedRarity, randomRange);
                if (chosenColor != null && WildPetRarityRules.FromColorEntry(chosenColor) <= maxAllowedRarity)
                {
                    skinSettings = chosenColor.Colors;
                    rarity = WildPetRarityRules.FromColorEntry(chosenColor);
                }
                else
                {
                    rarity = EnumWildPetRarity.Common;
                }
            }
        }
        else
        {
            // Up to 16 random draws. Each rejected draw is cleared so the fallback below runs if
            // all of them fail.
            for (var attempt = 0; attempt < 16; attempt++)
            {
                chosenColor = WildPetColorCatalog.PickRandomEntry(spawn.race, randomRange);
                rarity = WildPetRarityRules.FromColorEntry(chosenColor);
                if (rarity <= maxAllowedRarity)
                    break;
                chosenColor = null;
            }

            if (chosenColor == null)
                chosenColor = PickColorAtOrBelow(spawn.race, maxAllowedRarity, randomRange);

            if (chosenColor != null)
            {
                skinSettings = chosenColor.Colors;
                rarity = WildPetRarityRules.FromColorEntry(chosenColor);
            }

            // PickColorAtOrBelow can return an entry above the cap when nothing is eligible, so
            // the reported rarity is clamped here; the chosen colour itself is left unchanged.
            if (rarity > maxAllowedRarity)
                rarity = maxAllowedRarity;
        }

        // Colour rewards are set only when the chosen entry has at least one; otherwise the empty
        // array stays.
        if (chosenColor?.AdditionalRewards != null && chosenColor.AdditionalRewards.Length > 0)
            colorAdditionalRewards = chosenColor.AdditionalRewards;

        // The eye is drawn independently of the colour, using the same random source.
        var eye = WildPetEyeCatalog.PickRandomEntry(spawn.race, randomRange);
        if (eye != null)
        {
            eyeStyle = eye.StyleId;
            eyeHue = eye.Hue;
        }
    }

    private static WildPetColorCatalog.ColorEntry PickColorAtOrBelow(string raceName,
        EnumWildPetRarity maxAllowed, Func<int, int, int> randomRange)
    {
        // The race name is parsed without regard to case; an unknown name yields null.
        if (!Enum.TryParse<EnumPetRace>(raceName, true, out var race))
            return null;

        var pool = WildPetColorCatalog.GetColors(race);
        if (pool == null || pool.Count == 0)
            return null;

        var eligible = new List<WildPetColorCatalog.ColorEntry>();
        var totalWeight = 0;
        for (var i = 0; i < pool.Count; i++)
        {
            var entry = pool[i];
            if (entry == null)
                continue;
            var entryRarity = WildPetRarityRules.FromColorEntry(entry);
            if (entryRarity > maxAllowed)
                continue;
            eligible.Add(entry);
            totalWeight += Math.Max(0, entry.Weight);
        }

        // When no entry is at or below the cap, this returns the highest-weight entry, starting
        // from pool[0], even if it is above the cap. On equal weight the earlier entry wins.
        if (eligible.Count == 0)
        {
            var commonEntry = pool[0];
            for (var i = 1; i < pool.Count; i++)
            {
                if (pool[i] == null)
                    continue;
                if (pool[i].Weight > (commonEntry?.Weight ?? 0))
                    commonEntry = pool[i];
            }

            return commonEntry;
        }

        // When every eligible weight is zero or negative, the first eligible entry is used.
        if (totalWeight <= 0)
            return eligible[0];

        // The roll is expected in [0, totalWeight). With weights 3, 0, 5 (total 8), rolls 0–2 pick
        // the first entry and 3–7 the third; a zero-weight entry is never hit. A null randomRange
        // gives 0.
        var roll = randomRange != null ? randomRange(0, totalWeight) : 0;
        if (roll < 0)
            roll = 0;
        var cursor = 0;
        for (var i = 0; i < eligible.Count; i++)
        {
            cursor += Math.Max(0, eligible[i].Weight);
            if (roll < cursor)
                return eligible[i];
        }

        // Reached only if the roll is at or above totalWeight.
        return eligible[eligible.Count - 1];
    }

    /// <summary>Spawn pondéré par rate_percentage pour une case.</summary>
    public static RaMonsterSpawnSettings PickWeightedForTile(string worldName, int tileX, int tileY, Func<int, int, int> randomRange,
        RaMonsterSpawnSettings[] apiOverlay = null)
    {
        var matched = GetForTile(worldName, tileX, tileY, apiOverlay);
        if (matched == null || matched.Count == 0)
            return null;

        var total = 0;
        for (var i = 0; i < matched.Count; i++)
        {
            // Rates are rounded, and zero or negative rates count as 1, so every matched entry
            // stays pickable. For example, rates 70, 30 and 0 give weights 70, 30 and 1, for a
            // total of 101.
            var w = Math.Max(0, (int)Math.Round(matched[i].rate_percentage));
            total += w > 0 ? w : 1;
        }

        if (total <= 0)
            return matched[0];

        var roll = randomRange != null ? randomRange(0, total) : 0;
        if (roll < 0)
            roll = 0;
        // Clamps a roll from randomRange into [0, total - 1], so the loop below always returns
        // inside it.
        if (roll >= total)
            roll = total - 1;

        var cursor = 0;
        for (var i = 0; i < matched.Count; i++)
        {
            var w = Math.Max(0, (int)Math.Round(matched[i].rate_percentage));
            if (w <= 0)
                w = 1;
            cursor += w;
            if (roll < cursor)
                return matched[i];
        }

        return matched[matched.Count - 1];
    }

    /// <summary>Fusionne les récompenses du spawn et celles de la couleur, sérialisées en JSON.</summary>
    public static string MergeAdditionalRewardsJson(RaMonsterSpawnSettings spawn, RewardSetting[] colorAdditionalRewards)
    {
        // The spawn may be null; its rewards come first, and non-null colour rewards are appended
        // after them.
        var rewards = WildPetLootCatalog.ParseRewardsJson(spawn?.rewards_items);
        if (colorAdditionalRewards != null)
        {
            for (var i = 0; i < colorAdditionalRewards.Length; i++)
            {
                if (colorAdditionalRewards[i] != null)
                    rewards.Add(colorAdditionalRewards[i]);
            }
        }

        return WildPetLootCatalog.SerializeRewards(rewards);
    }

    private static bool MatchesTile(RaMonsterSpawnSettings e, string worldName, int tileX, int tileY)
    {
        // The tile coordinates must match exactly.
        if (e.tile_x != tileX || e.tile_y != tileY)
            return false;
        // An empty world name on either side acts as a wildcard for the world.
        if (string.IsNullOrEmpty(worldName) || string.IsNullOrEmpty(e.world_name))
            return true;
        return string.Equals(e.world_name, worldName, StringComparison.OrdinalIgnoreCase);
    }

    private static string ContentKey(RaMonsterSpawnSettings e)
    {
        // Builds the content identity: race, world, tile, skin, levels, rate and rewards JSON,
        // joined by '|', without uuid.
        var sb = new StringBuilder(128);
        sb.Append(e.race ?? "").Append('|');
        sb.Append(e.world_name ?? "").Append('|');
        sb.Append(e.tile_x).Append('|').Append(e.tile_y).Append('|');
        sb.Append(e.skin_settings ?? "").Append('|');
        sb.Append(e.min_level).Append('|').Append(e.max_level).Append('|');
        sb.Append(e.rate_percentage).Append('|');
        sb.Append(e.rewards_items ?? "");
        return sb.ToString();
    }

    private static RaMonsterSpawnSettings[] Build()
    {
        // Quotas are reset whenever the catalogue is built.
        _maxWildByTile.Clear();
        var gameSpawns = WildPetSettings.BuildSpawns();
        var result = new RaMonsterSpawnSettings[gameSpawns.Count];
        for (var i = 0; i < gameSpawns.Count; i++)
            result[i] = gameSpawns[i].ToRa();
        return result;
    }
}
