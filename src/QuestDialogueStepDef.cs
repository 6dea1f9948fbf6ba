/*
 * One NPC line of a quest dialogue with the options the player can pick.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class QuestDialogueStepDef
{
    /// <summary>Unique within the quest; QuestBuilder numbers the steps from 1 in call order.</summary>
    public int stepId;
    public string npcName;
    public string message;
    public string message_fr;
    public List<QuestDialogueOptionDef> options = new List<QuestDialogueOptionDef>();
}
