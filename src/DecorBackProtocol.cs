/*
 * Serializable messages for interactive decor and plant plots, each keyed by an IDSID string. The
 * CTS classes carry one player request for one plot: plant a seed item, harvest, start or cancel
 * chopping with a tool, fertilize, or lock with a padlock. One CTS class instead carries a batch
 * of IDSIDs to register. The STC classes echo the IDSID with the acting user's name and the
 * outcome. Times such as PlantedAt, FertilizedAt and LockedAt travel as strings, not DateTime.
 */
using System;
using Newtonsoft.Json;

//gdbnosave

#region INTERACTIVEDECOR

[Serializable]
public class CTSDecors_PlantSeedItemOnInteractiveDecor
{
    public string IDSID;
    public GdbCharacterInventoryItem gdbCharacterInventoryItem;
}

[Serializable]
public class CTSDecors_RegisterPlantPlots
{
    /// <summary>
    /// Holds many plot IDSIDs in one message, unlike the other requests, which carry a single
    /// IDSID.
    /// </summary>
    public string[] IDSIDs;
}

[Serializable]
public class CTSDecors_TryHarvestInteractiveDecor
{
    public string IDSID;
}

[Serializable]
public class CTSDecors_StartChopPlant
{
    public string IDSID;
    public int toolSpriteId;
}

[Serializable]
public class CTSDecors_CancelChopPlant
{
    public string IDSID;
}

[Serializable]
public class STCDecors_StartChopPlant
{
    public string IDSID;
    public string username;
    public int toolSpriteId;
}

[Serializable]
public class STCDecors_CancelChopPlant
{
    public string IDSID;
    public string username;
}

[Serializable]
public class STCDecors_HarvestInteractiveDecor
{
    //EDITGDB
    public SkChestGain[] Rewards;
    public string IDSID;
    public string Playername;
}

[Serializable]
public class STCDecors_PlantSeedOnInteractiveDecor
{
    //EDITGDB
    public string Username;
    public string IDSID;
    /// <summary>
    /// The seed sprite is typed as EnumRessourcesSpriteId, while the fertilizer and padlock sprite
    /// ids next to it are plain ints.
    /// </summary>
    public EnumRessourcesSpriteId RessourceSpriteId;
    public string PlantedAt;
    public int FertilizerAppliedSpriteId;
    public string FertilizedAt;
    public int PadlockSpriteId;
    public string PadlockLockedAt;
}

#endregion

[Serializable]
public class CTSDecors_FertilizePlant
{
    public string IDSID;
    public int fertilizerSpriteId;
}

[Serializable]
public class STCDecors_FertilizePlant
{
    public string IDSID;
    public string Username;
    public string FertilizedAt;
    public int fertilizerSpriteId;
    /// <summary>
    /// A float multiplier is sent with the fertilize result, beside the sprite id and the
    /// FertilizedAt string.
    /// </summary>
    public float growthSpeedMultiplier;
}

[Serializable]
public class CTSDecors_LockPlant
{
    public string IDSID;
    public int padlockSpriteId;
}

[Serializable]
public class STCDecors_LockPlant
{
    public string IDSID;
    public string Username;
    public int padlockSpriteId;
    public string LockedAt;
    public int protectionSeconds;
}
