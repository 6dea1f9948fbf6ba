using UnityEngine;

/// Pet hover tooltip: species, level, HP bar, link/ownership context,
/// the combat relations that identify a threat (wild→player) or
/// assistance (tamer→wild), and the Tab-target hint.
public static class PetTooltip
{
    /// <summary>
    /// Returns "" for a null pet. Lines appear in the order title, status tag, level, HP, ownership
    /// or wild details, fighting, hint.
    /// </summary>
    public static string Build(PetContainer pet)
    {
        if (pet == null)
        {
            return "";
        }

        // Falls back to "Pet" when no race is known; an owned roster entry with a race overrides
        // this.
        string species = pet.petData != null && !string.IsNullOrEmpty(pet.petData.Race)
            ? pet.petData.Race
            : "Pet";

        // Resolve the roster entry through the relationship;
        // the player link falls back to the externally loaded list.
        GdbCharacterPet ownedPet = null;
        if (pet.IsOwnedTeamPet())
        {
            ownedPet = OwnedPetsManager.Instance?.Find(pet.OwnedPetUuid);
            if (ownedPet != null && !string.IsNullOrEmpty(ownedPet.race))
            {
                species = ownedPet.race;
            }
        }

        System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>(10);
        lines.Add(TooltipStyle.TitleLine(species));

        // The status tags are exclusive and checked in this order. A fainted ally shows "Fainted",
        // not "Ally".
        if (pet.IsDead())
        {
            lines.Add(TooltipStyle.Tag("Fainted", "#B0B8C4"));
        }
        else if (pet.IsOwnedTeamPet())
        {
            lines.Add(TooltipStyle.Tag("Ally", "#7DDB8A"));
        }
        else if (pet.IsWild())
        {
            lines.Add(TooltipStyle.Tag("Wild", "#FF9F6B"));
        }

        lines.Add(TooltipStyle.Row("Level", TooltipStyle.FormatInt(pet.GetLevel()), "#F2F4F8"));

        float current = pet.GetCurrentHP();
        float max = pet.GetMaxHP();
        // When the live container reports no max HP, the stats come from petData instead. Current
        // HP falls back to base HP when the stored value is zero.
        if (max < 0.01f && pet.petData != null)
        {
            max = GameFormula.GetPetLifeFromXP(pet.petData.XP);
            current = pet.petData.CurrentHP > 0.01f ? pet.petData.CurrentHP : pet.petData.HP;
        }
        lines.Add(TooltipStyle.Row("HP",
            TooltipStyle.FormatNumber(current) + " / " + TooltipStyle.FormatNumber(max),
            TooltipStyle.HpBarColor(current, max)));

        if (pet.IsOwnedTeamPet())
        {
            // The container's owner name wins; the roster entry's playername is used only when
            // that is empty.
            string owner = !string.IsNullOrEmpty(pet.OwnerPlayername) ? pet.OwnerPlayername : (ownedPet != null ? ownedPet.playername : "");
            if (!string.IsNullOrEmpty(owner))
            {
                lines.Add(TooltipStyle.Row("Owner", owner, "#7EC8FF"));
            }

            if (ownedPet != null)
            {
                string gender = GenderLabel(ownedPet.gender);
                if (!string.IsNullOrEmpty(gender))
                {
                    lines.Add(TooltipStyle.Row("Gender", gender, "#F2F4F8"));
                }
                // team_slot is zero-based and shown one-based, so slot 0 reads "Team slot 1".
                // Negative means no slot and is skipped.
                if (ownedPet.team_slot >= 0)
                {
                    lines.Add(TooltipStyle.Row("Team slot", TooltipStyle.FormatInt(ownedPet.team_slot + 1), "#7A8494"));
                }
            }
        }
        else if (pet.IsWild() && pet.petData != null)
        {
            float friendly = pet.petData.FriendlyPercentage;
            // Green at 100% and above, amber from 50%, neutral below.
            string friendlyColor = friendly >= 100f ? "#7DDB8A" : (friendly >= 50f ? "#FFB454" : "#F2F4F8");
            lines.Add(TooltipStyle.Row("Friendly", TooltipStyle.FormatNumber(friendly) + "%", friendlyColor));
            if (pet.petData.FullPercentage > 0.01f)
            {
                lines.Add(TooltipStyle.Row("Full", TooltipStyle.FormatNumber(pet.petData.FullPercentage) + "%", "#7A8494"));
            }
            // Capture / taming readiness.
            if (friendly >= 100f)
            {
                lines.Add(TooltipStyle.Hint("Ready to capture"));
            }
            else
            {
                lines.Add(TooltipStyle.Hint("Feed to raise Friendly"));
            }
        }

        // CHALLENGE RELATIONS: what this pet is fighting, and against what.
        // Wild → a player: a threat only when it is targeting the local player;
        // wild → wild / no target: no threat exists, nothing is shown.
        string fightingLabel = GetCombatTargetLabel(pet);
        if (!string.IsNullOrEmpty(fightingLabel))
        {
            lines.Add(TooltipStyle.Row("Fighting", fightingLabel, "#FFB454"));
        }

        if (pet.IsWild() && !pet.IsDead())
        {
            lines.Add(TooltipStyle.Hint("Click / Tab to target"));
        }
        else if (pet.IsOwnedTeamPet() && !pet.IsDead())
        {
            lines.Add(TooltipStyle.Hint("Click to manage"));
        }

        return TooltipStyle.JoinLines(lines.ToArray());
    }

    /// Combat opponent line for a pet that is currently fighting, mirroring how the rest of
    /// the codebase resolves the relation: a wild pet fights its engagement target, which is
    /// the local player (threat) or another wild pet (PvE). "You" is used when the engaged
    /// player is the local one, so the engagement card reads naturally to the player it hits.
    /// Returns null when the pet is not in combat (no engagement → no threat), so a target is
    /// never invented.
    private static string GetCombatTargetLabel(PetContainer pet)
    {
        if (pet == null || pet.IsDead())
        {
            return null;
        }

        // The local player is checked first so an engagement against them reads "You" and not
        // their name.
        string myName = Engine.GetMyPlayername();
        if (pet.IsWild() && !string.IsNullOrEmpty(myName) && pet.IsTargetingPlayer(myName))
        {
            return "You";
        }

        // Only wild pets ever produce a label; owned pets return null even in combat.
        if (pet.IsWild())
        {
            // A wild pet engaged with a player: that player is its current opponent.
            CharacterContainer engagedPlayer = pet.GetPlayerTarget();
            if (engagedPlayer != null && !string.IsNullOrEmpty(engagedPlayer.ownerUsername))
            {
                return engagedPlayer.ownerUsername;
            }
        }

        return null;
    }

    /// Gender labels match the inventory inspect tooltip.
    private static string GenderLabel(int gender)
    {
        // Any value other than 1 or 2 yields "", and the caller then skips the row.
        if (gender == 1)
        {
            return "Male";
        }
        if (gender == 2)
        {
            return "Female";
        }
        return "";
    }
}
