// Stand-in for the game's server: XP and levels, skills, spells and professions (jobs G1-G4).
// XP follows GameFormula's curve: GrantXP adds XP (with the xp_gain skill), tells the player
// (STCAddXP) and, when a level is crossed, tells the room (STCLevelUp) and resyncs the skill points
// the new level gives (SkillCatalog.TotalPointsForLevel). Skills: CTSSyncSkills / CTSAllocateSkillPoint
// by SkillCatalog's rules. Spells: CTSCastSpell checked by SpellCatalog (level, cooldown, energy, target)
// and answered with STCCastSpell to the room and the spell's effect. Professions: the XP grants of
// ProfessionCatalog, pushed as STCProfessionXp; STCSyncProfessions after login.
//
// Entry points for the other groups' handlers (call them where the player does the thing):
//   GrantXP(s, amount, from)                 player XP (a kill, ...)
//   GrantGatherXp(s, resourceSpriteId)       a resource gathered
//   GrantPlantXp(s, seedSpriteId)            a seed planted
//   GrantHarvestXp(s, seedSpriteId, ownedBy) a plant harvested
//   GrantCraftXp(s, recipe)                  an item crafted
//   IsProtected(s), IsWildPetFrozen(petId)   spell effects that damage rules should honour
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        // ---------------- XP and levels (G1) ----------------

        /// <summary>Adds player XP (raised by the xp_gain skill), tells the player, and returns what was added.</summary>
        public int GrantXP(ServerSession s, int amount, string from)
        {
            ServerAccount a = s?.Account;
            if (a == null || a.IsGuest || amount <= 0) return 0;
            int previousLevel = a.Level;
            amount = AddXPPoints(a, amount);
            s.Send(new STCAddXP { From = from ?? "", To = a.Username, XPTotal = a.XP, XPAdded = amount });
            if (a.Level > previousLevel) LevelUp(s, previousLevel);
            return amount;
        }

        /// <summary>Adds the XP, raised by the xp_gain skill; returns what was added.</summary>
        private static int AddXPPoints(ServerAccount a, int amount)
        {
            amount = (int)Math.Floor(amount * SkillCatalog.MultFromPercentBonus(a.GetSkillBonusPercent(SkillCatalog.XpGain)));
            a.XP += amount;
            return amount;
        }

        /// <summary>The room sees the level-up; the player gets the skill points of the new level and its quests move on.</summary>
        private void LevelUp(ServerSession s, int previousLevel)
        {
            ServerAccount a = s.Account;
            var levelUp = new STCLevelUp
            {
                Playername = a.Username,
                Level = a.Level,
                XP = a.XP,
                NextLevelXP = a.NextLevelXP,
                PreviousLevelXP = a.PreviousLevelXP,
            };
            if (s.Room != null) SendToRoom(s.Room, levelUp);
            else s.Send(levelUp);
            Log(a.Username + " reached level " + a.Level + " (from " + previousLevel + ")");
            s.Send(BuildSyncSkills(a));
            RefreshQuestProgress(s);
        }

        // ---------------- skills (G2) ----------------

        private static STCSyncSkills BuildSyncSkills(ServerAccount a)
        {
            var allocated = a.SkillPoints.Where(kv => kv.Value > 0).ToList();
            return new STCSyncSkills
            {
                playername = a.Username,
                totalPoints = a.TotalSkillPoints,
                spentPoints = a.SpentSkillPoints,
                skillIds = allocated.Select(kv => kv.Key).ToArray(),
                points = allocated.Select(kv => kv.Value).ToArray(),
            };
        }

        void On(ServerSession s, CTSSyncSkills p)
        {
            if (s.Account == null) return;
            s.Send(BuildSyncSkills(s.Account));
        }

        void On(ServerSession s, CTSAllocateSkillPoint p)
        {
            ServerAccount a = s.Account;
            if (a == null) return;
            SkillCatalog.SkillDef def = SkillCatalog.Get(p.skillId);
            int add = Math.Max(1, p.pointsToAdd);
            int current = def != null && a.SkillPoints.TryGetValue(def.id, out int pts) ? pts : 0;
            string error = null;
            if (a.IsGuest || def == null) error = a.IsGuest ? Loc(s, "spell.guest") : Loc(s, "skill.unknown");
            else if (a.TotalSkillPoints - a.SpentSkillPoints < add) error = Loc(s, "skill.no_points");
            else if (current + add > def.maxPoints) error = Loc(s, "skill.maxed");

            if (error == null) a.SkillPoints[def.id] = current += add;
            s.Send(new STCAllocateSkillPoint
            {
                playername = a.Username,
                skillId = def?.id ?? p.skillId,
                pointsOnSkill = current,
                totalPoints = a.TotalSkillPoints,
                spentPoints = a.SpentSkillPoints,
                success = error == null,
                error = error ?? "",
            });
            Log(a.Username + (error == null ? " put a point in " + def.id + " (" + current + ")" : " skill point refused: " + error));
        }

        // ---------------- spells (G3) ----------------

        /// <summary>Wild pets frozen by the freeze spell, with the time the freeze ends (UTC).</summary>
        private readonly Dictionary<int, DateTime> m_FrozenPets = new Dictionary<int, DateTime>();

        public bool IsProtected(ServerSession s) => s?.Account != null && s.Account.ProtectedUntil > DateTime.UtcNow;
        public bool IsWildPetFrozen(int petId) => m_FrozenPets.TryGetValue(petId, out DateTime until) && until > DateTime.UtcNow;

        /// <summary>What the cast does beyond the shared checks and effects (the magic ball's throw, pets' spells).</summary>
        partial void AfterCastSpell(ServerSession s, CTSCastSpell p, SpellCatalog.SpellDef def);

        void On(ServerSession s, CTSCastSpell p)
        {
            ServerAccount a = s.Account;
            if (a == null) return;
            SpellCatalog.SpellDef def = SpellCatalog.Get(p.spellId);
            DateTime now = DateTime.UtcNow;
            RefreshVitals(s);
            float cost = SpellEnergyCost(a, def);
            string error = null;
            if (a.IsGuest) error = Loc(s, "spell.guest");
            else if (def == null) error = Loc(s, "spell.unknown");
            else if (def.isUtility) error = Loc(s, "spell.client_action");
            else if (!SpellCatalog.IsUnlocked(def.id, a.Level)) error = Loc(s, "spell.locked");
            // A little slack: the client starts its cooldown when this answer arrives.
            else if (a.SpellReadyAt.TryGetValue(def.id, out DateTime ready) && ready > now.AddSeconds(0.15)) error = Loc(s, "spell.energy");
            else if (a.Energy < cost) error = Loc(s, "spell.energy");
            else if (def.targetMode == SpellCatalog.SpellTargetMode.RequiredWild && p.targetPetId == 0) error = Loc(s, "spell.need_target");
            if (error != null)
            {
                s.Send(new STCCastSpell { playername = a.Username, spellId = p.spellId, targetPetId = p.targetPetId, success = false, error = error });
                Log(a.Username + " cast " + p.spellId + " refused: " + error);
                return;
            }

            // The cooldown the player waits, after the spell_cooldown_reduce skill (as the client's StartCooldown).
            float cooldownFactor = Math.Max(0.25f, 1f - a.GetSkillBonusPercent(SkillCatalog.SpellCooldownReduce) / 100f);
            a.SpellReadyAt[def.id] = now.AddSeconds(def.cooldownSeconds * cooldownFactor);
            a.Energy -= cost;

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
            if (def.id == SpellCatalog.IdHealHuman)
            {
                float max = a.GetMaxHP();
                a.HP = GameFormula.ApplyPlayerHPDelta(a.HP, max * def.effectPower / 100f, max);
                cast.playerHpLeft = a.HP;
            }
            if (s.Room != null) SendToRoom(s.Room, cast);
            else s.Send(cast);

            if (def.id == SpellCatalog.IdProtection)
            {
                a.ProtectedUntil = now.AddSeconds(def.effectDurationSeconds);
                var shield = new STCPlayerProtected { playername = a.Username, durationSeconds = def.effectDurationSeconds };
                if (s.Room != null) SendToRoom(s.Room, shield);
            }
            if (def.id == SpellCatalog.IdFreeze)
            {
                m_FrozenPets[p.targetPetId] = now.AddSeconds(def.effectDurationSeconds);
                if (s.Room != null) SendToRoom(s.Room, new STCWildPetFrozen { petId = p.targetPetId, durationSeconds = def.effectDurationSeconds });
            }
            Log(a.Username + " cast " + def.id + (p.targetPetId != 0 ? " on pet " + p.targetPetId : ""));
            AfterCastSpell(s, p, def);
        }

        // ---------------- professions (G4) ----------------

        private static STCSyncProfessions BuildSyncProfessions(ServerAccount a)
        {
            var ids = ProfessionCatalog.AllActive().Select(d => d.id).ToArray();
            return new STCSyncProfessions
            {
                playername = a.Username,
                professionIds = ids,
                xp = ids.Select(id => ProfessionCatalog.GetXp(a.ProfessionXp, id)).ToArray(),
            };
        }

        /// <summary>After a login: the professions (the client never asks for them).</summary>
        [ServerHook(ServerHook.AfterLogin)]
        void SendProfessionsAfterLogin(ServerSession s, bool resumed)
        {
            s.Send(BuildSyncProfessions(s.Account));
        }

        /// <summary>
        /// Adds profession XP by ProfessionCatalog's grant (less when the player is far above the
        /// content's level) and pushes STCProfessionXp. Returns the XP added.
        /// </summary>
        public int GrantProfessionXp(ServerSession s, ProfessionCatalog.XpGrant grant)
        {
            ServerAccount a = s?.Account;
            if (a == null || a.IsGuest || grant == null || !ProfessionCatalog.IsActive(grant.professionId)) return 0;
            int before = ProfessionCatalog.GetXp(a.ProfessionXp, grant.professionId);
            int previousLevel = ProfessionCatalog.GetLevelFromXp(before);
            int delta = ProfessionCatalog.ApplyLevelGap(grant.xp, previousLevel, grant.contentLevel);
            if (delta <= 0) return 0;
            a.ProfessionXp[grant.professionId] = before + delta;
            int level = ProfessionCatalog.GetLevelFromXp(before + delta);
            s.Send(new STCProfessionXp
            {
                playername = a.Username,
                professionId = grant.professionId,
                xp = before + delta,
                xpDelta = delta,
                level = level,
                previousLevel = previousLevel,
            });
            Log(a.Username + " " + grant.professionId + " +" + delta + " XP (level " + level + ")");
            return delta;
        }

        public int GrantGatherXp(ServerSession s, int resourceSpriteId) => GrantProfessionXp(s, ProfessionCatalog.GetGatherGrant(resourceSpriteId));
        public int GrantPlantXp(ServerSession s, int seedSpriteId) => GrantProfessionXp(s, ProfessionCatalog.GetPlantGrant(seedSpriteId));
        public int GrantHarvestXp(ServerSession s, int seedSpriteId, string ownedBy) => GrantProfessionXp(s, ProfessionCatalog.GetPlantHarvestGrant(seedSpriteId, ownedBy));

        /// <summary>The recipe's profession XP (ProfessionCatalog.BindRecipe); its required level is the content level.</summary>
        public int GrantCraftXp(ServerSession s, CraftingRecipe recipe)
        {
            if (recipe == null || string.IsNullOrEmpty(recipe.requiredProfessionId) || recipe.professionXp <= 0) return 0;
            return GrantProfessionXp(s, new ProfessionCatalog.XpGrant
            {
                professionId = recipe.requiredProfessionId,
                xp = recipe.professionXp,
                contentLevel = Math.Max(1, recipe.requiredProfessionLevel),
            });
        }
    }
}
