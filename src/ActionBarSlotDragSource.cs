/*
 * Lets the player drag an action-bar slot's content elsewhere, using the long-press drag of its
 * base class. A drag only begins when the slot holds something. While dragging, a ghost of the
 * slot follows the pointer and this object stops blocking raycasts. When the drag ends, the slot
 * is cleared unless a drop target reported the drop through NotifyDropped or the pointer was
 * released over this same slot. Dropping onto empty space therefore removes the shortcut.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drag d'un slot de barre d'actions (déplacer sur une autre case ou emplacement personnage).
/// Portée par le fond du slot ; le ghost montre le contenu et le frame.
/// </summary>
public class ActionBarSlotDragSource : UiLongPressDragSource
{
    public int slotIndex;

    GameObject _ghost;
    CanvasGroup _cg;
    /// <summary>
    /// Reset at each drag start. Set by a drop target, or by releasing over this slot.
    /// </summary>
    bool _dropHandled;

    /// <summary>Appelé par ActionBarDropTarget avant la mise à jour du slot.</summary>
    public void NotifyDropped()
    {
        _dropHandled = true;
    }

    SpellCatalog.ActionBarSlotDto GetSlotDto()
    {
        PlayerProgressionManager.EnsureExists();
        var slots = PlayerProgressionManager.Instance?.ActionBarSlots;
        // An out-of-range index or missing progression data gives null instead of throwing.
        if (slots == null || slotIndex < 0 || slotIndex >= slots.Length)
            return null;
        return slots[slotIndex];
    }

    bool HasDraggableContent()
    {
        return !PlayerProgressionManager.IsActionBarSlotEmpty(GetSlotDto());
    }

    protected override bool CanBeginItemDrag()
    {
        return enabled && HasDraggableContent();
    }

    protected override Transform ResolveScaleTarget()
    {
        var slot = GetComponent<UIActionBarSlot>();
        if (slot != null && slot.icon != null)
            return slot.icon.transform;
        return transform;
    }

    protected override void OnItemDragBegin(PointerEventData eventData)
    {
        _dropHandled = false;

        _cg = GetComponent<CanvasGroup>();
        // A CanvasGroup is added on the first drag and reused on later ones.
        if (_cg == null)
            _cg = gameObject.AddComponent<CanvasGroup>();
        // Turning off raycast blocking keeps this slot from catching the raycast meant for the
        // drop target under the pointer.
        _cg.blocksRaycasts = false;

        var canvas = GetComponentInParent<Canvas>();
        // The ghost is placed under the enclosing canvas, or under the hierarchy root when there
        // is no canvas.
        var ghostParent = canvas != null ? canvas.transform : transform.root;
        var slot = GetSlotDto();
        Sprite previewSprite = null;
        Color previewColor = Color.white;
        PanelActionBar.TryGetSlotPresentation(slot, out previewSprite, out previewColor);
        _ghost = CreateDragGhost(ghostParent, previewSprite, previewColor, eventData.position);
    }

    protected override void OnItemDragMove(PointerEventData eventData)
    {
        if (_ghost != null && eventData != null)
            _ghost.transform.position = eventData.position;
    }

    protected override void OnItemDragEnd(PointerEventData eventData)
    {
        if (_ghost != null)
        {
            Destroy(_ghost);
            _ghost = null;
        }

        if (_cg != null)
            _cg.blocksRaycasts = true;

        // Without event data the ghost is still removed, but the slot is left unchanged.
        if (eventData == null)
            return;

        if (!_dropHandled && IsPointerOverOwnSlot(eventData))
            _dropHandled = true;

        // Content is checked again, so a slot already emptied during the drag is not cleared a
        // second time.
        if (!_dropHandled && HasDraggableContent())
        {
            PlayerProgressionManager.EnsureExists();
            PlayerProgressionManager.Instance.ClearActionBarSlot(slotIndex);
            if (PanelActionBar.Instance != null)
                PanelActionBar.Instance.RefreshVisuals();
        }
    }

    /// <summary>Lâcher sur la même case = annulation (aligné web, pas de cslot).</summary>
    bool IsPointerOverOwnSlot(PointerEventData eventData)
    {
        RectTransform rt = transform as RectTransform;
        if (rt == null)
            return false;
        return RectTransformUtility.RectangleContainsScreenPoint(
            rt, eventData.position, eventData.pressEventCamera);
    }
}
