using System;

[Serializable]
public class STCSendWorldPlayersCounter
{
    /// <summary>Players per map, for the world map.</summary>
    public SkMapPlayersCounter[] MapPlayersCounter;
    public int GameTotalPlayers;
}
