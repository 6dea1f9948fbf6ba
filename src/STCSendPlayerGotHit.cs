using System;

/// <summary>Server-confirmed hit on a player.</summary>
[Serializable]
public class STCSendPlayerGotHit
{
    public string HittenPlayername;
    public float HPLeft;
    public float HPDamage;
}
