/*
 * Makes an action-bar slot accept drops and tints it while a valid drag hovers over it. A drop is
 * checked against three sources in order. Another action-bar slot is moved or swapped. A
 * spell-book entry is stored as kind 0 with its spell id. An inventory item is stored as kind 1
 * with its type and sprite id. Each accepted drop writes to the player progression data and then
 * refreshes the action-bar panel when one exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Barre d'actions — slot cible des drops inventaire / grimoire.
/// </summary>
public class ActionBarDropTarget : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Overwritten in Awake from a UIActionBarSlot on the same object when there is one, replacing
    /// any Inspector value.
    /// </summary>
    public int slotIndex;

    Image _img;
    Color _base;

    void Awake()
    {
        _img = GetComponent<Image>();
        // The original color is saved so that exit and drop can restore it; white is used when
        // there is no Image.
        _base = _img != null ? _img.color : Color.white;
        var slot = GetComponent<UIActionBarSlot>();
        if (slot != null)
            slotIndex = slot.slotIndex;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_img == null || eventData == null || eventData.pointerDrag == null)
            return;
        // Highlights only when a source really has a drag in progress, so hovering with an
        // inactive dragged object changes nothing.
        if (!HasActiveDropSource(eventData.pointerDrag))
            return;
        _img.color = new Color(0.3f, 0.45f, 0.7f, 1f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (_img != null)
            _img.color = _base;
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (_img != null)
            _img.color = _base;

        var slotSrc = eventData.pointerDrag != null
            ? eventData.pointerDrag.GetComponent<ActionBarSlotDragSource>()
            : null;
        if (slotSrc != null && slotSrc.IsDragActive)
        {
            // The source is told before the move, so its drag-end handling does not clear the slot
            // the content came from.
            slotSrc.NotifyDropped();
            PlayerProgressionManager.EnsureExists();
            PlayerProgressionManager.Instance.MoveOrSwapActionBarSlots(slotSrc.slotIndex, slotIndex);
            if (PanelActionBar.Instance != null)
                PanelActionBar.Instance.RefreshVisuals();
            return;
        }

        // GetComponentInParent lets a drag that starts on a child of a spell entry still count.
        var spellSrc = eventData.pointerDrag != null
            ? eventData.pointerDrag.GetComponentInParent<SpellBookDragSource>()
            : null;
        // A spell source with an empty id falls through to the inventory check instead of writing
        // a blank slot.
        if (spellSrc != null && spellSrc.IsDragActive && !string.IsNullOrEmpty(spellSrc.spellId))
        {
            PlayerProgressionManager.EnsureExists();
            PlayerProgressionManager.Instance.SetLocalActionBarSlot(slotIndex,
                new SpellCatalog.ActionBarSlotDto { slotIndex = slotIndex, kind = 0, spellId = spellSrc.spellId });
            if (PanelActionBar.Instance != null)
                PanelActionBar.Instance.RefreshVisuals();
            return;
        }

        var inv = InventoryDragResolver.ResolveActiveDrag(eventData.pointerDrag);
        if (inv != null)
        {
            PlayerProgressionManager.EnsureExists();
            PlayerProgressionManager.Instance.SetLocalActionBarSlot(slotIndex,
                new SpellCatalog.ActionBarSlotDto
                {
                    slotIndex = slotIndex,
                    kind = 1,
                    itemType = inv.itemType,
                    itemSpriteId = inv.itemSpriteId
                });
            if (PanelActionBar.Instance != null)
                PanelActionBar.Instance.RefreshVisuals();
            // The message shows a 1-based slot number; for example, index 0 reads as slot 1.
            CanvasInterface.Instance?.AddCanalMessage("Item shortcut set on slot " + (slotIndex + 1),
                EnumCanalMessageType.ROOM);
        }
    }

    /// <summary>Priorité slot → grimoire → inventaire (aligné web).</summary>
    static bool HasActiveDropSource(GameObject pointerDrag)
    {
        // Checks the same sources in the same order as OnDrop.
        var slot = pointerDrag.GetComponent<ActionBarSlotDragSource>();
        if (slot != null && slot.IsDragActive)
            return true;
        var spell = pointerDrag.GetComponentInParent<SpellBookDragSource>();
        if (spell != null && spell.IsDragActive)
            return true;
        return InventoryDragResolver.ResolveActiveDrag(pointerDrag) != null;
    }
}
