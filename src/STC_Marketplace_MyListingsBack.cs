using Newtonsoft.Json;

[System.Serializable]
public class CTSMarketplace_MyListings
{
    // no arguments — server knows the player from the socket
}

[System.Serializable]
public class STCMarketplace_MyListings
{
    public GdbMarketplaceListing[] listings;
    /// <summary>
    /// Slots used against the cap, so the client can block a new listing once usedSlots reaches
    /// maxSlots.
    /// </summary>
    public int usedSlots;
    public int maxSlots;
}
