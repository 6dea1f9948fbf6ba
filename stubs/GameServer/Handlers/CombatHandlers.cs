// Stand-in for the game's server: magic balls and their hits (jobs P1, P6).
// A cast passes ProgressionHandlers' spell gate (with the energy it costs); a magic ball is then
// thrown for the whole room (STCThrowBall from the player's position along the cast's direction);
// cast at a wild pet, the player's living team pets throw too (STCOwnedPetAttackAction). The
// clients see the balls fly; the one whose ball hits reports it and the server rolls the damage
// with the game's own GameFormula rolls and CombatFavor context (the same inputs the client
// predicted with), then tells the room:
//   CTSSendPetGotHit    (a player's or his team pet's ball on a wild) -> STCSendPetGotHit with HPLeft;
//                       the pet aggroes the player; at 0 HP it dies: loot by CommonSettings'
//                       monster loot rules from WildPetLootCatalog (STCWinGain), player XP and the
//                       team pets' XP by PetProgressionCatalog (STCAddXP, STCOwnedPetXp "combat_win"),
//                       CombatFavor's heat after a kill, and the kill counts for quests (the pet's
//                       race);
//   CTSSendPlayerGotHit (a wild's ball on the player) -> STCSendPlayerGotHit; none while protected;
//                       at 0 HP the wild pets drop the player;
//   CTSOwnedPetGotHit   (a wild's ball on a team pet) -> STCOwnedPetGotHit; at 0 HP the pet faints
//                       (STCOwnedPetXp "combat_loss").
// The server's HP and energy regenerate on CommonSettings' rates like the client's timers do.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        // ---------------- vitals ----------------

        /// <summary>
        /// Brings the account's energy and HP up to now by CommonSettings' regeneration rates: energy
        /// always, HP only after the combat lockout and while no wild pet of the room targets him.
        /// </summary>
        public void RefreshVitals(ServerSession s)
        {
            ServerAccount a = s?.Account;
            if (a == null) return;
            PetsCombatState c = a.PetsCombat;
            DateTime now = DateTime.UtcNow;
            if (c.VitalsAt == default) c.VitalsAt = now;
            double seconds = Math.Max(0, (now - c.VitalsAt).TotalSeconds);
            a.Energy = (float)Math.Min(CommonSettings.DEFAULT_MAX_ENERGY,
                a.Energy + seconds / CommonSettings.TIME_BETWEEN_EACH_ENERGY_GAIN_LOOP * CommonSettings.AMOUNT_ENERGY_GAIN_PER_LOOP);

            DateTime regenFrom = c.LastDamagedAt.AddSeconds(CommonSettings.HP_REGEN_COMBAT_LOCKOUT_SECONDS);
            if (regenFrom < c.VitalsAt) regenFrom = c.VitalsAt;
            bool targeted = WildPetsIn(s.Room).Any(w => w.Alive && string.Equals(w.Target, a.Username, StringComparison.OrdinalIgnoreCase));
            if (!targeted && now > regenFrom)
            {
                double ticks = Math.Floor((now - regenFrom).TotalSeconds / CommonSettings.TIME_BETWEEN_EACH_HP_GAIN_LOOP);
                a.HP = GameFormula.ApplyPlayerHPDelta(a.HP, (float)(ticks * CommonSettings.AMOUNT_HP_GAIN_PER_LOOP), a.GetMaxHP());
            }
            c.VitalsAt = now;
        }

        // ---------------- throwing ----------------

        /// <summary>
        /// What a cast does for combat and pets once ProgressionHandlers passed and answered it: the
        /// magic ball is thrown for the room and the team pets throw with it at its wild target; heal
        /// pets, pet fury and energy surge act on the pets and the server's energy.
        /// </summary>
        partial void AfterCastSpell(ServerSession s, CTSCastSpell p, SpellCatalog.SpellDef def)
        {
            ServerAccount a = s.Account;
            PetsCombatState c = a.PetsCombat;
            switch (def.id)
            {
                case SpellCatalog.IdEnergySurge:
                    a.Energy = Math.Min(CommonSettings.DEFAULT_MAX_ENERGY, a.Energy + def.effectPower);
                    break;
                case SpellCatalog.IdPetFury:
                    c.PetFuryUntil = DateTime.UtcNow.AddSeconds(def.effectDurationSeconds);
                    c.PetFuryPercent = def.effectPower;
                    break;
                case SpellCatalog.IdHealPets:
                    foreach (GdbCharacterPet pet in TeamPetsOf(a))
                    {
                        pet.current_hp = Math.Min(pet.GetMaxHP(), pet.current_hp + pet.GetMaxHP() * def.effectPower / 100f);
                        if (s.Room != null) SendToRoom(s.Room, new STCOwnedPetHP { OwnerPlayername = a.Username, OwnedPetUuid = pet.uuid, CurrentHP = pet.current_hp, MaxHP = pet.GetMaxHP() });
                    }
                    break;
            }
            if (def.id != SpellCatalog.IdMagicBall || s.Room == null) return;
            s.IsRight = p.aimRight;
            SendToRoom(s.Room, new STCThrowBall
            {
                Username = s.Username,
                X = s.X,
                Y = s.Y,
                IsRightDirection = p.aimRight,
                DirX = p.dirX,
                DirY = p.dirY,
            });

            ServerWildPet wild = FindWildPet(s.Room, p.targetPetId);
            if (wild == null) return;
            foreach (GdbCharacterPet pet in TeamPetsOf(a).Where(x => x.IsAlive()))
                SendToRoom(s.Room, new STCOwnedPetAttackAction { OwnerPlayername = s.Username, OwnedPetUuid = pet.uuid, TargetWildPetDbId = wild.DbId });
        }

        /// <summary>The spell's energy after the spell_energy_cost_reduce skill, as the client's AdjustedEnergyCost (without cloth).</summary>
        public static float SpellEnergyCost(ServerAccount a, SpellCatalog.SpellDef def)
        {
            return def == null ? 0f : def.energyCost * Math.Max(0.25f, 1f - a.GetSkillBonusPercent(SkillCatalog.SpellEnergyCostReduce) / 100f);
        }

        // ---------------- hits ----------------

        private CombatFavor.Context FavorContext(PetsCombatState c, int playerSideLevel, ServerWildPet w, float sideHp, float sideMaxHp, bool attacking)
        {
            return new CombatFavor.Context
            {
                Heat = c.CurrentHeat(DateTime.UtcNow),
                DramaAvailable = w.DbId > 0 && !c.DramaConsumed.Contains(w.DbId),
                PlayerSideHpRatio = Clamp01(sideHp / (sideMaxHp > 0.01f ? sideMaxHp : 1f)),
                WildHpRatio = Clamp01(w.HP / (w.MaxHP > 0.01f ? w.MaxHP : 1f)),
                WildMinusPlayerLevel = w.Level - playerSideLevel,
                PlayerSideIsAttacking = attacking,
            };
        }

        private static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;

        void On(ServerSession s, CTSSendPetGotHit p)
        {
            ServerAccount a = s.Account;
            if (a == null || s.Room == null) return;
            ServerWildPet w = FindWildPet(s.Room, p.DbID);
            if (w == null) return;
            PetsCombatState c = a.PetsCombat;
            MagicBallHitResult hit;
            GdbCharacterPet pet = null;
            if (!string.IsNullOrEmpty(p.FromOwnedPetUuid))
            {
                // Every client of the room reports a team pet's hit: only its owner's report counts.
                pet = a.OwnedPets.FirstOrDefault(x => x != null && x.uuid == p.FromOwnedPetUuid && x.IsOnTeam() && x.IsAlive());
                if (pet == null) return;
                hit = GameFormula.RollPetMagicBallHit(pet.GetLevel(), w.Level, w.DbId, w.Seed, (int)w.HP, a.Username,
                    FavorContext(c, pet.GetLevel(), w, pet.current_hp, pet.GetMaxHP(), true));
                if (c.PetFuryUntil > DateTime.UtcNow)
                    hit.Damage = Math.Max(1, (int)Math.Round(hit.Damage * SkillCatalog.MultFromPercentBonus(c.PetFuryPercent)));
            }
            else
            {
                if (!string.Equals(p.From, a.Username, StringComparison.OrdinalIgnoreCase)) return;
                RefreshVitals(s);
                hit = GameFormula.RollPlayerMagicBallHit(a.Level, w.Level, w.DbId, w.Seed, (int)w.HP, a.Username,
                    FavorContext(c, a.Level, w, a.HP, GameFormula.GetPlayerMaxHP(0f), true));
            }
            if (hit.ConsumedDrama) c.DramaConsumed.Add(w.DbId);

            w.HP = Math.Max(0f, w.HP - hit.Damage);
            if (pet != null) w.OwnedPetDamage[pet.uuid] = (w.OwnedPetDamage.TryGetValue(pet.uuid, out float d) ? d : 0f) + hit.Damage;
            if (w.HP > 0f) AddWildAggro(w, a.Username);
            SendToRoom(s.Room, new STCSendPetGotHit
            {
                DbID = w.DbId,
                HPLeft = w.HP,
                HPDamage = hit.Damage,
                From = a.Username,
                CritTier = hit.CritTier,
                CurrentPlayernamePetTarget = w.HP > 0f ? w.Target : null,
            });
            Log(a.Username + (pet != null ? "'s " + pet.race : "") + " hit wild " + w.Race + " #" + w.DbId + " for " + hit.Damage + " (" + w.HP + "/" + w.MaxHP + " left)");

            if (w.HP <= 0f) WildPetKilled(s, w);
            else if (!IsWildPetFrozen(w.DbId) && (DateTime.UtcNow - w.LastAttackAt).TotalSeconds >= WildAttackIntervalSeconds) WildAttack(w);
        }

        /// <summary>
        /// The killer gets the pet's loot (STCWinGain to the room, the gains in his bag) and XP; his
        /// team pets that fought share their win pool by merit; the pet leaves the room.
        /// </summary>
        private void WildPetKilled(ServerSession s, ServerWildPet w)
        {
            ServerAccount a = s.Account;
            RemoveWildPet(w);

            List<SkChestGain> gains = CommonSettings.GetMonstersRewardsByMonsterType(w.Race, w.AdditionalRewardsJson);
            if (gains.Count > 0)
            {
                GrantItems(s, gains);
                SendToRoom(s.Room, new STCWinGain { Gains = gains.ToArray(), Username = a.Username, DbIdPet = w.DbId });
            }
            a.PetsCombat.Heat = CombatFavor.HeatAfterKill(a.PetsCombat.CurrentHeat(DateTime.UtcNow), a.Level, w.Level);
            a.PetsCombat.DramaConsumed.Remove(w.DbId);
            int xp = PetProgressionCatalog.ComputeCombatWinPool(w.Level, a.Level);
            xp = GrantXP(s, xp, w.Race);
            ReportQuestEvent(s, QuestObjectiveType.KillPet, w.Race);
            Log(a.Username + " defeated wild " + w.Race + " #" + w.DbId + ": +" + xp + " XP, " + (gains.Count == 0 ? "no loot" : string.Join(", ", gains.Select(g => g.Quantity + "x" + g.Value))));

            List<GdbCharacterPet> fought = a.OwnedPets.Where(x => x != null && x.IsOnTeam() && w.OwnedPetDamage.ContainsKey(x.uuid)).ToList();
            if (fought.Count == 0) return;
            int averageLevel = (int)Math.Round(fought.Average(x => x.GetLevel()));
            int pool = PetProgressionCatalog.ComputeCombatWinPool(w.Level, averageLevel);
            var merit = fought.ToDictionary(x => x.uuid, x => w.OwnedPetDamage[x.uuid]);
            var knockedOut = new HashSet<string>(fought.Where(x => !x.IsAlive()).Select(x => x.uuid));
            foreach (KeyValuePair<string, int> share in PetProgressionCatalog.DistributeXpByMerit(pool, merit, knockedOut, null))
                GrantPetXp(s, fought.First(x => x.uuid == share.Key), share.Value, "combat_win");
        }

        /// <summary>Adds XP to an owned pet and tells its owner (STCOwnedPetXp).</summary>
        public void GrantPetXp(ServerSession s, GdbCharacterPet pet, int amount, string reason)
        {
            if (pet == null || amount <= 0) return;
            float bonus = PetSkillCatalog.GetBonusPercent(PetSkillCatalog.ParseSkillsJson(pet.skills_json), PetSkillCatalog.XpGain);
            amount = (int)Math.Round(amount * SkillCatalog.MultFromPercentBonus(bonus));
            pet.xp += amount;
            Dictionary<string, int> skills = PetSkillCatalog.ParseSkillsJson(pet.skills_json);
            s.Send(new STCOwnedPetXp
            {
                OwnedPetUuid = pet.uuid,
                XpTotal = pet.xp,
                XpAdded = amount,
                Level = pet.GetLevel(),
                Reason = reason,
                TotalSkillPoints = PetProgressionCatalog.TotalSkillPointsForLevel(pet.GetLevel()),
                SpentSkillPoints = PetSkillCatalog.GetSpent(skills),
                CurrentHP = pet.current_hp,
                MaxHP = pet.GetMaxHP(),
            });
        }

        void On(ServerSession s, CTSSendPlayerGotHit p)
        {
            ServerAccount a = s.Account;
            if (a == null || s.Room == null || !string.Equals(p.Playername, a.Username, StringComparison.OrdinalIgnoreCase)) return;
            ServerWildPet w = FindWildPet(s.Room, p.FromPetDbId);
            if (w == null) return;
            RefreshVitals(s);
            PetsCombatState c = a.PetsCombat;
            int damage = 0;
            if (!IsProtected(s))
            {
                float maxHp = GameFormula.GetPlayerMaxHP(0f);
                MagicBallHitResult hit = GameFormula.RollPetMagicBallHit(w.Level, a.Level, w.DbId, w.Seed, (int)a.HP, a.Username,
                    FavorContext(c, a.Level, w, a.HP, maxHp, false));
                if (hit.ConsumedDrama) c.DramaConsumed.Add(w.DbId);
                damage = hit.Damage;
                a.HP = GameFormula.ApplyPlayerHPDelta(a.HP, -damage, a.GetMaxHP());
                c.LastDamagedAt = DateTime.UtcNow;
            }
            SendToRoom(s.Room, new STCSendPlayerGotHit { HittenPlayername = a.Username, HPLeft = a.HP, HPDamage = damage });
            Log(a.Username + " hit by wild " + w.Race + " #" + w.DbId + " for " + damage + " (" + a.HP + " HP left)");
            if (a.HP <= 0f)
            {
                c.Heat = CombatFavor.HeatAfterPlayerDeath(c.CurrentHeat(DateTime.UtcNow));
                DropWildAggro(s.Room, a.Username);
            }
        }

        void On(ServerSession s, CTSOwnedPetGotHit p)
        {
            ServerAccount a = s.Account;
            if (a == null || s.Room == null) return;
            GdbCharacterPet pet = a.OwnedPets.FirstOrDefault(x => x != null && x.uuid == p.OwnedPetUuid && x.IsOnTeam() && x.IsAlive());
            ServerWildPet w = FindWildPet(s.Room, p.FromWildPetDbId);
            if (pet == null || w == null) return;
            PetsCombatState c = a.PetsCombat;
            MagicBallHitResult hit = GameFormula.RollPetMagicBallHit(w.Level, pet.GetLevel(), w.DbId, w.Seed, (int)pet.current_hp, a.Username,
                FavorContext(c, pet.GetLevel(), w, pet.current_hp, pet.GetMaxHP(), false));
            if (hit.ConsumedDrama) c.DramaConsumed.Add(w.DbId);
            pet.current_hp = Math.Max(0f, pet.current_hp - hit.Damage);
            pet.LastDamagedAtUtc = DateTime.UtcNow;
            SendToRoom(s.Room, new STCOwnedPetGotHit
            {
                OwnerPlayername = a.Username,
                OwnedPetUuid = pet.uuid,
                HPLeft = pet.current_hp,
                HPTotal = pet.GetMaxHP(),
                HPDamage = hit.Damage,
                CritTier = hit.CritTier,
            });
            Log(a.Username + "'s " + pet.race + " hit by wild #" + w.DbId + " for " + hit.Damage + " (" + pet.current_hp + " HP left)");
            if (pet.current_hp <= 0f)
            {
                c.Heat = CombatFavor.HeatAfterPetFaint(c.CurrentHeat(DateTime.UtcNow));
                GrantPetXp(s, pet, PetProgressionCatalog.ComputeCombatLossPool(w.Level, pet.GetLevel()), "combat_loss");
                Log(a.Username + "'s " + pet.race + " fainted");
            }
        }
    }
}
