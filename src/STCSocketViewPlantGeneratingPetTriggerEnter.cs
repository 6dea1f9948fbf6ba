using System;

/// <summary>A wild pet that emerges from a plant's foliage.</summary>
[Serializable]
public class STCSocketViewPlantGeneratingPetTriggerEnter
{
    public STCSendInfoRoom_WildPets Pet;
}
