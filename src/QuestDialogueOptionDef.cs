/*
 * One choice under a quest dialogue step: accept the quest, finish it, open the NPC trade, or go to
 * another step.
 */
using System;

[Serializable]
public class QuestDialogueOptionDef
{
    public string message;
    public string message_fr;
    /// <summary>Step to show next; null when the option does something else, below 0 to end the dialogue (the option is hidden).</summary>
    public int? nextStepId;
    public bool acceptQuest;
    public bool finishQuest;
    public bool openTrade;
}
