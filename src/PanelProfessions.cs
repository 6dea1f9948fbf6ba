/*
 * Lists every active profession with its level and progress toward the next level. XP comes from
 * PlayerProgressionManager and level thresholds from ProfessionCatalog. While shown, the panel
 * subscribes to OnProfessionsChanged so the rows rebuild when the data changes, and it
 * unsubscribes on hide. GuestGate can block opening through either OnShow or the J key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// Player profession levels. Toggled with J.
/// </summary>
public class PanelProfessions : PanelBase
{
    public static PanelProfessions Instance;

    [Header("Required")]
    public Transform contentRoot;
    public UIProfessionRow rowPrefab;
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
            TooltipSourceHandler.Bind(closeButton, "Close professions");
        }
    }

    public static void EnsureExists()
    {
        if (Instance != null) return;
        Instance = GameObject.FindFirstObjectByType<PanelProfessions>(FindObjectsInactive.Include);
        if (Instance == null)
            Debug.LogWarning("PanelProfessions missing in scene — add under CanvasInterface.");
    }

    public override void OnShow()
    {
        // Blocked users are hidden again before base.OnShow runs.
        if (GuestGate.Block("panel_professions"))
        {
            Hide();
            return;
        }
        base.OnShow();
        PlayerProgressionManager.EnsureExists();
        Refresh();

        if (PlayerProgressionManager.Instance != null)
        {
            // Removing before adding leaves exactly one subscription, however many times OnShow
            // runs.
            PlayerProgressionManager.Instance.OnProfessionsChanged -= Refresh;
            PlayerProgressionManager.Instance.OnProfessionsChanged += Refresh;
        }
    }

    public override void OnHide()
    {
        if (PlayerProgressionManager.Instance != null)
            PlayerProgressionManager.Instance.OnProfessionsChanged -= Refresh;
        base.OnHide();
    }

    public void Refresh()
    {
        if (contentRoot == null || rowPrefab == null) return;

        // A missing manager or a null XP map becomes an empty map, so rows still build with XP
        // read from it.
        Dictionary<string, int> data = PlayerProgressionManager.Instance?.ProfessionXp
            ?? new Dictionary<string, int>();

        if (headerLabel != null)
            headerLabel.text = "Professions";

        UiListUtil.Clear(contentRoot, rowPrefab);

        foreach (ProfessionCatalog.ProfessionDef def in ProfessionCatalog.AllActive())
        {
            int xp = ProfessionCatalog.GetXp(data, def.id);
            int level = ProfessionCatalog.GetLevelFromXp(xp);
            int floor = ProfessionCatalog.TotalXpForLevel(level);
            int next = ProfessionCatalog.TotalXpForLevel(level + 1);
            // Progress is the fraction of the current level's XP span. For example, xp 150 with
            // floor 100 and next 300 gives 50/200 = 0.25. When next is not above floor, progress
            // is 1, which avoids dividing by zero.
            float progress = next > floor ? (float)(xp - floor) / (next - floor) : 1f;
            bool maxed = level >= ProfessionCatalog.MaxLevel;

            UIProfessionRow row = UiListUtil.Spawn(contentRoot, rowPrefab);
            row.Setup(UiCatalogLoc.Profession(def.id, def.displayName), def.description, level, xp, next, progress, maxed);
        }
    }

    void Update()
    {
        // J is ignored while an input field has focus, so typing the letter doesn't toggle the
        // panel.
        if (Input.GetKeyDown(KeyCode.J) && !IsTypingInInput())
        {
            if (GuestGate.Block("panel_professions")) return;
            Toggle();
        }
    }

    /// <summary>
    /// True only when the focused UI object carries a TMP or legacy input field.
    /// </summary>
    static bool IsTypingInInput()
    {
        if (EventSystem.current == null) return false;

        GameObject current = EventSystem.current.currentSelectedGameObject;
        if (current == null) return false;

        if (current.GetComponent<TMP_InputField>() != null) return true;
        if (current.GetComponent<InputField>() != null) return true;

        return false;
    }
}
