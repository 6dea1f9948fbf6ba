/*
 * Achievements panel. Showing it asks the server for the player's achievements
 * (CTSAchievementsRequestLoadAll); the STCAchievementsLoadAll answer stores the stat counters that
 * UIAchievementItem reads and rebuilds one row per achievement. No row prefab exists in
 * RessourcesManager, so rows are built in code. Claiming sends CTSAchievementsClaimAchievement and
 * asks for the list again, so the row turns to its claimed state once the server has recorded it.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelAchievements : PanelBase
{
    public static PanelAchievements Instance;

    /// <summary>
    /// Stat counters of the last STCAchievementsLoadAll. UIAchievementItem.Setup looks the
    /// current value of each achievement up here, so it is never null.
    /// </summary>
    public static List<SkCharacterStat> listCharacterStats = new List<SkCharacterStat>();

    private static List<SkAchievement> listAchievements = new List<SkAchievement>();
    private static List<SkCharacterAchievement> listCharacterAchievements = new List<SkCharacterAchievement>();

    [Header("Required")]
    public Transform contentRoot;

    [Header("Optional")]
    public TextMeshProUGUI headerLabel;
    public Button closeButton;

    private const float RowHeight = 72f;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
        if (closeButton != null)
        {
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(Hide);
        }
    }

    public override void OnShow()
    {
        // The HUD button already stops guests; this also covers any other path that shows the
        // panel.
        if (GuestGate.Block("panel_achievements"))
        {
            Hide();
            return;
        }
        base.OnShow();
        // The cached list is drawn at once and replaced when the server answers.
        Refresh();
        RequestLoadAll();
    }

    private static void RequestLoadAll()
    {
        Account account = Engine.GetAccount();
        if (Engine.Main == null || account == null)
            return;
        Engine.Main.SendClass(new CTSAchievementsRequestLoadAll { playername = account.playername });
    }

    /// <summary>
    /// Handler of STCAchievementsLoadAll (Engine's packet table). An answer addressed to another
    /// player is ignored; an empty playername counts as this player's.
    /// </summary>
    public static void OnAchievementsLoadAll(STCAchievementsLoadAll data)
    {
        if (data == null)
            return;
        Account account = Engine.GetAccount();
        if (!string.IsNullOrEmpty(data.playername) && account != null && data.playername != account.playername)
            return;

        listAchievements = data.achievements ?? new List<SkAchievement>();
        listCharacterAchievements = data.characterAchievements ?? new List<SkCharacterAchievement>();
        listCharacterStats = data.characterStats ?? new List<SkCharacterStat>();

        if (Instance != null && !Instance.IsHidden())
            Instance.Refresh();
    }

    public void Refresh()
    {
        if (contentRoot == null)
            return;

        UiListUtil.Clear(contentRoot);

        // Inactive achievements are stored with is_active "0"; anything else is shown.
        List<SkAchievement> shown = listAchievements
            .Where(a => a != null && a.is_active != "0")
            .OrderBy(a => GetStateRank(a))
            .ThenBy(a => a.category ?? "")
            .ThenBy(a => a.stat_target_key ?? "")
            .ThenBy(a => a.stat_target_value)
            .ToList();

        int claimed = 0;
        foreach (SkAchievement achievement in shown)
        {
            SkCharacterAchievement characterAchievement = FindCharacterAchievement(achievement.uuid);
            if (IsClaimed(characterAchievement))
                claimed++;
            UIAchievementItem row = CreateRow(achievement);
            row.transform.SetParent(contentRoot, false);
            row.transform.localScale = Vector3.one;
            row.Setup(achievement, characterAchievement, OnClickClaim);

            // Setup divides by the target, so a target of 0 leaves NaN in the bar; such an
            // achievement is reached from the start.
            Image bar = row.goAchievementProgressBar.GetComponent<Image>();
            if (float.IsNaN(bar.fillAmount))
                bar.fillAmount = 1f;
        }

        if (headerLabel != null)
            headerLabel.text = "Achievements: " + claimed + "/" + shown.Count;
        CursorHover.WireInteractiveUnder(contentRoot);
    }

    private void OnClickClaim(UIAchievementItem item)
    {
        if (item == null || item.achievement == null)
            return;
        if (GuestGate.Block("panel_achievements"))
            return;
        Account account = Engine.GetAccount();
        if (Engine.Main == null || account == null)
            return;

        // The button stays visible but cannot send a second claim while the answer is on its way.
        Button claimButton = item.goAchievementButtonClaim.GetComponent<Button>();
        if (claimButton != null)
            claimButton.interactable = false;

        // No reward is chosen on the client: achievements carry no reward data, so the server's
        // reply brings the gains.
        Engine.Main.SendClass(new CTSAchievementsClaimAchievement
        {
            playername = account.playername,
            achievement_uuid = item.achievement.uuid,
            gains = new SkChestGain[0]
        });
        GameAnalytics.Record(AnalyticsEvents.AchievementClaimed, AnalyticsEvents.P.Achievement, item.achievement.uuid);
        // The server answers in order, so this list comes back after the claim is recorded.
        RequestLoadAll();
    }

    private static SkCharacterAchievement FindCharacterAchievement(string achievementUuid)
    {
        return listCharacterAchievements.Find(c => c != null && c.achievement_uuid == achievementUuid);
    }

    private static bool IsClaimed(SkCharacterAchievement characterAchievement)
    {
        return characterAchievement != null && !UIAchievementItem.IsDateStringNullOrEmpty(characterAchievement.reward_claimed_at);
    }

    /// <summary>
    /// Ready to claim first, then in progress, then claimed, matching the three states the row
    /// shows.
    /// </summary>
    private static int GetStateRank(SkAchievement achievement)
    {
        if (IsClaimed(FindCharacterAchievement(achievement.uuid)))
            return 2;
        SkCharacterStat stat = listCharacterStats.Find(s => s != null && s.stat_key == achievement.stat_target_key);
        ulong current = stat == null ? 0 : stat.stat_value;
        return current >= achievement.stat_target_value ? 0 : 1;
    }

    /// <summary>
    /// Builds one row: name and progress texts on the left, the fill bar under them, and the
    /// Claim button and claimed mark on the right.
    /// </summary>
    private static UIAchievementItem CreateRow(SkAchievement achievement)
    {
        GameObject rowGo = new GameObject("Achievement_" + achievement.uuid, typeof(RectTransform), typeof(LayoutElement), typeof(Image));
        LayoutElement layout = rowGo.GetComponent<LayoutElement>();
        layout.minHeight = RowHeight;
        layout.preferredHeight = RowHeight;
        layout.flexibleHeight = 0f;
        rowGo.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.25f);

        TextMeshProUGUI nameText = CreateText(rowGo.transform, "Name", new Vector2(0f, 0.6f), new Vector2(0.75f, 1f), 18f, TextAlignmentOptions.Left);
        nameText.fontStyle = FontStyles.Bold;
        TextMeshProUGUI progress = CreateText(rowGo.transform, "Progress", new Vector2(0f, 0.25f), new Vector2(0.75f, 0.6f), 14f, TextAlignmentOptions.Left);

        GameObject barBack = new GameObject("ProgressBarBack", typeof(RectTransform), typeof(Image));
        barBack.transform.SetParent(rowGo.transform, false);
        SetAnchors(barBack.GetComponent<RectTransform>(), new Vector2(0f, 0.05f), new Vector2(0.75f, 0.2f));
        barBack.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.2f);

        GameObject bar = new GameObject("ProgressBar", typeof(RectTransform), typeof(Image));
        bar.transform.SetParent(barBack.transform, false);
        SetAnchors(bar.GetComponent<RectTransform>(), Vector2.zero, Vector2.one);
        Image barImage = bar.GetComponent<Image>();
        barImage.type = Image.Type.Filled;
        barImage.fillMethod = Image.FillMethod.Horizontal;
        barImage.color = new Color(0.4f, 0.85f, 0.45f, 1f);

        GameObject claim = new GameObject("ButtonClaim", typeof(RectTransform), typeof(Image), typeof(Button));
        claim.transform.SetParent(rowGo.transform, false);
        SetAnchors(claim.GetComponent<RectTransform>(), new Vector2(0.78f, 0.25f), new Vector2(0.98f, 0.75f));
        claim.GetComponent<Image>().color = new Color(0.95f, 0.75f, 0.2f, 1f);
        CreateText(claim.transform, "Text", Vector2.zero, Vector2.one, 16f, TextAlignmentOptions.Center).text = "Claim";

        TextMeshProUGUI success = CreateText(rowGo.transform, "IconSuccess", new Vector2(0.78f, 0.25f), new Vector2(0.98f, 0.75f), 16f, TextAlignmentOptions.Center);
        success.text = "Claimed";
        success.color = new Color(0.4f, 0.85f, 0.45f, 1f);

        UIAchievementItem item = rowGo.AddComponent<UIAchievementItem>();
        item.goAchievementName = nameText.gameObject;
        item.goAchievementProgressText = progress.gameObject;
        item.goAchievementProgressBar = bar;
        item.goAchievementButtonClaim = claim;
        item.goIconSuccess = success.gameObject;
        return item;
    }

    private static TextMeshProUGUI CreateText(Transform parent, string objectName, Vector2 anchorMin, Vector2 anchorMax, float fontSize, TextAlignmentOptions alignment)
    {
        GameObject go = new GameObject(objectName, typeof(RectTransform), typeof(TextMeshProUGUI));
        go.transform.SetParent(parent, false);
        SetAnchors(go.GetComponent<RectTransform>(), anchorMin, anchorMax);
        TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
        tmp.fontSize = fontSize;
        tmp.alignment = alignment;
        tmp.color = Color.white;
        tmp.richText = true;
        tmp.textWrappingMode = TextWrappingModes.Normal;
        tmp.raycastTarget = false;
        return tmp;
    }

    private static void SetAnchors(RectTransform rt, Vector2 anchorMin, Vector2 anchorMax)
    {
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.offsetMin = new Vector2(6f, 2f);
        rt.offsetMax = new Vector2(-6f, -2f);
    }
}
