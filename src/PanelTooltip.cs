/*
 * Draws one shared text tooltip near the mouse cursor, keeps it above all other UI, and lets
 * pointer events pass through it. ShowText translates the text, records the placement mode,
 * updates the label, shows the panel and positions it at once. While visible, Update repositions
 * it every frame and LateUpdate re-asserts its draw order. Positioning measures the panel's
 * screen-space bounding box after a forced layout rebuild. It then picks a spot inside the window
 * margins and outside a square around the pointer, shifting and re-measuring up to eight times
 * until both hold.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelTooltip : PanelBase
{
    public static PanelTooltip Instance;
    /// <summary>
    /// Its TextMeshProUGUI receives the tooltip string, and its rect is included in the measured
    /// bounds.
    /// </summary>
    public GameObject goText;

    /// <summary>
    /// Holds the last string written to the label, so repeated ShowText calls with the same text
    /// skip the assignment. HideMe clears it so the next show always writes.
    /// </summary>
    string _lastShownText;
    /// <summary>
    /// Set by each ShowText call. BesideCursor widens the side gap and raises the window margins
    /// used by the placement methods.
    /// </summary>
    TooltipPlacement _placement;

    /// <summary>
    /// Minimum distance, in screen pixels, between the tooltip and each window edge.
    /// </summary>
    const float EdgeMargin = 12f;
    /// <summary>与鼠标命中点在四周留出的空气隙（逻辑像素级，会落到 Canvas 单位上）。</summary>
    const float PointerGap = 28f;
    const float BesideHorizontalExtra = 36f;
    /// <summary>
    /// In BesideCursor mode the tooltip's bottom must stay at least this high above the window
    /// bottom.
    /// </summary>
    const float BesideHudBottomMargin = 200f;
    /// <summary>盖住顶栏，顶部最多到该线（小于 Screen.height）。</summary>
    const float BesideHudTopMargin = 48f;

    /// <summary>
    /// Nearest ancestor canvas, used to choose the camera for screen/world conversions.
    /// </summary>
    Canvas _canvas;
    CanvasGroup _canvasGroup;
    /// <summary>
    /// The tooltip's own canvas, which overrides sorting so it draws above sibling panels.
    /// </summary>
    Canvas _overlayCanvas;
    const int TooltipCanvasSortingOrder = 5000;

    /// <summary>
    /// Reused buffer for GetWorldCorners, so measuring a rect allocates no new array.
    /// </summary>
    readonly Vector3[] _worldCorners = new Vector3[4];

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
        // GetComponentInParent also checks this object, so this can be the tooltip's own canvas.
        // EventCamera then searches again, starting from the parent.
        _canvas = GetComponentInParent<Canvas>();
        EnsureTopmostCanvas();
        EnsureNoRaycasts();
        Hide();
    }

    protected override bool ShouldPlaySfxOnShow() => false;

    public override void OnShow()
    {
        EnsureNoRaycasts();
        EnsureTopmostCanvas();
    }

    /// <summary>
    /// Tooltip 应永远画在所有面板之上：把它的 sortingOrder 抬到一个远高于其它面板的常量，
    /// 并且保持它在父 Canvas 里是最后一个子节点。
    /// </summary>
    void EnsureTopmostCanvas()
    {
        if (_overlayCanvas == null)
        {
            _overlayCanvas = GetComponent<Canvas>();
            if (_overlayCanvas == null)
                _overlayCanvas = gameObject.AddComponent<Canvas>();
        }

        // Only ancestors are searched, so the tooltip's own canvas is never picked as the parent.
        Canvas parentCanvas = null;
        for (var t = transform.parent; t != null; t = t.parent)
        {
            var c = t.GetComponent<Canvas>();
            if (c != null) { parentCanvas = c; break; }
        }
        if (parentCanvas == null) parentCanvas = _canvas;

        _overlayCanvas.overrideSorting = true;
        _overlayCanvas.sortingOrder = TooltipCanvasSortingOrder;

        // Copying the parent's render mode, camera, plane distance and sorting layer keeps the
        // tooltip in the same space as the rest of the UI, so only the draw order differs.
        if (parentCanvas != null)
        {
            _overlayCanvas.renderMode = parentCanvas.renderMode;
            _overlayCanvas.worldCamera = parentCanvas.worldCamera;
            _overlayCanvas.planeDistance = parentCanvas.planeDistance;
            _overlayCanvas.sortingLayerID = parentCanvas.sortingLayerID;
        }

        // 物理排序里也把 tooltip 放到末尾，并由 LateUpdate 持续兜底（其它脚本可能重排 sibling）。
        if (transform.parent != null && transform.GetSiblingIndex() != transform.parent.childCount - 1)
            transform.SetAsLastSibling();
    }

    /// <summary>Some parent panels call BringToFront when they open; re-assert tooltip on top.</summary>
    public override void BringToFront()
    {
        EnsureTopmostCanvas();
    }

    void EnsureNoRaycasts()
    {
        // Raycasts are turned off on both the group and every child graphic, inactive ones
        // included, so the element under the cursor keeps receiving pointer events.
        _canvasGroup = GetComponent<CanvasGroup>();
        if (_canvasGroup == null)
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
        _canvasGroup.blocksRaycasts = false;
        _canvasGroup.interactable = false;

        var graphics = GetComponentsInChildren<Graphic>(true);
        for (int i = 0; i < graphics.Length; i++)
        {
            if (graphics[i] != null)
                graphics[i].raycastTarget = false;
        }
    }

    Camera EventCamera
    {
        get
        {
            // Re-resolved whenever it is unset or points at the tooltip's own canvas.
            if (_canvas == null || _canvas == _overlayCanvas)
            {
                _canvas = null;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        _canvas = c;
                        break;
                    }
                }
            }

            // Screen Space Overlay canvases convert with a null camera. Other modes use the canvas
            // camera, or Camera.main if none is assigned.
            if (_canvas == null || _canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                return null;
            return _canvas.worldCamera != null ? _canvas.worldCamera : Camera.main;
        }
    }

    void Update()
    {
        // A hidden tooltip skips all work; a visible one follows the cursor every frame.
        if (IsHidden()) return;
        Reposition();
    }

    void LateUpdate()
    {
        if (IsHidden()) return;
        EnsureTopmostCanvas();
    }

    void Reposition()
    {
        var rt = transform as RectTransform;
        if (rt == null) return;

        // Layout is rebuilt first so the measured bounds match the current text.
        RefreshLayout(rt);

        GetScreenAabb(rt, out var minX, out var minY, out var maxX, out var maxY);
        // Sizes are floored at 48 by 28 pixels before candidate spots are tested.
        float width = Mathf.Max(48f, maxX - minX);
        float height = Mathf.Max(28f, maxY - minY);

        Vector2 mouse = Input.mousePosition;
        float screenW = Screen.width;
        float screenH = Screen.height;

        if (!TryPickClearScreenRect(mouse, width, height, screenW, screenH, out var left, out var bottom))
            ForceFallbackScreenRect(mouse, width, height, screenW, screenH, out left, out bottom);
        // This moves the pivot by the gap between the chosen spot and the box's bottom-left
        // corner. The corner can land elsewhere, so the loop below re-measures.
        MoveSoScreenBottomLeftIs(rt, left, bottom);

        // Each pass re-measures and returns as soon as the box is clear of the pointer and inside
        // the margins. Otherwise it shifts by the gap between the new target and the current
        // corner: minX 100 with target left 130 moves it 30 pixels right. After eight passes the
        // last shift stands.
        for (int iter = 0; iter < 8; iter++)
        {
            GetScreenAabb(rt, out minX, out minY, out maxX, out maxY);
            width = Mathf.Max(48f, maxX - minX);
            height = Mathf.Max(28f, maxY - minY);

            if (IsScreenRectClearOfPointer(minX, minY, maxX, maxY, mouse) &&
                FitsWindow(minX, minY, maxX, maxY, screenW, screenH))
                return;

            if (!TryPickClearScreenRect(mouse, width, height, screenW, screenH, out left, out bottom))
                ForceFallbackScreenRect(mouse, width, height, screenW, screenH, out left, out bottom);

            float dx = left - minX;
            float dy = bottom - minY;
            ShiftByScreenDelta(rt, dx, dy);
        }
    }

    /// <summary>
    /// Horizontal gap between cursor and tooltip: 64 pixels beside the cursor, 28 otherwise.
    /// </summary>
    float SideGap => _placement == TooltipPlacement.BesideCursor ? 64f : PointerGap;

    void ForceFallbackScreenRect(
        Vector2 mouse,
        float w,
        float h,
        float screenW,
        float screenH,
        out float left,
        out float bottom)
    {
        // Used when no candidate passed both checks. It picks a side with simple fit tests, then
        // clamps into the margins without rechecking the pointer square.
        float bottomMargin = _placement == TooltipPlacement.BesideCursor ? Mathf.Max(EdgeMargin, BesideHudBottomMargin) : EdgeMargin;
        float topMargin = _placement == TooltipPlacement.BesideCursor ? Mathf.Max(EdgeMargin, BesideHudTopMargin) : EdgeMargin;
        float sg = SideGap;
        if (_placement == TooltipPlacement.BesideCursor)
        {
            float y0 = mouse.y - h * 0.5f;
            // Example with a 1920-pixel-wide window, w 300 and mouse.x 1700: 1700 + 64 + 300 =
            // 2064 exceeds 1908, so left becomes 1700 - 64 - 300 = 1336.
            if (mouse.x + sg + w <= screenW - EdgeMargin)
            {
                left = mouse.x + sg;
                bottom = y0;
            }
            else
            {
                left = mouse.x - sg - w;
                bottom = y0;
            }
        }
        else if (mouse.y + PointerGap + h <= screenH - topMargin)
        {
            bottom = mouse.y + PointerGap;
            left = mouse.x - w * 0.35f;
        }
        else if (mouse.x + PointerGap + w <= screenW - EdgeMargin)
        {
            left = mouse.x + PointerGap;
            bottom = mouse.y - h * 0.5f;
        }
        else
        {
            left = mouse.x - PointerGap - w;
            bottom = mouse.y - h * 0.5f;
        }

        left = Mathf.Clamp(left, EdgeMargin, screenW - EdgeMargin - w);
        bottom = Mathf.Clamp(bottom, bottomMargin, screenH - topMargin - h);
    }

    bool TryPickClearScreenRect(
        Vector2 mouse,
        float w,
        float h,
        float screenW,
        float screenH,
        out float left,
        out float bottom)
    {
        float sg = SideGap;
        float yAbove = mouse.y + PointerGap;
        float yBelow = mouse.y - PointerGap - h;
        float xR = mouse.x + sg;
        float xL = mouse.x - sg - w;
        // xCenter puts 35% of the width left of the cursor and 65% to its right.
        float xCenter = mouse.x - w * 0.35f;
        float cy = mouse.y - h * 0.5f;
        // A cursor in the left 55% of the window prefers the right side; at 1920 pixels wide, that
        // means x below 1056.
        bool preferRight = mouse.x < screenW * 0.55f;

        Vector2[] options;
        // BesideCursor tries the preferred side at mid-height, then the other side, then both
        // sides above, then both below, then centred above and below.
        if (_placement == TooltipPlacement.BesideCursor)
        {
            float a = preferRight ? xR : xL;
            float b = preferRight ? xL : xR;
            options = new[]
            {
                new Vector2(a, cy),
                new Vector2(b, cy),
                new Vector2(a, yAbove),
                new Vector2(b, yAbove),
                new Vector2(a, yBelow),
                new Vector2(b, yBelow),
                new Vector2(xCenter, yAbove),
                new Vector2(xCenter, yBelow)
            };
        }
        else
        {
            // Other modes try every position above the cursor before any position below it.
            options = new[]
            {
                new Vector2(xCenter, yAbove),
                new Vector2(mouse.x + 5.6f, yAbove),
                new Vector2(mouse.x - w - 5.6f, yAbove),
                new Vector2(mouse.x + PointerGap, yAbove),
                new Vector2(mouse.x - PointerGap - w, yAbove),
                new Vector2(xCenter, yBelow),
                new Vector2(mouse.x + PointerGap, yBelow),
                new Vector2(mouse.x - PointerGap - w, yBelow)
            };
        }

        // The first candidate that is inside the margins and clear of the pointer square wins, so
        // option order is the priority order.
        for (int i = 0; i < options.Length; i++)
        {
            float ox = options[i].x;
            float oy = options[i].y;
            float ex = ox + w;
            float ey = oy + h;
            if (!FitsWindow(ox, oy, ex, ey, screenW, screenH)) continue;
            if (!IsScreenRectClearOfPointer(ox, oy, ex, ey, mouse)) continue;
            left = ox;
            bottom = oy;
            return true;
        }

        left = 0;
        bottom = 0;
        return false;
    }

    bool FitsWindow(float minX, float minY, float maxX, float maxY, float screenW, float screenH)
    {
        // beside 模式下缘抬到 BesideHudBottomMargin，上缘为顶栏留出 BesideHudTopMargin。
        float bottomMargin = _placement == TooltipPlacement.BesideCursor ? Mathf.Max(EdgeMargin, BesideHudBottomMargin) : EdgeMargin;
        float topMargin = _placement == TooltipPlacement.BesideCursor ? Mathf.Max(EdgeMargin, BesideHudTopMargin) : EdgeMargin;
        // In AboveCursor mode all four margins are 12 pixels.
        return minX >= EdgeMargin && minY >= bottomMargin && maxX <= screenW - EdgeMargin && maxY <= screenH - topMargin;
    }

    /// <summary>Whole panel must stay clear of a square around the cursor so the hit never overlaps the pointer.</summary>
    static bool IsScreenRectClearOfPointer(float minX, float minY, float maxX, float maxY, Vector2 mouse)
    {
        // The square is 56 pixels on a side and centred on the cursor. For a cursor at (500, 400)
        // it spans x 472–528 and y 372–428, so a box whose bottom sits at y 428 is clear.
        float qx = mouse.x - PointerGap;
        float qy = mouse.y - PointerGap;
        float qw = 2f * PointerGap;
        float qh = 2f * PointerGap;
        // The rect is clear when it lies wholly on one side of the square; touching an edge counts
        // as clear.
        return maxX <= qx || minX >= qx + qw || maxY <= qy || minY >= qy + qh;
    }

    void GetScreenAabb(RectTransform rt, out float minX, out float minY, out float maxX, out float maxY)
    {
        // Extremes start inverted so the first point sets them. If nothing is added, minX stays
        // above maxX and a 0–1 box is returned instead.
        minX = minY = float.MaxValue;
        maxX = maxY = float.MinValue;
        EncapsulateScreen(rt, ref minX, ref minY, ref maxX, ref maxY);

        // Include every graphic in the panel tree so long text / wide stat columns expand the AABB before flip/clamp.
        var graphics = GetComponentsInChildren<Graphic>(true);
        for (int i = 0; i < graphics.Length; i++)
        {
            // Inactive or disabled graphics are left out of the bounds.
            if (graphics[i] == null || !graphics[i].isActiveAndEnabled) continue;
            EncapsulateScreen(graphics[i].rectTransform, ref minX, ref minY, ref maxX, ref maxY);
        }

        if (goText != null)
        {
            var trt = goText.GetComponent<RectTransform>();
            if (trt != null) EncapsulateScreen(trt, ref minX, ref minY, ref maxX, ref maxY);
        }

        if (minX > maxX)
        {
            minX = minY = 0;
            maxX = maxY = 1;
        }
    }

    void EncapsulateScreen(RectTransform r, ref float minX, ref float minY, ref float maxX, ref float maxY)
    {
        if (r == null) return;
        // Each corner is projected with the event camera, so the bounds are in screen pixels
        // whatever the render mode.
        r.GetWorldCorners(_worldCorners);
        var cam = EventCamera;
        for (int i = 0; i < 4; i++)
        {
            Vector2 s = RectTransformUtility.WorldToScreenPoint(cam, _worldCorners[i]);
            if (s.x < minX) minX = s.x;
            if (s.y < minY) minY = s.y;
            if (s.x > maxX) maxX = s.x;
            if (s.y > maxY) maxY = s.y;
        }
    }

    void MoveSoScreenBottomLeftIs(RectTransform rt, float targetLeft, float targetBottom)
    {
        GetScreenAabb(rt, out var minX, out var minY, out _, out _);
        ShiftByScreenDelta(rt, targetLeft - minX, targetBottom - minY);
    }

    void ShiftByScreenDelta(RectTransform rt, float dx, float dy)
    {
        // Shifts smaller than a hundredth of a pixel on both axes are skipped.
        if (Mathf.Abs(dx) < 0.01f && Mathf.Abs(dy) < 0.01f) return;
        var cam = EventCamera;
        // The pivot is moved in screen space and mapped back onto the parent's plane. If that
        // mapping fails, the screen point is used as the world position, keeping the old z.
        Vector2 screen = RectTransformUtility.WorldToScreenPoint(cam, rt.position);
        screen.x += dx;
        screen.y += dy;
        var parent = rt.parent as RectTransform;
        if (parent != null && RectTransformUtility.ScreenPointToWorldPointInRectangle(
                parent, screen, cam, out var world))
        {
            rt.position = world;
            return;
        }

        rt.position = new Vector3(screen.x, screen.y, rt.position.z);
    }

    void RefreshLayout(RectTransform rt)
    {
        if (goText != null)
        {
            // The text mesh is regenerated before the layout rebuilds so its preferred size
            // reflects the new string. ForceUpdateCanvases then applies everything before any
            // corners are read.
            var tmp = goText.GetComponent<TextMeshProUGUI>();
            if (tmp != null)
                tmp.ForceMeshUpdate(true);
            var trt = goText.GetComponent<RectTransform>();
            if (trt != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(trt);
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        Canvas.ForceUpdateCanvases();
    }

    public static void ShowText(string text, TooltipPlacement placement = TooltipPlacement.AboveCursor)
    {
        // Null, empty and whitespace-only text do nothing, leaving any current tooltip as it is.
        if (Instance == null || string.IsNullOrEmpty(text) || string.IsNullOrEmpty(text.Trim())) return;
        // Panels pass paths or stat keys with English defaults; rich text must stay literal.
        string resolved = text.IndexOf('<') >= 0 ? text : Translate.Get(text);
        Instance._placement = placement;
        Instance.EnsureNoRaycasts();
        Instance.EnsureTopmostCanvas();
        var tmp = Instance.goText != null ? Instance.goText.GetComponent<TextMeshProUGUI>() : null;
        if (tmp != null && Instance._lastShownText != resolved)
        {
            tmp.text = resolved;
            Instance._lastShownText = resolved;
        }
        if (Instance.IsHidden()) Instance.Show();
        // Positioning here places the tooltip on its first visible frame instead of waiting for
        // Update.
        Instance.Reposition();
    }

    public static void HideMe()
    {
        if (Instance != null && !Instance.IsHidden())
        {
            Instance._lastShownText = null;
            Instance.Hide();
        }
    }

}
