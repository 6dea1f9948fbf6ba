// Stand-in for the game's server: quests (jobs Q1-Q4), from the game's QuestCatalog and QuestRuntime.
// Each account keeps its progress (GdbCharacterQuest, sent at login). Accepting (quest log or NPC
// dialogue) is checked by the same rules as the client's QuestsManager.IsAvailable plus the three
// active slots; refusals are STCModuleQuests_QuestError in the player's language (ServerLoc
// quest.*). Objectives advance from what the player does; talking, delivering and turning in go
// through CTSModuleQuests_DialogueChoice; the reward is QuestRuntime.ComputeRewards (with the
// quest_gold_bonus skill) and the quest's bonus items. A silent quest (learn_to_move) is claimed by
// itself when its last objective is done.
//
// Entry point for the other groups' handlers, where the player does the thing:
//   ReportQuestEvent(s, QuestObjectiveType.CraftItem, "<result sprite id>", count)
// with the target as QuestBuilder writes it: a sprite id (craft, harvest, plant, list on market),
// a pet race (kill, "" for any), "" with the gold amount as count (spend money), and for
// fertilize/lock the packed "<item>|locked|seed:<seed>" (QuestRuntime.TryParse*PlantTarget).
// Inventory changes reach collect objectives through RecordInventoryChange (AchievementHandlers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        public RaQuests FindQuest(string keyOrUuid)
        {
            if (string.IsNullOrEmpty(keyOrUuid)) return null;
            return Catalogues.Quests.FirstOrDefault(q => q.quest_global_key == keyOrUuid || q.uuid == keyOrUuid);
        }

        private static GdbCharacterQuest FindProgress(ServerAccount a, string questKey)
        {
            return a.QuestsProgress.FirstOrDefault(q => q.quest_global_key == questKey);
        }

        private static bool IsFinished(GdbCharacterQuest progress) => progress != null && progress.status == GdbCharacterQuest.STATUS_FINISHED;
        private static bool IsRunning(GdbCharacterQuest progress) => progress != null && !IsFinished(progress);
        private static bool HasFinished(ServerAccount a, string questKey) => IsFinished(FindProgress(a, questKey));

        private static IEnumerable<GdbCharacterQuest> RunningQuests(ServerAccount a) => a.QuestsProgress.Where(IsRunning).ToList();

        /// <summary>Why the player may not take the quest now (null when it may): the client's IsAvailable and the slot limit.</summary>
        private string CheckCanAccept(ServerSession s, RaQuests quest)
        {
            ServerAccount a = s.Account;
            if (a.IsGuest) return Loc(s, "quest.guest");
            if (quest == null) return Loc(s, "quest.unknown");
            GdbCharacterQuest progress = FindProgress(a, quest.quest_global_key);
            if (IsRunning(progress)) return Loc(s, "quest.already_progress");
            if (quest.min_player_level_required.HasValue && a.Level < quest.min_player_level_required.Value) return Loc(s, "quest.level_low");
            string required = quest.quest_uuid_required;
            if (!string.IsNullOrEmpty(required) && !HasFinished(a, required.StartsWith("quest_") ? required.Substring(6) : required))
                return Loc(s, "quest.required_not_finished");
            if (IsFinished(progress))
            {
                if (!QuestRuntime.IsDaily(quest)) return Loc(s, "quest.already_finished");
                if (!QuestRuntime.CanReacceptDaily(quest, progress)) return Loc(s, "quest.daily_wait");
            }
            else if (!QuestCatalog.IsOnboardingComplete(k => HasFinished(a, k)))
            {
                if (QuestCatalog.IsOnboardingKey(quest.quest_global_key))
                {
                    if (QuestCatalog.GetNextOnboardingKeyToOffer(k => HasFinished(a, k), k => IsRunning(FindProgress(a, k))) != quest.quest_global_key)
                        return Loc(s, "quest.tutorial_first");
                }
                else if (!HasFinished(a, QuestCatalog.Keys.FirstStrike)) return Loc(s, "quest.first_strike_first");
            }
            if (RunningQuests(a).Count() >= QuestConstants.MAX_ACTIVE_QUESTS) return Loc(s, "quest.max_active", QuestConstants.MAX_ACTIVE_QUESTS);
            return null;
        }

        private static SkChestGain[] ToGains(IEnumerable<QuestRewardItemDef> items)
        {
            return items.Where(g => g != null && g.quantity > 0)
                .Select(g => new SkChestGain { Type = SkChestGain.TYPE_RESOURCE, Value = g.spriteId.ToString(CultureInfo.InvariantCulture), Quantity = g.quantity })
                .ToArray();
        }

        private void QuestError(ServerSession s, string message, string what)
        {
            s.Send(new STCModuleQuests_QuestError { message = message });
            Log(s.Username + " " + what + " refused: " + message);
        }

        // ---------------- accept (Q1, Q2) ----------------

        void On(ServerSession s, CTSModuleQuests_AcceptQuest p)
        {
            if (s.Account == null) return;
            AcceptQuest(s, FindQuest(p.questGlobalKey) ?? FindQuest(p.questUuid));
        }

        private void AcceptQuest(ServerSession s, RaQuests quest)
        {
            ServerAccount a = s.Account;
            string error = CheckCanAccept(s, quest);
            if (error != null)
            {
                QuestError(s, error, "quest " + (quest?.quest_global_key ?? "?"));
                return;
            }
            // The supplies go in the bag first, so the progress they count for goes out once, with them.
            SkChestGain[] grants = ToGains(QuestRuntime.ParseSettings(quest).start_grant_items);
            GrantItems(s, grants);
            a.QuestsProgress.RemoveAll(q => q.quest_global_key == quest.quest_global_key);
            a.QuestsProgress.Add(new GdbCharacterQuest
            {
                uuid = Guid.NewGuid().ToString("D"),
                playername = a.Username,
                quest_uuid = quest.uuid,
                quest_global_key = quest.quest_global_key,
                status = GdbCharacterQuest.STATUS_IN_PROGRESS,
            });
            Log(a.Username + " accepted quest " + quest.quest_global_key + (grants.Length > 0 ? " (+" + grants.Length + " supplies)" : ""));
            MoveMetObjectives(s);
            s.Send(new STCModuleQuests_UpdatePlayerQuestsProgress
            {
                QuestsProgress = a.QuestsProgress,
                startGrantGains = grants,
                startGrantQuestKey = grants.Length > 0 ? quest.quest_global_key : "",
            });
            ClaimSilentQuest(s);
        }

        // ---------------- objectives ----------------

        /// <summary>
        /// Advances the player's running quests whose current objective is of that type and target
        /// by count, then objectives already met, and sends the new progress when anything moved.
        /// </summary>
        public void ReportQuestEvent(ServerSession s, QuestObjectiveType type, string targetId, int count = 1)
        {
            ServerAccount a = s?.Account;
            if (a == null || a.IsGuest || count <= 0) return;
            bool moved = false;
            foreach (GdbCharacterQuest progress in RunningQuests(a))
            {
                QuestObjectiveDef objective = QuestRuntime.GetCurrentObjective(FindQuest(progress.quest_global_key), progress);
                if (objective == null || objective.type != type || !QuestTargetMatches(type, objective.targetId, targetId)) continue;
                progress.objective_counter += count;
                if (progress.objective_counter >= Math.Max(1, objective.requiredCount)) NextObjective(progress);
                Log(a.Username + " quest " + progress.quest_global_key + ": " + type + " " + targetId + " -> objective " + progress.objective_index + " (" + progress.objective_counter + ")");
                moved = true;
            }
            RefreshQuestProgress(s, moved);
        }

        private static void NextObjective(GdbCharacterQuest progress)
        {
            progress.objective_index++;
            progress.objective_counter = 0;
        }

        /// <summary>Does what the player did (eventTarget) count for an objective's target? An empty target takes anything.</summary>
        public static bool QuestTargetMatches(QuestObjectiveType type, string objectiveTarget, string eventTarget)
        {
            if (string.IsNullOrWhiteSpace(objectiveTarget)) return true;
            if (type == QuestObjectiveType.FertilizePlant || type == QuestObjectiveType.LockPlant)
            {
                if (!QuestRuntime.TryParseFertilizePlantTarget(objectiveTarget, out int item, out int seed, out bool locked)
                    || !QuestRuntime.TryParseFertilizePlantTarget(eventTarget, out int doneItem, out int doneSeed, out bool doneLocked))
                    return false;
                return (item < 0 || item == doneItem) && (seed < 0 || seed == doneSeed) && (!locked || doneLocked);
            }
            return string.Equals(objectiveTarget.Trim(), (eventTarget ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Objectives that are a state rather than an act: a level, being in a map, items in the bag.</summary>
        private bool IsObjectiveMet(ServerSession s, QuestObjectiveDef objective)
        {
            switch (objective.type)
            {
                case QuestObjectiveType.ReachLevel:
                    return int.TryParse(objective.targetId, out int level) && s.Account.Level >= level;
                case QuestObjectiveType.VisitMap:
                    return s.Room != null && string.Equals(s.Room.Trim(), (objective.targetId ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
                case QuestObjectiveType.CollectItem:
                    return int.TryParse(objective.targetId, out int sprite) && CountItems(s.Account, sprite) >= Math.Max(1, objective.requiredCount);
                default:
                    return false;
            }
        }

        /// <summary>Moves every running quest past the objectives already met; true when one moved.</summary>
        private bool MoveMetObjectives(ServerSession s)
        {
            bool moved = false;
            foreach (GdbCharacterQuest progress in RunningQuests(s.Account))
            {
                RaQuests quest = FindQuest(progress.quest_global_key);
                QuestObjectiveDef objective;
                while ((objective = QuestRuntime.GetCurrentObjective(quest, progress)) != null && IsObjectiveMet(s, objective))
                {
                    NextObjective(progress);
                    moved = true;
                }
            }
            return moved;
        }

        /// <summary>Claims a silent quest whose objectives are all done (its turn-in needs no NPC); true when one was.</summary>
        private bool ClaimSilentQuest(ServerSession s)
        {
            foreach (GdbCharacterQuest progress in RunningQuests(s.Account))
            {
                RaQuests quest = FindQuest(progress.quest_global_key);
                if (!QuestRuntime.IsSilentAutoClaim(quest) || !QuestRuntime.AreAllObjectivesComplete(quest, progress)) continue;
                CompleteQuest(s, quest, progress);
                return true;
            }
            return false;
        }

        /// <summary>After the player did something: objectives already met move on, a done silent quest is claimed, the progress is sent.</summary>
        private void RefreshQuestProgress(ServerSession s, bool moved = false)
        {
            moved |= MoveMetObjectives(s);
            if (!ClaimSilentQuest(s) && moved) SendQuestsProgress(s);
        }

        private void SendQuestsProgress(ServerSession s)
        {
            s.Send(new STCModuleQuests_UpdatePlayerQuestsProgress { QuestsProgress = s.Account.QuestsProgress, startGrantGains = new SkChestGain[0], startGrantQuestKey = "" });
        }

        [ServerHook(ServerHook.AfterJoinRoom)]
        void AdvanceQuestsAfterJoinRoom(ServerSession s, string previousRoom)
        {
            if (!s.IsGuest) RefreshQuestProgress(s);
        }

        private static readonly Dictionary<string, QuestObjectiveType> s_HudActions = new Dictionary<string, QuestObjectiveType>
        {
            { "move_left", QuestObjectiveType.MoveLeft },
            { "move_right", QuestObjectiveType.MoveRight },
            { "jump", QuestObjectiveType.MoveJump },
            { "select_target", QuestObjectiveType.SelectCombatTarget },
            { "attack", QuestObjectiveType.ActionBarAttack },
            { "sit", QuestObjectiveType.ActionBarSit },
        };

        void On(ServerSession s, CTSModuleQuests_CombatHudAction p)
        {
            if (s.Account != null && p.actionId != null && s_HudActions.TryGetValue(p.actionId, out QuestObjectiveType type))
                ReportQuestEvent(s, type, "");
        }

        void On(ServerSession s, CTSModuleQuests_MapObjectInteracted p)
        {
            if (s.Account != null && !string.IsNullOrEmpty(p.objectKey))
                ReportQuestEvent(s, QuestObjectiveType.VisitMapObject, p.objectKey);
        }

        // ---------------- NPC dialogue (Q2) ----------------

        void On(ServerSession s, CTSModuleQuests_DialogueChoice p)
        {
            ServerAccount a = s.Account;
            if (a == null) return;
            RaQuests quest = FindQuest(p.questGlobalKey) ?? FindQuest(p.questUuid);
            if (p.acceptQuest)
            {
                AcceptQuest(s, quest);
                return;
            }
            GdbCharacterQuest progress = quest != null ? FindProgress(a, quest.quest_global_key) : null;
            if (a.IsGuest || quest == null)
            {
                QuestError(s, Loc(s, a.IsGuest ? "quest.guest" : "quest.unknown"), "dialogue");
                return;
            }
            if (!IsRunning(progress))
            {
                if (p.finishQuest || p.talkObjective) QuestError(s, Loc(s, "quest.not_progress"), "quest " + quest.quest_global_key);
                return;
            }
            if (p.talkObjective) TalkToNpc(s, quest, progress, p.npcName);
            else if (p.finishQuest) TurnIn(s, quest, progress, p.npcName);
            else progress.quest_step_id = p.questStepId;
        }

        private void TalkToNpc(ServerSession s, RaQuests quest, GdbCharacterQuest progress, string npcName)
        {
            QuestObjectiveDef objective = QuestRuntime.GetCurrentObjective(quest, progress);
            if (objective == null || objective.type != QuestObjectiveType.TalkNpc)
                QuestError(s, Loc(s, "quest.not_talk"), "talk");
            else if (objective.npcName != npcName && objective.targetId != npcName)
                QuestError(s, Loc(s, "quest.wrong_npc"), "talk");
            else
                ReportQuestEvent(s, QuestObjectiveType.TalkNpc, objective.targetId);
        }

        /// <summary>
        /// Hands in at the NPC: collected items already in the bag count, deliveries for this NPC
        /// leave the bag; when every objective is done and this is the turn-in NPC, the quest is
        /// claimed.
        /// </summary>
        private void TurnIn(ServerSession s, RaQuests quest, GdbCharacterQuest progress, string npcName)
        {
            ServerAccount a = s.Account;
            QuestRuntimeSettings settings = QuestRuntime.ParseSettings(quest);
            int index = Math.Max(0, progress.objective_index);
            bool delivered = false;
            while (index < settings.objectives.Count)
            {
                QuestObjectiveDef o = settings.objectives[index];
                bool forThisNpc = o?.type == QuestObjectiveType.DeliverItem && ((string.IsNullOrEmpty(o.npcName) ? o.targetId : o.npcName) == npcName);
                if (o == null || (o.type != QuestObjectiveType.CollectItem && !forThisNpc)) break;
                if (!int.TryParse(o.targetId, out int sprite))
                {
                    QuestError(s, Loc(s, "quest.bad_item"), "turn-in " + quest.quest_global_key);
                    return;
                }
                int need = Math.Max(1, o.requiredCount);
                if (CountItems(a, sprite) < need)
                {
                    if (o.type == QuestObjectiveType.CollectItem) break;
                    QuestError(s, Loc(s, "quest.missing_items"), "delivery " + quest.quest_global_key);
                    return;
                }
                if (forThisNpc)
                {
                    TakeItems(s, sprite, need);
                    delivered = true;
                }
                index++;
            }
            bool moved = index != progress.objective_index;
            progress.objective_index = index;
            progress.objective_counter = moved ? 0 : progress.objective_counter;
            if (delivered) s.Send(new STCSyncInventory { ItemsInventory = a.ItemsInventory });

            if (!QuestRuntime.AreAllObjectivesComplete(quest, progress))
            {
                if (moved) SendQuestsProgress(s);
                else QuestError(s, Loc(s, "quest.objectives_incomplete"), "turn-in " + quest.quest_global_key);
                return;
            }
            if (!string.IsNullOrEmpty(settings.turn_in_npc) && settings.turn_in_npc != npcName)
            {
                if (moved) SendQuestsProgress(s);
                else QuestError(s, Loc(s, "quest.wrong_npc"), "turn-in " + quest.quest_global_key);
                return;
            }
            CompleteQuest(s, quest, progress);
        }

        /// <summary>Closes the quest and pays its rewards: XP and gold by QuestRuntime.ComputeRewards, and its bonus items.</summary>
        private void CompleteQuest(ServerSession s, RaQuests quest, GdbCharacterQuest progress)
        {
            ServerAccount a = s.Account;
            QuestRuntimeSettings settings = QuestRuntime.ParseSettings(quest);
            QuestRewardPreview reward = QuestRuntime.ComputeRewards(quest, a.Level);
            progress.status = GdbCharacterQuest.STATUS_FINISHED;
            progress.objective_index = settings.objectives.Count;
            progress.objective_counter = 0;
            progress.finished_at = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            int money = (int)Math.Floor(reward.money * SkillCatalog.MultFromPercentBonus(a.GetSkillBonusPercent(SkillCatalog.QuestGoldBonus)));
            a.Money += money;
            SkChestGain[] items = ToGains(settings.bonus_reward_items);
            GrantItems(s, items);
            int previousLevel = a.Level;
            int xp = AddXPPoints(a, reward.xp);
            s.Send(new STCModuleQuests_UpdatePlayerQuestFinished
            {
                QuestsProgress = a.QuestsProgress,
                xpAdded = xp,
                xpTotal = a.XP,
                moneyAdded = money,
                rewards = "+" + xp + " XP, +" + money + " gold",
                rewardGains = items,
                questGlobalKey = quest.quest_global_key,
            });
            Log(a.Username + " finished quest " + quest.quest_global_key + ": +" + xp + " XP, +" + money + " gold");
            if (a.Level > previousLevel) LevelUp(s, previousLevel);
        }
    }
}
