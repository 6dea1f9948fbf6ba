/*
 * One step of a quest (talk, collect, craft, visit, ...). What targetId holds depends on the type:
 * a sprite id as text, an NPC, room, map-object or race name, a level, or a packed plant target
 * ("<fertilizer>|locked|seed:<n>", "<padlock>|seed:<n>") read by QuestRuntime.
 */
using System;

[Serializable]
public class QuestObjectiveDef
{
    public QuestObjectiveType type;
    public string targetId;
    /// <summary>NPC involved in the step (talk or deliver), if any.</summary>
    public string npcName;
    /// <summary>How many times the action must happen (items, kills, crafts, ...).</summary>
    public int requiredCount;
    public QuestLocalizedText description;
}
