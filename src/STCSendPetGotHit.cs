using System;

/// <summary>Server-confirmed hit on a wild pet.</summary>
[Serializable]
public class STCSendPetGotHit
{
    public int DbID;
    public float HPLeft;
    public float HPDamage;
    /// <summary>Player who hit; no damage popup is shown to that player (already shown locally).</summary>
    public string From;
    public int CritTier;
    public string CurrentPlayernamePetTarget;
}
