using System;

/// <summary>
/// A server-owned room object (a gift from the sky); also listed in STCSendInfoRoom.ServerPrefabs.
/// </summary>
[Serializable]
public class STCRoomServerPrefabCreate
{
    public SkRoomServerPrefabTypeId ItemMapTypeId;
    /// <summary>Picks the "ItemSpawnPoint" by index modulo their count.</summary>
    public int RandIndex;
    /// <summary>Server id of the object, echoed by CTSRoomServerPrefabPlayerInteract.</summary>
    public string GOSID;
}
