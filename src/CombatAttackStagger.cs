using UnityEngine;

/// <summary>
/// Pet→pet throw cadence (PixLegends-style, tuned for this project).
/// Owned team: two throws per tap — upper slot 1st, middle slot 2nd (fixed order).
/// Wild: retaliation after a base delay, lightly staggered per wild pet.
/// </summary>
public static class CombatAttackStagger
{
    /// <summary>First completed owned-pet throw begins (short lead after hit-feel delay).</summary>
    public const float OwnedTeamSlot0Delay = 0.08f;

    /// <summary>Middle slot begins after the upper ball's fly window.</summary>
    public const float OwnedTeamSlot1Delay = 0.45f;

    /// <summary>
    /// Beat after the last owned throw before the wild team retaliates.
    /// </summary>
    public const float WildResponseBaseDelay = 0.82f;

    /// <summary>
    /// Upper slot then middle on each player tap. Only the first throw in the
    /// batch is delayed past the down-state swing.
    /// </summary>
    public static float GetOwnedPetThrowDelay(string ownedPetUuid)
    {
        int teamSlot = 0;
        if (OwnedPetsManager.Instance != null && !string.IsNullOrEmpty(ownedPetUuid))
        {
            GdbCharacterPet pet = OwnedPetsManager.Instance.Find(ownedPetUuid);
            // A missing pet, an empty UUID, or a negative slot all fall back to slot 0.
            if (pet != null && pet.team_slot >= 0)
                teamSlot = pet.team_slot;
        }

        // Any slot above 0 gets the second-throw delay, not only the middle slot.
        return teamSlot > 0 ? OwnedTeamSlot1Delay : OwnedTeamSlot0Delay;
    }

    /// <summary>
    /// Same as GetOwnedPetThrowDelay but reduced by pet_attack_speed from wardrobe
    /// (SpeedUp affix rolls on cloth pieces).
    /// </summary>
    public static float GetOwnedPetThrowDelayWithCloth(string ownedPetUuid)
    {
        float baseDelay = GetOwnedPetThrowDelay(ownedPetUuid);
        float bonus = 0f;
        if (PlayerProgressionManager.Instance != null)
            bonus = PlayerProgressionManager.Instance.GetClothAffixBonusPercent("pet_attack_speed");
        if (bonus > 0f)
            baseDelay /= SkillCatalog.MultFromPercentBonus(bonus);
        // The delay never drops below 0.02 s, however large the bonus.
        return Mathf.Max(0.02f, baseDelay);
    }

    /// <summary>
    /// Stagger for wild→owned retaliation throws: base delay plus a small offset
    /// derived from the wild pet id so throws don't land together.
    /// </summary>
    public static float GetWildThrowDelay(int wildPetDbId)
    {
        // A non-positive ID gets no offset. Otherwise the ID mod 5 adds 0 to 0.1 s; for example,
        // ID 13 gives 0.82 + 3 × 0.025 = 0.895 s.
        int offsetIndex = wildPetDbId <= 0 ? 0 : wildPetDbId % 5;
        return WildResponseBaseDelay + offsetIndex * 0.025f;
    }
}
