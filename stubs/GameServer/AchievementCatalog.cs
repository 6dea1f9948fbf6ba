// Stand-in for the game's server: the achievements it offers (STCSendSecurityKey.AchievementsSettings),
// written with the game's own model (GdbAchievement.Create: uuid "<stat>_TARGET_<n>", descriptions
// from SvCharacterStatsKeyStats). They count the stats the game's server model keeps: items added
// to and removed from the inventory, in total and per item. Each carries its reward in config_json
// ({"money":N}: a tenth of its target, at least 10 gold), and its description gets the "{0}" the
// achievement row fills with "current/target".
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class AchievementCatalog
    {
        public static List<GdbAchievement> BuildAll()
        {
            string added = SvCharacterStatsKeyStats.ITEMS_ADDED_TO_INVENTORY;
            string removed = SvCharacterStatsKeyStats.ITEMS_REMOVED_FROM_INVENTORY;
            var all = new List<GdbAchievement>
            {
                GdbAchievement.Create("Collector I", added, 10, AchievementCategoriesKeys.ACHIEVEMENT_CATEGORY_GENERAL).setNameFR("Collectionneur I"),
                GdbAchievement.Create("Collector II", added, 100, AchievementCategoriesKeys.ACHIEVEMENT_CATEGORY_GENERAL).setNameFR("Collectionneur II"),
                GdbAchievement.Create("Collector III", added, 1000, AchievementCategoriesKeys.ACHIEVEMENT_CATEGORY_GENERAL).setNameFR("Collectionneur III"),
                GdbAchievement.Create("Busy Hands", removed, 10, AchievementCategoriesKeys.ACHIEVEMENT_CATEGORY_GENERAL).setNameFR("Mains occupees"),
                GdbAchievement.Create("Busy Hands II", removed, 100, AchievementCategoriesKeys.ACHIEVEMENT_CATEGORY_GENERAL).setNameFR("Mains occupees II"),
                GdbAchievement.Create("Mushroom Picker", PerItem(added, EnumRessourcesSpriteId.RED_MUSHROOM), 10, AchievementCategoriesKeys.ACHIEVEMENT_CATEGORY_HARVEST).setNameFR("Cueilleur de champignons"),
                GdbAchievement.Create("Woodcutter", PerItem(added, EnumRessourcesSpriteId.WOOD), 25, AchievementCategoriesKeys.ACHIEVEMENT_CATEGORY_HARVEST).setNameFR("Bucheron"),
                GdbAchievement.Create("Stonebreaker", PerItem(added, EnumRessourcesSpriteId.STONE), 25, AchievementCategoriesKeys.ACHIEVEMENT_CATEGORY_HARVEST).setNameFR("Casseur de pierres"),
                GdbAchievement.Create("Tomato Grower", PerItem(added, EnumRessourcesSpriteId.TOMATO), 10, AchievementCategoriesKeys.ACHIEVEMENT_CATEGORY_HARVEST).setNameFR("Cultivateur de tomates"),
                GdbAchievement.Create("First Pickaxe", PerItem(added, EnumRessourcesSpriteId.WOODEN_PICKAXE), 1, AchievementCategoriesKeys.ACHIEVEMENT_CATEGORY_CRAFT).setNameFR("Premiere pioche"),
                GdbAchievement.Create("Iron Worker", PerItem(added, EnumRessourcesSpriteId.IRON_INGOT), 10, AchievementCategoriesKeys.ACHIEVEMENT_CATEGORY_CRAFT).setNameFR("Forgeron"),
            };
            foreach (GdbAchievement a in all)
            {
                a.config_json = new JObject { ["money"] = Math.Max(10, (int)(a.stat_target_value / 10)) }.ToString(Newtonsoft.Json.Formatting.None);
                a.description += " ({0})";
                a.description_fr += " ({0})";
            }
            return all;
        }

        /// <summary>What claiming the achievement gives (its config_json).</summary>
        public static SkChestGain[] Rewards(GdbAchievement a)
        {
            int money = (int?)JObject.Parse(string.IsNullOrEmpty(a?.config_json) ? "{}" : a.config_json)["money"] ?? 0;
            return money > 0 ? new[] { new SkChestGain { Type = SkChestGain.TYPE_MONEY, Value = "0", Quantity = money } } : new SkChestGain[0];
        }

        /// <summary>Per-item stat key: the prefix and the item's sprite id ("items_added_to_inventory_2").</summary>
        public static string PerItem(string totalKey, EnumRessourcesSpriteId item)
        {
            string prefix = totalKey == SvCharacterStatsKeyStats.ITEMS_REMOVED_FROM_INVENTORY
                ? SvCharacterStatsKeyStats.ITEMS_REMOVED_FROM_INVENTORY_SUFFIX
                : SvCharacterStatsKeyStats.ITEMS_ADDED_TO_INVENTORY_SUFFIX;
            return prefix + ((int)item).ToString(CultureInfo.InvariantCulture);
        }
    }
}
