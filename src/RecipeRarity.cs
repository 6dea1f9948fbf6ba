/*
 * Recipe rarities from Common at 0 to Legendary at 4, whereas InventoryItemRarity starts at 1.
 */
using System;

[Serializable]
public enum RecipeRarity
{
    Common,
    Uncommon,
    Rare,
    Epic,
    Legendary
}
