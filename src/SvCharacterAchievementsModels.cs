using System;

[Serializable]
public class GdbCharacterQuest
{
    /// <summary>
    /// These are mutable static strings rather than constants, so any assignment changes the value
    /// seen everywhere.
    /// </summary>
    public static string STATUS_FINISHED = "FINISHED";
    public static string STATUS_IN_PROGRESS = "IN_PROGRESS";
    /// <summary>
    /// Stable unique identifier for this quest instance in the database.
    /// </summary>
    public string uuid;
    public string playername;
    /// <summary>
    /// Stable unique identifier of the quest in the CommonSettings quest table.
    /// </summary>
    public string quest_uuid;
    /// <summary>
    /// Current step id of the quest the player is in.
    /// The quest is defined with the "choice-tree" mecanism.
    /// </summary>
    public int quest_step_id = 0;
    /// <summary>
    /// A key useful for referencing "global" quests. Not set by default.
    /// </summary>
    public string quest_global_key;
    /// <summary>
    /// Status of the player for the given quest
    /// </summary>
    public string status;
    /// <summary>
    /// Currently selected objective for the current step(s) of the quest. Start at 0.
    /// </summary>
    public int objective_index = 0;
    /// <summary>
    /// Counter for the current selected objective for the current step(s) of the quest.
    /// </summary>
    public int objective_counter = 0;
    /// <summary>
    /// Date/time of the "quest done" for the player.
    /// </summary>
    public string finished_at;
}

[Serializable]
public class GdbCharacterStat
{
    public string uuid;
    public string playername;
    public string stat_key;
    /// <summary>
    /// Unsigned 64-bit counter, compared against GdbAchievement.stat_target_value.
    /// </summary>
    public ulong stat_value;
    public System.DateTime created;
    public System.DateTime modified;
}

[Serializable]
public class GdbCharacterDailyStat
{
    public string uuid;
    public string playername;
    public string stat_key;
    public System.DateTime stat_date;
    public ulong stat_value;
    public System.DateTime created;
    public System.DateTime modified;
}

[Serializable]
public class GdbCharacterEvent
{
    public ulong id;
    public string playername;
    public string event_key;
    /// <summary>
    /// Nullable: some events carry no numeric value.
    /// </summary>
    public long? event_value;
    public string meta;
    public string source;
    public System.DateTime created_at;
}

[Serializable]
public class GdbCharacterAchievement
{
    public string uuid;
    public string playername;
    public string achievement_uuid;
    public int progress;
    public string state;
    public System.DateTime unlocked_at;
    public System.DateTime reward_claimed_at;
    public System.DateTime created;
    public System.DateTime modified;
}

[Serializable]
public class GdbAchievement
{
    public string uuid;
    public string name;
    public string name_fr;
    public string description;
    public string description_fr;
    public string stat_target_key;
    public ulong stat_target_value;
    public string category;
    public string type;
    public string config_json;
    /// <summary>
    /// Stored as a string flag; the builder sets it to "1".
    /// </summary>
    public string is_active;
    public System.DateTime created;
    public System.DateTime updated;
    
    /// <summary>
    /// Get localized name based on language
    /// </summary>
    public string GetLocalizedName(string language = "en")
    {
        // Only "fr" has a translation. Any other language, or a missing French name, falls back to
        // the English name, and null becomes "".
        if (language == "fr" && !string.IsNullOrEmpty(name_fr))
            return name_fr;
        return name ?? "";
    }
    
    /// <summary>
    /// Get localized description based on language
    /// </summary>
    public string GetLocalizedDescription(string language = "en")
    {
        if (language == "fr" && !string.IsNullOrEmpty(description_fr))
            return description_fr;
        return description ?? "";
    }

    /// <summary>
    /// Static fluent builder for creating achievements.
    /// Generates the UUID and sets the remaining fields internally.
    /// </summary>
    public static GdbAchievementBuilder Create(string name, string stat_target_key, ulong stat_target_value, string category)
    {
        // The uuid is built from key and target, for example key "X" with target 100 gives
        // "X_TARGET_100". Two achievements with the same key and target therefore share a uuid.
        string uuid = $"{stat_target_key}_TARGET_{stat_target_value}";
        // Both descriptions come from the stat key alone, so every tier of one stat has the same
        // description text.
        string description = SvCharacterStatsKeyStats.GetAchievementDisplayString(stat_target_key, "en");
        string description_fr = SvCharacterStatsKeyStats.GetAchievementDisplayString(stat_target_key, "fr");

        var achievement = new GdbAchievement
        {
            uuid = uuid,
            name = name,
            description = description,
            description_fr = description_fr,
            stat_target_key = stat_target_key,
            stat_target_value = stat_target_value,
            category = category,
            type = "general",
            config_json = "{}",
            is_active = "1",
            created = DateTime.UtcNow,
            updated = DateTime.UtcNow
        };

        return new GdbAchievementBuilder(achievement);
    }
}

/// <summary>
/// Builder class for fluent achievement configuration
/// </summary>
public class GdbAchievementBuilder
{
    private GdbAchievement _achievement;
    
    public GdbAchievementBuilder(GdbAchievement achievement)
    {
        _achievement = achievement;
    }
    
    /// <summary>
    /// Set the French name for this achievement (optional)
    /// </summary>
    /// <param name="frenchName">French translation of the name</param>
    /// <returns>Builder for chaining</returns>
    public GdbAchievementBuilder setNameFR(string frenchName)
    {
        // This changes the wrapped instance directly; Build and the implicit conversion return
        // that same object, not a copy.
        _achievement.name_fr = frenchName;
        return this;
    }
    
    /// <summary>
    /// Build the achievement
    /// </summary>
    /// <returns>GdbAchievement instance</returns>
    public GdbAchievement Build()
    {
        return _achievement;
    }
    
    /// <summary>
    /// Implicit conversion operator to GdbAchievement
    /// </summary>
    /// <param name="builder">The builder to convert</param>
    /// <returns>The built GdbAchievement</returns>
    public static implicit operator GdbAchievement(GdbAchievementBuilder builder)
    {
        return builder._achievement;
    }
}
