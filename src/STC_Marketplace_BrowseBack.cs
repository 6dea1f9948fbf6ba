/*
 * Pages the marketplace: request sends search, page and pageSize; reply returns listings,
 * totalCount and page.
 */
using Newtonsoft.Json;

[System.Serializable]
public class CTSMarketplace_Browse
{
    public string search;   // optional name filter
    public int page;         // 0-indexed page
    public int pageSize;
}

[System.Serializable]
public class STCMarketplace_Browse
{
    public GdbMarketplaceListing[] listings;
    public int totalCount;
    public int page;
}
