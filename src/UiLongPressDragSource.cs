/*
 * Base of the UI drag sources that only start dragging after a long press (bag cells, action-bar
 * slots, spell-book icons). A press arms a timer on the unscaled clock; once it has run for
 * LongPressSeconds the scale target grows a little to show that the item can now be dragged. A
 * drag that begins after that point is this source's own drag and is handed to the OnItemDrag*
 * overrides. A drag that begins earlier is a plain swipe: it is passed on to the nearest parent
 * that handles drags (a scroll list), so lists still scroll under the finger.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class UiLongPressDragSource : MonoBehaviour, IPointerDownHandler, IPointerUpHandler,
    IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>How long the pointer must stay down before a drag may start.</summary>
    public float longPressSeconds = 0.35f;
    /// <summary>Scale applied to the scale target while the long press is ready.</summary>
    public float longPressScale = 1.12f;

    /// <summary>Edge length of a drag ghost when the source has no usable rect.</summary>
    const float DefaultGhostSize = 56f;

    bool _pointerDown;
    float _pressStartedAt;
    bool _longPressReady;
    bool _dragActive;

    Transform _scaledTarget;
    Vector3 _scaledTargetBase;

    /// <summary>Parent that receives a swipe started before the long press ended.</summary>
    GameObject _forwardDragTarget;

    /// <summary>True from the start of a long-press drag until its end, drop included.</summary>
    public bool IsDragActive => _dragActive;

    /// <summary>Whether this source may start a drag now; checked on press and on drag start.</summary>
    protected virtual bool CanBeginItemDrag()
    {
        return enabled;
    }

    /// <summary>The transform that grows while the long press is ready.</summary>
    protected virtual Transform ResolveScaleTarget()
    {
        return transform;
    }

    protected virtual void OnItemDragBegin(PointerEventData eventData)
    {
    }

    protected virtual void OnItemDragMove(PointerEventData eventData)
    {
    }

    protected virtual void OnItemDragEnd(PointerEventData eventData)
    {
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            return;
        if (_dragActive || !CanBeginItemDrag())
            return;
        _pointerDown = true;
        _longPressReady = false;
        _pressStartedAt = Time.unscaledTime;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // A drag in progress is ended by OnEndDrag, which the event system sends after the up.
        _pointerDown = false;
        _longPressReady = false;
        RestoreScale();
    }

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        _forwardDragTarget = null;
        // A parent scroll list gets its own initialisation, so it is ready if the swipe is passed
        // on to it.
        var parentHandler = FindParentHandler<IInitializePotentialDragHandler>();
        if (parentHandler != null && eventData != null)
            ExecuteEvents.Execute(parentHandler, eventData, ExecuteEvents.initializePotentialDrag);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (eventData == null)
            return;

        if (_pointerDown && IsLongPressElapsed() && CanBeginItemDrag())
        {
            _longPressReady = true;
            RestoreScale();
            _dragActive = true;
            PanelTooltip.HideMe();
            OnItemDragBegin(eventData);
            return;
        }

        // Too early: this is a swipe. The press is forgotten so the long press cannot fire under a
        // moving finger, and the drag goes to the parent list from now on.
        _pointerDown = false;
        RestoreScale();
        _forwardDragTarget = FindParentHandler<IBeginDragHandler>();
        if (_forwardDragTarget == null)
            return;
        eventData.pointerDrag = _forwardDragTarget;
        ExecuteEvents.Execute(_forwardDragTarget, eventData, ExecuteEvents.beginDragHandler);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_dragActive)
        {
            OnItemDragMove(eventData);
            return;
        }
        if (_forwardDragTarget != null && eventData != null)
            ExecuteEvents.Execute(_forwardDragTarget, eventData, ExecuteEvents.dragHandler);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (_dragActive)
        {
            try
            {
                OnItemDragEnd(eventData);
            }
            finally
            {
                _dragActive = false;
                _pointerDown = false;
                _longPressReady = false;
            }
            return;
        }
        if (_forwardDragTarget != null && eventData != null)
            ExecuteEvents.Execute(_forwardDragTarget, eventData, ExecuteEvents.endDragHandler);
        _forwardDragTarget = null;
    }

    protected virtual void Update()
    {
        if (!_pointerDown || _longPressReady || _dragActive)
            return;
        if (!IsLongPressElapsed())
            return;
        _longPressReady = true;
        // The source can become unusable while held (for example the slot was emptied).
        if (!CanBeginItemDrag())
        {
            _pointerDown = false;
            return;
        }
        ApplyScale();
    }

    /// <summary>
    /// A source switched off mid-drag still ends its drag, without event data, so its ghost is
    /// removed.
    /// </summary>
    protected virtual void OnDisable()
    {
        _pointerDown = false;
        _longPressReady = false;
        _forwardDragTarget = null;
        RestoreScale();
        if (!_dragActive)
            return;
        _dragActive = false;
        OnItemDragEnd(null);
    }

    /// <summary>
    /// Makes a pointer-following image under parent at the screen position pos. The ghost takes
    /// no raycasts, so the drop target under the pointer still receives the drop.
    /// </summary>
    protected GameObject CreateDragGhost(Transform parent, Sprite sprite, Color color, Vector2 pos)
    {
        var ghost = new GameObject("DragGhost", typeof(RectTransform), typeof(CanvasRenderer),
            typeof(Image), typeof(CanvasGroup));
        ghost.transform.SetParent(parent, false);

        var rt = ghost.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = ResolveGhostSize();
        rt.localScale = Vector3.one;

        var image = ghost.GetComponent<Image>();
        image.sprite = sprite;
        image.color = color;
        image.preserveAspect = true;
        image.raycastTarget = false;

        var group = ghost.GetComponent<CanvasGroup>();
        group.blocksRaycasts = false;
        group.interactable = false;
        group.alpha = 0.85f;

        ghost.transform.position = pos;
        ghost.transform.SetAsLastSibling();
        return ghost;
    }

    Vector2 ResolveGhostSize()
    {
        var target = ResolveScaleTarget() as RectTransform;
        if (target == null)
            target = transform as RectTransform;
        if (target != null)
        {
            var size = target.rect.size;
            if (size.x >= 4f && size.y >= 4f)
                return size;
        }
        return new Vector2(DefaultGhostSize, DefaultGhostSize);
    }

    bool IsLongPressElapsed()
    {
        return Time.unscaledTime - _pressStartedAt >= longPressSeconds;
    }

    void ApplyScale()
    {
        RestoreScale();
        var target = ResolveScaleTarget();
        if (target == null)
            return;
        _scaledTarget = target;
        _scaledTargetBase = target.localScale;
        target.localScale = _scaledTargetBase * longPressScale;
    }

    void RestoreScale()
    {
        if (_scaledTarget != null)
            _scaledTarget.localScale = _scaledTargetBase;
        _scaledTarget = null;
    }

    GameObject FindParentHandler<T>() where T : IEventSystemHandler
    {
        var parent = transform.parent;
        return parent != null ? ExecuteEvents.GetEventHandler<T>(parent.gameObject) : null;
    }
}
