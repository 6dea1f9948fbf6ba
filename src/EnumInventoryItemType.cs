/// <summary>Identifies which world prefab pool to pull from when dropping this item.</summary>
public enum EnumInventoryItemType
{
    /// <summary>
    /// The implicit values 0, 1 and 2 equal EnumItemId's numbers for the same names.
    /// </summary>
    NONE,
    POKEBALL,
    SEED_ECALUPTOS
}
