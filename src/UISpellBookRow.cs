/*
 * Fills a spell catalog row in one of two modes. BindSectionHeader turns the row into an inert
 * heading. Bind shows one SpellDef as title, rich-text body, background tint, icon, drag source
 * and cast button, each varying with unlocked. Text is built with TooltipStyle helpers and
 * localized through UiCatalogLoc and Translate. The drag source that puts a spell on the action
 * bar sits on the icon object when one is wired, otherwise on the row. ConfigureSpellDrag keeps it
 * there and disables a row-level copy, and both bind paths clear spellId whenever dragging must be
 * off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Spell catalog row: green Cast button, locked greyed state, level gating.</summary>
public class UISpellBookRow : MonoBehaviour
{
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI bodyText;
    public Image background;
    public Image iconSpell;
    public Button castButton;
    public SpellBookDragSource dragSource;

    public void BindSectionHeader(string title)
    {
        if (titleText != null)
        {
            titleText.richText = true;
            titleText.color = Color.white;
            titleText.text = TooltipStyle.TitleLine(title);
        }
        if (bodyText != null)
        {
            bodyText.richText = true;
            bodyText.color = Color.white;
            bodyText.text = TooltipStyle.Colored("Utilities for the action bar - not combat spells.", "#7A8494");
        }
        if (background != null)
            background.color = new Color(0.1f, 0.14f, 0.2f, 0.95f);

        if (iconSpell != null)
        {
            iconSpell.sprite = null;
            iconSpell.enabled = false;
        }

        // A row reused as a header must not keep a previous spell draggable.
        if (dragSource == null)
            dragSource = GetComponent<SpellBookDragSource>();
        if (dragSource != null)
        {
            dragSource.spellId = null;
            dragSource.enabled = false;
        }

        // Clears the icon's own source too, which is a different component from the row-level one
        // when an icon is wired.
        DisableIconDrag();

        if (castButton != null)
        {
            castButton.onClick.RemoveAllListeners();
            castButton.interactable = false;
            // An empty tooltip with no key leaves the header's button with nothing to show.
            TooltipSourceHandler.Bind(castButton, "", KeyCode.None);
        }
    }

    public void Bind(SpellCatalog.SpellDef spell, bool unlocked, System.Action onCast)
    {
        // A null spell leaves the row exactly as its previous binding left it.
        if (spell == null) return;

        bool isUtility = spell.isUtility;
        string badge = isUtility ? "Action" : "Spell";

        if (titleText != null)
        {
            titleText.richText = true;
            titleText.color = Color.white;
            // Locked titles are greyed and carry an orange tag; with unlockLevel 5 it reads the
            // translated "Locked · Lvl 5".
            if (unlocked)
                titleText.text = TooltipStyle.TitleLine(UiCatalogLoc.Spell(spell.id, spell.displayName)) + "  " + TooltipStyle.Tag(badge, isUtility ? "#7DDB8A" : "#7EC8FF");
            else
                titleText.text = TooltipStyle.BoldColored(UiCatalogLoc.Spell(spell.id, spell.displayName), "#7A8494")
                    + "  " + TooltipStyle.Tag(Translate.Get("Locked") + " · " + Translate.Get("Lvl") + " " + spell.unlockLevel, "#FFB454");
        }

        if (bodyText != null)
        {
            bodyText.richText = true;
            bodyText.color = Color.white;
            bodyText.text = BuildBodyRichText(spell, unlocked);
        }

        if (background != null)
        {
            background.color = unlocked
                ? new Color(0.14f, 0.18f, 0.24f)
                : new Color(0.1f, 0.1f, 0.12f, 0.8f);
        }

        ApplySpellIcon(spell, unlocked);
        ConfigureSpellDrag(spell, unlocked);

        if (castButton != null)
        {
            castButton.onClick.RemoveAllListeners();
            // Locked spells get no listener and a non-interactable button with a tooltip naming
            // the unlock level.
            if (unlocked && onCast != null)
                castButton.onClick.AddListener(() => onCast());

            castButton.interactable = unlocked;
            string verb = isUtility ? "Use" : "Cast";
            TooltipSourceHandler.Bind(castButton,
                unlocked
                    ? TooltipStyle.JoinLines(TooltipStyle.TitleLine(verb + " " + spell.displayName), TooltipStyle.Colored("Or long-press the icon onto the action bar.", "#7A8494"))
                    : TooltipStyle.JoinLines(TooltipStyle.TitleLine("Locked"), TooltipStyle.Colored(string.Format("Unlocks at level {0}.", spell.unlockLevel), "#7A8494")));
        }
    }

    void ConfigureSpellDrag(SpellCatalog.SpellDef spell, bool unlocked)
    {
        // Prefers the icon as drag handle and falls back to the row object when no icon is wired.
        GameObject iconObj = iconSpell != null ? iconSpell.gameObject : gameObject;
        if (iconSpell != null)
            iconSpell.raycastTarget = true;

        var rowDrag = GetComponent<SpellBookDragSource>();
        // With a separate icon, a row-level source is switched off so only one drag source carries
        // the spell id.
        if (rowDrag != null && iconObj != gameObject)
        {
            rowDrag.spellId = null;
            rowDrag.enabled = false;
        }

        dragSource = iconObj.GetComponent<SpellBookDragSource>();
        // A source is added only for unlocked spells; a locked row without one simply stays
        // without.
        if (dragSource == null && unlocked)
            dragSource = iconObj.AddComponent<SpellBookDragSource>();

        if (dragSource != null)
        {
            dragSource.spellId = unlocked ? spell.id : null;
            dragSource.enabled = unlocked;
        }
    }

    void DisableIconDrag()
    {
        if (iconSpell == null)
            return;
        var drag = iconSpell.GetComponent<SpellBookDragSource>();
        if (drag != null)
        {
            drag.spellId = null;
            drag.enabled = false;
        }
    }

    /// <summary>
    /// Lines in order: description, then a stats and target row for combat spells or a shortcut row
    /// for three utility ids, then an unlock or usage hint.
    /// </summary>
    static string BuildBodyRichText(SpellCatalog.SpellDef spell, bool unlocked)
    {
        var lines = new System.Collections.Generic.List<string>(4);
        if (!string.IsNullOrEmpty(spell.description))
            lines.Add(TooltipStyle.Colored(spell.description, unlocked ? "#F2F4F8" : "#7A8494"));

        if (!spell.isUtility)
        {
            lines.Add(BuildStatsLine(spell));
            string target = TargetLabel(spell.targetMode);
            if (!string.IsNullOrEmpty(target))
                lines.Add(TooltipStyle.Row("Target", target, "#7EC8FF"));
        }
        else if (spell.id == "next_target")
        {
            lines.Add(TooltipStyle.Row("Shortcut", "Tab", "#7EC8FF"));
        }
        else if (spell.id == "sit")
        {
            lines.Add(TooltipStyle.Row("Chat", "/sit", "#7A8494"));
        }
        else if (spell.id == "sleep")
        {
            lines.Add(TooltipStyle.Row("Chat", "/zzz", "#7A8494"));
        }

        if (!unlocked)
            lines.Add(TooltipStyle.Hint(string.Format("Reach level {0} to unlock", spell.unlockLevel)));
        else
            lines.Add(TooltipStyle.Hint(spell.isUtility ? "Long-press icon onto action bar · or Use" : "Long-press icon onto action bar · or Cast"));

        return TooltipStyle.JoinLines(lines.ToArray());
    }

    static string BuildStatsLine(SpellCatalog.SpellDef spell)
    {
        // Values at or below 0.01 count as zero: energyCost 0 shows "Free", 2.5 shows the
        // formatted number; cooldown likewise shows "None" or a value with "s".
        string energy = spell.energyCost > 0.01f
            ? TooltipStyle.RowRawValue("Energy", TooltipStyle.BoldColored(TooltipStyle.FormatNumber(spell.energyCost), "#7EC8FF"))
            : TooltipStyle.Row("Energy", "Free", "#7DDB8A");
        string cooldown = spell.cooldownSeconds > 0.01f
            ? TooltipStyle.RowRawValue("Cooldown", TooltipStyle.BoldColored(TooltipStyle.FormatNumber(spell.cooldownSeconds) + "s", "#FFB454"))
            : TooltipStyle.Row("Cooldown", "None", "#7A8494");
        return energy + "   " + cooldown;
    }

    /// <summary>
    /// Unlisted modes return an empty string, and the body then omits the Target row.
    /// </summary>
    static string TargetLabel(SpellCatalog.SpellTargetMode mode)
    {
        switch (mode)
        {
            case SpellCatalog.SpellTargetMode.OptionalWild: return "Wild (optional)";
            case SpellCatalog.SpellTargetMode.RequiredWild: return "Wild (required)";
            case SpellCatalog.SpellTargetMode.Self: return "Self";
            case SpellCatalog.SpellTargetMode.TeamPets: return "Team pets";
            default: return "";
        }
    }

    void ApplySpellIcon(SpellCatalog.SpellDef spell, bool unlocked)
    {
        if (iconSpell == null)
            return;

        Sprite icon = SpellIconLoader.Get(spell.iconIndex);
        if (icon != null)
        {
            iconSpell.sprite = icon;
            iconSpell.enabled = true;
            iconSpell.preserveAspect = true;
            iconSpell.color = unlocked ? Color.white : new Color(1f, 1f, 1f, 0.4f);
            return;
        }

        // Fallback when iconIndex is missing from atlas — still allow utility drag.
        iconSpell.sprite = null;
        // Without a sprite the icon stays visible only for utilities: cyan for next_target, green
        // for others, or white at 35% alpha when locked.
        iconSpell.enabled = spell.isUtility;
        if (spell.isUtility)
        {
            iconSpell.color = unlocked
                ? (spell.id == "next_target"
                    ? new Color(0.4f, 0.85f, 0.95f, 1f)
                    : new Color(0.55f, 0.75f, 0.45f, 1f))
                : new Color(1f, 1f, 1f, 0.35f);
        }
    }
}
