/*
 * Makes every graphic inside an inventory item act as a handle for one
 * InventoryActionBarDragSource, so pressing or dragging any child graphic behaves like doing it on
 * the source. AttachToChildren adds one forwarder to each child graphic and points it at the
 * source. Each handler then passes the same event data to the source's matching method. Nothing is
 * relayed while the forwarder or the source is disabled, or while no source is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryDragForwarder : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IInitializePotentialDragHandler, IPointerDownHandler, IPointerUpHandler
{
    public InventoryActionBarDragSource source;

    public static void AttachToChildren(GameObject root, InventoryActionBarDragSource drag)
    {
        if (root == null || drag == null)
            return;
        // Passing true includes inactive children, so graphics that are hidden right now are wired
        // as well. The root object itself is skipped.
        Graphic[] graphics = root.GetComponentsInChildren<Graphic>(true);
        for (int i = 0; i < graphics.Length; i++)
        {
            if (graphics[i] == null || graphics[i].gameObject == root)
                continue;
            InventoryDragForwarder forwarder = graphics[i].gameObject.GetComponent<InventoryDragForwarder>();
            // An existing forwarder is reused, so repeated calls never stack components; a later
            // call simply repoints it to the newer source.
            if (forwarder == null)
                forwarder = graphics[i].gameObject.AddComponent<InventoryDragForwarder>();
            forwarder.source = drag;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!enabled || source == null || !source.enabled)
            return;
        source.OnPointerDown(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!enabled || source == null || !source.enabled)
            return;
        source.OnPointerUp(eventData);
    }

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        if (!enabled || source == null || !source.enabled)
            return;
        source.OnInitializePotentialDrag(eventData);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!enabled || source == null || !source.enabled)
            return;
        // Setting pointerDrag to the source makes the event system send the following drag and
        // end-drag events straight to the source object rather than to this forwarder.
        eventData.pointerDrag = source.gameObject;
        source.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!enabled || source == null || !source.enabled)
            return;
        source.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!enabled || source == null || !source.enabled)
            return;
        source.OnEndDrag(eventData);
    }
}
