/*
 * Resizes a parent UI panel when a corner handle is dragged, measuring from the diagonally
 * opposite corner. Initialize must run first: it links the panel, finds the parent Canvas, makes
 * the handle raycastable and records the panel's starting size as the lower bound. OnBeginDrag
 * takes a snapshot of the panel's size, its position and the opposite corner in canvas-local
 * space. Each OnDrag then derives a new size from the pointer and shifts the panel from its
 * drag-start position by the size change.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ResizeAnchor : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{

    [Tooltip("Which corner this anchor is at. Determines resize direction.")]
    public ResizeCorner corner = ResizeCorner.BottomRight;

    private PanelBase panelBase;
    private RectTransform rectTransform;
    private Canvas canvas;

    private Vector2 originalLocalPointerPosition;
    private Vector2 originalPanelSize;
    /// <summary>
    /// Smallest size the panel may be dragged to, read from the parent panel's sizeDelta and kept
    /// once it is non-zero.
    /// </summary>
    private Vector2 initialPanelSize;
    private bool isResizing = false;
    private Vector3 originalPanelPosition;
    private Vector2 originalAnchorLocalPosition;
    private RectTransform panelRect;
    private Vector2 oppositeCornerCanvasPos;
    private Camera eventCamera;

    public void Initialize(PanelBase parentPanel)
    {
        panelBase = parentPanel;
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();

        if (rectTransform == null)
        {
            rectTransform = gameObject.AddComponent<RectTransform>();
        }

        if (GetComponent<UnityEngine.UI.Image>() == null)
        {
            var img = gameObject.AddComponent<UnityEngine.UI.Image>();
            img.color = new Color(1f, 1f, 1f, 0.01f); // Nearly transparent but still raycast-able
        }

        RectTransform parentRect = parentPanel.GetComponent<RectTransform>();
        // The zero check keeps the first recorded size, so calling Initialize again after a resize
        // does not raise the minimum to the enlarged size.
        if (parentRect != null && initialPanelSize == Vector2.zero)
        {
            initialPanelSize = parentRect.sizeDelta;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // A handle that was never initialized, or has no Canvas above it, ignores the drag.
        // isResizing then stays false, so OnDrag ignores it too.
        if (panelBase == null || canvas == null) return;


        isResizing = true;
        panelRect = panelBase.GetComponent<RectTransform>();

        originalPanelSize = panelRect.sizeDelta;
        originalPanelPosition = panelRect.localPosition;
        originalAnchorLocalPosition = rectTransform.anchoredPosition;

        eventCamera = eventData.pressEventCamera;
        oppositeCornerCanvasPos = GetOppositeCornerCanvasPosition();

        // Convert pointer position straight to local point within the canvas
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.transform as RectTransform,
            eventData.position,
            eventData.pressEventCamera,
            out originalLocalPointerPosition
        );
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isResizing || panelBase == null || canvas == null || panelRect == null) return;

        Vector2 localPointerPos;
        bool success = RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.transform as RectTransform,
            eventData.position,
            eventData.pressEventCamera,
            out localPointerPos
        );

        if (!success) return;

        // Example for BottomRight: with the opposite (top-left) corner at (-100, 50) and the
        // pointer at (150, -150), this gives (250, -200), scaled to (287.5, -230), so width 287.5
        // and height 230 before the minimum clamp.
        Vector2 deltaFromOpposite = localPointerPos - oppositeCornerCanvasPos;
        // Scaling by 1.15 makes the new size 15% larger than the pointer's distance from the fixed
        // corner.
        float sensitivity = 1.15f;
        deltaFromOpposite *= sensitivity;

        float newWidth;
        float newHeight;
        // Signs are chosen so that moving the pointer away from the opposite corner gives a
        // positive width and height. The default branch only serves values outside the four named
        // corners.
        switch (corner)
        {
            case ResizeCorner.BottomRight:
                newWidth = deltaFromOpposite.x;
                newHeight = -deltaFromOpposite.y;
                break;
            case ResizeCorner.BottomLeft:
                newWidth = -deltaFromOpposite.x;
                newHeight = -deltaFromOpposite.y;
                break;
            case ResizeCorner.TopRight:
                newWidth = deltaFromOpposite.x;
                newHeight = deltaFromOpposite.y;
                break;
            case ResizeCorner.TopLeft:
                newWidth = -deltaFromOpposite.x;
                newHeight = deltaFromOpposite.y;
                break;
            default:
                newWidth = Mathf.Abs(deltaFromOpposite.x);
                newHeight = Mathf.Abs(deltaFromOpposite.y);
                break;
        }

        // Without a recorded initial size the floor is 200 by 150. A pointer that crosses past the
        // opposite corner gives a negative size, which this clamp raises to the minimum.
        float minWidth = initialPanelSize.x > 0f ? initialPanelSize.x : 200f;
        float minHeight = initialPanelSize.y > 0f ? initialPanelSize.y : 150f;
        newWidth = Mathf.Max(newWidth, minWidth);
        newHeight = Mathf.Max(newHeight, minHeight);

        // Compared with the size at drag start, since the offset is applied to the drag-start
        // position.
        Vector2 sizeChange = new Vector2(newWidth, newHeight) - originalPanelSize;

        Vector3 positionDelta = CalculatePositionDelta(sizeChange, deltaFromOpposite);

        panelRect.sizeDelta = new Vector2(newWidth, newHeight);
        // The offset is always added to the drag-start position, not the current one, so repeated
        // OnDrag calls do not add up shifts.
        panelRect.localPosition = originalPanelPosition + positionDelta;
    }

    private Vector2 GetOppositeCornerCanvasPosition()
    {
        Vector3[] worldCorners = new Vector3[4];
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that order,
        // so each case picks the diagonally opposite index.
        panelRect.GetWorldCorners(worldCorners);
        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        Camera cam = eventCamera ?? Camera.main;

        Vector3 oppositeCorner;
        switch (corner)
        {
            case ResizeCorner.BottomRight:
                oppositeCorner = worldCorners[1];
                break;
            case ResizeCorner.BottomLeft:
                oppositeCorner = worldCorners[2];
                break;
            case ResizeCorner.TopRight:
                oppositeCorner = worldCorners[0];
                break;
            case ResizeCorner.TopLeft:
                oppositeCorner = worldCorners[3];
                break;
            default:
                oppositeCorner = worldCorners[0];
                break;
        }

        Vector2 localPos;
        // The world corner goes to screen space and back into the canvas's local space, the same
        // space OnDrag uses for the pointer.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvasRect,
            RectTransformUtility.WorldToScreenPoint(cam, oppositeCorner),
            cam,
            out localPos
        );
        return localPos;
    }


    private Vector3 CalculatePositionDelta(Vector2 sizeDelta, Vector2 rawSizeDelta)
    {
        // Only the axes whose edge moves with the handle are offset. For BottomLeft, growing 40
        // wider moves the panel 40 left of its drag-start position; BottomRight needs no shift.
        switch (corner)
        {
            case ResizeCorner.BottomRight:
                return Vector3.zero;
            case ResizeCorner.BottomLeft:
                return new Vector3(-sizeDelta.x, 0f, 0f);
            case ResizeCorner.TopRight:
                return new Vector3(0f, -sizeDelta.y, 0f);
            case ResizeCorner.TopLeft:
                return new Vector3(-sizeDelta.x, -sizeDelta.y, 0f);
            default:
                return Vector3.zero;
        }
    }


    public void OnEndDrag(PointerEventData eventData)
    {
        // Clean up state after dragging
        isResizing = false;
    }


    /// <summary>
    /// Corner the handle sits on; its diagonal opposite is the fixed reference during a drag.
    /// </summary>
    public enum ResizeCorner
    {
        BottomRight,
        BottomLeft,
        TopRight,
        TopLeft
    }
}
