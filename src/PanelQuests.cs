/*
 * Lists new, available or pending quests as rows in a grid, and starts an accept request when the
 * player acts on a new quest. A row action on any other status opens the quest detail. Refresh
 * rebuilds the grid whenever the panel is shown, and OpenAndFocusQuest lets the tracker show the
 * panel and jump to one quest's detail. GuestGate checks block opening the panel and accepting
 * quests.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelQuests : PanelBase 
{
    public static PanelQuests Instance;

    public GameObject goGridLayout;

    void Start()
    {
        // Set in Start rather than Awake, so the tracker cannot reach this panel until after its
        // first frame.
        Instance = this;
        this.Hide();
    }

    public override void OnShow()
    {
        if (GuestGate.Block("panel_quests"))
        {
            Hide();
            return;
        }
        base.OnShow();
        this.Refresh();
    }

    internal void Refresh()
    {
        // Unity's bool conversion also treats a destroyed grid as missing.
        if (!goGridLayout)
            return;

        UtilsUnity.DeleteAllChildren(goGridLayout);

        var listQuests = QuestsManager.GetOnlyNewAvailableOrPendingQuests();

        // Determines up front whether any main quest exists, so the daily separator is only added
        // when it divides two groups.
        bool hasMainQuests = false;
        for (int i = 0; i < listQuests.Count; i++)
        {
            if (!listQuests[i].isDaily)
            {
                hasMainQuests = true;
                break;
            }
        }

        bool dailySpacerAdded = false;
        for (int i = 0; i < listQuests.Count; i++)
        {
            var data = listQuests[i];

            // Inserted once, before the first daily row met in list order; a later non-daily row
            // would land below it.
            if (data.isDaily && hasMainQuests && !dailySpacerAdded)
            {
                var spacer = new GameObject("DailySpacer", typeof(RectTransform), typeof(LayoutElement));
                var spacerLayout = spacer.GetComponent<LayoutElement>();
                spacerLayout.minHeight = 14;
                spacerLayout.preferredHeight = 14;
                spacerLayout.flexibleHeight = 0;
                spacer.transform.SetParent(goGridLayout.transform, false);

                dailySpacerAdded = true;
            }

            var clone = Object.Instantiate(RessourcesManager.Main.UIItemPanelQuests);
            // Location links stay off here, and every row routes its action button to
            // OnQuestRowAction.
            clone.GetComponent<UIItemPanelQuests>().Setup(data, OnQuestRowAction, false);
            clone.transform.SetParent(goGridLayout.transform, false);

            // Forces unit scale on each clone regardless of the prefab's stored scale.
            clone.transform.localScale = Vector3.one;
        }
    }

    void OnQuestRowAction(DataItemQuestsProgress data)
    {
        if (data == null || data.quest == null)
            return;

        if (data.status == EnumQuestStatus.QUEST_STATUS_NEW)
        {
            if (GuestGate.Block("quest_accept"))
                return;

            // Silently ignores quests QuestsManager reports as unavailable; only the full-slot
            // case reports an error to the player.
            if (!QuestsManager.IsAvailable(data.quest))
                return;

            if (QuestsManager.AreActiveQuestSlotsFull())
            {
                string mReason = QuestsManager.GetActiveQuestSlotsFullMessage();
                var ch = CanvasInterface.Instance;
                if (ch != null)
                    ch.AddCanalMessage(mReason, EnumCanalMessageType.ERROR);
                return;
            }

            CTSModuleQuests_AcceptQuest cMsg = new CTSModuleQuests_AcceptQuest();
            cMsg.questUuid = data.questUuid;
            cMsg.questGlobalKey = data.questKey;
            // The quest is sent by both uuid and global key; the panel is not refreshed here.
            Engine.Main.SendClass(cMsg);

            // An accept request is recorded as progress step 0.
            GameAnalytics.Record("quest_progress",
                "quest", data.questKey,
                "step", 0);
            return;
        }

        if (PanelRPCMessage.Instance != null)
            PanelRPCMessage.Instance.ShowQuestDetail(data.quest);
    }

    /// <summary>Open Quest panel and show detail for a quest key (tracker click).</summary>
    public void OpenAndFocusQuest(string questKey)
    {
        if (GuestGate.Block("panel_quests"))
            return;
        Show();
        // Rebuilds the grid explicitly after Show before opening the detail of the quest looked up
        // by key; an unknown key leaves only the list shown.
        Refresh();

        if (PanelRPCMessage.Instance != null)
        {
            RaQuests quest = QuestsManager.GetQuestByKey(questKey);
            if (quest != null)
                PanelRPCMessage.Instance.ShowQuestDetail(quest);
        }
    }
}
