/// <summary>
/// Tiers 1 to 5; no member has 0, which is the unset default.
/// </summary>
public enum InventoryItemProgressionTier
{
    TIER_1 = 1,
    TIER_2 = 2,
    TIER_3 = 3,
    TIER_4 = 4,
    TIER_5 = 5
}
