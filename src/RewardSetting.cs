/*
 * Serializable reward entry: item type, sprite, maximum quantity, rarity ratio override.
 */
using System;

[Serializable]
public class RewardSetting
{
    public string InventoryItemType;
    public int SpriteId = 0;
    public int MaxQuantity = 0;
    public double OptionalOverrideRatioRarity = 0;
}
