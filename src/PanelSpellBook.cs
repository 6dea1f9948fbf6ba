/*
 * Fills a list with one row per catalog spell, each marked owned when the account level reaches
 * its unlock level. An Actions header row follows, then utility rows that are always owned, and
 * clicking any row casts it through PanelActionBar. The list is cleared and rebuilt on every show.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class PanelSpellBook : PanelBase
{
    public static PanelSpellBook Instance;

    [Header("Required")]
    public Transform contentRoot;
    public UISpellBookRow rowPrefab;

    [Header("Optional")]
    public TextMeshProUGUI titleLabel;
    public Button closeButton;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
        if (closeButton != null)
        {
            // Clearing listeners first leaves Toggle as the only click handler, including any
            // handler set in the inspector.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(Toggle);
            TooltipSourceHandler.Bind(closeButton, "Close spell book", KeyCode.P, TooltipPlacement.AboveCursor);
        }
        if (titleLabel != null)
        {
            titleLabel.text = "Spell Book";
        }
    }

    public static void EnsureExists()
    {
        if (Instance != null) return;
        // FindObjectsInactive.Include finds the panel even when its GameObject is inactive.
        Instance = FindFirstObjectByType<PanelSpellBook>(FindObjectsInactive.Include);
        if (Instance == null)
        {
            Debug.LogWarning("PanelSpellBook missing in scene — add under CanvasInterface.");
        }
    }

    public override void OnShow()
    {
        // For a blocked guest the panel is hidden again before base.OnShow, so no list is built.
        if (GuestGate.Block("panel_spells"))
        {
            Hide();
            return;
        }

        base.OnShow();
        Refresh();
    }

    public void Refresh()
    {
        if (contentRoot == null || rowPrefab == null)
        {
            Debug.LogWarning("PanelSpellBook: assign contentRoot + rowPrefab");
            return;
        }

        UiListUtil.Clear(contentRoot, rowPrefab);

        // Without an account the level counts as 1, so only spells with an unlock level of 1 or
        // lower show as owned.
        int level = Engine.GetAccount()?.Level ?? 1;

        // 按「解锁等级、名称」排序
        foreach (var spell in SpellCatalog.All()
                     .OrderBy(s => s.unlockLevel)
                     .ThenBy(s => s.displayName))
        {
            bool owned = level >= spell.unlockLevel;
            var row = UiListUtil.Spawn<UISpellBookRow>(contentRoot, rowPrefab);
            // A row that fails to spawn is skipped, and the rest of the list is still built.
            if (row == null) continue;
            // The click handler captures only this id string, not the spell object.
            string id = spell.id;
            row.Bind(spell, owned, () =>
            {
                PanelActionBar.CastSpell(id);
            });
        }

        var header = UiListUtil.Spawn<UISpellBookRow>(contentRoot, rowPrefab);
        if (header != null)
            header.BindSectionHeader("Actions");

        foreach (var utility in SpellCatalog.AllUtilities())
        {
            var row = UiListUtil.Spawn<UISpellBookRow>(contentRoot, rowPrefab);
            if (row == null) continue;
            string id = utility.id;
            row.Bind(utility, true, () =>
            {
                PanelActionBar.CastSpell(id);
            });
        }
    }
}
