/*
 * Static tuning values and stateless formulas for pet progression: skill points per level, XP from
 * feeding an item, and a battle XP pool split across the team by merit. ComputeCombatLossPool
 * derives from ComputeCombatWinPool. Either pool can feed DistributeXpByMerit together with
 * per-pet merit keyed by id.
 */
using System;
using System.Collections.Generic;

/// <summary>Tunable formulas for capture feeding XP and pet battle XP.</summary>
public static class PetProgressionCatalog
{
    public const int SkillPointsPerLevel = 2;
    public const int MaxPointsPerSkill = 40;

    public const int CombatWinPoolBase = 10;
    public const int CombatWinPoolPerWildLevel = 3;
    public const float CombatLossPoolFraction = 0.35f;

    public const float MeritKillShotBonus = 0.25f;
    public const float MeritDamageTakenFactor = 0.55f;
    public const float MeritKoShareMult = 0.5f;
    public const float MeritIdleShareMult = 0.1f;
    public const float MeritSecondaryShareMult = 0.75f;

    /// <summary>
    /// Levels below 1 count as 1, so level 1 gives 0 points and level 5 gives (5 - 1) * 2 = 8.
    /// </summary>
    public static int TotalSkillPointsForLevel(int level)
    {
        if (level < 1)
        {
            level = 1;
        }
        return (level - 1) * SkillPointsPerLevel;
    }

    /// <summary>
    /// A null setting gives 1 XP. Otherwise the result is 1 + 1.15 * sqrt(MoneyValue) + level / 8,
    /// rounded and held to 1..28, so MoneyValue 25 at level 8 gives 7.75, which rounds to 8.
    /// </summary>
    public static int ComputeFoodBaseXp(InventoryItemSetting setting)
    {
        if (setting == null)
        {
            return 1;
        }
        int moneyValue = Math.Max(1, setting.MoneyValue);
        int itemLevel = Math.Max(1, setting.level);
        float rootValue = (float)Math.Sqrt(moneyValue) * 1.15f;
        float levelTerm = itemLevel / 8f;
        int xp = (int)Math.Round(1f + rootValue + levelTerm);
        if (xp < 1)
        {
            xp = 1;
        }
        if (xp > 28)
        {
            xp = 28;
        }
        // Cheap low-level food is capped at 2 XP; for example, MoneyValue 3 at level 5 would
        // otherwise round 3.62 to 4.
        if (itemLevel <= 5 && moneyValue <= 3)
        {
            xp = Math.Min(xp, 2);
        }
        return xp;
    }

    /// <summary>
    /// The checks run in order, so a favorite wins over usual. Plain edible food reuses
    /// CombatLossPoolFraction (0.35), so changing that constant changes both results.
    /// </summary>
    public static float FoodPreferenceMultiplier(bool isFavorite, bool isUsual, bool isEdible)
    {
        if (isFavorite)
        {
            return 2.0f;
        }
        if (isUsual)
        {
            return 1.0f;
        }
        if (isEdible)
        {
            return CombatLossPoolFraction;
        }
        return 0f;
    }

    /// <summary>
    /// The base is 10 + 3 per wild level, scaled by the wild-minus-team level gap, truncated, then
    /// held to 4..80. For example, wild 10 against team 4 gives 40 * 1.35 = 54, and wild 3 against
    /// team 10 gives 19 * 0.45 = 8.
    /// </summary>
    public static int ComputeCombatWinPool(int wildLevel, int averageTeamLevel)
    {
        wildLevel = Math.Max(1, wildLevel);
        averageTeamLevel = Math.Max(1, averageTeamLevel);
        int raw = CombatWinPoolBase + wildLevel * CombatWinPoolPerWildLevel;
        int delta = wildLevel - averageTeamLevel;
        if (delta <= -5)
        {
            raw = (int)(raw * 0.45f);
        }
        else if (delta <= -2)
        {
            raw = (int)(raw * 0.7f);
        }
        else if (delta >= 5)
        {
            raw = (int)(raw * 1.35f);
        }
        else if (delta >= 2)
        {
            raw = (int)(raw * 1.15f);
        }
        if (raw < 4)
        {
            raw = 4;
        }
        if (raw > 80)
        {
            raw = 80;
        }
        return raw;
    }

    public static int ComputeCombatLossPool(int wildLevel, int averageTeamLevel)
    {
        int win = ComputeCombatWinPool(wildLevel, averageTeamLevel);
        // A win pool of 54 gives 18.9, which rounds to 19; the result is never below 2.
        int loss = (int)Math.Round(win * CombatLossPoolFraction);
        if (loss < 2)
        {
            loss = 2;
        }
        return loss;
    }

    /// <summary>
    /// Each weight starts at the pet's merit, with negatives counted as 0. Idle pets then get a
    /// tenth, other non-top pets three quarters, and knocked-out pets half. Each share is the
    /// floored part of the pool, at least 1 for weights above 0.01, and a positive leftover goes to
    /// the top pet, or else to the key visited last.
    /// </summary>
    public static Dictionary<string, int> DistributeXpByMerit(int pool, Dictionary<string, float> rawMerit, HashSet<string> knockedOutUuids, HashSet<string> idleUuids)
    {
        Dictionary<string, int> result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        if (pool <= 0 || rawMerit == null || rawMerit.Count == 0)
        {
            return result;
        }
        string primaryUuid = null;
        float primaryMerit = -1f;
        // Ties keep the first key seen; if all merits are -1 or lower, no primary is set.
        foreach (KeyValuePair<string, float> kv in rawMerit)
        {
            if (kv.Value > primaryMerit)
            {
                primaryMerit = kv.Value;
                primaryUuid = kv.Key;
            }
        }
        Dictionary<string, float> effective = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        float totalWeight = 0f;
        foreach (KeyValuePair<string, float> kv in rawMerit)
        {
            float w = Math.Max(0f, kv.Value);
            if (idleUuids != null && idleUuids.Contains(kv.Key))
            {
                w = Math.Max(w, 0.01f) * MeritIdleShareMult;
            }
            else if (!string.Equals(kv.Key, primaryUuid, StringComparison.OrdinalIgnoreCase) && w > 0.01f)
            {
                w *= MeritSecondaryShareMult;
            }
            if (knockedOutUuids != null && knockedOutUuids.Contains(kv.Key))
            {
                w *= 0.5f;
            }
            if (w < 0.001f)
            {
                w = 0.001f;
            }
            effective[kv.Key] = w;
            totalWeight += w;
        }
        if (totalWeight <= 0f)
        {
            return result;
        }
        int awarded = 0;
        string largestUuid = null;
        foreach (KeyValuePair<string, float> kv in effective)
        {
            int part = (int)Math.Floor(pool * (kv.Value / totalWeight));
            if (part < 1 && kv.Value > 0.01f)
            {
                part = 1;
            }
            result[kv.Key] = part;
            awarded += part;
            largestUuid = kv.Key;
        }
        // Pool 20 with A = 10 and B = 5 gives weights 10 and 3.75, shares 14 and 5, and a leftover
        // of 1 to A. A negative remainder changes nothing.
        int remainder = pool - awarded;
        if (remainder > 0 && !string.IsNullOrEmpty(primaryUuid) && result.ContainsKey(primaryUuid))
        {
            result[primaryUuid] = result[primaryUuid] + remainder;
        }
        else if (remainder > 0 && largestUuid != null)
        {
            result[largestUuid] = result[largestUuid] + remainder;
        }
        return result;
    }
}
