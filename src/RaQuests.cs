/*
 * One quest definition as the server sends it in STCSendSecurityKey.Quests (built by QuestBuilder).
 * The objectives, dialogue and rewards travel as JSON text in `settings` (a QuestRuntimeSettings),
 * read through QuestRuntime.ParseSettings.
 */
using System;

[Serializable]
public class RaQuests
{
    /// <summary>"quest_" + quest_global_key.</summary>
    public string uuid;
    /// <summary>NPC who offers the quest; "" for silent auto-claim quests.</summary>
    public string npc_name;
    public string quest_global_key;
    public string quest_chapter;
    /// <summary>"" when the quest has no prerequisite, otherwise "quest_" + the required key.</summary>
    public string quest_uuid_required;
    /// <summary>
    /// Null means no level gate. Unity's JsonUtility skips Nullable fields, so through it the value
    /// arrives as null.
    /// </summary>
    public int? min_player_level_required;
    /// <summary>JSON of QuestRuntimeSettings; QuestsManager may rewrite it after normalizing.</summary>
    public string settings;
    /// <summary>Summary shown in the quest log and detail view.</summary>
    public string objective_en;
    public string objective_fr;
    /// <summary>Name of the first objective's QuestObjectiveType.</summary>
    public string objective_type;
    /// <summary>The first objective's targetId, or the start NPC when there is no objective.</summary>
    public string objective_uuid;
    /// <summary>"daily_&lt;seconds&gt;s" for repeatable dailies, otherwise "".</summary>
    public string repeatable_setting;
    public string yearly_start_date_setting;
    public string yearly_end_date_setting;
}
