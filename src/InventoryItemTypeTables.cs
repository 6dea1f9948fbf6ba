/*
 * Per-type base tables that InventoryItemSetting reads for price, weight and stack size; a type
 * missing from a table falls back to 1 in those getters. All three tables list the same fourteen
 * types.
 */
using System.Collections.Generic;

public static class InventoryItemTypeTables
{
    /// <summary>
    /// Base price before the level multiplier in MoneyValue. The Seed entry applies only when no
    /// positive growth time is set, and QuestItem's value is used as it stands.
    /// </summary>
    public static Dictionary<InventoryItemTypeEnum, int> BasePriceByType = new Dictionary<InventoryItemTypeEnum, int>
    {
        { InventoryItemTypeEnum.Wood, 2 },
        { InventoryItemTypeEnum.Ore, 3 },
        { InventoryItemTypeEnum.Herb, 2 },
        { InventoryItemTypeEnum.Vegetable, 2 },
        { InventoryItemTypeEnum.Fruit, 2 },
        { InventoryItemTypeEnum.Food, 3 },
        { InventoryItemTypeEnum.Seed, 2 },
        { InventoryItemTypeEnum.Fish, 2 },
        { InventoryItemTypeEnum.Potion, 10 },
        { InventoryItemTypeEnum.Equipment, 10 },
        { InventoryItemTypeEnum.Tools, 10 },
        { InventoryItemTypeEnum.Buckets, 3 },
        { InventoryItemTypeEnum.QuestItem, 1 },
        { InventoryItemTypeEnum.SmallDecoration, 1 },
    };

    /// <summary>
    /// QuestItem weighs 0, while Equipment and Tools are heaviest at 5.
    /// </summary>
    public static Dictionary<InventoryItemTypeEnum, int> BaseWeightByType = new Dictionary<InventoryItemTypeEnum, int>
    {
        { InventoryItemTypeEnum.Wood, 2 },
        { InventoryItemTypeEnum.Ore, 3 },
        { InventoryItemTypeEnum.Herb, 1 },
        { InventoryItemTypeEnum.Vegetable, 1 },
        { InventoryItemTypeEnum.Fruit, 1 },
        { InventoryItemTypeEnum.Food, 1 },
        { InventoryItemTypeEnum.Seed, 1 },
        { InventoryItemTypeEnum.Fish, 2 },
        { InventoryItemTypeEnum.Potion, 1 },
        { InventoryItemTypeEnum.Equipment, 5 },
        { InventoryItemTypeEnum.Tools, 5 },
        { InventoryItemTypeEnum.Buckets, 3 },
        { InventoryItemTypeEnum.QuestItem, 0 },
        { InventoryItemTypeEnum.SmallDecoration, 1 },
    };

    /// <summary>
    /// Equipment, Tools and QuestItem stack to 1, so adding several units creates one inventory
    /// stack per unit; Potion and Buckets stack to 20.
    /// </summary>
    public static Dictionary<InventoryItemTypeEnum, int> BaseMaxStackByType = new Dictionary<InventoryItemTypeEnum, int>
    {
        { InventoryItemTypeEnum.Wood, 100 },
        { InventoryItemTypeEnum.Ore, 50 },
        { InventoryItemTypeEnum.Herb, 100 },
        { InventoryItemTypeEnum.Vegetable, 50 },
        { InventoryItemTypeEnum.Fruit, 50 },
        { InventoryItemTypeEnum.Food, 50 },
        { InventoryItemTypeEnum.Seed, 100 },
        { InventoryItemTypeEnum.Fish, 50 },
        { InventoryItemTypeEnum.Potion, 20 },
        { InventoryItemTypeEnum.Equipment, 1 },
        { InventoryItemTypeEnum.Tools, 1 },
        { InventoryItemTypeEnum.Buckets, 20 },
        { InventoryItemTypeEnum.QuestItem, 1 },
        { InventoryItemTypeEnum.SmallDecoration, 50 },
    };
}
