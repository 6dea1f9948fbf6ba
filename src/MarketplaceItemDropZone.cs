/*
 * A drop target on the marketplace sell panel. It tints itself green while an active inventory
 * drag hovers over it and returns to its recorded base color on exit or drop. When an item is
 * dropped, it passes the resolved item's type, sprite id, metadata and quantity to the panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>Drop from inventory onto sell panel to show a preview.</summary>
public class MarketplaceItemDropZone : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler {
    public PanelMarketplace panel;

    private Image _img;
    private Color _base;

    private void Awake() {
        _img = GetComponent<Image>();
        // Without an Image, the zone would receive no raycasts. A nearly transparent one is added,
        // and its color becomes the base color restored later.
        if (_img == null) {
            _img = gameObject.AddComponent<Image>();
            _img.color = new Color(1f, 1f, 1f, 0.04f);
        }
        _img.raycastTarget = true;
        _base = _img.color;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (_img != null && eventData.pointerDrag != null
            && InventoryDragResolver.ResolveActiveDrag(eventData.pointerDrag) != null) {
            _img.color = new Color(0.30f, 0.55f, 0.35f, 1f);
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        if (_img != null) {
            _img.color = _base;
        }
    }

    public void OnDrop(PointerEventData eventData) {
        // The tint is cleared before validation, so it resets even when the drop is ignored.
        if (_img != null) {
            _img.color = _base;
        }
        InventoryActionBarDragSource drag = InventoryDragResolver.ResolveActiveDrag(eventData.pointerDrag);
        // Nothing happens unless the drag is active and a panel is assigned.
        if (drag == null || panel == null) {
            return;
        }

        panel.SetSelectedFromDrag(drag.itemType, drag.itemSpriteId, drag.itemMetadata, drag.quantity);
    }
}
