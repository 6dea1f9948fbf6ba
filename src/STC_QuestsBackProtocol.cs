/*
 * Serializable quest messages. SockModule_Quests is a To/Data wrapper. The CTS requests reset,
 * accept, choose a dialogue option, report progress or completion, and report a map object or
 * combat HUD action. The STC replies carry the player's GdbCharacterQuest list, rewards, or an
 * error message. Quests are named by both questUuid and questGlobalKey, with questStepId for
 * steps.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// ------------------------------
// ROOM SOCKET PROTOCOL
// ------------------------------

/*
 * Alignated for sockethandler
 */

[Serializable]
public class SockModule_Quests
{
    public string To; // Player name to which you want to send
    public string Data; //Can be string or JSON
}

/****CLIENT REQUESTING SERVER******/
[Serializable]
public class CTSModuleQuests_ResetQuests
{
}
[Serializable]
public class CTSModuleQuests_AcceptQuest
{
    public string questUuid;
    public string questGlobalKey;
}
[Serializable]
public class CTSModuleQuests_DialogueChoice
{
    public string questUuid;
    public string questGlobalKey;
    public int questStepId;
    public string npcName;
    /// <summary>
    /// Three separate flags let one dialogue choice accept the quest, finish it or count as a talk
    /// objective, in any combination.
    /// </summary>
    public bool acceptQuest;
    public bool finishQuest;
    public bool talkObjective;
}
[Serializable]
public class CTSModuleQuests_UpdatePlayerQuestProgress
{
    public string questUuid;
    public string questGlobalKey;
    public int questStepId;
}
[Serializable]
public class CTSModuleQuests_UpdatePlayerQuestFinished
{
    public string questUuid;
    public string questGlobalKey;
    public int questStepId;
}

[Serializable]
public class STCModuleQuests_UpdatePlayerQuestFinished
{
    public List<GdbCharacterQuest> QuestsProgress;
    public int xpAdded;
    public int xpTotal;
    public int moneyAdded;
    /// <summary>
    /// Rewards appear twice in this reply: once as a string and once as the rewardGains SkChestGain
    /// array.
    /// </summary>
    public string rewards;
    public SkChestGain[] rewardGains;
    public string questGlobalKey;
}

[Serializable]
public class STCModuleQuests_UpdatePlayerQuestsProgress
{
    public List<GdbCharacterQuest> QuestsProgress;
    /// <summary>
    /// Start gains are sent beside the progress list and are named by their own quest key.
    /// </summary>
    public SkChestGain[] startGrantGains;
    public string startGrantQuestKey;
}

[Serializable]
public class CTSModuleQuests_MapObjectInteracted
{
    public string objectKey;
}

[Serializable]
public class CTSModuleQuests_CombatHudAction
{
    public string actionId;
}

[Serializable]
public class STCModuleQuests_QuestError
{
    public string message;
}
