//gdbnosave

[System.Serializable]
public class GdbMarketplaceListing
{
    /// <summary>
    /// Records are shared as-is between client and server, so renaming a field breaks JSON
    /// serialization on whichever side is not updated.
    /// </summary>
    public string uuid;                // server-generated unique ID
    public string seller_playername;   // playername of the listing owner
    public string item_type;           // EnumInventoryItemType string, e.g. "Ressources", "Consummable"
    public int item_sprite_id;         // EnumRessourcesSpriteId, EnumFoodSpriteId, EnumMaterialSpriteId, etc.
    public string item_metadata;       // JSON string for EnumEquipableMetaData items (sockets, level); empty for stackable
    public int quantity;
    public int unit_price;             // price per unit in native token
    public int duration_days;          // chosen duration: 1, 3, 7, or 14
    public int listing_fee_paid;       // total fee deducted at creation (if fee was enabled); 0 if disabled
    /// <summary>
    /// Status is a plain string, so both sides must spell the four values exactly as listed here.
    /// </summary>
    public string status;              // "active", "sold", "reclaimed", "expired"
    public string listed_at;           // ISO 8601 timestamp
    /// <summary>
    /// Derived rather than chosen: with duration_days 7, a listing made at noon on the 1st expires
    /// at noon on the 8th.
    /// </summary>
    public string expires_at;          // ISO 8601 timestamp = listed_at + duration_days
    public string sold_at;             // ISO 8601 timestamp, empty if not sold/reclaimed
    public string buyer_playername;    // who bought it, empty if not sold
}
