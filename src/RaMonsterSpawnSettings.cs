using System;

/// <summary>A wild pet spawn rule for one map tile.</summary>
[Serializable]
public class RaMonsterSpawnSettings
{
    public string uuid;
    public string race;
    /// <summary>Relative weight among the tile's spawns.</summary>
    public float rate_percentage;
    /// <summary>Fixed colours; empty means picked from the race's colour catalogue.</summary>
    public string skin_settings;
    public int min_level;
    public int max_level;
    public string world_name;
    public int tile_x;
    public int tile_y;
    /// <summary>Extra rewards as JSON (WildPetLootCatalog.SerializeRewards).</summary>
    public string rewards_items;
}
