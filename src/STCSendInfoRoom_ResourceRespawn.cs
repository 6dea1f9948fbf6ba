using System;

/// <summary>Respawn and harvest state of one natural resource in the room snapshot.</summary>
[Serializable]
public class STCSendInfoRoom_ResourceRespawn
{
    public string predictablePrefabId;
    /// <summary>Unix seconds, server clock.</summary>
    public double nextRespawnServerTimestamp;
    public bool isHarvesting;
    public string harvestedByUsername;
}
