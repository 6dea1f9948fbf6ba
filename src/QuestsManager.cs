/*
 * Holds the client-side quest catalog and answers questions about it against the account's
 * progress list. It decides which quests are available, in progress or ready to hand in at an NPC,
 * and which padlock, fertilizer and harvest actions a current objective gates. SetQuests must run
 * first; while the catalog is null, most queries return false, null or empty lists. BuildDataItem
 * turns a quest and its progress entry into a tracker row with objective text, counters and a
 * related NPC or map object. FormatObjectiveWithLocationLinks wraps names in that text in
 * rich-text links, and TryHandleLocationLink answers clicks on them with chat messages.
 * NotifyProgressSynced keeps a snapshot of in-progress keys and counters between server syncs, so
 * that newly accepted quests and advanced objectives can be announced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class QuestsManager
{
    /// <summary>
    /// Shared catalog read by every query below. It stays null until SetQuests runs, and SetQuests
    /// never stores null.
    /// </summary>
    public static RaQuests[] quests;

    public const string DAILY_TITLE_COLOR = "#FFB84D";
    /// <summary>
    /// These prefixes are written into link ids by FormatObjectiveWithLocationLinks and stripped
    /// again by TryHandleLocationLink. Changing one side without the other means clicks on those
    /// links are no longer recognised.
    /// </summary>
    public const string NPC_LOC_LINK_PREFIX = "NpcLoc__";
    public const string MAP_OBJ_LINK_PREFIX = "MapObj__";

    /// <summary>
    /// False until the first NotifyProgressSynced call completes, and false again after
    /// ResetProgressTracking. While false, a sync only records a snapshot and announces nothing.
    /// </summary>
    private static bool _progressBaselineReady;

    internal static void SetQuests(RaQuests[] questsToSet)
    {
        // A null argument becomes an empty array, so later loops can run without null checks on
        // the array itself. The array is stored as given, and normalization then edits its quest
        // objects in place.
        quests = questsToSet ?? Array.Empty<RaQuests>();
        NormalizeLockPlantObjectives(quests);
    }

    /// <summary>
    /// Rewrites each LockPlant objective so that its targetId keeps only the seed gate. When
    /// QuestRuntime.TryParseLockPlantTarget reports seed gate 12, the target becomes "|seed:12".
    /// When no gate parses, or the gate is negative, the target becomes empty. Any padlock
    /// requirement in the old target is dropped either way, and the description is set to one fixed
    /// English text.
    /// </summary>
    private static void NormalizeLockPlantObjectives(RaQuests[] list)
    {
        if (list == null)
            return;
        for (int i = 0; i < list.Length; i++)
        {
            RaQuests quest = list[i];
            // Quests with no settings string have no objectives to normalize, but they still skip
            // the objective_en rewrite further down.
            if (quest == null || string.IsNullOrEmpty(quest.settings))
                continue;

            QuestRuntimeSettings settings = QuestRuntime.ParseSettings(quest);
            if (settings?.objectives == null || settings.objectives.Count == 0)
                continue;

            bool changed = false;
            for (int o = 0; o < settings.objectives.Count; o++)
            {
                QuestObjectiveDef objective = settings.objectives[o];
                if (objective == null || objective.type != QuestObjectiveType.LockPlant)
                    continue;

                string desiredTargetId = "";
                if (QuestRuntime.TryParseLockPlantTarget(objective.targetId, out _, out int seedGate) && seedGate >= 0)
                    desiredTargetId = "|seed:" + seedGate;

                const string desiredDescription = "Lock a growing plant with a padlock";
                // The objective is rewritten when its target differs from the desired one, when it
                // has no description, or when the English description differs. A second pass over
                // the same data therefore changes nothing.
                if (!string.Equals(objective.targetId ?? "", desiredTargetId, StringComparison.Ordinal)
                    || objective.description == null
                    || !string.Equals(objective.description.en, desiredDescription, StringComparison.Ordinal))
                {
                    objective.targetId = desiredTargetId;
                    // Replaces the whole description object with one built from the English text.
                    objective.description = new QuestLocalizedText(desiredDescription);
                    changed = true;
                }
            }

            // Settings are serialized back only when an objective changed, so untouched quests
            // keep their original settings string.
            if (changed)
                quest.settings = JsonConvert.SerializeObject(settings);

            // This text fix is separate from the objective loop. It applies only to the
            // protect_crop quest whose English objective contains "Iron", in any case. It writes
            // the same English sentence into both the en and fr fields. The new sentence does not
            // contain "Iron", so running this again leaves it unchanged.
            if (!string.IsNullOrEmpty(quest.objective_en)
                && quest.objective_en.IndexOf("Iron", StringComparison.OrdinalIgnoreCase) >= 0
                && string.Equals(quest.quest_global_key, "protect_crop", StringComparison.Ordinal))
            {
                quest.objective_en = "Plant a slow olive crop and protect any growing plant with a padlock.";
                quest.objective_fr = quest.objective_en;
            }
        }
    }


    /// <summary>
    /// Falls back to "en" when Engine.Main is not set yet, for example before the engine exists.
    /// </summary>
    public static string Lang =>
        Engine.Main != null ? Engine.Main.GetLanguageString() : "en";

    /// <summary>
    /// An empty id counts as done, so a quest with no required parent passes this check. Matching
    /// is exact, against finished entries only, by uuid, by global key, or by "quest_" plus the
    /// key. For example, "quest_first_strike" matches a finished entry whose key is first_strike.
    /// With no account or progress list, the result is false.
    /// </summary>
    public static bool HasPlayerDoneQuestUuid(string questUuid)
    {
        if (string.IsNullOrEmpty(questUuid)) return true;

        List<GdbCharacterQuest> questsProgress = Engine.GetAccount()?.GetQuestsProgress();
        if (questsProgress == null) return false;

        return questsProgress.Any(q =>
            q.status == GdbCharacterQuest.STATUS_FINISHED &&
            (q.quest_uuid == questUuid || q.quest_global_key == questUuid || "quest_" + q.quest_global_key == questUuid));
    }

    public static bool HasPlayerDoneQuestKey(string questKey)
    {
        // Tries the bare key and then the "quest_"-prefixed form. An empty key returns true from
        // the first call.
        return HasPlayerDoneQuestUuid(questKey) || HasPlayerDoneQuestUuid("quest_" + questKey);
    }

    // Guests treat the learn_to_move quest as finished for availability checks.
    private static bool GuestTreatsLearnToMoveFinished(string keyOrUuid)
    {
        // Only guest accounts get this treatment, and only for the two exact ordinal spellings of
        // the key.
        if (!GuestGate.IsGuest() || string.IsNullOrEmpty(keyOrUuid))
            return false;
        return string.Equals(keyOrUuid, "learn_to_move", StringComparison.Ordinal)
            || string.Equals(keyOrUuid, "quest_learn_to_move", StringComparison.Ordinal);
    }

    /// <summary>
    /// Finished-check used by the onboarding gating in IsAvailable, so that guests see
    /// learn_to_move as done there as well.
    /// </summary>
    private static bool IsFinishedForAvailability(string key)
    {
        return HasPlayerDoneQuestKey(key) || GuestTreatsLearnToMoveFinished(key);
    }

    public static GdbCharacterQuest GetProgress(string questKey)
    {
        // Returns the first progress entry with an exactly matching key. It returns null when
        // there is no account, no progress list or no match.
        return Engine.GetAccount()?.GetQuestsProgress()?.Find(q => q.quest_global_key == questKey);
    }

    /// <summary>
    /// Returns true if the player is actively working on the quest (mid-flow).
    /// False if the quest hasn't been started OR if it has been finished already.
    /// </summary>
    public static bool IsInProgress(string questKey)
    {
        // An entry with an empty status counts as in progress, the same as the explicit
        // in-progress status.
        GdbCharacterQuest progress = GetProgress(questKey);
        if (progress == null) return false;
        if (progress.status == GdbCharacterQuest.STATUS_FINISHED) return false;
        return progress.status == GdbCharacterQuest.STATUS_IN_PROGRESS
               || string.IsNullOrEmpty(progress.status);
    }

    /// <summary>
    /// True when an active quest objective explicitly requires placing a padlock on a planted seed.
    /// </summary>
    public static bool TryGetActiveLockPlantSeedGate(int padlockSpriteId, out int requiredSeedSpriteId)
    {
        // The out value is -1 on every false path. The method walks each in-progress entry, looks
        // up its quest, and checks only the current objective. The first LockPlant objective that
        // has a seed gate of 0 or more wins, provided its padlock requirement is negative (meaning
        // any padlock) or equals the given padlock. For example, with padlock 7, required padlock
        // -1 and seed gate 12, the method returns true with 12.
        requiredSeedSpriteId = -1;
        if (padlockSpriteId < 0 || quests == null)
            return false;

        List<GdbCharacterQuest> progressList = Engine.GetAccount()?.GetQuestsProgress();
        if (progressList == null)
            return false;

        for (int p = 0; p < progressList.Count; p++)
        {
            GdbCharacterQuest progress = progressList[p];
            if (progress == null || !IsInProgress(progress.quest_global_key))
                continue;

            RaQuests quest = quests.FirstOrDefault(q => q.quest_global_key == progress.quest_global_key);
            if (quest == null)
                continue;

            QuestObjectiveDef objective = QuestRuntime.GetCurrentObjective(quest, progress);
            if (objective == null || objective.type != QuestObjectiveType.LockPlant)
                continue;

            if (QuestRuntime.TryParseLockPlantTarget(objective.targetId, out int requiredPadlock, out int seedGate)
                && seedGate >= 0
                && (requiredPadlock < 0 || requiredPadlock == padlockSpriteId))
            {
                requiredSeedSpriteId = seedGate;
                return true;
            }
        }

        return false;
    }

    public static bool TryGetActiveFertilizeSeedGate(int fertilizerSpriteId, out int requiredSeedSpriteId)
    {
        // Same scan as the padlock gate, but for FertilizePlant objectives and
        // TryParseFertilizePlantTarget. The third parsed value is discarded. The first matching
        // in-progress quest decides the seed gate.
        requiredSeedSpriteId = -1;
        if (fertilizerSpriteId < 0 || quests == null)
            return false;

        List<GdbCharacterQuest> progressList = Engine.GetAccount()?.GetQuestsProgress();
        if (progressList == null)
            return false;

        for (int p = 0; p < progressList.Count; p++)
        {
            GdbCharacterQuest progress = progressList[p];
            if (progress == null || !IsInProgress(progress.quest_global_key))
                continue;

            RaQuests quest = quests.FirstOrDefault(q => q.quest_global_key == progress.quest_global_key);
            if (quest == null)
                continue;

            QuestObjectiveDef objective = QuestRuntime.GetCurrentObjective(quest, progress);
            if (objective == null || objective.type != QuestObjectiveType.FertilizePlant)
                continue;

            if (QuestRuntime.TryParseFertilizePlantTarget(objective.targetId, out int requiredFertilizer, out int seedGate, out _)
                && seedGate >= 0
                && (requiredFertilizer < 0 || requiredFertilizer == fertilizerSpriteId))
            {
                requiredSeedSpriteId = seedGate;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Blocks consuming the shared wooden padlock for optional rewards while Craft Padlocks
    /// still needs it to craft the iron padlock.
    /// </summary>
    public static bool TryShouldConservePadlock(int padlockSpriteId, out string message)
    {
        message = null;
        // Applies only to padlock sprite 240, and only while craft_padlocks is in progress.
        if (padlockSpriteId != 240 || quests == null)
            return false;

        if (!IsInProgress("craft_padlocks"))
            return false;

        GdbCharacterQuest progress = GetProgress("craft_padlocks");
        RaQuests quest = quests.FirstOrDefault(q => q.quest_global_key == "craft_padlocks");
        if (progress == null || quest == null)
            return false;

        // Looks for the first CraftItem objective whose target equals "241", ignoring case.
        // Conserving stays on while the player's objective index has not passed that step. For
        // example, if the craft step is at index 2, indexes 1 and 2 return true and index 3
        // returns false. If no such objective exists, nothing is blocked.
        QuestRuntimeSettings settings = QuestRuntime.ParseSettings(quest);
        if (settings.objectives == null)
            return false;

        int craftIronObjectiveIndex = -1;
        for (int i = 0; i < settings.objectives.Count; i++)
        {
            QuestObjectiveDef objective = settings.objectives[i];
            if (objective != null && objective.type == QuestObjectiveType.CraftItem
                && string.Equals(objective.targetId, 241.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                craftIronObjectiveIndex = i;
                break;
            }
        }

        if (craftIronObjectiveIndex < 0 || progress.objective_index > craftIronObjectiveIndex)
            return false;

        message = "Quest: keep your Wooden Padlock - you need it to craft the Iron Padlock.";
        return true;
    }

    /// <summary>
    /// Blocks harvesting a fertilizer plant until the matching quest fertilize objective is complete.
    /// </summary>
    public static bool TryGetActiveHarvestBlockForSeed(int seedSpriteId, out string message)
    {
        // Walks the in-progress quests. Harvesting is blocked when some current FertilizePlant
        // objective parses a seed value (the second out value) equal to the plant's seed sprite. A
        // negative parsed seed never blocks anything.
        message = null;
        if (seedSpriteId < 0 || quests == null)
            return false;

        List<GdbCharacterQuest> progressList = Engine.GetAccount()?.GetQuestsProgress();
        if (progressList == null)
            return false;

        for (int p = 0; p < progressList.Count; p++)
        {
            GdbCharacterQuest progress = progressList[p];
            if (progress == null || !IsInProgress(progress.quest_global_key))
                continue;

            RaQuests quest = quests.FirstOrDefault(q => q.quest_global_key == progress.quest_global_key);
            if (quest == null)
                continue;

            QuestObjectiveDef objective = QuestRuntime.GetCurrentObjective(quest, progress);
            if (objective == null || objective.type != QuestObjectiveType.FertilizePlant)
                continue;

            if (QuestRuntime.TryParseFertilizePlantTarget(objective.targetId, out _, out int current, out _)
                && current >= 0 && current == seedSpriteId)
            {
                message = "Quest: fertilize this plant first - don't harvest yet.";
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Number of in-progress quests (slot = 1 each). Excludes finished.
    /// </summary>
    public static int CountActiveQuests()
    {
        // Counts one slot per entry whose status is the in-progress constant, the literal
        // "IN_PROGRESS" or empty. Finished entries, by constant or by the literal "FINISHED", are
        // skipped. Any other status is not counted at all.
        List<GdbCharacterQuest> progressList = Engine.GetAccount()?.GetQuestsProgress();
        if (progressList == null)
            return 0;

        int slots = 0;
        for (int i = 0; i < progressList.Count; i++)
        {
            GdbCharacterQuest q = progressList[i];
            if (q == null || q.status == GdbCharacterQuest.STATUS_FINISHED || q.status == "FINISHED")
                continue;
            if (q.status == GdbCharacterQuest.STATUS_IN_PROGRESS || q.status == "IN_PROGRESS"
                || string.IsNullOrEmpty(q.status))
            {
                slots++;
            }
        }

        return slots;
    }

    public static bool AreActiveQuestSlotsFull()
    {
        // Full means the count is at or above the limit. A count that is already above it, for
        // example from server data, still reads as full.
        return CountActiveQuests() >= QuestConstants.MAX_ACTIVE_QUESTS;
    }

    public static string GetActiveQuestSlotsFullMessage()
    {
        return "Maximum " + QuestConstants.MAX_ACTIVE_QUESTS + " active quests. Finish one first.";
    }

    public static bool IsAvailable(RaQuests quest)
    {
        // Onboarding helpers receive this wrapper so that guest handling of learn_to_move also
        // applies inside the catalog's ordering checks.
        bool IsFinishedKey(string key) => IsFinishedForAvailability(key);

        // The checks run in order: no quest or account, already in progress, level too low, parent
        // not done, finished, and finally onboarding order. The first failing check decides the
        // result.
        if (quest == null)                    return false;
        if (Engine.GetAccount() == null)      return false;

        // Already in progress -> not "available".
        if (IsInProgress(quest.quest_global_key))  return false;

        // Check min level + parent quest.
        if (quest.min_player_level_required.HasValue
            && Engine.GetAccount().Level < quest.min_player_level_required.Value)
            return false;

        // A required parent quest must be finished. For guests, a learn_to_move requirement counts
        // as met.
        if (!string.IsNullOrEmpty(quest.quest_uuid_required)
            && !HasPlayerDoneQuestUuid(quest.quest_uuid_required)
            && !GuestTreatsLearnToMoveFinished(quest.quest_uuid_required))
            return false;

        // Daily quests can be re-accepted after finish.
        GdbCharacterQuest progress = GetProgress(quest.quest_global_key);
        // A finished quest returns here, before onboarding gating runs. A finished non-daily quest
        // is never available. A daily quest is available only when QuestRuntime allows it to be
        // accepted again.
        if (progress != null && ( progress.status == GdbCharacterQuest.STATUS_FINISHED || progress.status == "FINISHED"))
        {
            return QuestRuntime.IsDaily(quest) && QuestRuntime.CanReacceptDaily(quest, progress);
        }

        // Sequential gating: onboarding quests are offered one at a time in order.
        // Non-onboarding quests still require first_strike until onboarding is complete.
        if (!QuestCatalog.IsOnboardingComplete(IsFinishedKey))
        {
            string questKey = quest.quest_global_key;
            if (QuestCatalog.IsOnboardingKey(questKey))
            {
                // While onboarding is incomplete, each onboarding quest is available only if it is
                // the one key the catalog picks to offer next. Every non-onboarding quest waits
                // until first_strike is finished.
                string nextOffer = QuestCatalog.GetNextOnboardingKeyToOffer(IsFinishedKey, IsInProgress);
                if (string.IsNullOrEmpty(nextOffer) || !string.Equals(nextOffer, questKey, StringComparison.Ordinal))
                    return false;
            }
            else if (!IsFinishedKey("first_strike"))
                return false;
        }

        return true;
    }

    /// <summary>Available AND has a free quest slot.</summary>
    public static bool IsOfferableToAccept(RaQuests quest)
    {
        // Adds the slot limit on top of IsAvailable, so a quest can be available but not
        // acceptable while every slot is taken.
        return IsAvailable(quest) && !AreActiveQuestSlotsFull();
    }

    /// <summary>
    /// A row counts as started only when its status is exactly the in-progress constant, and such
    /// rows get status 1. An entry with an empty status counts as in progress for IsAvailable, so
    /// that quest is neither started nor available here and is left out.
    /// </summary>
    public static List<DataItemQuestsProgress> GetOnlyNewAvailableOrPendingQuests()
    {
        List<DataItemQuestsProgress> result = new();
        if (quests == null) return result;

        foreach (RaQuests q in quests)
        {
            GdbCharacterQuest progress = GetProgress(q.quest_global_key);
            bool started = progress != null && progress.status == GdbCharacterQuest.STATUS_IN_PROGRESS;
            bool available = IsAvailable(q);

            if (!started && !available) continue;
            result.Add(BuildDataItem(q, progress, started ? 1 : 0));
        }

        return SortQuestsForDisplay(result);
    }

    public static List<DataItemQuestsProgress> GetActiveTrackerQuests()
    {
        List<DataItemQuestsProgress> result = new();
        if (quests == null)
            return result;

        foreach (RaQuests q in quests)
        {
            GdbCharacterQuest progress = GetProgress(q.quest_global_key);
            // Unlike the list above, an empty status is kept as active here. The sorted result is
            // cut to the slot limit.
            if (progress == null || progress.status == GdbCharacterQuest.STATUS_FINISHED)
                continue;

            if (progress.status == GdbCharacterQuest.STATUS_IN_PROGRESS || string.IsNullOrEmpty(progress.status))
                result.Add(BuildDataItem(q, progress, 1));
        }

        return SortQuestsForDisplay(result).Take(QuestConstants.MAX_ACTIVE_QUESTS).ToList();
    }

    /// <summary>Non-daily first, then onboarding order, then alphabetical by title.</summary>
    public static List<DataItemQuestsProgress> SortQuestsForDisplay(List<DataItemQuestsProgress> list)
    {
        // Null gives a new empty list, and a list of zero or one items is returned as it is.
        // Otherwise a new list is built. Daily quests come after all non-daily ones, then
        // onboarding position (non-onboarding quests count as 1000), then title by default string
        // order. For example, a daily onboarding quest still sorts after every non-daily quest.
        if (list == null || list.Count <= 1)
            return list ?? new List<DataItemQuestsProgress>();

        return list
            .OrderBy(q => q.isDaily ? 1 : 0)
            .ThenBy(q =>
            {
                int onboarding = QuestCatalog.OnboardingIndex(q.questKey);
                return onboarding >= 0 ? onboarding : 1000;
            })
            .ThenBy(q => q.title ?? "")
            .ToList();
    }

    private static DataItemQuestsProgress BuildDataItem(RaQuests quest, GdbCharacterQuest progress, int status)
    {
        // The current objective chosen here drives the text, the counters and the related NPC and
        // map object on the row.
        QuestObjectiveDef objective = QuestRuntime.GetCurrentObjective(quest, progress);

        if (objective != null
            && objective.type == QuestObjectiveType.CollectItem
            && TryGetReadyDeliverNpc(quest, progress, out string readyDeliverNpc)
            && progress != null)
        {
            // When the current objective is a collect and the collect chain is already covered,
            // the row skips ahead past consecutive collects the inventory satisfies. For example,
            // with Collect A x5, Collect B x3, Deliver, objective index 0 and enough of both
            // items, the row shows Deliver. If the walk runs past the last objective, the row
            // becomes the turn-in state.
            QuestRuntimeSettings settingsCheck = QuestRuntime.ParseSettings(quest);
            // A negative stored index is treated as the first objective.
            int deliverIndexCheck = System.Math.Max(0, progress.objective_index);
            while (deliverIndexCheck < settingsCheck.objectives.Count)
            {
                QuestObjectiveDef o = settingsCheck.objectives[deliverIndexCheck];
                if (o == null)
                    break;
                if (o.type != QuestObjectiveType.CollectItem || !HasEnoughInventoryForObjective(o))
                    break;
                deliverIndexCheck++;
            }

            if (deliverIndexCheck < settingsCheck.objectives.Count)
                objective = settingsCheck.objectives[deliverIndexCheck];
            else
                objective = null;
        }

        // Falls back to the quest-level objective text when the objective has no description for
        // the current language.
        string objectiveText = objective?.description?.Get(Lang) ?? QuestRuntime.GetObjectiveText(quest, Lang);
        int current = progress?.objective_counter ?? 0;
        // These defaults apply to objective types that no branch below handles.
        int max = objective?.requiredCount ?? 1;

        // When ready to turn in, the player needs to go back to the NPC.
        if (objective == null || QuestRuntime.AreAllObjectivesComplete(quest, progress))
        {
            // Once every objective is done, silent auto-claim quests keep their normal objective
            // text at 1/1 rather than sending the player back to an NPC.
            if (QuestRuntime.IsSilentAutoClaim(quest))
            {
                objectiveText = QuestRuntime.GetObjectiveText(quest, Lang);
                current = 1;
                max = 1;
            }
            else
            {
                QuestRuntimeSettings rs = QuestRuntime.ParseSettings(quest);
                // The turn-in NPC falls back to the quest giver when the settings name none.
                objectiveText = "Return to " + (rs.turn_in_npc ?? quest.npc_name);
                current = 1;
                max = 1;
            }
        }
        else if (objective.type == QuestObjectiveType.TalkNpc)
        {
            // TalkNpc rows always read 0/1. The stored counter is ignored, because the objective
            // only ends when the server advances past it.
            max = 1;
            current = 0;
        }
        else if (objective.type == QuestObjectiveType.VisitMap || objective.type == QuestObjectiveType.VisitMapObject)
        {
            // requiredCount may be 0 - normalize so progress bar shows 0/1.
            max = System.Math.Max(1, objective.requiredCount);
            // Clamps the stored counter into the range from 0 to max, with max at least 1. For
            // example, requiredCount 0 with a stored counter of 3 shows 1/1.
            current = System.Math.Min(System.Math.Max(current, 0), max);
            // VisitMap: backfill from current map name.
            if (objective.type == QuestObjectiveType.VisitMap)
            {
                string currentRoom = Engine.GetAccount()?.roomName;
                if (!string.IsNullOrEmpty(currentRoom)
                    && string.Equals(currentRoom.Trim(), (objective.targetId ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    // Standing in the target room fills the bar even if the server counter has not
                    // caught up yet. The match ignores case and surrounding spaces.
                    current = max;
                }
            }
        }
        else if (objective.type == QuestObjectiveType.KillPet
            || objective.type == QuestObjectiveType.Harvest
            || objective.type == QuestObjectiveType.CraftItem
            || objective.type == QuestObjectiveType.PlantSeed
            || objective.type == QuestObjectiveType.FertilizePlant
            || objective.type == QuestObjectiveType.LockPlant
            || objective.type == QuestObjectiveType.ListMarketplaceItem
            || objective.type == QuestObjectiveType.SelectCombatTarget
            || objective.type == QuestObjectiveType.ActionBarAttack
            || objective.type == QuestObjectiveType.ActionBarSit
            || objective.type == QuestObjectiveType.MoveLeft
            || objective.type == QuestObjectiveType.MoveRight
            || objective.type == QuestObjectiveType.MoveJump
            || objective.type == QuestObjectiveType.SpendMoney)
        {
            max = System.Math.Max(1, objective.requiredCount);
            // Same clamp as for visit objectives: a negative counter shows as 0, and an
            // overflowing counter shows as max.
            current = System.Math.Min(System.Math.Max(current, 0), max);
        }
        else if (objective.type == QuestObjectiveType.ReachLevel
            && int.TryParse(objective.targetId, out int reachLevelTarget))
        {
            // The bar runs from the account level up to the target level. For example, level 4
            // with target 10 shows 4/10. Without an account the level reads as 1. A non-numeric
            // target falls back to the default counters.
            max = reachLevelTarget;
            current = System.Math.Min(Engine.GetAccount()?.Level ?? 1, reachLevelTarget);
        }
        else if ((objective.type == QuestObjectiveType.CollectItem || objective.type == QuestObjectiveType.DeliverItem)
            && int.TryParse(objective.targetId, out int spriteId))
        {
            max = objective.requiredCount;
            // Progress comes from the live inventory rather than the server counter. For example,
            // holding 130 of 100 required shows 100/100. A requiredCount of 0 is lifted to 1 in
            // the returned row.
            current = System.Math.Min(CountInventorySprite(spriteId), max);
        }

        // Both are resolved from the objective after any collect skip-ahead, so a satisfied
        // collect chain highlights the delivery NPC.
        string relatedNpcName = ResolveRelatedNpcName(quest, progress, objective);
        string relatedMapObjectKey = ResolveRelatedMapObjectKey(objective);

        return new DataItemQuestsProgress
        {
            questKey = quest.quest_global_key,
            questUuid = quest.uuid,
            title = FormatQuestTitleForUi(quest, QuestRuntime.GetTitle(quest, Lang)),
            objectiveText = objectiveText,
            relatedNpcName = relatedNpcName,
            relatedMapObjectKey = relatedMapObjectKey,
            objectiveCurrentCounter = current,
            objectiveMaxCounter = System.Math.Max(1, max),
            status = status,
            isDaily = QuestRuntime.IsDaily(quest),
            quest = quest
        };
    }

    public static string FormatQuestTitleForUi(RaQuests quest, string plainTitle)
    {
        // An empty title falls back to the quest key, then to "Quest".
        if (string.IsNullOrEmpty(plainTitle))
            plainTitle = quest?.quest_global_key ?? "Quest";
        // Daily quests get a "[Daily] " prefix inside a color tag, using TextMeshPro-style rich
        // text.
        if (quest != null && QuestRuntime.IsDaily(quest))
            return "<color=" + DAILY_TITLE_COLOR + ">[Daily] " + plainTitle + "</color>";
        return plainTitle;
    }

    public static List<RaQuests> GetNPCDiscussionCurrentQuestList(string npcName)
    {
        if (quests == null) return new List<RaQuests>();

        // Quests that the NPC starts, or that are still in progress and involve this NPC
        List<RaQuests> result = new();
        // A quest is listed when it mentions this NPC and is in progress, whichever involved NPC
        // it points at. An available quest is listed only when this NPC is the one who gives it.
        foreach (RaQuests q in quests)
        {
            if (!QuestRuntime.HasNpcInQuest(q, npcName))
                continue;
            if (!IsAvailable(q) && !IsInProgress(q.quest_global_key))
                continue;
            if (IsAvailable(q) && q.npc_name != npcName)
                continue;

            result.Add(q);
        }

        return result;
    }

    /// <summary>True when speaking to this NPC will advance or finish the active quest.</summary>
    public static bool CanFinishQuestAtNpc(RaQuests quest, string npcName)
    {
        // Only in-progress quests qualify. There are three routes, tried in order: all objectives
        // done with this NPC as turn-in, a current DeliverItem objective naming this NPC, or a
        // satisfied collect chain leading to this NPC.
        if (quest == null || string.IsNullOrEmpty(npcName) || !IsInProgress(quest.quest_global_key))
            return false;

        GdbCharacterQuest progress = GetProgress(quest.quest_global_key);
        if (progress == null)
            return false;

        QuestRuntimeSettings settings = QuestRuntime.ParseSettings(quest);
        // The turn-in and deliver comparisons are exact, while the ready-deliver comparison below
        // ignores case.
        if (QuestRuntime.AreAllObjectivesComplete(quest, progress) && settings.turn_in_npc == npcName)
            return true;

        QuestObjectiveDef objective = QuestRuntime.GetCurrentObjective(quest, progress);
        if (objective != null && objective.type == QuestObjectiveType.DeliverItem && objective.npcName == npcName)
            return true;

        if (TryGetReadyDeliverNpc(quest, progress, out string readyNpc)
            && string.Equals(readyNpc, npcName, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }

    public static int CountInventorySprite(int spriteId)
    {
        // Sums quantities over every inventory stack with this sprite, so split stacks count
        // together. Without an account or inventory the total is 0.
        int total = 0;
        List<GdbCharacterInventoryItem> items = Engine.GetAccount()?.ItemsInventory;
        if (items == null) return 0;

        for (int i = 0; i < items.Count; i++)
        {
            GdbCharacterInventoryItem item = items[i];
            if (item == null || item.sprite_id != spriteId) continue;
            total += item.quantity;
        }

        return total;
    }

    public static bool HasEnoughInventoryForObjective(QuestObjectiveDef objective)
    {
        // A non-numeric target never counts as enough. A requiredCount of 0 or less still needs at
        // least one item.
        if (objective == null || !int.TryParse(objective.targetId, out int spriteId))
            return false;
        return CountInventorySprite(spriteId) >= System.Math.Max(1, objective.requiredCount);
    }

    /// <summary>
    /// True when the current objective is deliver (or the next objective after collects that already have enough items).
    /// Avoids repeating the long "Collect 100 ... then deliver" text after harvest/reload.
    /// </summary>
    public static bool TryGetReadyDeliverNpc(RaQuests quest, GdbCharacterQuest progress, out string deliverNpc)
    {
        // Starting at the stored index, or at 0 if it is negative, the method steps over collect
        // objectives the inventory already covers. An unmet collect returns false at once. The
        // first DeliverItem found supplies the NPC, taken from npcName or else from targetId. Any
        // other type, or a null objective, returns false. If only satisfied collects remain, the
        // turn-in NPC or quest giver is returned instead.
        deliverNpc = null;
        if (quest == null || progress == null)
            return false;

        QuestRuntimeSettings settings = QuestRuntime.ParseSettings(quest);
        if (settings.objectives == null || settings.objectives.Count == 0)
            return false;

        int index = System.Math.Max(0, progress.objective_index);
        while (index < settings.objectives.Count)
        {
            QuestObjectiveDef o = settings.objectives[index];
            if (o == null)
                break;

            if (o.type == QuestObjectiveType.CollectItem)
            {
                if (!HasEnoughInventoryForObjective(o))
                    return false;
                index++;
                continue;
            }

            if (o.type != QuestObjectiveType.DeliverItem)
                break;

            deliverNpc = !string.IsNullOrEmpty(o.npcName) ? o.npcName : o.targetId;
            return !string.IsNullOrEmpty(deliverNpc);
        }

        if (index >= settings.objectives.Count)
        {
            deliverNpc = settings.turn_in_npc ?? quest.npc_name;
            return !string.IsNullOrEmpty(deliverNpc);
        }

        return false;
    }

    public static bool NpcHasQuestMarker(string npcName, out bool isNew)
    {
        isNew = false;
        if (quests == null || string.IsNullOrEmpty(npcName))
            return false;

        // The turn-in flag can come from any quest that involves this NPC, and so can the start
        // flag.
        bool start = false, turnIn = false;

        foreach (RaQuests q in quests)
        {
            // Custom multi-NPC routing: match any NPC mentioned in settings.
            if (!QuestRuntime.HasNpcInQuest(q, npcName))
                continue;

            if (IsInProgress(q.quest_global_key))
            {
                GdbCharacterQuest progress = GetProgress(q.quest_global_key);
                QuestObjectiveDef objective = QuestRuntime.GetCurrentObjective(q, progress);
                QuestRuntimeSettings rs = QuestRuntime.ParseSettings(q);

                // The current objective matches when this NPC is named by npcName or by targetId.
                // Any of the three tests is enough to set the turn-in flag.
                if ((objective != null && (objective.npcName == npcName || objective.targetId == npcName))
                    || (QuestRuntime.AreAllObjectivesComplete(q, progress) && rs.turn_in_npc == npcName)
                    || CanFinishQuestAtNpc(q, npcName))
                {
                    turnIn = true;
                }
            }

            if (IsAvailable(q))
            {
                string start_npc = q.npc_name;
                if (start_npc == npcName)
                    start = true;
            }
        }

        // A turn-in marker outranks a start marker, so isNew is true only when nothing can be
        // handed in here but a quest can be started.
        if (turnIn)
        {
            isNew = false;
            return true;
        }
        if (start)
        {
            isNew = true;
            return true;
        }

        return false;
    }

    /// <summary>NPC to highlight in UI for objectives like deliver or talk-to-NPC.</summary>
    public static string ResolveRelatedNpcName(RaQuests quest, GdbCharacterQuest progress, QuestObjectiveDef objective)
    {
        // When no objective remains or all objectives are done, the result is the turn-in NPC or
        // else the quest giver. Otherwise the order is: the objective's own npcName, the targetId
        // of talk and deliver objectives, the delivery NPC of a satisfied collect chain, and the
        // turn-in NPC for objective types with no NPC of their own. Anything else returns null.
        QuestRuntimeSettings rs = QuestRuntime.ParseSettings(quest);
        
        if (objective == null || QuestRuntime.AreAllObjectivesComplete(quest, progress))
            return rs.turn_in_npc ?? quest?.npc_name;

        if (!string.IsNullOrEmpty(objective.npcName))
            return objective.npcName;

        if (objective.type == QuestObjectiveType.TalkNpc
            || objective.type == QuestObjectiveType.DeliverItem)
        {
            return objective.targetId;
        }

        // Collect then Deliver: show the delivery NPC.
        if (objective.type == QuestObjectiveType.CollectItem
            && TryGetReadyDeliverNpc(quest, progress, out string readyNpc))
        {
            return readyNpc;
        }

        if (objective.type == QuestObjectiveType.SpendMoney
            || objective.type == QuestObjectiveType.ReachLevel
            || objective.type == QuestObjectiveType.VisitMapObject
            || objective.type == QuestObjectiveType.VisitMap
            || objective.type == QuestObjectiveType.ListMarketplaceItem)
        {
            return rs.turn_in_npc ?? quest?.npc_name;
        }

        return null;
    }

    /// <summary>Map special-object key for location links (HUD / quest log body text).</summary>
    public static string ResolveRelatedMapObjectKey(QuestObjectiveDef objective)
    {
        if (objective == null)
            return null;

        // A visit-object objective links straight to its target key, and a marketplace listing
        // links to the fixed "Marketplace" key.
        if (objective.type == QuestObjectiveType.VisitMapObject
            && !string.IsNullOrEmpty(objective.targetId))
        {
            return objective.targetId;
        }

        if (objective.type == QuestObjectiveType.ListMarketplaceItem)
            return "Marketplace";

        if (objective.type == QuestObjectiveType.CraftItem && int.TryParse(objective.targetId, out int craftSpriteId))
        {
            // For crafting, the resource item's crafting table type decides the key. When no table
            // type is set, a short fixed list of sprite ids maps to "AnvilTable" or "Furnace".
            // Other sprites get no map object.
            InventoryItemSetting craftSetting = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(
                "resource", craftSpriteId);
            if (craftSetting?.craftingTableType != null)
                return MapSpecialObjectCatalog.KeyFor(craftSetting.craftingTableType.Value);

            if (craftSpriteId == 45 || craftSpriteId == 44
                || craftSpriteId == 48 || craftSpriteId == 47)
            {
                return "AnvilTable";
            }

            if (craftSpriteId == 76)
                return "Furnace";
        }

        return null;
    }

    public static string FormatObjectiveWithLocationLinks(
        string objectiveText,
        string preferredNpcName = null,
        string preferredMapObjectKey = null)
    {
        if (string.IsNullOrEmpty(objectiveText))
            objectiveText = "";

        string text = objectiveText;
        // Candidate names are collected first, then linked. The preferred NPC comes first, then
        // every known NPC name, skipping exact duplicates. Map objects add their display names and
        // aliases, skipping duplicates regardless of case.
        List<(string alias, string linkId)> tokens = new List<(string alias, string linkId)>();

        if (!string.IsNullOrEmpty(preferredNpcName))
            tokens.Add((preferredNpcName, NPC_LOC_LINK_PREFIX + preferredNpcName));

        if (GameManager.npcs != null)
        {
            foreach (var npc in GameManager.npcs)
            {
                if (npc == null || string.IsNullOrEmpty(npc.name))
                    continue;
                if (tokens.Exists(t => t.alias == npc.name))
                    continue;
                tokens.Add((npc.name, NPC_LOC_LINK_PREFIX + npc.name));
            }
        }

        foreach (var entry in MapSpecialObjectCatalog.AllEntries())
        {
            // The local function captures the current entry so that each alias links to that
            // entry's key. It is only called after the null check below.
            void AddAlias(string alias)
            {
                if (string.IsNullOrEmpty(alias))
                    return;
                if (tokens.Exists(t => string.Equals(t.alias, alias, StringComparison.OrdinalIgnoreCase)))
                    return;
                tokens.Add((alias, MAP_OBJ_LINK_PREFIX + entry.key));
            }

            if (entry == null)
                continue;
            AddAlias(entry.displayName);
            if (entry.aliases != null)
            {
                foreach (string alias in entry.aliases)
                    AddAlias(alias);
            }
        }

        // Longer names are linked first, so a short name inside a longer one does not split it.
        // For example, with "Old Mill" and "Mill" in "Go to the Old Mill", only "Old Mill" is
        // linked, because the "Mill" match falls inside that link. List.Sort is not stable, so
        // names of equal length have no fixed order.
        tokens.Sort((a, b) => b.alias.Length.CompareTo(a.alias.Length));

        foreach (var (alias, linkId) in tokens)
        {
            // Only the first occurrence outside an existing link is wrapped, once per name.
            int index = IndexOfIgnoreCaseOutsideLinks(text, alias);
            if (index < 0)
                continue;

            // The replacement keeps the text's own casing for the matched name rather than the
            // alias spelling.
            string replacement = "<link=\"" + linkId + "\"><u><color=#7EC8E3>"
                + text.Substring(index, alias.Length)
                + "</color></u></link>";

            text = text.Substring(0, index) + replacement + text.Substring(index + alias.Length);
        }

        // The preferred map object is appended after a separator only when the text does not
        // already link to it and the object has a display name.
        if (!string.IsNullOrEmpty(preferredMapObjectKey))
        {
            string objName = MapSpecialObjectCatalog.GetDisplayName(preferredMapObjectKey);
            string objLink = MAP_OBJ_LINK_PREFIX + preferredMapObjectKey;
            if (!text.Contains(objLink) && !string.IsNullOrEmpty(objName))
            {
                text += " · <link=\"" + objLink + "\"><u><color=#7EC8E3>" + objName + "</color></u></link>";
            }
        }

        return text;
    }

    /// <summary>
    /// A match counts as inside a link when the nearest "&lt;link=" before it is later than the
    /// nearest "&lt;/link&gt;". In text without links both searches give -1, and since -1 is not
    /// less than -1, the first match is returned. A match inside a link moves the search past it
    /// and tries again.
    /// </summary>
    private static int IndexOfIgnoreCaseOutsideLinks(string text, string needle)
    {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(needle))
            return -1;

        int searchStart = 0;
        while (searchStart <= text.Length - needle.Length)
        {
            int index = text.IndexOf(needle, searchStart, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
                return -1;

            int lastOpen = text.LastIndexOf("<link=", index);
            int lastClose = text.LastIndexOf("</link>", index);
            if (lastOpen <= lastClose)
                return index;

            searchStart = index + needle.Length;
        }

        return -1;
    }

    public static void ShowNpcLocationInChat(string npcName)
    {
        if (string.IsNullOrEmpty(npcName))
            return;

        // Unknown NPCs get a chat line saying their location is unknown rather than a silent
        // failure.
        RaNPCS npc = GameManager.FindNpcByName(npcName);
        if (npc == null)
        {
            CanvasInterface.Instance?.AddCanalMessage("Location unknown for <b>" + npcName + "</b>.", EnumCanalMessageType.INFO_GAME);
            return;
        }

        // NPCs without a world name are placed in the "Map" world.
        string worldScene = CommonUtility.ConvertToRoomSceneName(
            string.IsNullOrEmpty(npc.world_name) ? "Map" : npc.world_name,
            npc.tile_x,
            npc.tile_y);

        string mapLabel = CommonUtility.ConvertToRoomNameNicelyFormatted(worldScene);
        CanvasInterface.Instance?.AddCanalMessage(
            "<b>" + npcName + "</b> is in <b>" + mapLabel + "</b>.",
            EnumCanalMessageType.INFO_GAME);
    }

    public static void ShowMapObjectNearestInChat(string objectKey)
    {
        if (string.IsNullOrEmpty(objectKey))
            return;

        string objectName = MapSpecialObjectCatalog.GetDisplayName(objectKey);
        // Without a usable player tile, for example inside a named interior, the nearest object is
        // measured from tile 0,0 instead. That message never says "(here)".
        if (!TryParsePlayerTile(out int playerTileX, out int playerTileY))
        {
            if (MapSpecialObjectCatalog.TryGetNearest(objectKey, 0, 0, out MapSpecialObjectCatalog.Location fallback, out _))
            {
                string fallbackScene = CommonUtility.ConvertToRoomSceneName(
                    fallback.worldName, fallback.tileX, fallback.tileY);
                CanvasInterface.Instance?.AddCanalMessage(
                    "Nearest <b>" + objectName + "</b>: <b>" + CommonUtility.ConvertToRoomNameNicelyFormatted(fallbackScene) + "</b>.",
                    EnumCanalMessageType.INFO_GAME);
            }
            else
            {
                CanvasInterface.Instance?.AddCanalMessage(
                    "Location unknown for <b>" + objectName + "</b>.", EnumCanalMessageType.INFO_GAME);
            }
            return;
        }

        if (!MapSpecialObjectCatalog.TryGetNearest(
                objectKey, playerTileX, playerTileY,
                out MapSpecialObjectCatalog.Location nearest, out int distance))
        {
            CanvasInterface.Instance?.AddCanalMessage(
                "Location unknown for <b>" + objectName + "</b>.", EnumCanalMessageType.INFO_GAME);
            return;
        }

        string worldScene = CommonUtility.ConvertToRoomSceneName(
            nearest.worldName, nearest.tileX, nearest.tileY);
        string mapLabel = CommonUtility.ConvertToRoomNameNicelyFormatted(worldScene);
        // A distance of 0 means the nearest object is on the player's own tile area, so the
        // message adds "(here)".
        string distanceSuffix = distance == 0 ? " (here)" : "";

        CanvasInterface.Instance?.AddCanalMessage(
            "Nearest <b>" + objectName + "</b>: <b>" + mapLabel + "</b>" + distanceSuffix + ".",
            EnumCanalMessageType.INFO_GAME);
    }

    /// <summary>
    /// Resolves the current overworld tile for relative distances; ignores building/named interiors.
    /// </summary>
    public static bool TryParsePlayerTile(out int tileX, out int tileY)
    {
        // The out values are 0 on every false path. No room name, or a named interior, gives
        // false, so interiors never supply tiles for distances.
        tileX = 0;
        tileY = 0;

        string roomName = Engine.GetAccount()?.roomName;
        if (string.IsNullOrEmpty(roomName))
            return false;

        RoomNameInfoData roomInfo = new RoomNameInfoData(roomName);
        if (roomInfo.IsNamedInterior)
            return false;

        tileX = roomInfo.tileX;
        tileY = roomInfo.tileY;
        return true;
    }

    public static bool TryHandleLocationLink(string linkId)
    {
        if (string.IsNullOrEmpty(linkId))
            return false;

        // GPS follow links get the first chance at every id, before the NPC and map-object
        // prefixes are checked.
        if (QuestGpsFollow.TryHandleFollowLink(linkId))
            return true;

        if (linkId.StartsWith(NPC_LOC_LINK_PREFIX))
        {
            ShowNpcLocationInChat(linkId.Substring(NPC_LOC_LINK_PREFIX.Length));
            return true;
        }

        if (linkId.StartsWith(MAP_OBJ_LINK_PREFIX))
        {
            ShowMapObjectNearestInChat(linkId.Substring(MAP_OBJ_LINK_PREFIX.Length));
            return true;
        }

        return false;
    }

    public static RaQuests GetQuestByKey(string key)
    {
        RaQuests[] list = quests;
        if (list == null)
            return null;
        // Returns the first quest with an exactly matching key, or null when the catalog is unset
        // or has no match.
        return list.FirstOrDefault(q => q.quest_global_key == key);
    }

    public static QuestState GetQuestState(string questKey, string npcName)
    {
        RaQuests quest = GetQuestByKey(questKey);
        GdbCharacterQuest progress = GetProgress(questKey);
        // Without a progress entry, the step id defaults to 1.
        return new QuestState
        {
            globalQuestKey = questKey,
            playerQuestStepId = progress != null ? progress.quest_step_id : 1,
            quest = quest,
        };
    }

    /// <summary>
    /// Returns the quest key of the next offerable onboarding tutorial quest, or
    /// null when the onboarding slice is finished (or none are available).
    /// </summary>
    public static string TryGetNextAvailableOnboardingQuestKey()
    {
        // This check does not include the guest learn_to_move rule, but guests already return null
        // just below.
        bool IsFinishedKey(string key) => HasPlayerDoneQuestKey(key);

        if (GuestGate.IsGuest())
            return null;

        // A finished first_strike ends onboarding offers here. Otherwise the catalog's next key is
        // returned only if that quest exists and IsAvailable agrees.
        if (IsFinishedKey("first_strike"))
            return null;

        string nextKey = QuestCatalog.GetNextOnboardingKeyToOffer(IsFinishedKey, IsInProgress);

        if (string.IsNullOrEmpty(nextKey))
            return null;

        RaQuests quest = GetQuestByKey(nextKey);
        return quest != null && IsAvailable(quest) ? nextKey : null;
    }

    public static void RefreshQuestUi()
    {
        // Both GPS target caches are cleared first. Then the tracker refreshes, the quest panel
        // refreshes only if it is shown, and every NPC refreshes its quest info.
        QuestGpsTargetResolver.InvalidateCache();
        QuestUiGpsTargetResolver.InvalidateCache();
        PanelQuestTracker.Instance?.Refresh();
        if (PanelQuests.Instance != null && !PanelQuests.Instance.IsHidden())
            PanelQuests.Instance.Refresh();

        foreach (CharacterContainer npc in CharacterContainer.FindAllNPCS())
            npc.RefreshQuestInfoIfNPC();
    }

    // ---------------------------------------------------------------
    // In-chat notifications & celebration sound/visuals
    //
    // We track which quests the player is mid-flow on across server syncs so
    // we can detect "newly accepted" / "objective advanced" transitions
    // client-side.
    // ---------------------------------------------------------------

    private static readonly HashSet<string> _trackedInProgressKeys = new();
    /// <summary>
    /// Paired with the key set above. For each tracked quest, x holds objective_index and y holds
    /// objective_counter, as seen at the last sync.
    /// </summary>
    private static readonly Dictionary<string, Vector2Int> _trackedCounters = new();

    /// <summary>
    /// Compares the latest server payload of quest progress against the
    /// previous client snapshot. Fires "accepted" / "updated" feedback when
    /// something notable changed.
    /// </summary>
    public static void NotifyProgressSynced(List<GdbCharacterQuest> progressList)
    {
        // Collects the in-progress keys from this payload, counting an empty status as in
        // progress. If the same key appears twice, the later entry's counters win.
        HashSet<string> seenInProgressKeys = new();
        Dictionary<string, Vector2Int> seenCounters = new();

        if (progressList != null)
        {
            foreach (GdbCharacterQuest entry in progressList)
            {
                if (entry == null || string.IsNullOrEmpty(entry.quest_global_key))
                    continue;
                if (entry.status == GdbCharacterQuest.STATUS_FINISHED)
                    continue;
                if (entry.status == GdbCharacterQuest.STATUS_IN_PROGRESS || string.IsNullOrEmpty(entry.status))
                {
                    seenInProgressKeys.Add(entry.quest_global_key);
                    seenCounters[entry.quest_global_key] = new Vector2Int(entry.objective_index, entry.objective_counter);
                }
            }
        }

        // Skip the very first sync (initial fetch) to avoid spurious "accepted" notifications.
        if (_progressBaselineReady)
        {
            // A key missing from the last snapshot is announced as accepted, and its counters are
            // not compared. A known key whose index or counter changed gets an "Updated" line. For
            // example, (1,3) becoming (1,4) is announced. Keys that disappeared are not announced
            // here.
            foreach (string newKey in seenInProgressKeys)
            {
                if (!_trackedInProgressKeys.Contains(newKey))
                {
                    // Accepting meet_lumin resets GPS follow to its automatic target.
                    if (string.Equals(newKey, "meet_lumin", StringComparison.Ordinal))
                        QuestGpsFollow.ClearToAutoFirst();
                    PlayQuestAcceptedFeedback(newKey);
                    continue;
                }

                if (_trackedCounters.TryGetValue(newKey, out Vector2Int previous)
                    && seenCounters.TryGetValue(newKey, out Vector2Int current))
                {
                    if (current.x != previous.x || current.y != previous.y)
                        NotifyQuestCounterUpdated(newKey);
                }
            }
        }

        // The snapshot is replaced as a whole. After the first call the baseline flag stays true
        // until ResetProgressTracking.
        _trackedInProgressKeys.Clear();
        _trackedCounters.Clear();
        foreach (string key in seenInProgressKeys)
        {
            _trackedInProgressKeys.Add(key);
            if (seenCounters.TryGetValue(key, out Vector2Int counter))
                _trackedCounters[key] = counter;
        }

        _progressBaselineReady = true;
    }

    public static void ResetProgressTracking()
    {
        // Clearing the flag makes the next sync a silent baseline again, so quests already in
        // progress are not announced as newly accepted.
        _trackedInProgressKeys.Clear();
        _trackedCounters.Clear();
        _progressBaselineReady = false;
    }

    public static void NotifyQuestCounterUpdated(string questKey)
    {
        // The message uses the localized title, else the key, else "Quest".
        string title = ResolveTitle(questKey) ?? questKey ?? "Quest";

        CanvasInterface.Instance?.AddCanalMessage(
            "Quest <b>" + title + "</b> Updated",
            EnumCanalMessageType.INFO_GAME);
    }

    public static void PlayQuestAcceptedFeedback(string questKey = null)
    {
        string title = ResolveTitle(questKey);
        // The banner shows at once. The title popup follows after a short delay, and only when a
        // title resolves.
        SpawnFloatingAbovePlayer("QUEST ACCEPTED!", new Color(0.45f, 0.95f, 1f), 1.55f);
        if (!string.IsNullOrEmpty(title))
            Engine.Main?.StartCoroutine(IEDelayedQuestPopup(title, new Color(1f, 1f, 0.55f), 1.35f, 0.22f));

        // Plays the quest-accept effect, with the crafting-success effect as the fallback.
        AudioManager.Instance?.PlaySfxOrFallback(EnumSfx.QUEST_ACCEPT, EnumSfx.CRAFT_SUCCESS, true);

        CanvasInterface.Instance?.AddCanalMessage(
            string.IsNullOrEmpty(title) ? "Quest accepted!" : "Quest accepted: " + title,
            EnumCanalMessageType.INFO_GAME);
    }

    public static void PlayQuestCompletedFeedback(string questKey = null, int xpAdded = 0)
    {
        string title = ResolveTitle(questKey);
        // The title popup and the XP popup use increasing delays so that they appear one after
        // another above the player.
        SpawnFloatingAbovePlayer("QUEST COMPLETE!", new Color(1f, 0.85f, 0.2f), 1.85f);
        if (!string.IsNullOrEmpty(title))
            Engine.Main?.StartCoroutine(IEDelayedQuestPopup(title, new Color(0.6f, 1f, 0.55f), 1.4f, 0.2f));

        if (xpAdded > 0)
            Engine.Main?.StartCoroutine(IEDelayedQuestPopup(
                "+" + xpAdded + " XP", new Color(0.55f, 0.85f, 1f), 1.5f, 0.4f));

        // Plays the quest-complete effect, with the level-up effect as the fallback.
        AudioManager.Instance?.PlaySfxOrFallback(EnumSfx.QUEST_COMPLETE, EnumSfx.LEVEL_UP, true);

        // The chat line has four forms, depending on whether a title resolved and whether any XP
        // was added.
        CanvasInterface.Instance?.AddCanalMessage(
            string.IsNullOrEmpty(title)
                ? (xpAdded > 0 ? "Quest complete! +" + xpAdded + " XP" : "Quest complete!")
                : "Quest complete: " + title + (xpAdded > 0 ? " (+" + xpAdded + " XP)" : ""),
            EnumCanalMessageType.INFO_GAME);

        // Drop the just-finished quest from the snapshot so the next sync
        // doesn't announce it again.
        if (questKey != null)
            _trackedInProgressKeys.Remove(questKey);
    }

    private static string ResolveTitle(string questKey)
    {
        // An empty key gives no title. A key missing from the catalog is shown as itself.
        if (string.IsNullOrEmpty(questKey))
            return null;
        RaQuests quest = GetQuestByKey(questKey);
        return quest == null ? questKey : QuestRuntime.GetTitle(quest, Lang);
    }

    private static void SpawnFloatingAbovePlayer(string text, Color color, float scale)
    {
        CharacterContainer mine = CharacterContainer.Mine;
        // Nothing is spawned without the local character or the damage-popup prefab.
        if (mine == null || RessourcesManager.Main?.UICanvasHPDamage == null)
            return;

        GameObject prefab = RessourcesManager.Main.UICanvasHPDamage;
        // Each call creates a new popup instance placed at the player's current position.
        GameObject go = UnityEngine.Object.Instantiate(prefab);
        UICanvasHPDamage ui = go.GetComponentInChildren<UICanvasHPDamage>();
        ui?.SetupQuestFeedback(mine.transform.position, text, color, scale, 1.15f);
    }

    private static IEnumerator IEDelayedQuestPopup(string text, Color color, float scale, float delay)
    {
        // Runs as a coroutine on Engine.Main, so it stops being driven if that object goes away.
        yield return new WaitForSeconds(delay);
        SpawnFloatingAbovePlayer(text, color, scale);
    }

    /// <summary>
    /// Tell the server the player performed a bottom-HUD combat action so active
    /// ActionBar* / Select* / Move* quest objectives can advance. No-op when the
    /// player has nothing relevant running, to keep spam off the wire.
    /// </summary>
    public static void ReportCombatHudAction(string actionId)
    {
        // Action ids are matched ignoring case, and unknown ids are dropped. A message is sent
        // only when some in-progress quest's current objective has the matching type.
        if (string.IsNullOrEmpty(actionId) || Engine.Main == null || quests == null)
            return;

        QuestObjectiveType expected;
        if (string.Equals(actionId, "select_target", StringComparison.OrdinalIgnoreCase))
            expected = QuestObjectiveType.SelectCombatTarget;
        else if (string.Equals(actionId, "attack", StringComparison.OrdinalIgnoreCase))
            expected = QuestObjectiveType.ActionBarAttack;
        else if (string.Equals(actionId, "sit", StringComparison.OrdinalIgnoreCase))
            expected = QuestObjectiveType.ActionBarSit;
        else if (string.Equals(actionId, "move_left", StringComparison.OrdinalIgnoreCase))
            expected = QuestObjectiveType.MoveLeft;
        else if (string.Equals(actionId, "move_right", StringComparison.OrdinalIgnoreCase))
            expected = QuestObjectiveType.MoveRight;
        else if (string.Equals(actionId, "jump", StringComparison.OrdinalIgnoreCase))
            expected = QuestObjectiveType.MoveJump;
        else
            return;

        if (!HasActiveObjectiveOfType(expected))
            return;

        Engine.Main.SendClass(new CTSModuleQuests_CombatHudAction { actionId = actionId });
    }

    /// <summary>True when at least one in-progress quest currently requires the given objective type.</summary>
    public static bool HasActiveObjectiveOfType(QuestObjectiveType type)
    {
        // Only the current objective of each in-progress quest is checked. Quests that have no
        // entry in the catalog are skipped.
        if (quests == null)
            return false;

        List<GdbCharacterQuest> progressList = Engine.GetAccount()?.GetQuestsProgress();
        if (progressList == null)
            return false;

        for (int q = 0; q < progressList.Count; q++)
        {
            GdbCharacterQuest progress = progressList[q];
            if (progress == null || !IsInProgress(progress.quest_global_key))
                continue;

            RaQuests quest = quests.FirstOrDefault(qq => qq.quest_global_key == progress.quest_global_key);
            if (quest == null)
                continue;

            QuestObjectiveDef objective = QuestRuntime.GetCurrentObjective(quest, progress);
            if (objective != null && objective.type == type)
                return true;
        }

        return false;
    }

}
