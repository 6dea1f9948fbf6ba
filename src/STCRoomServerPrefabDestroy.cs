using System;

[Serializable]
public class STCRoomServerPrefabDestroy
{
    public string GOSID;
    public SkChestGain[] Gains;
    /// <summary>Player who collected the object and receives the gains.</summary>
    public string playername;
}
