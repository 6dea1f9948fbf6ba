/*
 * Shows a collapsible tracker panel with one line per active quest, rebuilt from scratch by
 * Refresh from QuestsManager.GetActiveTrackerQuests. Main quests are listed first, then a 14 px
 * spacer (only when both kinds exist), then daily quests, with one shared key set dropping
 * repeated quest keys across both groups. Each line comes from prefabLine when it carries
 * UIItemPanelQuests, otherwise from a built TextMeshPro line. The Inspector width, height and
 * spacing are pushed onto the containers and every line. A click on a line opens PanelQuests on
 * that quest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Compact collapsible panel: one line per tracked quest entry.</summary>
public class PanelQuestTracker : MonoBehaviour
{
    public static PanelQuestTracker Instance;

    public GameObject goRoot;
    public GameObject goContent;
    public GameObject goToggleButton;

    public GameObject goLinesParent;
    public GameObject prefabLine;
    [Tooltip("Preferred width (px) for tracker lines and their text.")]
    public float lineTextWidth = 320f;
    [Tooltip("Preferred height (px) per quest line.")]
    public float lineHeight = 52f;
    [Tooltip("Vertical gap (px) between quest lines.")]
    public float lineSpacing = 2f;
    public TMPro.TextMeshProUGUI textHeader;

    /// <summary>
    /// Kept across refreshes, so a manual collapse survives rebuilds until the panel has been empty
    /// and quests reappear.
    /// </summary>
    private bool _expanded = true;

    /// <summary>True after at least one frame with 1+ active tracker quests.</summary>
    private bool _hadActiveQuests;

    /// <summary>Reentrancy guard — OnEnable + Refresh can recurse.</summary>
    private bool _refreshing;

    void Awake()
    {
        // Last instance to wake wins; nothing clears it when destroyed.
        Instance = this;

        if (goToggleButton != null)
        {
            var button = goToggleButton.GetComponent<Button>();
            if (button != null)
                button.onClick.AddListener(ToggleExpanded);
        }

        // With no separate root, hiding on an empty list deactivates this very object, after which
        // only an external Refresh call can show it again.
        if (goRoot == null)
            goRoot = gameObject;

        Refresh();
    }

    void OnEnable()
    {
        // RefreshBody can activate goRoot, which may be this object; that fires OnEnable in the
        // middle of a refresh, and the guard stops a nested rebuild.
        if (!_refreshing)
            Refresh();
    }

    public void ToggleExpanded()
    {
        // Flips the state and applies it only to goContent; the header and goRoot stay visible so
        // the toggle button remains reachable.
        _expanded = !_expanded;
        if (goContent != null)
            goContent.SetActive(_expanded);
        UpdateToggleLabel();
    }

    void UpdateToggleLabel()
    {
        if (goToggleButton == null)
            return;

        // A TextMeshPro label is preferred; the legacy Text fallback gets plain angle brackets.
        var tmp = goToggleButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
        if (tmp != null)
        {
            tmp.text = _expanded ? "«" : "»";
            return;
        }

        var txt = goToggleButton.GetComponentInChildren<Text>();
        if (txt != null)
            txt.text = _expanded ? "<" : ">";
    }

    public void Refresh()
    {
        // Without a lines parent there is nowhere to build, so the header and visibility are left
        // untouched too.
        if (_refreshing || goLinesParent == null)
            return;

        _refreshing = true;
        try
        {
            RefreshBody();
        }
        finally
        {
            // Cleared in finally so an exception inside RefreshBody cannot leave every later
            // Refresh ignored.
            _refreshing = false;
        }
    }

    void RefreshBody()
    {
        // Layout is reapplied on every refresh so Inspector edits to width or spacing take effect
        // on the next rebuild.
        ApplyPanelLayout();
        // Every refresh rebuilds all lines, so the parent's current children are passed to
        // UtilsUnity.DeleteAllChildren before new ones are added.
        UtilsUnity.DeleteAllChildren(goLinesParent);

        var active = QuestsManager.GetActiveTrackerQuests();
        bool hasQuests = active.Count > 0;

        // The count is the raw list size, dailies and repeated keys included; for example, 3
        // entries with a maximum of 5 reads "Quests (3/5)".
        if (textHeader != null)
            textHeader.text = "Quests (" + active.Count + "/" + QuestConstants.MAX_ACTIVE_QUESTS + ")";

        if (!hasQuests)
        {
            _hadActiveQuests = false;
            if (goRoot != null)
                goRoot.SetActive(false);
            return;
        }

        // The panel re-expands only on the change from no quests to some, such as the first quest
        // accepted after the list had emptied.
        if (!_hadActiveQuests)
            _expanded = true;

        _hadActiveQuests = true;

        if (goRoot != null)
            goRoot.SetActive(true);

        // Shared by both loops, so a key seen as a main quest is skipped if it appears again as a
        // daily; entries with a null or empty key are never deduplicated.
        var usedKeys = new HashSet<string>();

        foreach (var data in active)
        {
            if (data.isDaily)
                continue;
            if (!string.IsNullOrEmpty(data.questKey) && !usedKeys.Add(data.questKey))
                continue;

            var line = CreateLine(data);
            line.transform.SetParent(goLinesParent.transform, false);
        }

        // Scans the full list, duplicates included, to decide whether the separator between the
        // two groups is needed.
        bool hasMain = false;
        bool hasDaily = false;
        for (int i = 0; i < active.Count; i++)
        {
            if (active[i].isDaily)
                hasDaily = true;
            else
                hasMain = true;
        }

        if (hasMain && hasDaily)
        {
            var spacer = new GameObject("DailySpacer", typeof(RectTransform), typeof(LayoutElement));
            var spacerLayout = spacer.GetComponent<LayoutElement>();
            spacerLayout.minHeight = 14f;
            spacerLayout.preferredHeight = 14f;
            spacerLayout.flexibleHeight = 0f;
            spacer.transform.SetParent(goLinesParent.transform, false);
        }

        foreach (var data in active)
        {
            if (!data.isDaily)
                continue;
            if (!string.IsNullOrEmpty(data.questKey) && !usedKeys.Add(data.questKey))
                continue;

            var line = CreateLine(data);
            line.transform.SetParent(goLinesParent.transform, false);
        }

        UpdateToggleLabel();

        if (goContent != null)
            goContent.SetActive(_expanded);
    }

    /// <summary>
    /// The prefab path returns only when the clone has UIItemPanelQuests; otherwise control falls
    /// through and a separate line is built in code.
    /// </summary>
    GameObject CreateLine(DataItemQuestsProgress data)
    {
        if (prefabLine != null)
        {
            var go = Instantiate(prefabLine);
            CursorHover.WireInteractiveUnder(go);
            var item = go.GetComponent<UIItemPanelQuests>();
            if (item != null)
            {
                // Tracker lines enable location links, unlike the rows in PanelQuests.
                item.Setup(data, OnLineClicked, enableLocationLinks: true);
                ApplyLineWidth(go);
                return go;
            }
        }

        // Programmatic fallback (no usable prefab)
        var lineGo = new GameObject("QuestLine_" + data.questKey, typeof(RectTransform), typeof(LayoutElement));
        var layout = lineGo.GetComponent<LayoutElement>();
        float textH = GetLineHeight();
        layout.minHeight = textH;
        layout.preferredHeight = textH;

        // The click hook sits on the text object itself, because it needs the TMP_Text to hit-test
        // links.
        var textGo = new GameObject("Text", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(TextMeshQuestTrackerClick));
        textGo.transform.SetParent(lineGo.transform, false);
        var textRt = textGo.GetComponent<RectTransform>();
        textRt.anchorMin = Vector2.zero;
        textRt.anchorMax = Vector2.one;
        // Insets the text 4 px horizontally and 2 px vertically inside the line.
        textRt.offsetMin = new Vector2(4f, 2f);
        textRt.offsetMax = new Vector2(-4f, -2f);

        var tmp = textGo.GetComponent<TMPro.TextMeshProUGUI>();
        string objectiveText = QuestsManager.FormatObjectiveWithLocationLinks(
            data.objectiveText, data.relatedNpcName, data.relatedMapObjectKey);
        objectiveText += QuestGpsFollow.FormatFollowLink(data.questKey);
        // Produces a bold title, a newline, then the objective with its links and two spaces
        // before the counter, e.g. "Wolves" with 3 of 5 ends in "  3/5".
        tmp.text = "<b>" + data.title + "</b>\n" + objectiveText + "  " + data.objectiveCurrentCounter + "/" + data.objectiveMaxCounter;
        tmp.fontSize = 14;
        tmp.color = Color.white;
        tmp.richText = true;
        tmp.textWrappingMode = TMPro.TextWrappingModes.Normal;
        tmp.raycastTarget = true;

        var clickHook = textGo.GetComponent<TextMeshQuestTrackerClick>();
        // The lambda captures this entry's data, so a plain-text click focuses that quest.
        clickHook.Bind(tmp, () => OnLineClicked(data));

        ApplyLineWidth(lineGo);
        return lineGo;
    }

    float GetLineHeight()
    {
        // A zero or negative Inspector value falls back to 52 px.
        return lineHeight > 0f ? lineHeight : 52f;
    }

    /// <summary>Width / height / spacing from the Inspector (all records stay visible).</summary>
    void ApplyPanelLayout()
    {
        if (lineTextWidth > 0f)
        {
            SetRectWidth(goContent, lineTextWidth);
            SetRectWidth(goLinesParent, lineTextWidth);
        }

        if (goLinesParent == null)
            return;

        var layoutGroup = goLinesParent.GetComponent<VerticalLayoutGroup>();
        if (layoutGroup != null)
        {
            layoutGroup.spacing = Mathf.Max(0f, lineSpacing);
            // Width is forced and controlled by the group, while height is controlled but not
            // expanded, so each line takes its LayoutElement preferred height.
            layoutGroup.childForceExpandWidth = true;
            layoutGroup.childForceExpandHeight = false;
            layoutGroup.childControlWidth = true;
            layoutGroup.childControlHeight = true;
        }
    }

    /// <summary>
    /// Sets min and preferred sizes so the layout group keeps lines at the configured size, and
    /// sizes the RectTransform directly for when no group controls it.
    /// </summary>
    void ApplyLineWidth(GameObject line)
    {
        if (line == null)
            return;

        float height = GetLineHeight();
        var layout = line.GetComponent<LayoutElement>();
        // Prefab lines may lack a LayoutElement, so one is added on demand.
        if (layout == null)
            layout = line.AddComponent<LayoutElement>();

        if (lineTextWidth > 0f)
        {
            layout.preferredWidth = lineTextWidth;
            layout.minWidth = lineTextWidth;
            SetRectWidth(line, lineTextWidth);
        }

        layout.preferredHeight = height;
        layout.minHeight = height;
        SetRectHeight(line, height);

        var item = line.GetComponent<UIItemPanelQuests>();
        if (item != null)
            ApplyQuestItemTextWidth(item, height);
    }

    /// <summary>
    /// Positions the prefab's child texts from the line size; with width 320 and height 52, the
    /// title is 304 wide and 19.76 high (38% of 52, capped at 20), and the objective is 260 wide,
    /// starts 23.76 down and is 26.24 high.
    /// </summary>
    void ApplyQuestItemTextWidth(UIItemPanelQuests item, float height)
    {
        float titleWidth = Mathf.Max(80f, lineTextWidth - 16f);
        // Reserves 52 px for the counter plus an 8 px gap; both text widths floor at 80 px for
        // narrow panels.
        float objectiveWidth = Mathf.Max(80f, lineTextWidth - 52f - 8f);

        float titleH = Mathf.Min(20f, height * 0.38f);
        float objH = Mathf.Max(18f, height - titleH - 6f);

        if (item.goTitleText != null)
            StretchTopLeftRect(item.goTitleText, 8f, titleWidth, 2f, titleH);

        if (item.goObjectiveText != null)
            StretchTopLeftRect(item.goObjectiveText, 8f, objectiveWidth, titleH + 4f, objH);

        // Counter sits at the top-right, just below the title band.
        if (item.goObjectiveCounter != null)
        {
            var counterRt = item.goObjectiveCounter.GetComponent<RectTransform>();
            if (counterRt != null)
            {
                counterRt.anchorMin = new Vector2(1f, 1f);
                counterRt.anchorMax = new Vector2(1f, 1f);
                counterRt.pivot = new Vector2(1f, 1f);
                // Right edge 8 px in, top at titleH + 6 (25.76 in the example), in a fixed 48 by
                // 18 box.
                counterRt.anchoredPosition = new Vector2(-8f, -(titleH + 6f));
                counterRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 48f);
                counterRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 18f);
            }
        }

        // The tracker has no per-line action button; clicks go through OnLineClicked instead.
        if (item.goButtonQuestAction != null)
            item.goButtonQuestAction.SetActive(false);
    }

    static void SetRectWidth(GameObject go, float width)
    {
        if (go == null)
            return;

        var rt = go.GetComponent<RectTransform>();
        if (rt == null)
            return;

        // SetSizeWithCurrentAnchors adjusts sizeDelta so the final width matches even when the
        // anchors stretch.
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }

    static void SetRectHeight(GameObject go, float height)
    {
        if (go == null)
            return;

        var rt = go.GetComponent<RectTransform>();
        if (rt == null)
            return;

        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    /// <summary>
    /// Despite the name, it pins the rect to the parent's top-left corner with a fixed size; top is
    /// measured downward from the parent's top edge.
    /// </summary>
    static void StretchTopLeftRect(GameObject go, float leftPad, float width, float top, float height)
    {
        var rt = go.GetComponent<RectTransform>();
        if (rt == null)
            return;

        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 1f);
        rt.anchoredPosition = new Vector2(leftPad, -top);
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    void OnLineClicked(DataItemQuestsProgress data)
    {
        if (data == null)
            return;

        // PanelQuests sets its Instance in Start, so earlier clicks do nothing.
        if (PanelQuests.Instance != null)
            PanelQuests.Instance.OpenAndFocusQuest(data.questKey);
    }
}
