using System;

/// <summary>
/// Room snapshot sent to a player who joined a room. The arrays are read without null checks
/// (except StickyDecorations), so the server sends them as [] when empty.
/// </summary>
[Serializable]
public class STCSendInfoRoom
{
    /// <summary>Null or empty means the receiver's current room.</summary>
    public string RoomName;
    public STCSendInfoRoom_WildPets[] Pets;
    public STCRoomServerPrefabCreate[] ServerPrefabs;
    public bool isPublicChestAvailable;
    public STCDecors_PlantSeedOnInteractiveDecor[] InteractiveDecors;
    public STCSendInfoRoom_StickyDecoration[] StickyDecorations;
    public STCSendInfoRoom_ResourceRespawn[] ResourceRespawns;
}
