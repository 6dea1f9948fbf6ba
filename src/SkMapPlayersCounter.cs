using System;

/// <summary>Number of players in one map.</summary>
[Serializable]
public class SkMapPlayersCounter
{
    /// <summary>Scene name, for example "Map_0_3".</summary>
    public string MapName;
    public int counter;
}
