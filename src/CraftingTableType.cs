/*
 * Lists the crafting station kinds; values follow declaration order, from LiquidMixingTable at 0.
 */
using System;

[Serializable]
public enum CraftingTableType
{
    LiquidMixingTable,
    CraftingTable,
    AnvilTable,
    Furnace,
    AlchemyTable,
    StickyDecorationTable,
    BakeryOven,
    KitchenTable,
    MillPress,
}
