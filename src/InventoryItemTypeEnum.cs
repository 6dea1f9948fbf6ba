/// <summary>
/// Item categories numbered by declaration order, from Wood at 0 to QuestItem at 13, so inserting a
/// member shifts every later number.
/// </summary>
public enum InventoryItemTypeEnum
{
    Wood,
    Ore,
    Herb,               // Herbe (plantes)
    Vegetable,          // Légume
    Fruit,              // Fruit
    Food,               // Nourriture
    Seed,               // Graine
    Fish,               // Poisson
    Potion,
    Equipment,
    Tools,
    Buckets,
    SmallDecoration,
    QuestItem,          // Quest items (non-sellable, progression items like skins, effects, boots)
}
