/*
 * A ScrollRect that shares wheel and drag input with a parent ScrollRect set through
 * SetParentScroll or WireNestedToParent. Horizontal gestures stay in this list; vertical ones go
 * to the parent when this content does not overflow vertically, or are handed over mid-gesture
 * once this list stops moving at its edge. A drag picks its axis only after 10 pixels of movement,
 * and _dragStarted and _routeToParent carry that choice from OnBeginDrag through OnDrag to
 * OnEndDrag, where ResetDragState clears it. Separately, the horizontal scrollbar is shown only
 * while the content is wider than the viewport, rechecked every LateUpdate.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ScrollRect qui laisse le scroll/drag du parent vers l'extérieur si ce ScrollRect est entièrement visible (pas d'overflow).
/// </summary>
public class NestedScrollRect : ScrollRect
{
    /// <summary>
    /// Smallest normalized position change that counts as movement; below it the list is treated as
    /// stuck at an edge.
    /// </summary>
    private const float MovedEpsilon = 0.0001f;
    /// <summary>
    /// Drag distance in pixels before the axis locks, compared squared: a delta of (6, 8) has
    /// length 10 and locks, while (3, 4) keeps waiting.
    /// </summary>
    private const float AxisLockPixels = 10f;

    private enum AxisLock
    {
        None,
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Target for forwarded input; when null, input stays here, though drags still wait for the
    /// axis lock.
    /// </summary>
    private ScrollRect _parent;
    /// <summary>
    /// True once the current gesture belongs to the parent; within a gesture it only goes from
    /// false to true, until ResetDragState.
    /// </summary>
    private bool _routeToParent;
    private bool _autoHideHorizontalWhenFits = true;
    private AxisLock _axisLock;
    /// <summary>
    /// Sum of drag deltas while no axis is locked, so small moves add up to the threshold.
    /// </summary>
    private Vector2 _axisAccum;
    /// <summary>
    /// Ensures only one OnBeginDrag, to this list or the parent, is sent per gesture.
    /// </summary>
    private bool _dragStarted;

    public void SetParentScroll(ScrollRect parentScroll)
    {
        _parent = parentScroll;
    }

    /// <summary>
    /// Masque la barre horizontale en permanence si le contenu ne dépasse pas la largeur du viewport.
    /// </summary>
    public void SetAutoHideHorizontalWhenFits(bool enabled)
    {
        _autoHideHorizontalWhenFits = enabled;
        RefreshHorizontalScrollbarVisibility();
    }

    /// <summary>
    /// Null arguments, or nested equal to parent, wire nothing and return nested only if it already
    /// is a NestedScrollRect, else null. An existing one is rewired in place; a plain ScrollRect is
    /// replaced on the same GameObject with its settings copied.
    /// </summary>
    public static NestedScrollRect WireNestedToParent(ScrollRect nested, ScrollRect parent)
    {
        if (nested == null || parent == null || nested == parent)
        {
            return nested as NestedScrollRect;
        }

        var existing = nested as NestedScrollRect;
        if (existing != null)
        {
            existing.SetParentScroll(parent);
            existing.SetAutoHideHorizontalWhenFits(true);
            existing.RefreshHorizontalScrollbarAfterLayout();
            return existing;
        }

        var go = nested.gameObject;
        var content = nested.content;
        var viewport = nested.viewport;
        var horizontal = nested.horizontal;
        var vertical = nested.vertical;
        var elasticity = nested.elasticity;
        var inertia = nested.inertia;
        var decel = nested.decelerationRate;
        var scrollSensitivity = nested.scrollSensitivity;
        var horizontalScrollbar = nested.horizontalScrollbar;
        var verticalScrollbar = nested.verticalScrollbar;
        var verticalVis = nested.verticalScrollbarVisibility;
        var horizontalSpacing = nested.horizontalScrollbarSpacing;
        var verticalSpacing = nested.verticalScrollbarSpacing;
        var movementType = nested.movementType;

        // Destroyed immediately rather than at frame end, so the old component is gone before the
        // replacement is looked up and added in this same call.
        Object.DestroyImmediate(nested);

        var replacement = go.GetComponent<NestedScrollRect>();
        if (replacement == null)
        {
            replacement = go.AddComponent<NestedScrollRect>();
        }

        replacement.content = content;
        replacement.viewport = viewport;
        replacement.horizontal = horizontal;
        replacement.vertical = vertical;
        replacement.movementType = movementType;
        replacement.elasticity = elasticity;
        replacement.inertia = inertia;
        replacement.decelerationRate = decel;
        replacement.scrollSensitivity = scrollSensitivity;
        replacement.horizontalScrollbar = horizontalScrollbar;
        replacement.verticalScrollbar = verticalScrollbar;
        // Horizontal visibility is forced to AutoHide rather than copied; the vertical setting is
        // kept.
        replacement.horizontalScrollbarVisibility = ScrollbarVisibility.AutoHide;
        replacement.verticalScrollbarVisibility = verticalVis;
        replacement.horizontalScrollbarSpacing = horizontalSpacing;
        replacement.verticalScrollbarSpacing = verticalSpacing;
        replacement.SetParentScroll(parent);
        replacement._autoHideHorizontalWhenFits = true;
        replacement.RefreshHorizontalScrollbarAfterLayout();
        return replacement;
    }

    private bool ContentOverflowsHorizontal()
    {
        if (!horizontal || content == null)
        {
            return false;
        }

        // Without a viewport, the list's own RectTransform is taken as the visible area.
        var vp = viewport != null ? viewport : transform as RectTransform;
        if (vp == null)
        {
            return false;
        }

        // A 1 pixel tolerance ignores rounding, e.g. content 400.5 wide in a 400 viewport counts
        // as fitting.
        return content.rect.width > vp.rect.width + 1f;
    }

    /// <summary>
    /// Affiche la barre horizontale uniquement quand le contenu dépasse en largeur (sinon masquée).
    /// </summary>
    public void RefreshHorizontalScrollbarVisibility()
    {
        if (!_autoHideHorizontalWhenFits || horizontalScrollbar == null)
        {
            return;
        }

        bool show = ContentOverflowsHorizontal();
        // Toggles only on change, since this runs every LateUpdate.
        if (horizontalScrollbar.gameObject.activeSelf != show)
        {
            horizontalScrollbar.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Recalcule le layout puis la visibilité des scrollbars.
    /// </summary>
    public void RefreshHorizontalScrollbarAfterLayout()
    {
        // Layout is rebuilt first so the compared widths reflect content added this frame.
        if (content != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
        }

        if (viewport != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(viewport);
        }

        RefreshHorizontalScrollbarVisibility();
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        // Rechecked every frame so the bar follows content size changes without an explicit
        // refresh.
        if (_autoHideHorizontalWhenFits)
        {
            RefreshHorizontalScrollbarVisibility();
        }
    }

    private bool ContentOverflowsVertical()
    {
        if (!vertical || content == null)
        {
            return false;
        }

        var vp = viewport != null ? viewport : transform as RectTransform;
        if (vp == null)
        {
            return false;
        }

        return content.rect.height > vp.rect.height + 1f;
    }

    private bool DidNormalizedMove(float vBefore, float hBefore)
    {
        return Mathf.Abs(verticalNormalizedPosition - vBefore) > MovedEpsilon ||
               Mathf.Abs(horizontalNormalizedPosition - hBefore) > MovedEpsilon;
    }

    private static AxisLock DetectAxis(Vector2 delta)
    {
        // Ties go horizontal, e.g. (5, -5) locks Horizontal while (2, 9) locks Vertical.
        return Mathf.Abs(delta.x) >= Mathf.Abs(delta.y) ? AxisLock.Horizontal : AxisLock.Vertical;
    }

    private void ResetDragState()
    {
        _routeToParent = false;
        _axisLock = AxisLock.None;
        _axisAccum = Vector2.zero;
        _dragStarted = false;
    }

    private void StartDragOnResolvedTarget(PointerEventData eventData)
    {
        if (_dragStarted)
        {
            return;
        }

        _dragStarted = true;

        // Horizontal drags always start on this list.
        if (_axisLock == AxisLock.Horizontal)
        {
            _routeToParent = false;
            base.OnBeginDrag(eventData);
            return;
        }

        var parent = _parent;
        // A vertical drag starts on the parent only when this content fits vertically; otherwise
        // it starts here and may still be handed over in OnDrag.
        if (parent != null && !ContentOverflowsVertical())
        {
            _routeToParent = true;
            parent.OnBeginDrag(eventData);
        }
        else
        {
            _routeToParent = false;
            base.OnBeginDrag(eventData);
        }
    }

    public override void OnInitializePotentialDrag(PointerEventData eventData)
    {
        if (_parent != null)
        {
            // The parent is primed too, so it is ready if the drag is later handed to it.
            _parent.OnInitializePotentialDrag(eventData);
        }

        base.OnInitializePotentialDrag(eventData);
    }

    public override void OnScroll(PointerEventData data)
    {
        if (data == null)
        {
            return;
        }

        // The wheel is routed per event with no lock: horizontal input to this list only, vertical
        // input to the parent when this content fits.
        var axis = DetectAxis(data.scrollDelta);

        bool allowParentVerticalScroll = _parent != null && !ContentOverflowsVertical();

        if (axis == AxisLock.Horizontal)
        {
            // Scroll horizontal: uniquement cette liste, jamais le parent.
            base.OnScroll(data);
            return;
        }

        if (allowParentVerticalScroll)
        {
            _parent.OnScroll(data);
            return;
        }

        var vBefore = verticalNormalizedPosition;
        var hBefore = horizontalNormalizedPosition;

        base.OnScroll(data);

        // At an edge the list does not move, e.g. wheel down at the bottom, so the same event
        // scrolls the parent.
        if (_parent != null && !DidNormalizedMove(vBefore, hBefore))
        {
            _parent.OnScroll(data);
        }
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        ResetDragState();

        // A first delta under 10 pixels defers the axis choice to OnDrag, where deltas accumulate.
        if (eventData == null || eventData.delta.sqrMagnitude < AxisLockPixels * AxisLockPixels)
        {
            return;
        }

        _axisLock = DetectAxis(eventData.delta);
        StartDragOnResolvedTarget(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (eventData == null)
        {
            return;
        }

        if (_axisLock == AxisLock.None)
        {
            _axisAccum += eventData.delta;
            if (_axisAccum.sqrMagnitude < AxisLockPixels * AxisLockPixels)
            {
                return;
            }

            // The accumulated delta, not the last one, picks the axis and starts the drag.
            _axisLock = DetectAxis(_axisAccum);
            StartDragOnResolvedTarget(eventData);
        }

        if (!_dragStarted)
        {
            return;
        }

        if (_routeToParent && _parent != null)
        {
            _parent.OnDrag(eventData);
            return;
        }

        if (_axisLock == AxisLock.Horizontal)
        {
            // Drag horizontal: jamais de switch de cible pendant le geste.
            base.OnDrag(eventData);
            return;
        }

        var vBefore = verticalNormalizedPosition;
        var hBefore = horizontalNormalizedPosition;

        base.OnDrag(eventData);

        // The handoff is one way: this list's drag is ended, the parent's is begun and fed the
        // current delta, and later events reach the parent through _routeToParent.
        if (_parent != null && !DidNormalizedMove(vBefore, hBefore))
        {
            // La liste n'a pas bougé : on bascule le drag vers le parent.
            _routeToParent = true;
            base.OnEndDrag(eventData);
            _parent.OnBeginDrag(eventData);
            _parent.OnDrag(eventData);
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        // A routed gesture ends only on the parent; after a handoff, this list's own drag was
        // already ended in OnDrag.
        if (_routeToParent && _parent != null)
        {
            _parent.OnEndDrag(eventData);
            ResetDragState();
            return;
        }

        // Base OnEndDrag runs only if this list began a drag, so a gesture that never passed the
        // threshold sends no end.
        if (_dragStarted && !_routeToParent)
        {
            base.OnEndDrag(eventData);
        }

        ResetDragState();
    }
}
