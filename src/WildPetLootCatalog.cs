/*
 * Serves per-race loot lists built from WildPetSettings.BuildLootByRace. It merges them with extra
 * rewards, such as a palette's AdditionalRewards or rewards stored as JSON. SerializeRewards and
 * ParseRewardsJson form a round trip through Newtonsoft.Json, and both treat null and an empty
 * list alike. Item is the helper the settings use to declare resource rewards.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public static class WildPetLootCatalog
{
    private static readonly Dictionary<EnumPetRace, List<RewardSetting>> _byRace =
        WildPetSettings.BuildLootByRace();

    public static IReadOnlyList<RewardSetting> GetRaceRewards(EnumPetRace race)
    {
        if (_byRace.TryGetValue(race, out List<RewardSetting> list))
        {
            return list;
        }

        // An unknown race gets a new empty list on each call, not a shared one.
        return new List<RewardSetting>();
    }

    public static IReadOnlyList<RewardSetting> GetRaceRewards(string raceName)
    {
        if (System.Enum.TryParse(raceName, true, out EnumPetRace race))
        {
            return GetRaceRewards(race);
        }

        return new List<RewardSetting>();
    }

    public static List<RewardSetting> GetMergedRewards(string raceName, IEnumerable<RewardSetting> additional = null)
    {
        // Copies the race list, so adding extras never changes the catalog. Null extras are
        // skipped and duplicates are kept.
        List<RewardSetting> merged = new List<RewardSetting>(GetRaceRewards(raceName));
        if (additional != null)
        {
            foreach (RewardSetting reward in additional)
            {
                if (reward != null)
                {
                    merged.Add(reward);
                }
            }
        }

        return merged;
    }

    public static List<RewardSetting> GetMergedRewards(string raceName, string additionalRewardsJson)
    {
        return GetMergedRewards(raceName, ParseRewardsJson(additionalRewardsJson));
    }

    public static string SerializeRewards(IList<RewardSetting> rewards)
    {
        // Empty or null input gives null, which ParseRewardsJson reads back as an empty list.
        if (rewards == null || rewards.Count == 0)
        {
            return null;
        }

        return JsonConvert.SerializeObject(rewards);
    }

    public static List<RewardSetting> ParseRewardsJson(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return new List<RewardSetting>();
        }

        // Malformed JSON and a literal null both end as an empty list, so callers never get null.
        try
        {
            return JsonConvert.DeserializeObject<List<RewardSetting>>(json) ?? new List<RewardSetting>();
        }
        catch
        {
            return new List<RewardSetting>();
        }
    }

    /// <summary>
    /// Every reward built here has the type resource, and the enum is stored as its int value.
    /// </summary>
    public static RewardSetting Item(EnumRessourcesSpriteId spriteId, int maxQuantity = 1, double overrideRatioRarity = 0)
    {
        return new RewardSetting
        {
            InventoryItemType = "resource",
            SpriteId = (int)spriteId,
            MaxQuantity = maxQuantity,
            OptionalOverrideRatioRarity = overrideRatioRarity,
        };
    }
}
