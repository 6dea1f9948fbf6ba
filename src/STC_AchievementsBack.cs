/*
 * Serializable achievement messages, plus three snapshot classes built from database records. The
 * load-all reply carries a player's achievement definitions, per-character records and stats as
 * lists. The claim and ready-to-claim messages pair an achievement uuid with gains or records.
 * Each snapshot class has a static FromGdb that returns null for a null record and otherwise
 * copies the fields one by one. FromGdb converts each DateTime through
 * CommonUtility.ConvertDateTimeToISO8601String, or to an empty string when the value equals
 * default(DateTime).
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CTSAchievementsRequestLoadAll
{
    public string playername;
}

[Serializable]
public class STCAchievementsLoadAll
{
    public string playername;
    public List<SkAchievement> achievements;
    public List<SkCharacterAchievement> characterAchievements;
    public List<SkCharacterStat> characterStats;
}

[Serializable]
public class CTSAchievementsClaimAchievement
{
    public string playername;
    public string achievement_uuid;
    /// <summary>
    /// The claim request already carries its gains. The reply repeats them and adds success,
    /// message and the character record.
    /// </summary>
    public SkChestGain[] gains;
}

[Serializable]
public class STCAchievementsClaimAchievement
{
    public string nameroom;
    public string playername;
    public string achievement_uuid;
    public SkChestGain[] gains;
    public bool success;
    public string message;
    public SkCharacterAchievement characterAchievement;
}

[Serializable]
public class STCAchievementsReadyToClaimAchievement
{
    public string playername;
    public string achievement_uuid;
    public SkAchievement achievement;
    public SkCharacterAchievement characterAchievement;
}

[Serializable]
public class SkAchievement
{
    public string uuid;
    public string name;
    public string description;
    public string stat_target_key;
    /// <summary>
    /// The target value is a ulong, so it can never be negative and can go past int range.
    /// SkCharacterStat.stat_value uses the same type.
    /// </summary>
    public ulong stat_target_value;
    public string category;
    public string type;
    public string config_json;
    /// <summary>
    /// is_active is kept as a string and copied unchanged from the record, not converted to a bool.
    /// </summary>
    public string is_active;
    public string created;
    public string updated;

    /// <summary>
    /// Name and description come from the record's localized getters for language, which defaults
    /// to en. The other fields are copied straight across. For example, a record whose created
    /// equals default(DateTime) yields an empty created string rather than a converted date, so an
    /// unset date shows up as an empty field.
    /// </summary>
    public static SkAchievement FromGdb(GdbAchievement gdb, string language = "en")
    {
        if (gdb == null)
        {
            return null;
        }

        SkAchievement achievement = new SkAchievement();
        achievement.uuid = gdb.uuid;
        achievement.name = gdb.GetLocalizedName(language);
        achievement.description = gdb.GetLocalizedDescription(language);
        achievement.stat_target_key = gdb.stat_target_key;
        achievement.stat_target_value = gdb.stat_target_value;
        achievement.category = gdb.category;
        achievement.type = gdb.type;
        achievement.config_json = gdb.config_json;
        achievement.is_active = gdb.is_active;
        achievement.created = gdb.created != default(DateTime)
            ? CommonUtility.ConvertDateTimeToISO8601String(gdb.created)
            : "";
        achievement.updated = gdb.updated != default(DateTime)
            ? CommonUtility.ConvertDateTimeToISO8601String(gdb.updated)
            : "";
        return achievement;
    }
}

[Serializable]
public class SkCharacterAchievement
{
    public string uuid;
    public string playername;
    public string achievement_uuid;
    public int progress;
    public string state;
    public string unlocked_at;
    public string reward_claimed_at;
    public string created;
    public string modified;

    /// <summary>
    /// Follows the same pattern as SkAchievement.FromGdb, but without localization. progress and
    /// state are copied as they are. Each of the four dates becomes an empty string when it equals
    /// default(DateTime), so an unset unlocked_at arrives as an empty string.
    /// </summary>
    public static SkCharacterAchievement FromGdb(GdbCharacterAchievement gdb)
    {
        if (gdb == null)
        {
            return null;
        }

        SkCharacterAchievement characterAchievement = new SkCharacterAchievement();
        characterAchievement.uuid = gdb.uuid;
        characterAchievement.playername = gdb.playername;
        characterAchievement.achievement_uuid = gdb.achievement_uuid;
        characterAchievement.progress = gdb.progress;
        characterAchievement.state = gdb.state;
        characterAchievement.unlocked_at = gdb.unlocked_at != default(DateTime)
            ? CommonUtility.ConvertDateTimeToISO8601String(gdb.unlocked_at)
            : "";
        characterAchievement.reward_claimed_at = gdb.reward_claimed_at != default(DateTime)
            ? CommonUtility.ConvertDateTimeToISO8601String(gdb.reward_claimed_at)
            : "";
        characterAchievement.created = gdb.created != default(DateTime)
            ? CommonUtility.ConvertDateTimeToISO8601String(gdb.created)
            : "";
        characterAchievement.modified = gdb.modified != default(DateTime)
            ? CommonUtility.ConvertDateTimeToISO8601String(gdb.modified)
            : "";
        return characterAchievement;
    }
}

[Serializable]
public class SkCharacterStat
{
    public string uuid;
    public string playername;
    public string stat_key;
    public ulong stat_value;
    public string created;
    public string modified;

    /// <summary>
    /// Copies stat_key and the ulong stat_value unchanged. created and modified follow the same
    /// empty-when-default rule as the other FromGdb methods.
    /// </summary>
    public static SkCharacterStat FromGdb(GdbCharacterStat gdb)
    {
        if (gdb == null)
        {
            return null;
        }

        SkCharacterStat characterStat = new SkCharacterStat();
        characterStat.uuid = gdb.uuid;
        characterStat.playername = gdb.playername;
        characterStat.stat_key = gdb.stat_key;
        characterStat.stat_value = gdb.stat_value;
        characterStat.created = gdb.created != default(DateTime)
            ? CommonUtility.ConvertDateTimeToISO8601String(gdb.created)
            : "";
        characterStat.modified = gdb.modified != default(DateTime)
            ? CommonUtility.ConvertDateTimeToISO8601String(gdb.modified)
            : "";
        return characterStat;
    }
}
