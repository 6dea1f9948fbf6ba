/*
 * Plain data pairing a pet race with a skin string and map names.
 */
using System.Collections.Generic;

public class SsPetSpawnableConfig
{
    public string Race;
    public string SkinStringConfig;
    public List<string> MapsStringList;
}
