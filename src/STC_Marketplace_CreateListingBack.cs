using Newtonsoft.Json;

[System.Serializable]
public class CTSMarketplace_CreateListing
{
    public string itemType;       // ENum_Marketplace_ItemType string
    public int itemSpriteId;      // sprite id matching itemType
    public string itemMetadata;   // JSON for equipables (optional)
    public int quantity;
    /// <summary>
    /// Total cost to a buyer is quantity times unitPrice, e.g. 5 units at 12 cost 60.
    /// </summary>
    public int unitPrice;         // gold per unit
    public int durationDays;      // 1, 3, 7, or 14
}

[System.Serializable]
public class STCMarketplace_CreateListing
{
    /// <summary>
    /// When success is false, error carries the reason and listing may be left unset.
    /// </summary>
    public bool success;
    public string error;
    public GdbMarketplaceListing listing;
    /// <summary>
    /// Balance after any listing fee has been taken, so the client can show it without a separate
    /// money sync.
    /// </summary>
    public int moneyLeft;
    public int listingFeePaid;
}
