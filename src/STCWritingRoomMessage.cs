using System;

/// <summary>Typing indicator of a player in the room.</summary>
[Serializable]
public class STCWritingRoomMessage
{
    public string From;
    public bool IsWriting;
}
