/*
 * Serializable pet messages for capture, owned-pet sync, room team lists, release, team and
 * storage swaps, combat HP and hits, XP, and skill-point allocation. Wild pets are referenced by
 * int database ids, while owned pets use uuid strings. The release and swap results return the
 * full owned pets array together with Success and Error.
 */
using Newtonsoft.Json;

//gdbnosave

[System.Serializable]
public class CTSCapturePet
{
    public string petId;
}

[System.Serializable]
public class STCCapturePetResult
{
    public bool Success;
    public string Error;
    public int RemovedWildPetDbId;
    public GdbCharacterPet CapturedPet;
    public bool WentToStorage;
}

[System.Serializable]
public class STCSyncOwnedPets
{
    public GdbCharacterPet[] Pets;
}

[System.Serializable]
public class STCPlayerTeamPets
{
    public string Username;
    public string RoomName;
    public GdbCharacterPet[] TeamPets;
}

[System.Serializable]
public class CTSReleaseOwnedPet
{
    public string PetUuid;
}

[System.Serializable]
public class STCReleaseOwnedPetResult
{
    public bool Success;
    public string Error;
    public string ReleasedPetUuid;
    public GdbCharacterPet[] Pets;
}

[System.Serializable]
public class CTSSwapPetWithStorage
{
    public string TeamPetUuid;
    public string StoragePetUuid;
    /// <summary>
    /// The swap request names one team pet uuid, one storage pet uuid and an int target slot, all
    /// in the same message.
    /// </summary>
    public int TargetTeamSlot;
}

[System.Serializable]
public class STCSwapPetWithStorageResult
{
    public bool Success;
    public string Error;
    public GdbCharacterPet[] Pets;
}

[System.Serializable]
public class STCOwnedPetHP
{
    public string OwnerPlayername;
    public string OwnedPetUuid;
    public float CurrentHP;
    public float MaxHP;
}

[System.Serializable]
public class STCOwnedPetAttackAction
{
    public string OwnerPlayername;
    public string OwnedPetUuid;
    public int TargetWildPetDbId;
}

[System.Serializable]
public class CTSOwnedPetGotHit
{
    public string OwnerPlayername;
    public string OwnedPetUuid;
    public int FromWildPetDbId;
}

[System.Serializable]
public class STCOwnedPetGotHit
{
    public string OwnerPlayername;
    public string OwnedPetUuid;
    public float HPLeft;
    public float HPTotal;
    public float HPDamage;
    /// <summary>
    /// CritTier is an int sent with the damage and the remaining and total HP of the hit pet.
    /// </summary>
    public int CritTier;
}

[System.Serializable]
public class STCOwnedPetXp
{
    public string OwnedPetUuid;
    public int XpTotal;
    public int XpAdded;
    public int Level;
    public string Reason;
    /// <summary>
    /// Total and spent skill points are sent as separate ints. STCAllocatePetSkillPoint repeats
    /// both after an allocation, along with PointsOnSkill.
    /// </summary>
    public int TotalSkillPoints;
    public int SpentSkillPoints;
    public float CurrentHP;
    public float MaxHP;
}

[System.Serializable]
public class CTSAllocatePetSkillPoint
{
    public string OwnedPetUuid;
    public string SkillId;
    /// <summary>
    /// PointsToAdd is an int, so one request can add several points to SkillId at once.
    /// </summary>
    public int PointsToAdd;
}

[System.Serializable]
public class STCAllocatePetSkillPoint
{
    public string OwnedPetUuid;
    public string SkillId;
    public int PointsOnSkill;
    public int TotalSkillPoints;
    public int SpentSkillPoints;
    public bool Success;
    public string Error;
}
