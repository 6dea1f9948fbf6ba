/// <summary>Maps color catalog probability weights (duplicates = higher weight) to spawn rarity tiers.</summary>
public static class WildPetRarityRules
{
    /// <summary>
    /// Lower weight means rarer: 5 or less (including 0 and negatives) is Rare, 6 to 20 is
    /// Uncommon, and above 20 is Common, so weight 12 gives Uncommon.
    /// </summary>
    public static EnumWildPetRarity FromColorWeight(int weight)
    {
        if (weight <= 5)
        {
            return EnumWildPetRarity.Rare;
        }
        if (weight <= 20)
        {
            return EnumWildPetRarity.Uncommon;
        }
        return EnumWildPetRarity.Common;
    }

    public static EnumWildPetRarity FromColorEntry(WildPetColorCatalog.ColorEntry entry)
    {
        // A null entry counts as Common.
        if (entry == null)
        {
            return EnumWildPetRarity.Common;
        }
        return FromColorWeight(entry.Weight);
    }
}
