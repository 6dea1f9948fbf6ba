/*
 * Lets an action bar item be dragged by long press: at drag start it stops the item catching
 * raycasts and spawns a ghost icon under the parent canvas, moves the ghost with the pointer, then
 * restores raycasts and destroys the ghost at drag end.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InventoryActionBarDragSource : UiLongPressDragSource
{
    public string itemType;
    public int itemSpriteId;
    public string itemMetadata;
    public int quantity = 1;

    private CanvasGroup _cg;
    private GameObject _ghost;

    public bool IsItemDragActive => IsDragActive;

    protected override bool CanBeginItemDrag()
    {
        return enabled;
    }

    protected override Transform ResolveScaleTarget()
    {
        UIInventoryItem itemUi = GetComponent<UIInventoryItem>();
        // Prefers the item's sprite child; otherwise this object's own transform is the target.
        if (itemUi != null && itemUi.goSpriteItem != null)
        {
            return itemUi.goSpriteItem.transform;
        }

        return transform;
    }

    protected override void OnItemDragBegin(PointerEventData eventData)
    {
        _cg = GetComponent<CanvasGroup>();
        if (_cg == null)
        {
            _cg = gameObject.AddComponent<CanvasGroup>();
        }
        // Clicks pass through the original item until OnItemDragEnd turns raycasts back on.
        _cg.blocksRaycasts = false;

        Canvas canvas = GetComponentInParent<Canvas>();
        // Uses the hierarchy root when no parent canvas exists.
        Transform ghostParent = canvas != null ? canvas.transform : transform.root;

        Sprite iconSprite = InventoryItemsManager.GetSpriteByTypeAndItemId(itemType, itemSpriteId);
        _ghost = CreateDragGhost(ghostParent, iconSprite, Color.white, eventData.position);
    }

    protected override void OnItemDragMove(PointerEventData eventData)
    {
        if (_ghost != null && eventData != null)
        {
            _ghost.transform.position = eventData.position;
        }
    }

    protected override void OnItemDragEnd(PointerEventData eventData)
    {
        if (_cg != null)
        {
            _cg.blocksRaycasts = true;
        }
        if (_ghost != null)
        {
            Destroy(_ghost);
            // Cleared so later move or end calls skip the destroyed ghost.
            _ghost = null;
        }
    }
}
