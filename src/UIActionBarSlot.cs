/*
 * Drives one action bar slot: it finds its child widgets by name and shows an icon or fallback
 * tint, a name, a quantity, a cooldown fill and a key hint. In play mode, Awake attaches a drop
 * target and a drag source tagged with the slot index. On hover it reads the slot's contents from
 * PlayerProgressionManager by slotIndex. It then shows either an inventory item tooltip with the
 * held quantity or a spell tooltip from SpellCatalog, both ending with hotkey rows.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
	/// <summary>
	/// Action bar slot: icon, cooldown overlay, key hint and hover tooltip.
	/// </summary>
	public class UIActionBarSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	[Tooltip("Set by PanelActionBar when spawned (0..19)")]
	public int slotIndex;

	public Image icon;
	public Image cooldownFill;
	public TextMeshProUGUI keyLabel;
	public TextMeshProUGUI nameLabel;
	/// <summary>Optional: quantity under the name for item slots.</summary>
	public TextMeshProUGUI qtyLabel;
	public Button button;

	private void Awake()
	{
		EnsureRefs();
		// The drag and drop components are added only in play mode, while the reference lookup
		// also runs in the editor.
		if (!Application.isPlaying)
			return;
		var drop = GetComponent<ActionBarDropTarget>();
		if (drop == null)
			drop = gameObject.AddComponent<ActionBarDropTarget>();
		// Each helper gets the slotIndex set at Awake; changing slotIndex here later is not copied
		// to them.
		drop.slotIndex = slotIndex;
		var dragSrc = GetComponent<ActionBarSlotDragSource>();
		if (dragSrc == null)
			dragSrc = gameObject.AddComponent<ActionBarSlotDragSource>();
		dragSrc.slotIndex = slotIndex;
	}

	private void EnsureRefs()
	{
		if (button == null)
			button = GetComponent<Button>();
		// Missing references are filled from direct children named Icon, Cooldown, KeyLabel,
		// NameLabel and QtyLabel. A missing child leaves the field null, and the setters skip it.
		if (icon == null)
		{
			var t = transform.Find("Icon");
			if (t != null)
				icon = t.GetComponent<Image>();
		}
		if (cooldownFill == null)
		{
			var t = transform.Find("Cooldown");
			if (t != null)
				cooldownFill = t.GetComponent<Image>();
		}
		if (keyLabel == null)
		{
			var t = transform.Find("KeyLabel");
			if (t != null)
				keyLabel = t.GetComponent<TextMeshProUGUI>();
		}
		if (nameLabel == null)
		{
			var t = transform.Find("NameLabel");
			if (t != null)
				nameLabel = t.GetComponent<TextMeshProUGUI>();
		}
		if (qtyLabel == null)
		{
			var t = transform.Find("QtyLabel");
			if (t != null)
				qtyLabel = t.GetComponent<TextMeshProUGUI>();
		}

		// If the slot itself has no Image, a dark, nearly opaque background is added so the slot
		// has a graphic to receive pointer events.
		var graphic = GetComponent<Image>();
		if (graphic == null)
		{
			graphic = gameObject.AddComponent<Image>();
			graphic.color = new Color(0.12f, 0.14f, 0.18f, 0.92f);
		}

		graphic.raycastTarget = true; // Always raycast, even if empty
	}

	/// <summary>Sets visuals; pass empty icon + color for empty slot.</summary>
	public void SetVisual(Color iconColor, string name, float cooldown01, string keyText = null)
	{
		// Passes no sprite and no quantity, so the icon shows the flat color and the quantity
		// label is hidden.
		SetVisual(null, iconColor, name, cooldown01, keyText, null);
	}

	/// <summary>Icon sprite if available; otherwise falls back to a tinted color so the slot still reads.</summary>
	public void SetVisual(Sprite iconSprite, Color fallbackColor, string name, float cooldown01, string keyText = null, string qtyText = null)
	{
		EnsureRefs();
		if (icon != null)
		{
			if (iconSprite != null)
			{
				icon.sprite = iconSprite;
				icon.color = Color.white;
				icon.preserveAspect = true;
				icon.enabled = true;
			}
			else
			{
				// This branch leaves icon.enabled as it was and only swaps in the tint.
				icon.sprite = null;
				icon.color = fallbackColor;
			}
		}
		if (nameLabel != null)
			nameLabel.text = name ?? "";
		if (qtyLabel != null)
		{
			bool hasQty = !string.IsNullOrEmpty(qtyText);
			qtyLabel.gameObject.SetActive(hasQty);
			if (hasQty)
				qtyLabel.text = qtyText;
		}
		if (cooldownFill != null)
			cooldownFill.fillAmount = Mathf.Clamp01(cooldown01);
		// A null keyText keeps the label's previous text.
		if (keyLabel != null && keyText != null)
			keyLabel.text = keyText;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Don't show tooltip during drag operations
		if (eventData != null && eventData.pointerDrag != null)
			return;
		
		ShowSlotTooltip();
	}
	public void OnPointerExit(PointerEventData eventData)
	{
		try
		{
			// IsChildOf is also true for the slot itself, so moving onto the slot's own graphic or
			// any child keeps the tooltip open. Any exception during the check falls through to
			// hiding.
			if (eventData.pointerCurrentRaycast.gameObject != null)
			{
				bool isChild = eventData.pointerCurrentRaycast.gameObject.transform.IsChildOf(this.transform);
				if (isChild)
				{
					// Mouse is still over this slot (possibly over a child like the icon). Keep the tooltip open.
					return;
				}
			}
		}
		catch
		{
			// Fallback to hiding if raycast information is unavailable
		}

		PanelTooltip.HideMe();
	}

	private void OnDisable()
	{
		PanelTooltip.HideMe();
	}

	private void ShowSlotTooltip()
	{
		PlayerProgressionManager.EnsureExists();
		var d = PlayerProgressionManager.Instance?.ActionBarSlots;
		// An out-of-range index, missing progression data or an empty slot shows nothing.
		if (d == null || slotIndex < 0 || slotIndex >= d.Length)
			return;
		var s = d[slotIndex];
		if (PlayerProgressionManager.IsActionBarSlotEmpty(s))
			return;

		if (s.kind == (int)SpellCatalog.SpellSlotKind.InventoryItem)
		{
			// Items without a stored type are looked up as "resource". Passing no spell id below
			// adds only the hotkey row.
			string itemType = string.IsNullOrEmpty(s.itemType) ? "resource" : s.itemType;
			int quantity = CommonUtilityInventory.GetTotalItemQuantity(
				Engine.GetAccount()?.ItemsInventory, itemType, s.itemSpriteId);
			string tooltipText = InventoryItemTooltip.Build(itemType, s.itemSpriteId, quantity);
			tooltipText = AppendHotkeyLines(tooltipText, null);
			if (!string.IsNullOrEmpty(tooltipText))
				PanelTooltip.ShowText(tooltipText, TooltipPlacement.AboveCursor);
			return;
		}

		if (s.kind == (int)SpellCatalog.SpellSlotKind.Spell && !string.IsNullOrEmpty(s.spellId))
		{
			var def = SpellCatalog.Get(s.spellId);
			if (def == null) return;

			var lines = new System.Collections.Generic.List<string>(8);
			lines.Add(TooltipStyle.TitleLine(UiCatalogLoc.Spell(def.id, def.displayName)));

			// Tag: spell vs action
			lines.Add(TooltipStyle.Tag(def.isUtility ? "Action" : "Spell",
				def.isUtility ? TooltipStyle.TagAlly : TooltipStyle.Accent));

			if (!string.IsNullOrEmpty(def.description))
				lines.Add(TooltipStyle.Colored(def.description, TooltipStyle.Value));

			// Energy, cooldown and unlock rows appear only for non-utility spells, and only for a
			// positive value or an unlock level above 1. For example, a 2.5 second cooldown reads
			// "2.5s".
			if (!def.isUtility && def.energyCost > 0f)
				lines.Add(TooltipStyle.Row("Energy", TooltipStyle.FormatNumber(def.energyCost), TooltipStyle.Accent));
			if (!def.isUtility && def.cooldownSeconds > 0f)
				lines.Add(TooltipStyle.Row("Cooldown", TooltipStyle.FormatNumber(def.cooldownSeconds) + "s", TooltipStyle.Muted));
			if (!def.isUtility && def.unlockLevel > 1)
				lines.Add(TooltipStyle.Row("Unlock", "Lvl " + TooltipStyle.FormatInt(def.unlockLevel), TooltipStyle.Muted));

			AppendHotkeyLinesToList(lines, s.spellId);

			string body = TooltipStyle.JoinLines(lines.ToArray());
			PanelTooltip.ShowText(body, TooltipPlacement.AboveCursor);
		}
	}

	private string AppendHotkeyLines(string baseText, string spellId)
	{
		var lines = new System.Collections.Generic.List<string>(3);
		if (!string.IsNullOrEmpty(baseText)) lines.Add(baseText);
		AppendHotkeyLinesToList(lines, spellId);
		return TooltipStyle.JoinLines(lines.ToArray());
	}

	private void AppendHotkeyLinesToList(System.Collections.Generic.List<string> lines, string spellId)
	{
		string hotkey = PanelActionBar.GetHotkeyLabelForSlot(slotIndex);
		if (!string.IsNullOrEmpty(hotkey))
			lines.Add(TooltipStyle.Row("Hotkey", hotkey, TooltipStyle.Muted));
		// Four spell ids get a fixed extra row naming an alternate key or chat command.
		if (spellId == "magic_ball")
			lines.Add(TooltipStyle.Row("Throw", "Space", TooltipStyle.Accent));
		if (spellId == "next_target")
			lines.Add(TooltipStyle.Row("Also", "Tab", TooltipStyle.Accent));
		if (spellId == "sit")
			lines.Add(TooltipStyle.Row("Chat", "/sit", TooltipStyle.Muted));
		if (spellId == "sleep")
			lines.Add(TooltipStyle.Row("Chat", "/zzz", TooltipStyle.Muted));
	}
}
