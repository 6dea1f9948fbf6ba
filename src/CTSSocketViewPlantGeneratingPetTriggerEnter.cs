using System;

/// <summary>
/// Client-to-server payload sent when a plant-generating pet trigger is entered.
/// </summary>
[Serializable]
public class CTSSocketViewPlantGeneratingPetTriggerEnter
{
    public int ViewId; // Is that plant
    public SPosition Position;
}
