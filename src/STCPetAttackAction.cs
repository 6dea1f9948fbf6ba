using System;

/// <summary>
/// A wild pet throws a ball. The target is the owned pet, else the player, else the wild pet named.
/// </summary>
[Serializable]
public class STCPetAttackAction
{
    public int PetDbId;
    public string TargetPlayername;
    public string TargetOwnedPetUuid;
    public int TargetPetDbId;
}
