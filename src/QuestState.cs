/*
 * Where the player stands in one quest's dialogue, as QuestsManager.GetQuestState reports it.
 */
using System;

[Serializable]
public class QuestState
{
    public string globalQuestKey;
    /// <summary>Dialogue step from the player's progress, 1 when the quest was never started.</summary>
    public int playerQuestStepId;
    /// <summary>Null when the key is not in the quest catalogue.</summary>
    public RaQuests quest;
}
