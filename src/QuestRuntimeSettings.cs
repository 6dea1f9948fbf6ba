/*
 * Runtime part of a quest definition: titles, objectives, NPC dialogue, daily cooldown and item
 * grants. Stored as JSON (Newtonsoft) in RaQuests.settings; the field names are the JSON keys.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class QuestRuntimeSettings
{
    public string title_en;
    public string title_fr;
    /// <summary>1 (easy) to 5 (hard).</summary>
    public int difficulty = 1;
    public int estimated_minutes = 1;
    /// <summary>NPC who takes the turn-in; the start NPC unless QuestBuilder.TurnInNpc set another.</summary>
    public string turn_in_npc;
    /// <summary>Run in order; GdbCharacterQuest.objective_index points into this list.</summary>
    public List<QuestObjectiveDef> objectives = new List<QuestObjectiveDef>();
    public List<QuestDialogueStepDef> discussion = new List<QuestDialogueStepDef>();
    public bool is_daily;
    /// <summary>Seconds after turn-in before a daily can be accepted again.</summary>
    public int cooldown_seconds;
    /// <summary>Items given at turn-in on top of the XP and gold.</summary>
    public List<QuestRewardItemDef> bonus_reward_items = new List<QuestRewardItemDef>();
    /// <summary>Items given to the player when the quest is accepted.</summary>
    public List<QuestRewardItemDef> start_grant_items = new List<QuestRewardItemDef>();
    /// <summary>No NPC and no dialogue: the quest completes and is claimed on its own.</summary>
    public bool silent_auto_claim;
}
