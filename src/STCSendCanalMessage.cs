using System;

/// <summary>Chat from a player outside the current room ("[Outside]" line).</summary>
[Serializable]
public class STCSendCanalMessage
{
    public string Playername;
    public string Message;
}
