/*
 * Drives an NPC dialogue panel that renders quest conversations, per-NPC quest lists and quest
 * details as TextMeshPro rich text with clickable link tags, then turns link clicks back into
 * quest actions. The Show methods build a string and pass it through SetText, and OnClickLink
 * reads the link id prefix to decide what to do. Most clicks send a dialogue-choice message
 * through Engine.Main.SendClass and show "..." until OnQuestProgressUpdated redraws from the new
 * progress. currentQuest, currentNpcName and _tradeNpc are shared state: the Show methods set
 * them, and the click and refresh handlers read them. TryGetUiGpsQuestLinkRect lets a GPS helper
 * find a quest link in the rendered text by moving a lazily created anchor over it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelRPCMessage : PanelBase
{
    /// <summary>
    /// Assigned in Awake, so it points at whichever panel woke most recently.
    /// </summary>
    public static PanelRPCMessage Instance;

    public GameObject goTextRPC;
    public GameObject goTextRPCName;
    public GameObject goBtnTrade;
    /// <summary>
    /// Link id prefixes. When links are built, a quest global key or step number is appended to the
    /// prefix. OnClickLink and ScoreQuestLinkForUiGps match on the same prefixes, so renaming one
    /// changes both the links that are emitted and the links that are recognised.
    /// </summary>
    public static string LINK_ID_OPEN_QUEST = "OpenQuest__";
    public static string LINK_ID_OPEN_NEXT_STEP_QUEST = "consequence_next_step_id__";
    public static string LINK_ID_FINISH_QUEST = "FinishQuest__";
    public static string LINK_ID_ACCEPT_QUEST = "AcceptQuest__";
    public static string LINK_ID_TALK_OBJECTIVE = "TalkObjective__";
    public static string LINK_ID_OPEN_TRADE = "OpenTrade__";
    public static string LINK_ID_CLOSE = "CloseDialogue__";

    /// <summary>
    /// Set by ShowQuestDiscussion, ShowQuestDetail and the accept and finish clicks. Read by
    /// next-step clicks, as a fallback for finish clicks, and by OnQuestProgressUpdated.
    /// </summary>
    public RaQuests currentQuest;
    /// <summary>
    /// Set by ShowQuestDiscussion and ShowCurrentQuestsListNPC but not by ShowQuestDetail or
    /// ShowDiscussion. When it is empty, OnQuestProgressUpdated does nothing.
    /// </summary>
    public string currentNpcName;
    /// <summary>
    /// Only ShowCurrentQuestsListNPC assigns this, and passing null there clears it; OnClickTrade
    /// uses it to open the merchant.
    /// </summary>
    private CharacterContainer _tradeNpc;
    private bool _tradeBtnWired;
    /// <summary>
    /// Created on first use by EnsureUiGpsLinkAnchor and then reused for every GPS lookup.
    /// </summary>
    private RectTransform _uiGpsLinkAnchor;

    protected override void Awake()
    {
        Instance = this;
        // The wired flag keeps the click listener from being added twice if wiring runs again.
        WireTradeButton();
        Hide();
        base.Awake();
    }

    private void Update()
    {
        if (IsHidden())
            return;

        // Skips the hotkey while a text field has focus, so typing an "r" does not close the
        // dialogue.
        if (CanvasInterface.IsSelectedInWritableArea() || CanvasInterface.IsUserBusyWithInterfaceInputfield())
            return;

        if (Input.GetKeyDown(KeyCode.R))
            Hide();
    }

    public override void OnHide(){
        // Restores the arrow cursor, and RefreshTradeButton deactivates the trade button.
        CursorManager.changeCursorToArrow();
        RefreshTradeButton();
        base.OnHide();
    }

    public void ShowDiscussion(string text)
    {
        // The header reuses currentNpcName from whichever earlier call set it, because this method
        // does not change it.
        Show();
        SetText(text);
        RefreshHeader();
    }

    private void SetText(string text)
    {
        // A null text becomes an empty string; a missing text object leaves the display untouched
        // but still invalidates the cache.
        if (goTextRPC != null)
            goTextRPC.GetComponent<TextMeshProUGUI>().text = text ?? "";
        // Link positions depend on the rendered text, so the GPS target cache is invalidated on
        // every text change.
        QuestUiGpsTargetResolver.InvalidateCache();
    }

    /// <summary>Finds a quest link rect in the rendered RPC text (World GPS → UiGps mode).</summary>
    public bool TryGetUiGpsQuestLinkRect(string preferredQuestKey, out RectTransform rect, out string debugLabel)
    {
        // Out values are cleared first so that every false return leaves them null.
        rect = null;
        debugLabel = null;
        if (IsHidden() || goTextRPC == null)
            return false;

        TMP_Text tmp = goTextRPC.GetComponent<TMP_Text>();
        if (tmp == null)
            return false;

        // Forces TMP to rebuild textInfo now, so link and character data reflect text set earlier
        // in the same frame.
        tmp.ForceMeshUpdate();
        TMP_TextInfo info = tmp.textInfo;
        if (info == null || info.linkCount <= 0)
            return false;

        // Without a caller key, the key falls back to the followed quest and then to the next
        // onboarding quest. If both are null, only the generic scores of 10 to 13 apply.
        if (string.IsNullOrEmpty(preferredQuestKey))
            preferredQuestKey = QuestGpsFollow.GetEffectiveFollowedQuestKey() ??
                                QuestsManager.TryGetNextAvailableOnboardingQuestKey();

        // The lowest non-negative score wins, and the strict comparison keeps the earliest link on
        // a tie. Example with preferred key "b" and links AcceptQuest__a then OpenQuest__b: the
        // scores are 10 and 3, so the open link for "b" is chosen.
        int bestLinkIndex = -1;
        int bestScore = int.MaxValue;
        for (int i = 0; i < info.linkCount; i++)
        {
            string linkId = info.linkInfo[i].GetLinkID();
            int score = ScoreQuestLinkForUiGps(linkId, preferredQuestKey);
            if (score < 0)
                continue;
            if (score < bestScore)
            {
                bestScore = score;
                bestLinkIndex = i;
            }
        }

        if (bestLinkIndex < 0)
            return false;

        EnsureUiGpsLinkAnchor();
        // Returns false, leaving rect null, when the anchor cannot be created or the link's
        // character range is invalid.
        if (_uiGpsLinkAnchor == null || !TryPlaceUiGpsAnchorOnLink(tmp, info.linkInfo[bestLinkIndex], _uiGpsLinkAnchor))
            return false;

        rect = _uiGpsLinkAnchor;
        debugLabel = "rpc_" + info.linkInfo[bestLinkIndex].GetLinkID();
        return true;
    }

    /// <summary>
    /// An exact match on the preferred key scores 0 to 3, in the order accept, talk, finish, open.
    /// Any other link with one of those prefixes scores 10 to 13 in the same order. Trade,
    /// next-step, close and empty ids return -1 and are never targeted.
    /// </summary>
    private static int ScoreQuestLinkForUiGps(string linkId, string preferredQuestKey)
    {
        if (string.IsNullOrEmpty(linkId))
            return -1;

        if (!string.IsNullOrEmpty(preferredQuestKey))
        {
            if (linkId == LINK_ID_ACCEPT_QUEST + preferredQuestKey)
                return 0;
            if (linkId == LINK_ID_TALK_OBJECTIVE + preferredQuestKey)
                return 1;
            if (linkId == LINK_ID_FINISH_QUEST + preferredQuestKey)
                return 2;
            if (linkId == LINK_ID_OPEN_QUEST + preferredQuestKey)
                return 3;
        }

        // Uses an ordinal comparison so matching does not depend on culture.
        if (linkId.StartsWith(LINK_ID_ACCEPT_QUEST, StringComparison.Ordinal))
            return 10;
        if (linkId.StartsWith(LINK_ID_TALK_OBJECTIVE, StringComparison.Ordinal))
            return 11;
        if (linkId.StartsWith(LINK_ID_FINISH_QUEST, StringComparison.Ordinal))
            return 12;
        if (linkId.StartsWith(LINK_ID_OPEN_QUEST, StringComparison.Ordinal))
            return 13;

        return -1;
    }

    private void EnsureUiGpsLinkAnchor()
    {
        // The anchor is created once, parented to the text object and put on the same layer so it
        // shares the text's canvas and rendering.
        if (_uiGpsLinkAnchor != null || goTextRPC == null)
            return;

        Transform parent = goTextRPC.transform;
        GameObject go = new GameObject("UiGpsRpcLinkAnchor", typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.layer = goTextRPC.layer;
        _uiGpsLinkAnchor = go.GetComponent<RectTransform>();
        // Centred anchors and pivot let the anchor's world position be set directly to the link
        // centre. The 48x28 size is also the minimum applied later.
        _uiGpsLinkAnchor.anchorMin = new Vector2(0.5f, 0.5f);
        _uiGpsLinkAnchor.anchorMax = new Vector2(0.5f, 0.5f);
        _uiGpsLinkAnchor.pivot = new Vector2(0.5f, 0.5f);
        _uiGpsLinkAnchor.sizeDelta = new Vector2(48f, 28f);
    }

    private static bool TryPlaceUiGpsAnchorOnLink(TMP_Text tmp, TMP_LinkInfo link, RectTransform anchor)
    {
        if (tmp == null || anchor == null)
            return false;

        // A link of 5 characters starting at index 10 gives last = 14. A zero or negative length
        // gives last = first - 1, which fails the last < first check.
        int first = link.linkTextfirstCharacterIndex;
        int last = first + Mathf.Max(0, link.linkTextLength) - 1;
        TMP_TextInfo info = tmp.textInfo;
        // Both indices must fall inside characterCount, or the character lookup below would read
        // outside the rendered characters.
        if (info == null || first < 0 || last < first || last >= info.characterCount)
            return false;

        TMP_CharacterInfo firstChar = info.characterInfo[first];
        TMP_CharacterInfo lastChar = info.characterInfo[last];

        // The box runs from the bottom-left of the first character to the top-right of the last
        // character. On a link that wraps, these corners lie on different lines, so the box spans
        // those lines.
        Vector3 worldBottomLeft = tmp.transform.TransformPoint(firstChar.bottomLeft);
        Vector3 worldTopRight = tmp.transform.TransformPoint(lastChar.topRight);
        Vector3 worldCenter = (worldBottomLeft + worldTopRight) * 0.5f;

        anchor.position = worldCenter;

        // Size is measured in the parent's local space and clamped to at least 48x28. Example: a
        // link 30 wide and 20 tall gives 48x28, while one 120 wide gives 120x28.
        RectTransform parentRect = anchor.parent as RectTransform;
        if (parentRect != null)
        {
            Vector3 local0 = parentRect.InverseTransformPoint(worldBottomLeft);
            Vector3 local1 = parentRect.InverseTransformPoint(worldTopRight);
            float w = Mathf.Abs(local1.x - local0.x);
            float h = Mathf.Abs(local1.y - local0.y);
            anchor.sizeDelta = new Vector2(Mathf.Max(48f, w), Mathf.Max(28f, h));
        }

        return true;
    }

    private void SetRpcName(string npcName)
    {
        // A missing name object or label component is skipped silently; a null name becomes an
        // empty string.
        if (goTextRPCName == null)
            return;

        TextMeshProUGUI label = goTextRPCName.GetComponent<TextMeshProUGUI>();
        if (label != null)
            label.text = npcName ?? "";
    }

    private void WireTradeButton()
    {
        if (_tradeBtnWired || goBtnTrade == null)
            return;

        // Looks for a Button on the object itself, then on its children, including inactive ones.
        Button b = goBtnTrade.GetComponent<Button>() ?? goBtnTrade.GetComponentInChildren<Button>(true);
        if (b != null)
        {
            b.onClick.AddListener(OnClickTrade);
            // The flag is set only when a Button was found, so a later call can still try again.
            _tradeBtnWired = true;
        }

        // The button starts inactive whether or not wiring succeeded.
        goBtnTrade.SetActive(false);
    }

    public void OnClickTrade()
    {
        // The dialogue hides first. The merchant opens only when a trade NPC was set by
        // ShowCurrentQuestsListNPC, and it receives an empty item list.
        Hide();
        if (_tradeNpc != null)
            PanelMerchant.Main.OpenShowAndSetup(_tradeNpc.gameObject, new List<GdbCharacterInventoryItem>());
    }

    private void RefreshHeader()
    {
        SetRpcName(currentNpcName);
        RefreshTradeButton();
    }

    private void RefreshTradeButton()
    {
        if (goBtnTrade == null)
            return;
        // Every path through here leaves the trade button inactive.
        goBtnTrade.SetActive(false);
    }

    public void ShowQuestDiscussion(RaQuests quest, string npcName, int stepId = 1)
    {
        Show();
        currentQuest = quest;
        currentNpcName = npcName;
        RefreshHeader();

        // An unknown stepId falls back to the intro step; if neither step exists, the panel shows
        // "..." with no options.
        QuestDialogueStepDef step = QuestRuntime.GetDialogueStep(quest, stepId) ?? QuestRuntime.GetIntroStep(quest);
        if (step == null)
        {
            SetText("...");
            return;
        }

        string msg = FormatMessage(PickDialogueText(step.message, step.message_fr), npcName) + "\n\n";
        // Slot fullness is read once, so every accept option in this render sees the same value.
        bool slotsFull = QuestsManager.AreActiveQuestSlotsFull();
        if (step.options != null)
        {
            foreach (QuestDialogueOptionDef opt in step.options)
            {
                // Options whose next step is negative are hidden.
                if (opt.nextStepId.HasValue && opt.nextStepId.Value < 0)
                    continue;
                string label = PickDialogueText(opt.message, opt.message_fr);
                // Each option produces at most one line, checked in the order accept, finish,
                // trade, next step. An option with none of these flags and no nextStepId adds
                // nothing. An accept option is dropped when the quest is unavailable. When slots
                // are full, it is replaced by a red, non-clickable line showing the active and
                // maximum counts.
                if (opt.acceptQuest)
                {
                    if (!QuestsManager.IsAvailable(quest))
                        continue;
                    if (slotsFull)
                    {
                        msg += DisabledQuestLine(string.Format(
                            "Quest slots full ({0}/{1}) - finish one first",
                            QuestsManager.CountActiveQuests(),
                            QuestConstants.MAX_ACTIVE_QUESTS));
                        continue;
                    }
                    msg += LinkLine(label, LINK_ID_ACCEPT_QUEST + quest.quest_global_key);
                }
                else if (opt.finishQuest)
                    msg += LinkLine(label, LINK_ID_FINISH_QUEST + quest.quest_global_key);
                else if (opt.openTrade)
                    msg += LinkLine(label, LINK_ID_OPEN_TRADE);
                else if (!opt.openTrade && opt.nextStepId.HasValue)
                    msg += LinkLine(label, LINK_ID_OPEN_NEXT_STEP_QUEST + opt.nextStepId.Value);
            }
        }

        SetText(msg);
    }

    private static string PickDialogueText(string en, string fr)
    {
        // French is used only when the language is "fr" and the French text is non-empty;
        // otherwise the English text is used, or an empty string.
        if (QuestsManager.Lang == "fr" && !string.IsNullOrEmpty(fr))
            return fr;
        return en ?? "";
    }

    public void ShowQuestDetail(RaQuests quest)
    {
        Show();
        // currentNpcName is left unchanged, so the header keeps the last NPC's name.
        currentQuest = quest;
        RefreshHeader();
        QuestRuntimeSettings settings = QuestRuntime.ParseSettings(quest);
        GdbCharacterQuest progress = QuestsManager.GetProgress(quest.quest_global_key);
        QuestObjectiveDef obj = QuestRuntime.GetCurrentObjective(quest, progress);

        string lang = QuestsManager.Lang;
        string msg = "<b>" + QuestsManager.FormatQuestTitleForUi(quest, QuestRuntime.GetTitle(quest, lang)) + "</b>\n\n";
        if (QuestRuntime.IsDaily(quest))
            msg += "<color=#FFB84D>Repeatable daily - claim again " + (QuestRuntime.GetCooldownSeconds(quest) / 3600) + "h after turn-in.</color>\n\n";
        msg += QuestRuntime.GetObjectiveText(quest, lang) + "\n\n";
        // With a current objective, shows its description, plus counter/required when progress
        // exists. With no current objective and every objective complete, shows the turn-in NPC
        // instead.
        if (obj != null)
        {
            msg += "Current: " + obj.description.Get(lang);
            if (progress != null)
                msg += " (" + progress.objective_counter + "/" + obj.requiredCount + ")";
            msg += "\n";
        }
        else if (progress != null && QuestRuntime.AreAllObjectivesComplete(quest, progress))
            msg += "Ready to turn in at " + settings.turn_in_npc + "\n";

        // Reward preview uses the account level, or level 1 when there is no account.
        QuestRewardPreview rewards = QuestRuntime.ComputeRewards(quest, Engine.GetAccount()?.Level ?? 1);
        msg += "\nRewards: ~" + rewards.xp + " XP, " + rewards.money + " gold\n";

        SetText(msg);
    }

    private string LinkLine(string label, string linkId)
    {
        // The leading newline puts each option on its own line. The id sits inside the link tag,
        // where TMP reports it back through GetLinkID.
        return "\n<b> >> <color=#65FE98><link=\"" + linkId + "\">" + label + "</link></color></b>";
    }

    private static string DisabledQuestLine(string label)
    {
        // Has no link tag, so the line cannot be clicked and the GPS scoring never targets it.
        return "\n<i><color=#FF7A7A> » " + label + "</color></i>";
    }

    public string FormatMessage(string message, string npcName)
    {
        // Player name falls back to "player". A null npcName is concatenated as an empty string,
        // giving empty bold tags.
        string playerName = Engine.GetAccount()?.playername ?? "player";
        return (message ?? "")
            .Replace("%playername%", "<b>" + playerName + "</b>")
            .Replace("%npc_target_name%", "<b>" + npcName + "</b>");
    }

    public void OnClickLink(int linkIndex, string linkId)
    {
        // Branches are tested by prefix in a fixed order, and the first match returns. The trade
        // and close ids must match exactly.
        if (linkId.StartsWith(LINK_ID_OPEN_QUEST))
        {
            // Replace strips every occurrence of the prefix, not only the leading one.
            string questKey = linkId.Replace(LINK_ID_OPEN_QUEST, "");
            QuestState state = QuestsManager.GetQuestState(questKey, currentNpcName);
            if (state.quest == null)
                return;

            GdbCharacterQuest prog = QuestsManager.GetProgress(questKey);
            // A quest already in progress goes to the in-progress NPC flow instead of replaying
            // its intro.
            if (prog != null && prog.status == GdbCharacterQuest.STATUS_IN_PROGRESS)
            {
                HandleInProgressNpcTalk(state.quest, currentNpcName, prog);
                return;
            }

            if (!QuestsManager.IsAvailable(state.quest))
                return;

            QuestDialogueStepDef intro = QuestRuntime.GetIntroStep(state.quest);
            // Opens the intro step when one exists, otherwise step 1.
            ShowQuestDiscussion(state.quest, currentNpcName, intro != null ? intro.stepId : 1);
            return;
        }

        if (linkId.StartsWith(LINK_ID_ACCEPT_QUEST))
        {
            // Stops before any other check when GuestGate.Block returns true for quest acceptance.
            if (GuestGate.Block("quest_accept"))
                return;
            RaQuests quest = QuestsManager.GetQuestByKey(linkId.Replace(LINK_ID_ACCEPT_QUEST, ""));
            if (quest == null)
                return;
            if (!QuestsManager.IsAvailable(quest))
            {
                CanvasInterface.Instance?.AddCanalMessage("Finish the tutorial quests first.", EnumCanalMessageType.ERROR);
                return;
            }
            // Slots are checked again at click time, since they may have filled after the text was
            // rendered.
            if (QuestsManager.AreActiveQuestSlotsFull())
            {
                string slotErr = QuestsManager.GetActiveQuestSlotsFullMessage();
                CanvasInterface.Instance?.AddCanalMessage(slotErr, EnumCanalMessageType.ERROR);
                SetText("<color=#FF7A7A>" + slotErr + "</color>");
                return;
            }
            currentQuest = quest;
            Engine.Main.SendClass(new CTSModuleQuests_DialogueChoice
            {
                questUuid = quest.uuid,
                questGlobalKey = quest.quest_global_key,
                npcName = currentNpcName,
                acceptQuest = true
            });
            GameAnalytics.Record("quest_progress", "quest", quest.quest_global_key, "step", 0);
            // Shows "..." until OnQuestProgressUpdated redraws from the new progress.
            SetText("...");
            return;
        }

        if (linkId.StartsWith(LINK_ID_OPEN_NEXT_STEP_QUEST))
        {
            // int.Parse throws on a non-numeric suffix, and this runs before the currentQuest
            // check.
            int newStepId = int.Parse(linkId.Replace(LINK_ID_OPEN_NEXT_STEP_QUEST, ""));
            if (currentQuest == null)
                return;
            Engine.Main.SendClass(new CTSModuleQuests_DialogueChoice
            {
                questUuid = currentQuest.uuid,
                questGlobalKey = currentQuest.quest_global_key,
                questStepId = newStepId,
                npcName = currentNpcName
            });
            GameAnalytics.Record("quest_progress", "quest", currentQuest.quest_global_key, "step", newStepId);
            // Unlike accept and finish, the next step is drawn locally straight after sending,
            // without waiting for progress.
            ShowQuestDiscussion(currentQuest, currentNpcName, newStepId);
            return;
        }

        if (linkId.StartsWith(LINK_ID_FINISH_QUEST))
        {
            // When the key does not resolve to a quest, for example an empty suffix, the finish
            // applies to currentQuest.
            RaQuests quest = QuestsManager.GetQuestByKey(linkId.Replace(LINK_ID_FINISH_QUEST, "")) ?? currentQuest;
            if (quest == null)
                return;
            currentQuest = quest;
            Engine.Main.SendClass(new CTSModuleQuests_DialogueChoice
            {
                questUuid = quest.uuid,
                questGlobalKey = quest.quest_global_key,
                npcName = currentNpcName,
                finishQuest = true
            });
            SetText("...");
            return;
        }

        if (linkId.StartsWith(LINK_ID_TALK_OBJECTIVE))
        {
            RaQuests quest = QuestsManager.GetQuestByKey(linkId.Replace(LINK_ID_TALK_OBJECTIVE, ""));
            if (quest == null)
                return;
            Engine.Main.SendClass(new CTSModuleQuests_DialogueChoice
            {
                questUuid = quest.uuid,
                questGlobalKey = quest.quest_global_key,
                npcName = currentNpcName,
                talkObjective = true
            });
            SetText("...");
            return;
        }

        // Exact comparison: trade and close ids carry no suffix.
        if (linkId == LINK_ID_OPEN_TRADE)
        {
            OnClickTrade();
            return;
        }

        if (linkId == LINK_ID_CLOSE)
            Hide();
    }

    private void HandleInProgressNpcTalk(RaQuests quest, string npcName, GdbCharacterQuest progress)
    {
        // Cases are checked in order and the first match wins. A talk objective naming this NPC by
        // name or target id offers Continue. A deliver objective at this NPC offers turn-in. All
        // objectives complete with this NPC as turn-in shows the outro step, or a claim link when
        // there is none. CanFinishQuestAtNpc offers turn-in. Otherwise the quest detail is shown.
        QuestObjectiveDef obj = QuestRuntime.GetCurrentObjective(quest, progress);
        QuestRuntimeSettings settings = QuestRuntime.ParseSettings(quest);

        if (obj != null && obj.type == QuestObjectiveType.TalkNpc &&
            (obj.npcName == npcName || obj.targetId == npcName))
        {
            string msg = FormatMessage("Good to see you, %playername%.", npcName) + "\n\n";
            msg += LinkLine("Continue", LINK_ID_TALK_OBJECTIVE + quest.quest_global_key);
            SetText(msg);
            return;
        }

        if (obj != null && obj.type == QuestObjectiveType.DeliverItem && obj.npcName == npcName)
        {
            string msg = FormatMessage("Do you have what I asked for?", npcName) + "\n\n";
            msg += LinkLine("Deliver / Turn in", LINK_ID_FINISH_QUEST + quest.quest_global_key);
            SetText(msg);
            return;
        }

        if (QuestRuntime.AreAllObjectivesComplete(quest, progress) && settings.turn_in_npc == npcName)
        {
            QuestDialogueStepDef outro = QuestRuntime.GetOutroStep(quest);
            if (outro != null)
            {
                ShowQuestDiscussion(quest, npcName, outro.stepId);
                return;
            }
            string msg = FormatMessage("You did it! Ready for your reward?", npcName) + "\n\n";
            msg += LinkLine("Claim reward", LINK_ID_FINISH_QUEST + quest.quest_global_key);
            SetText(msg);
            return;
        }

        if (QuestsManager.CanFinishQuestAtNpc(quest, npcName))
        {
            string msg = FormatMessage("Do you have what I asked for?", npcName) + "\n\n";
            msg += LinkLine("Deliver / Turn in", LINK_ID_FINISH_QUEST + quest.quest_global_key);
            SetText(msg);
            return;
        }

        ShowQuestDetail(quest);
    }

    internal void ShowCurrentQuestsListNPC(string npcName, CharacterContainer npcContainer = null)
    {
        Show();
        currentNpcName = npcName;
        // Replaces the trade NPC on every call; omitting the argument clears it.
        _tradeNpc = npcContainer;
        RefreshHeader();
        List<RaQuests> quests = QuestsManager.GetNPCDiscussionCurrentQuestList(npcName);
        string msg = "Quests:\n";

        // A red banner with the active and maximum counts appears above the list when slots are
        // full.
        bool slotsFull = QuestsManager.AreActiveQuestSlotsFull();
        if (slotsFull)
        {
            msg += "\n<color=#FF7A7A>" + string.Format(
                "Quest slots full ({0}/{1}) - finish one before accepting new.",
                QuestsManager.CountActiveQuests(),
                QuestConstants.MAX_ACTIVE_QUESTS) + "</color>\n";
        }

        if (quests != null && quests.Count > 0)
        {
            List<RaQuests> readyQuests = new List<RaQuests>();
            List<RaQuests> inProgressQuests = new List<RaQuests>();
            List<RaQuests> availableQuests = new List<RaQuests>();
            // Quests not in progress become available only if IsAvailable, and are otherwise
            // dropped. Quests in progress become ready when they can be finished at this NPC, and
            // in progress otherwise.
            foreach (RaQuests q in quests)
            {
                if (!QuestsManager.IsInProgress(q.quest_global_key))
                {
                    if (QuestsManager.IsAvailable(q))
                        availableQuests.Add(q);
                    continue;
                }
                if (QuestsManager.CanFinishQuestAtNpc(q, npcName))
                    readyQuests.Add(q);
                else
                    inProgressQuests.Add(q);
            }

            // Non-daily quests stay in their groups. Dailies are pooled into one group, ordered
            // ready, then in progress, then available.
            List<RaQuests> storyReadyQuests = readyQuests.Where(q => !QuestRuntime.IsDaily(q)).ToList();
            List<RaQuests> storyInProgressQuests = inProgressQuests.Where(q => !QuestRuntime.IsDaily(q)).ToList();
            List<RaQuests> storyAvailableQuests = availableQuests.Where(q => !QuestRuntime.IsDaily(q)).ToList();
            List<RaQuests> dailyQuests = new List<RaQuests>();
            dailyQuests.AddRange(readyQuests.Where(QuestRuntime.IsDaily));
            dailyQuests.AddRange(inProgressQuests.Where(QuestRuntime.IsDaily));
            dailyQuests.AddRange(availableQuests.Where(QuestRuntime.IsDaily));

            foreach (RaQuests quest in storyReadyQuests)
                AppendQuestLine(quest, " [Ready]");
            foreach (RaQuests quest in storyInProgressQuests)
                AppendQuestLine(quest, " [In progress]");
            // Blank separator lines appear only between non-empty groups. Output order is story
            // ready, story in progress, story available, dailies.
            if (storyReadyQuests.Count > 0 || storyInProgressQuests.Count > 0)
            {
                if (storyAvailableQuests.Count > 0)
                    msg += "\n";
            }
            foreach (RaQuests quest in storyAvailableQuests)
                AppendQuestLine(quest, " [New]");
            if (dailyQuests.Count > 0)
            {
                if (storyReadyQuests.Count > 0 || storyInProgressQuests.Count > 0 || storyAvailableQuests.Count > 0)
                    msg += "\n";
            }
            foreach (RaQuests quest in dailyQuests)
                AppendQuestLine(quest, " [Daily]");
        }
        else
            msg += "\nNothing for you right now.\n";

        // Local function that appends to the captured msg and reads npcName and slotsFull. Every
        // line links to the open-quest flow.
        void AppendQuestLine(RaQuests quest, string defaultTag)
        {
            string title = QuestsManager.FormatQuestTitleForUi(quest, QuestRuntime.GetTitle(quest, QuestsManager.Lang));
            string tag = defaultTag;
            // Daily tags are recomputed here and override the group tag. Story quests not in
            // progress get a slots-full tag, while in-progress ones keep the group tag.
            if (QuestRuntime.IsDaily(quest))
            {
                if (QuestsManager.CanFinishQuestAtNpc(quest, npcName))
                    tag = " [Ready · Daily]";
                else if (QuestsManager.IsInProgress(quest.quest_global_key))
                    tag = " [Daily]";
                else if (slotsFull)
                    tag = " [Daily · slots full]";
                else
                    tag = " [Daily]";
            }
            else if (slotsFull && !QuestsManager.IsInProgress(quest.quest_global_key))
                tag = " [New · slots full]";
            msg += LinkLine(title + tag, LINK_ID_OPEN_QUEST + quest.quest_global_key);
        }

        SetText(msg);
    }

    /// <summary>Server pushed quest progress; refresh NPC dialogue without reopening from client.</summary>
    public void OnQuestProgressUpdated()
    {
        // Does nothing when the panel is hidden or no NPC is set.
        if (IsHidden() || string.IsNullOrEmpty(currentNpcName))
            return;

        if (currentQuest != null)
        {
            GdbCharacterQuest prog = QuestsManager.GetProgress(currentQuest.quest_global_key);
            // A finished current quest moves on to the next quest or the list; one in progress
            // re-enters the in-progress flow. No progress, or any other status, falls through to
            // the next quest or the list.
            if (prog != null && prog.status == GdbCharacterQuest.STATUS_FINISHED)
            {
                TryContinueOrRefreshNpcQuests();
                return;
            }
            if (prog != null && prog.status == GdbCharacterQuest.STATUS_IN_PROGRESS)
            {
                HandleInProgressNpcTalk(currentQuest, currentNpcName, prog);
                return;
            }
        }

        TryContinueOrRefreshNpcQuests();
    }

    private void TryContinueOrRefreshNpcQuests()
    {
        // With no NPC there is nothing to redraw, so the panel hides.
        if (string.IsNullOrEmpty(currentNpcName))
        {
            Hide();
            return;
        }

        // Tutorial done: show per-quest list instead of auto-advancing.
        if (QuestsManager.HasPlayerDoneQuestKey("first_strike"))
        {
            ShowCurrentQuestsListNPC(currentNpcName, _tradeNpc);
            return;
        }

        // Before that point, the intro of the first listed quest that is neither null, in progress
        // nor unavailable opens automatically, so the list order decides which quest comes next.
        List<RaQuests> quests = QuestsManager.GetNPCDiscussionCurrentQuestList(currentNpcName);
        RaQuests next = null;
        if (quests != null)
        {
            for (int i = 0; i < quests.Count; i++)
            {
                RaQuests q = quests[i];
                if (q == null || QuestsManager.IsInProgress(q.quest_global_key))
                    continue;
                if (!QuestsManager.IsAvailable(q))
                    continue;
                next = q;
                break;
            }
        }

        if (next != null)
        {
            QuestDialogueStepDef intro = QuestRuntime.GetIntroStep(next);
            ShowQuestDiscussion(next, currentNpcName, intro != null ? intro.stepId : 1);
            return;
        }

        // Falls back to the list when no quest qualifies.
        ShowCurrentQuestsListNPC(currentNpcName, _tradeNpc);
    }
}
