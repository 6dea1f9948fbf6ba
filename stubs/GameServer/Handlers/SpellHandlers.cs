// Stand-in for the game's server: casting spells (job P1; the spell effects of G3 that combat rests on).
// CTSCastSpell is checked by SpellCatalog and SkillCatalog's rules as PanelActionBar's client gate
// does: a known, non-utility spell unlocked at the player's level, off cooldown, enough energy (the
// server's own energy, regenerating at CommonSettings' rate) and a living wild pet of the room when
// the spell needs one. A refusal goes to the caster only; a cast goes to the room (STCCastSpell with
// the catalogue's cooldown, which each client shortens by its own cooldown skill) and does its
// effect: magic ball (CombatAfterCast), protection (STCPlayerProtected), freeze (STCWildPetFrozen:
// the pet does not attack), heal, heal pets (STCOwnedPetHP), pet fury, mark and energy surge.
// Helpers other handlers use: CombatIsProtected, CombatGrantXp (STCAddXP, STCLevelUp).
using System;
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        void On(ServerSession s, CTSCastSpell p)
        {
            ServerAccount a = s.Account;
            if (a == null) return;
            RefreshVitals(s);
            SpellCatalog.SpellDef def = SpellCatalog.Get(p.spellId);
            PetsCombatState c = a.PetsCombat;
            DateTime now = DateTime.UtcNow;
            float cost = def == null ? 0f : def.energyCost * Math.Max(0.25f, 1f - SpellSkillPercent(a, SkillCatalog.SpellEnergyCostReduce) / 100f);
            ServerWildPet target = FindWildPet(s.Room, p.targetPetId);
            string error = null;
            if (a.IsGuest) error = Loc(s, "spell.guest");
            else if (def == null) error = Loc(s, "spell.unknown");
            else if (def.isUtility) error = Loc(s, "spell.client_action");
            else if (!SpellCatalog.IsUnlocked(def.id, a.Level)) error = Loc(s, "spell.locked");
            else if (c.SpellReadyAt.TryGetValue(def.id, out DateTime ready) && ready > now) error = Loc(s, "spell.energy");
            else if (a.Energy < cost) error = Loc(s, "spell.energy");
            else if (def.targetMode == SpellCatalog.SpellTargetMode.RequiredWild && target == null) error = Loc(s, "spell.need_target");
            if (error != null)
            {
                s.Send(new STCCastSpell { playername = a.Username, spellId = p.spellId, targetPetId = p.targetPetId, success = false, error = error, energyLeft = a.Energy });
                Log(a.Username + " cast " + p.spellId + " refused: " + error);
                return;
            }

            a.Energy -= cost;
            float cooldown = def.cooldownSeconds * Math.Max(0.25f, 1f - SpellSkillPercent(a, SkillCatalog.SpellCooldownReduce) / 100f);
            c.SpellReadyAt[def.id] = now.AddSeconds(cooldown);
            var cast = new STCCastSpell
            {
                playername = a.Username,
                spellId = def.id,
                targetPetId = p.targetPetId,
                success = true,
                error = "",
                cooldownSeconds = def.cooldownSeconds,
                energyLeft = a.Energy,
                effectDuration = def.effectDurationSeconds,
                effectPower = def.effectPower,
                playerHpLeft = a.HP,
            };
            switch (def.id)
            {
                case SpellCatalog.IdHealHuman:
                    a.HP = GameFormula.ApplyPlayerHPDelta(a.HP, a.MaxHP * def.effectPower / 100f, a.MaxHP);
                    cast.playerHpLeft = a.HP;
                    break;
                case SpellCatalog.IdEnergySurge:
                    a.Energy = Math.Min(CommonSettings.DEFAULT_MAX_ENERGY, a.Energy + def.effectPower);
                    cast.energyLeft = a.Energy;
                    break;
                case SpellCatalog.IdProtection:
                    c.ProtectedUntil = now.AddSeconds(def.effectDurationSeconds);
                    break;
                case SpellCatalog.IdFreeze:
                    target.FrozenUntil = now.AddSeconds(def.effectDurationSeconds);
                    break;
                case SpellCatalog.IdPetFury:
                    c.PetFuryUntil = now.AddSeconds(def.effectDurationSeconds);
                    c.PetFuryPercent = def.effectPower;
                    break;
            }
            if (s.Room != null) SendToRoom(s.Room, cast);
            else s.Send(cast);
            Log(a.Username + " cast " + def.id + (target != null ? " at wild #" + target.DbId : "") + " (" + Math.Round(a.Energy) + " energy left)");

            if (s.Room == null) return;
            if (def.id == SpellCatalog.IdProtection)
                SendToRoom(s.Room, new STCPlayerProtected { playername = a.Username, durationSeconds = def.effectDurationSeconds });
            if (def.id == SpellCatalog.IdFreeze)
                SendToRoom(s.Room, new STCWildPetFrozen { petId = target.DbId, durationSeconds = def.effectDurationSeconds });
            if (def.id == SpellCatalog.IdHealPets)
            {
                foreach (GdbCharacterPet pet in a.OwnedPets.Where(x => x != null && x.IsOnTeam()))
                {
                    pet.current_hp = Math.Min(pet.GetMaxHP(), pet.current_hp + pet.GetMaxHP() * def.effectPower / 100f);
                    SendToRoom(s.Room, new STCOwnedPetHP { OwnerPlayername = a.Username, OwnedPetUuid = pet.uuid, CurrentHP = pet.current_hp, MaxHP = pet.GetMaxHP() });
                }
            }
            CombatAfterCast(s, p, def);
        }

        /// <summary>The player's bonus percent of a SkillCatalog skill (the skill points are G2's; none here).</summary>
        private static float SpellSkillPercent(ServerAccount a, string skillId) => 0f;

        /// <summary>The protection spell is running: wild balls do no damage.</summary>
        public bool CombatIsProtected(ServerSession s) => s?.Account != null && s.Account.PetsCombat.ProtectedUntil > DateTime.UtcNow;

        /// <summary>Adds player XP and tells him (STCAddXP); a level crossed is told to the room (STCLevelUp).</summary>
        public void CombatGrantXp(ServerSession s, int amount, string from)
        {
            ServerAccount a = s?.Account;
            if (a == null || a.IsGuest || amount <= 0) return;
            int previousLevel = a.Level;
            a.XP += amount;
            s.Send(new STCAddXP { From = from ?? "", To = a.Username, XPTotal = a.XP, XPAdded = amount });
            if (a.Level <= previousLevel) return;
            var levelUp = new STCLevelUp { Playername = a.Username, Level = a.Level, XP = a.XP, NextLevelXP = a.NextLevelXP, PreviousLevelXP = a.PreviousLevelXP };
            if (s.Room != null) SendToRoom(s.Room, levelUp);
            else s.Send(levelUp);
        }
    }
}
