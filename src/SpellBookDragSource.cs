/*
 * Lets a spellbook row be dragged by showing a ghost copy of its spell icon that follows the
 * pointer. The overrides run as one sequence: an eligibility check, then begin creates the ghost
 * under the nearest canvas, move repositions it, and end destroys it. The ghost is the only state
 * carried between these calls.
 */
using System;
using Newtonsoft.Json.Linq;

public class SpellBookDragSource : UiLongPressDragSource
{
    public string spellId;
    private UnityEngine.GameObject _ghost;

    protected override bool CanBeginItemDrag()
    {
        // A drag is refused while this component is disabled or no spell id is set, including an
        // empty string.
        return enabled && !string.IsNullOrEmpty(spellId);
    }

    protected override UnityEngine.Transform ResolveScaleTarget()
    {
        // The row may sit on this object or on any ancestor. Without a row or its icon, the
        // component's own transform is used instead.
        UISpellBookRow row = GetComponent<UISpellBookRow>() ?? GetComponentInParent<UISpellBookRow>();
        if (row != null && row.iconSpell != null)
            return row.iconSpell.transform;
        return transform;
    }

    protected override void OnItemDragBegin(UnityEngine.EventSystems.PointerEventData eventData)
    {
        UnityEngine.Canvas drag_canvas = GetComponentInParent<UnityEngine.Canvas>();
        // The ghost is parented under the nearest canvas so it renders with the UI. With no canvas
        // above, it falls back to the hierarchy root.
        UnityEngine.Transform parent = drag_canvas != null ? drag_canvas.transform : transform.root;

        UnityEngine.Sprite sprite = null;
        // White at 0.7 alpha is used only when no row icon is found; otherwise the icon's own
        // sprite and color replace it.
        UnityEngine.Color tint = new UnityEngine.Color(1f, 1f, 1f, 0.7f);
        UISpellBookRow row = GetComponent<UISpellBookRow>() ?? GetComponentInParent<UISpellBookRow>();
        if (row != null && row.iconSpell != null)
        {
            sprite = row.iconSpell.sprite;
            tint = row.iconSpell.color;
        }
        _ghost = CreateDragGhost(parent, sprite, tint, eventData.position);
    }

    protected override void OnItemDragMove(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (_ghost != null && eventData != null)
            _ghost.transform.position = eventData.position;
    }

    protected override void OnItemDragEnd(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (_ghost != null)
        {
            UnityEngine.Object.Destroy(_ghost);
            // Clearing the reference makes later move calls do nothing and turns a repeated end
            // into a no-op.
            _ghost = null;
        }
    }
}
