/*
 * Buys one listing by uuid; the reply carries success or error, listing and moneyLeft.
 */
using Newtonsoft.Json;

[System.Serializable]
public class CTSMarketplace_Buy
{
    public string listingUuid;
}

[System.Serializable]
public class STCMarketplace_Buy
{
    public bool success;
    public string error;
    public GdbMarketplaceListing listing;
    public int moneyLeft;
}
