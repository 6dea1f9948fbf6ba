using System;

/// <summary>Client-to-server: the player interacts with a server room object (gift).</summary>
[Serializable]
public class CTSRoomServerPrefabPlayerInteract
{
    public string GOSID;
    public string roomName;
    public string playername;
}
