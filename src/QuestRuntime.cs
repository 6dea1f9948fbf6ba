/*
 * Rules read from a quest definition (RaQuests) and the player's progress in it (GdbCharacterQuest):
 * settings parsing, current objective and completion, daily cooldown, localized texts, NPC
 * involvement, dialogue steps, reward preview and the packed plant-objective targets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

public static class QuestRuntime
{
    private const string DB_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
    private const string DAILY_REPEATABLE_PREFIX = "daily_";
    private const string SEED_PART_PREFIX = "seed:";
    private const string LOCKED_PART = "locked";

    /// <summary>
    /// Parses quest.settings on every call (QuestsManager rewrites that text), so callers may change
    /// the returned object freely. Never null: a null quest or bad JSON gives default settings, and
    /// the lists are never null.
    /// </summary>
    public static QuestRuntimeSettings ParseSettings(RaQuests quest)
    {
        QuestRuntimeSettings settings = null;
        if (quest != null && !string.IsNullOrWhiteSpace(quest.settings))
        {
            try
            {
                settings = JsonConvert.DeserializeObject<QuestRuntimeSettings>(quest.settings);
            }
            catch (JsonException)
            {
                settings = null;
            }
        }

        if (settings == null)
            settings = new QuestRuntimeSettings();
        if (settings.objectives == null)
            settings.objectives = new List<QuestObjectiveDef>();
        if (settings.discussion == null)
            settings.discussion = new List<QuestDialogueStepDef>();
        if (settings.bonus_reward_items == null)
            settings.bonus_reward_items = new List<QuestRewardItemDef>();
        if (settings.start_grant_items == null)
            settings.start_grant_items = new List<QuestRewardItemDef>();
        return settings;
    }

    /// <summary>
    /// The objective the player works on: objectives[objective_index], or null once every objective
    /// is done. Without a running progress (never started, or finished and offered again) it is the
    /// first objective.
    /// </summary>
    public static QuestObjectiveDef GetCurrentObjective(RaQuests quest, GdbCharacterQuest progress)
    {
        List<QuestObjectiveDef> objectives = ParseSettings(quest).objectives;
        int index = IsRunning(progress) ? Math.Max(0, progress.objective_index) : 0;
        return index < objectives.Count ? objectives[index] : null;
    }

    /// <summary>
    /// True when the quest is running and its objective index has passed the last objective, so it
    /// only waits for the turn-in. False without progress and for a finished quest.
    /// </summary>
    public static bool AreAllObjectivesComplete(RaQuests quest, GdbCharacterQuest progress)
    {
        if (!IsRunning(progress))
            return false;
        return progress.objective_index >= ParseSettings(quest).objectives.Count;
    }

    /// <summary>Daily when the settings say so, the chapter is "daily" or the repeat setting is "daily_…".</summary>
    public static bool IsDaily(RaQuests quest)
    {
        if (quest == null)
            return false;
        if (string.Equals(quest.quest_chapter, QuestConstants.CHAPTER_DAILY, StringComparison.OrdinalIgnoreCase))
            return true;
        if (!string.IsNullOrEmpty(quest.repeatable_setting)
            && quest.repeatable_setting.StartsWith(DAILY_REPEATABLE_PREFIX, StringComparison.OrdinalIgnoreCase))
            return true;
        return ParseSettings(quest).is_daily;
    }

    /// <summary>
    /// Cooldown from the settings, else from repeatable_setting ("daily_21600s"), else
    /// QuestConstants.DAILY_COOLDOWN_SECONDS.
    /// </summary>
    public static int GetCooldownSeconds(RaQuests quest)
    {
        if (quest == null)
            return QuestConstants.DAILY_COOLDOWN_SECONDS;

        int fromSettings = ParseSettings(quest).cooldown_seconds;
        if (fromSettings > 0)
            return fromSettings;

        string repeat = quest.repeatable_setting;
        if (!string.IsNullOrEmpty(repeat)
            && repeat.StartsWith(DAILY_REPEATABLE_PREFIX, StringComparison.OrdinalIgnoreCase))
        {
            string number = repeat.Substring(DAILY_REPEATABLE_PREFIX.Length).TrimEnd('s', 'S');
            if (int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out int fromRepeat) && fromRepeat > 0)
                return fromRepeat;
        }

        return QuestConstants.DAILY_COOLDOWN_SECONDS;
    }

    /// <summary>
    /// A daily can be taken again when it was never taken, or when it is finished and its finished_at
    /// (UTC, "yyyy-MM-dd HH:mm:ss") plus the cooldown is at or before the server time. A finished
    /// daily with no readable finished_at is allowed; one still in progress is not.
    /// </summary>
    public static bool CanReacceptDaily(RaQuests quest, GdbCharacterQuest progress)
    {
        if (!IsDaily(quest))
            return false;
        if (progress == null)
            return true;
        if (!IsFinished(progress))
            return false;
        if (!TryParseDbDateUtc(progress.finished_at, out DateTime finishedUtc))
            return true;

        DateTime nowUtc = ToUtc(TimeServer.GetTimeServerNow());
        return finishedUtc.AddSeconds(GetCooldownSeconds(quest)) <= nowUtc;
    }

    /// <summary>Title in the language ("fr" or else English); the quest key when there is none.</summary>
    public static string GetTitle(RaQuests quest, string lang)
    {
        if (quest == null)
            return "";
        QuestRuntimeSettings settings = ParseSettings(quest);
        string title = new QuestLocalizedText(settings.title_en, settings.title_fr).Get(lang);
        return string.IsNullOrEmpty(title) ? (quest.quest_global_key ?? "") : title;
    }

    /// <summary>The quest summary (objective_en / objective_fr) in the language.</summary>
    public static string GetObjectiveText(RaQuests quest, string lang)
    {
        if (quest == null)
            return "";
        return new QuestLocalizedText(quest.objective_en, quest.objective_fr).Get(lang);
    }

    public static bool IsSilentAutoClaim(RaQuests quest)
    {
        return quest != null && ParseSettings(quest).silent_auto_claim;
    }

    /// <summary>
    /// True when the NPC starts the quest, takes its turn-in, is named by an objective (npcName or
    /// targetId) or speaks a dialogue step. Names compare exactly.
    /// </summary>
    public static bool HasNpcInQuest(RaQuests quest, string npcName)
    {
        if (quest == null || string.IsNullOrEmpty(npcName))
            return false;
        if (quest.npc_name == npcName)
            return true;

        QuestRuntimeSettings settings = ParseSettings(quest);
        if (settings.turn_in_npc == npcName)
            return true;

        foreach (QuestObjectiveDef objective in settings.objectives)
        {
            if (objective != null && (objective.npcName == npcName || objective.targetId == npcName))
                return true;
        }

        foreach (QuestDialogueStepDef step in settings.discussion)
        {
            if (step != null && step.npcName == npcName)
                return true;
        }

        return false;
    }

    /// <summary>The dialogue step with this id, or null.</summary>
    public static QuestDialogueStepDef GetDialogueStep(RaQuests quest, int stepId)
    {
        foreach (QuestDialogueStepDef step in ParseSettings(quest).discussion)
        {
            if (step != null && step.stepId == stepId)
                return step;
        }
        return null;
    }

    /// <summary>The first dialogue step with an option that accepts the quest, or null.</summary>
    public static QuestDialogueStepDef GetIntroStep(RaQuests quest)
    {
        return FindStepWithOption(quest, option => option.acceptQuest);
    }

    /// <summary>The first dialogue step with an option that finishes the quest, or null.</summary>
    public static QuestDialogueStepDef GetOutroStep(RaQuests quest)
    {
        return FindStepWithOption(quest, option => option.finishQuest);
    }

    /// <summary>
    /// XP and gold for turning the quest in, from its difficulty (1..5) and estimated minutes:
    /// xp = (20·difficulty + 5·minutes) × (1 + 0.25·(level − 1)), level clamped to
    /// 1..CommonSettings.MAX_LEVEL_PLAYER and the result rounded down;
    /// money = 5·difficulty + 2·minutes. Never null.
    /// </summary>
    public static QuestRewardPreview ComputeRewards(RaQuests quest, int playerLevel)
    {
        QuestRuntimeSettings settings = ParseSettings(quest);
        int difficulty = Math.Max(1, Math.Min(5, settings.difficulty));
        int minutes = Math.Max(1, settings.estimated_minutes);
        int level = Math.Max(1, Math.Min(CommonSettings.MAX_LEVEL_PLAYER, playerLevel));

        int baseXp = 20 * difficulty + 5 * minutes;
        return new QuestRewardPreview
        {
            xp = baseXp * (3 + level) / 4,
            money = 5 * difficulty + 2 * minutes
        };
    }

    /// <summary>
    /// Reads a LockPlant target "&lt;padlock&gt;|seed:&lt;n&gt;". A missing part gives -1 (any).
    /// False for an empty target or a part that is not a number.
    /// </summary>
    public static bool TryParseLockPlantTarget(string targetId, out int padlockSpriteId, out int seedSpriteId)
    {
        return TryParsePackedPlantTarget(targetId, out padlockSpriteId, out seedSpriteId, out _);
    }

    /// <summary>
    /// Reads a FertilizePlant target "&lt;fertilizer&gt;|locked|seed:&lt;n&gt;"; "locked" asks for
    /// the player's own padlocked plant. A missing part gives -1 (any) or false for the flag.
    /// False for an empty target or a part that is not a number.
    /// </summary>
    public static bool TryParseFertilizePlantTarget(string targetId, out int fertilizerSpriteId, out int seedSpriteId, out bool requireLocked)
    {
        return TryParsePackedPlantTarget(targetId, out fertilizerSpriteId, out seedSpriteId, out requireLocked);
    }

    private static bool TryParsePackedPlantTarget(string targetId, out int itemSpriteId, out int seedSpriteId, out bool requireLocked)
    {
        itemSpriteId = -1;
        seedSpriteId = -1;
        requireLocked = false;
        if (string.IsNullOrWhiteSpace(targetId))
            return false;

        string[] parts = targetId.Split('|');
        string itemPart = parts[0].Trim();
        if (itemPart.Length > 0 && !TryParseInt(itemPart, out itemSpriteId))
        {
            itemSpriteId = -1;
            return false;
        }

        for (int i = 1; i < parts.Length; i++)
        {
            string part = parts[i].Trim();
            if (string.Equals(part, LOCKED_PART, StringComparison.OrdinalIgnoreCase))
            {
                requireLocked = true;
            }
            else if (part.StartsWith(SEED_PART_PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                if (!TryParseInt(part.Substring(SEED_PART_PREFIX.Length).Trim(), out seedSpriteId))
                {
                    seedSpriteId = -1;
                    return false;
                }
            }
        }

        return true;
    }

    private static QuestDialogueStepDef FindStepWithOption(RaQuests quest, Predicate<QuestDialogueOptionDef> match)
    {
        foreach (QuestDialogueStepDef step in ParseSettings(quest).discussion)
        {
            if (step?.options == null)
                continue;
            foreach (QuestDialogueOptionDef option in step.options)
            {
                if (option != null && match(option))
                    return step;
            }
        }
        return null;
    }

    private static bool IsFinished(GdbCharacterQuest progress)
    {
        return progress != null
            && (progress.status == GdbCharacterQuest.STATUS_FINISHED || progress.status == QuestConstants.STATUS_FINISHED);
    }

    /// <summary>In progress, or a record without status (counted as in progress elsewhere too).</summary>
    private static bool IsRunning(GdbCharacterQuest progress)
    {
        return progress != null && !IsFinished(progress);
    }

    private static bool TryParseInt(string text, out int value)
    {
        return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>Database date text (UTC) to a UTC DateTime; other ISO-like forms are read as UTC too.</summary>
    private static bool TryParseDbDateUtc(string text, out DateTime utc)
    {
        const DateTimeStyles styles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
        if (!string.IsNullOrWhiteSpace(text)
            && (DateTime.TryParseExact(text.Trim(), DB_DATE_FORMAT, CultureInfo.InvariantCulture, styles, out utc)
                || DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, styles, out utc)))
            return true;
        utc = default;
        return false;
    }

    /// <summary>Server time given as local time is converted; any other kind is taken as UTC already.</summary>
    private static DateTime ToUtc(DateTime time)
    {
        return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
    }
}
