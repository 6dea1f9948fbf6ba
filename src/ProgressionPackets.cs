/*
 * Serializable, field-only message shapes for pet skill points, the action bar and spell casting.
 * They cover empty CTS requests to sync or reset skills, and point allocation, whose STC form adds
 * a success flag and error text. The rest are action bar slot arrays, cast requests with aim and
 * direction, and notices for a protected player and for frozen or marked wild pets.
 */
using System;

[Serializable]
public class CTSSyncSkills
{
}

[Serializable]
public class CTSResetSkills
{
}

[Serializable]
public class STCSyncSkills
{
    public string playername;
    public int totalPoints;
    public int spentPoints;
    public string[] skillIds;
    public int[] points;
}

[Serializable]
public class CTSAllocateSkillPoint
{
    public string skillId;
    public int pointsToAdd;
}

[Serializable]
public class STCAllocateSkillPoint
{
    public string playername;
    public string skillId;
    public int pointsOnSkill;
    public int totalPoints;
    public int spentPoints;
    public bool success;
    public string error;
}

[Serializable]
public class CTSSyncActionBar
{
    public SpellCatalog.ActionBarSlotDto[] slots;
}

[Serializable]
public class STCSyncActionBar
{
    public string playername;
    public SpellCatalog.ActionBarSlotDto[] slots;
}

[Serializable]
public class CTSCastSpell
{
    public string spellId;
    public int targetPetId;
    public float aimX;
    public float aimY;
    public bool aimRight;
    public float dirX;
    public float dirY;
}

/// <summary>
/// Carries success and error along with the cooldown, remaining energy, player HP left, and the
/// effect's duration and power.
/// </summary>
[Serializable]
public class STCCastSpell
{
    public string playername;
    public string spellId;
    public int targetPetId;
    public bool success;
    public string error;
    public float cooldownSeconds;
    public float energyLeft;
    public float effectDuration;
    public float effectPower;
    public float playerHpLeft;
}

[Serializable]
public class STCPlayerProtected
{
    public string playername;
    public float durationSeconds;
}

[Serializable]
public class STCWildPetFrozen
{
    public int petId;
    public float durationSeconds;
}

[Serializable]
public class STCWildPetMarked
{
    public int petId;
    public string byPlayername;
    public float durationSeconds;
    public float bonusDamagePercent;
}
