using System;

/// <summary>Gains won by touching a plant SocketView.</summary>
[Serializable]
public class STCSocketViewPlantTriggerEnter
{
    public SkChestGain[] Gains;
    public string Playername;
    public int ViewId;
}
