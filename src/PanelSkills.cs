/*
 * Skill tree panel that lists every skill in the catalog with its points and lets the player spend
 * available points one at a time. OnShow closes the panel again for guests. Otherwise it makes
 * sure the progression manager exists, asks the server to sync skills, draws the rows and
 * subscribes Refresh to OnSkillsChanged; OnHide unsubscribes. Each row's action only sends an
 * allocation request, so the list redraws when OnSkillsChanged runs Refresh while the panel is
 * shown.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// Skill tree UI: K to toggle.
public class PanelSkills : PanelBase
{
    public static PanelSkills Instance;

    [Header("Required")]
    public Transform contentRoot;
    public UISkillRow rowPrefab;
    public TextMeshProUGUI headerLabel;

    [Header("Optional")]
    public Button closeButton;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
        if (closeButton != null)
        {
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(Hide);
            // The tooltip names K, the same key noted for toggling the panel.
            TooltipSourceHandler.Bind(closeButton, "Close skills", KeyCode.K, TooltipPlacement.AboveCursor);
        }
    }

    public static void EnsureExists()
    {
        if (Instance != null) return;
        Instance = Object.FindFirstObjectByType<PanelSkills>(FindObjectsInactive.Include);
        if (Instance == null)
            Debug.LogWarning("PanelSkills missing in scene — add under CanvasInterface.");
    }

    public override void OnShow()
    {
        if (GuestGate.Block("panel_skills"))
        {
            Hide();
            return;
        }
        base.OnShow();
        PlayerProgressionManager.EnsureExists();
        Engine.Main?.SendClass(new CTSSyncSkills());
        Refresh();
        if (PlayerProgressionManager.Instance != null)
        {
            // Removing before adding keeps one subscription however many times the panel is shown.
            PlayerProgressionManager.Instance.OnSkillsChanged -= Refresh;
            PlayerProgressionManager.Instance.OnSkillsChanged += Refresh;
        }
    }

    public override void OnHide()
    {
        if (PlayerProgressionManager.Instance != null) PlayerProgressionManager.Instance.OnSkillsChanged -= Refresh;
        base.OnHide();
    }

    public void Refresh()
    {
        // Returns without drawing if the content root, row prefab or progression manager is
        // missing.
        if (contentRoot == null || rowPrefab == null || PlayerProgressionManager.Instance == null) return;
        var prog = PlayerProgressionManager.Instance;
        if (headerLabel != null)
            headerLabel.text =
                "Points: " + prog.AvailablePoints + " available · " +
                prog.SpentSkillPoints + "/" + prog.TotalSkillPoints + " spent (no respec)";
        UiListUtil.Clear(contentRoot, rowPrefab);
        // Rows are ordered by category number, then by display name.
        var defs = SkillCatalog.All().OrderBy(s => (int)s.category).ThenBy(s => s.displayName);
        foreach (var def in defs)
        {
            // A skill missing from the dictionary counts as 0 points.
            int cur = prog.SkillPoints.TryGetValue(def.id, out var p) ? p : 0;
            // No points available, or for example 3 of max 3 already spent, disables the row's
            // action.
            bool canTier = prog.AvailablePoints > 0 && cur < def.maxPoints;
            var row = UiListUtil.Spawn(contentRoot, rowPrefab);
            if (row == null) continue;
            string sid = def.id; // capture for closure
            row.Bind(
                "<b>" + UiCatalogLoc.Skill(def.id, def.displayName) + "</b> [" + Translate.Get(def.category.ToString()) + "] " + cur + "/" + def.maxPoints,
                def.description,
                cur,
                canTier,
                () =>
                {
                    // Asks for one point only; nothing changes locally until progression reports
                    // the change.
                    Engine.Main?.SendClass(new CTSAllocateSkillPoint { skillId = sid, pointsToAdd = 1 });
                });
        }
    }
}
