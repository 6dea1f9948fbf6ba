// Stand-in for the game's server: what an account keeps for combat and pets (jobs P1-P6), in memory
// only. The owned pets themselves are ServerAccount.OwnedPets (GdbCharacterPet rows).
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class ServerAccount
    {
        /// <summary>Combat state of the player: energy and HP clocks, pet fury, CombatFavor's heat.</summary>
        public readonly PetsCombatState PetsCombat = new PetsCombatState();
    }

    public sealed class PetsCombatState
    {
        /// <summary>When Energy and HP were last brought up to date by their regeneration (UTC).</summary>
        public DateTime VitalsAt;
        /// <summary>Last damage taken: HP regeneration waits CommonSettings.HP_REGEN_COMBAT_LOCKOUT_SECONDS after it.</summary>
        public DateTime LastDamagedAt;
        /// <summary>Pet Fury spell: team pets' balls hit harder until then.</summary>
        public DateTime PetFuryUntil;
        public float PetFuryPercent;

        /// <summary>
        /// CombatFavor's heat as the player's client keeps it (CombatFavorClient): 50 at each login, up
        /// on a kill, down on a death or a pet faint, back toward 50 each idle minute. The rolls use it
        /// on both sides.
        /// </summary>
        public int Heat = CombatFavor.HeatDefault;
        public DateTime HeatDecayAt;
        /// <summary>Wild pets whose drama token a roll against this player already used.</summary>
        public readonly HashSet<int> DramaConsumed = new HashSet<int>();

        /// <summary>A new login starts CombatFavor's session again, as the client's CombatFavorClient.ResetSession does.</summary>
        public void ResetFavorSession()
        {
            Heat = CombatFavor.HeatDefault;
            HeatDecayAt = DateTime.UtcNow;
            DramaConsumed.Clear();
        }

        public int CurrentHeat(DateTime now)
        {
            if (HeatDecayAt == default) HeatDecayAt = now;
            int minutes = (int)((now - HeatDecayAt).TotalSeconds / 60);
            if (minutes < 1) return Heat;
            for (int i = 0; i < minutes && i < 30; i++) Heat = CombatFavor.HeatAfterIdleDecay(Heat);
            HeatDecayAt = now;
            return Heat;
        }
    }
}
