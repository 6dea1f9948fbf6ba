using System;

/// <summary>Gains won by a player, usually from a defeated wild pet.</summary>
[Serializable]
public class STCWinGain
{
    public SkChestGain[] Gains;
    public string Username;
    /// <summary>Wild pet the gains fly from; 0 or less when none.</summary>
    public int DbIdPet;
}
