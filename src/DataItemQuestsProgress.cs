/*
 * One row of the quest log or the quest tracker, built by QuestsManager from a quest and the
 * player's progress in it.
 */
using System;

[Serializable]
public class DataItemQuestsProgress
{
    public string questKey;
    public string questUuid;
    /// <summary>Display title, rich text ("[Daily]" in orange for dailies).</summary>
    public string title;
    public string objectiveText;
    /// <summary>NPC to link in the objective text, or null.</summary>
    public string relatedNpcName;
    /// <summary>MapSpecialObjectCatalog key to link in the objective text, or null.</summary>
    public string relatedMapObjectKey;
    public int objectiveCurrentCounter;
    public int objectiveMaxCounter;
    /// <summary>An EnumQuestStatus value: 0 = new (can be accepted), 1 = in progress.</summary>
    public int status;
    public bool isDaily;
    public RaQuests quest;
}
