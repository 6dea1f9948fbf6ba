using System;

/// <summary>An NPC of the world, from STCSendSecurityKey.Npcs.</summary>
[Serializable]
public class RaNPCS
{
    public string name;
    /// <summary>Empty means "Map".</summary>
    public string world_name;
    public int tile_x;
    public int tile_y;
    public float pos_x;
    public float pos_y;
    public int gender;
    public int level;
    /// <summary>Skin config text, read with SkSkinConfig.Parse.</summary>
    public string character_settings;
    public bool is_right_side;
}
