/*
 * Carries a sold listing with moneyReceived and moneyLeft.
 */
using Newtonsoft.Json;

[System.Serializable]
public class STCMarketplace_SoldNotify
{
    public GdbMarketplaceListing listing;
    public int moneyReceived;
    public int moneyLeft;
}
