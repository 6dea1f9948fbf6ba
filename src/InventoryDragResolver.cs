/*
 * Finds the InventoryActionBarDragSource behind a dragged object, which can be the slot root or
 * one of its children. The lookup order is: the object itself, then its parents, then an
 * InventoryDragForwarder's source on the object or a parent, and finally the drag source on the
 * enclosing UIInventoryItem. ResolveActiveDrag adds the rule that the drag must currently be
 * active.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Resolves drag payloads when PointerEventData.pointerDrag is a child (ItemImage, ItemBox)
/// not the slot root that holds InventoryActionBarDragSource.
/// </summary>
public static class InventoryDragResolver {
    public static InventoryActionBarDragSource Resolve(GameObject pointerDragGo) {
        if (pointerDragGo == null) {
            return null;
        }

        InventoryActionBarDragSource drag = pointerDragGo.GetComponent<InventoryActionBarDragSource>();
        if (drag != null) {
            return drag;
        }

        drag = pointerDragGo.GetComponentInParent<InventoryActionBarDragSource>();
        if (drag != null) {
            return drag;
        }

        InventoryDragForwarder forwarder = pointerDragGo.GetComponent<InventoryDragForwarder>();
        // A forwarder whose source is null does not end the search; the lookup moves on to the
        // next step.
        if (forwarder != null && forwarder.source != null) {
            return forwarder.source;
        }

        forwarder = pointerDragGo.GetComponentInParent<InventoryDragForwarder>();
        if (forwarder != null && forwarder.source != null) {
            return forwarder.source;
        }

        UIInventoryItem inventoryItem = pointerDragGo.GetComponentInParent<UIInventoryItem>();
        if (inventoryItem != null) {
            // Can still return null if the enclosing inventory item has no drag source component.
            return inventoryItem.GetComponent<InventoryActionBarDragSource>();
        }

        return null;
    }

    public static InventoryActionBarDragSource ResolveActiveDrag(GameObject pointerDragGo) {
        InventoryActionBarDragSource drag = Resolve(pointerDragGo);
        // Filters out sources that were resolved but are not mid-drag, so drop targets ignore
        // stale references.
        if (drag == null || !drag.IsDragActive) {
            return null;
        }

        return drag;
    }
}
