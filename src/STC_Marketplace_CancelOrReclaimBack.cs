/*
 * Cancels or reclaims a listing by uuid; the reply adds moneyReceived and moneyLeft to success or
 * error.
 */
using Newtonsoft.Json;

[System.Serializable]
public class CTSMarketplace_CancelOrReclaim
{
    public string listingUuid;
}

[System.Serializable]
public class STCMarketplace_CancelOrReclaim
{
    public bool success;
    public string error;
    public GdbMarketplaceListing listing;
    public int moneyReceived;  // for sold items
    public int moneyLeft;
}
