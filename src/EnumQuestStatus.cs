/*
 * Values of DataItemQuestsProgress.status. Plain int constants rather than an enum, because the
 * status field is an int and is compared with these directly.
 */
public static class EnumQuestStatus
{
    /// <summary>Not started and available to accept. QuestsManager writes 1 for a quest in progress.</summary>
    public const int QUEST_STATUS_NEW = 0;
}
