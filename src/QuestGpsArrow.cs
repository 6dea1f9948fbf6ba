/*
 * Draws up to three kinds of navigation arrows on the Canvas: one for the resolved quest
 * destination, one for the current combat target, and a pooled set for other players. Each frame,
 * LateUpdate works out whether each target is wanted and hands its world position to an ArrowView.
 * Tick projects that position to the screen, places the arrow on a padded screen edge or between
 * player and target, and smooths its position and angle. It also fades the arrow's alpha and
 * resets the view once it is fully hidden. The component is created lazily under CanvasInterface,
 * and the static Instance and tracking flag are shared by all callers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runtime navigation arrows (world → screen) for the quest target, the combat target and other players.
/// Arrow sprite: Canvas → CanvasInterface.gpsArrowSprite (no procedural fallback).
/// </summary>
[DisallowMultipleComponent]
public class QuestGpsArrow : MonoBehaviour
{
    /// <summary>
    /// Set by Awake and by the create helpers, and cleared in OnDestroy only if it still points at
    /// this component.
    /// </summary>
    public static QuestGpsArrow Instance { get; private set; }

    [Header("Look")]
    [Tooltip("Optional local override. Prefer CanvasInterface.gpsArrowSprite — no procedural fallback.")]
    public Sprite arrowSprite;

    /// <summary>
    /// If this is set and is a direct child, EnsureArrows deactivates it once the quest ArrowView
    /// exists, so only the generated views are shown.
    /// </summary>
    [HideInInspector]
    public RectTransform arrowPivot;
    [HideInInspector]
    public Image arrowImage;
    [HideInInspector]
    public CanvasGroup canvasGroup;
    /// <summary>
    /// When its alpha is above 0.01, EnsureArrows copies it over questArrowColor on every call.
    /// </summary>
    [HideInInspector]
    public Color arrowColor;

    [Header("Tuning")]
    public float edgePadding = 72f;
    [Tooltip("Extra bottom inset so arrows stay above chat + action bar (PC).")]
    public float bottomEdgePadding = 220f;
    [Tooltip("Mobile: extra top inset (notch / status). Opposite of PC bottom-heavy pads.")]
    public float mobileTopEdgePadding = 200f;
    [Tooltip("Mobile: bottom inset (smaller than PC — action bar is handled differently).")]
    public float mobileBottomEdgePadding = 72f;
    [Tooltip("Hide arrow when closer than this (world units).")]
    public float hideWhenCloserThan = 0.35f;
    [Tooltip("Other-player arrows: show only if off-screen or within this many pixels of a screen edge (half-cut).")]
    public float otherPlayerClipBandPixels = 56f;
    public Vector2 arrowSize = new Vector2(56f, 56f);
    [Tooltip("Pixels along aim axis (local Y).")]
    public float bobAmplitude = 10f;
    [Tooltip("Full forward/back cycles per second.")]
    public float bobSpeed = 1.35f;

    [Header("Colors")]
    public Color questArrowColor = new Color(1f, 0.82f, 0.25f, 0.95f);
    [Tooltip("Selected wild pet — dark fluorescent pink.")]
    public Color combatTargetArrowColor = new Color(1f, 0.08f, 0.55f, 0.98f);
    [Tooltip("Other players on the same map.")]
    public Color otherPlayerArrowColor = new Color(1f, 1f, 1f, 0.5f);

    [Header("Smoothing")]
    public float positionSmoothTime = 0.18f;
    public float rotationSmoothTime = 0.12f;
    public float fadeSpeed = 8f;
    /// <summary>
    /// Distance in the parent's local units; a bigger jump moves the arrow at once instead of
    /// smoothing it across the screen.
    /// </summary>
    public float snapIfJumpBeyond = 900f;

    [Header("Doors / exits")]
    public float doorArrowBelowPixels = 70f;

    private ArrowView _quest;
    private ArrowView _combat;
    /// <summary>
    /// Grows on demand to the largest number of player arrows needed in one frame and never
    /// shrinks; surplus views are ticked inactive so they fade out.
    /// </summary>
    private readonly List<ArrowView> _playerPool = new List<ArrowView>(8);
    /// <summary>
    /// Unscaled time after which the other-player list is rebuilt.
    /// </summary>
    private float _playersCacheUntil;
    /// <summary>
    /// Static, so the flag applies to whichever instance is live and survives re-creation; when
    /// false, LateUpdate does nothing and the arrows keep their last state.
    /// </summary>
    private static bool _trackingEnabled = true;
    /// <summary>
    /// Reused buffer of other players, filled at most every 0.25 s, so no list is allocated per
    /// frame.
    /// </summary>
    private readonly List<CharacterContainer> _otherPlayersScratch = new List<CharacterContainer>(16);

    public static void SetTrackingEnabled(bool enabled)
    {
        _trackingEnabled = enabled;
        BootLog.Info("QuestGpsArrow.SetTrackingEnabled " + enabled);
    }

    private void Awake()
    {
        BootLog.Info("QuestGpsArrow.Awake begin parent=" +
            (transform.parent != null ? transform.parent.name : "null"));
        // Re-assigned here because Awake runs only when the object first becomes active, which for
        // the create helpers is after they have already set Instance.
        Instance = this;
        EnsureRootLayout();
        BootLog.Info("QuestGpsArrow.Awake → EnsureArrows");
        EnsureArrows();
        SendToBackOfCanvas();
        BootLog.Info("QuestGpsArrow.Awake end");
    }

    /// <summary>
    /// Minimal under-Canvas instance; caller keeps gameObject INACTIVE until CanvasInterface finishes.
    /// </summary>
    public static void CreateUnderCanvasInactive()
    {
        BootLog.Checkpoint("QuestGpsArrow.CreateUnderCanvasInactive begin");
        if (Instance != null)
        {
            BootLog.Info("QuestGpsArrow.CreateUnderCanvasInactive already exists");
            return;
        }

        if (CanvasInterface.Instance == null)
        {
            BootLog.Warn("QuestGpsArrow.CreateUnderCanvasInactive CanvasInterface null");
            return;
        }

        BootLog.Checkpoint("QuestGpsArrow CreateUnderCanvas → new GameObject under Canvas inactive");
        var go = new GameObject("UIGpsArrows", typeof(RectTransform));
        // The object is deactivated before the component is added, so Unity defers Awake, and with
        // it arrow creation, until SetActiveBoot activates it.
        go.SetActive(false);
        go.transform.SetParent(CanvasInterface.Instance.transform, false);
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        rt.pivot = new Vector2(0.5f, 0.5f);
        // First sibling is drawn first, so the arrows render under the rest of the Canvas UI.
        go.transform.SetAsFirstSibling();
        BootLog.Checkpoint("QuestGpsArrow CreateUnderCanvas → AddComponent (inactive, no Awake)");
        // Instance is assigned here because Awake has not run yet; a second call returns early
        // through the null check above.
        Instance = go.AddComponent<QuestGpsArrow>();
        BootLog.Checkpoint("QuestGpsArrow CreateUnderCanvas done Instance=" + (Instance != null));
    }

    /// <summary>Activate after menu stream; Awake runs once if needed. Does not chain other systems.</summary>
    public static void SetActiveBoot()
    {
        BootLog.Checkpoint("QuestGpsArrow.SetActiveBoot begin");
        if (Instance == null)
        {
            BootLog.Warn("QuestGpsArrow.SetActiveBoot no Instance");
            return;
        }

        // Activating triggers the deferred Awake on first activation and OnEnable each time; an
        // already active object is left alone.
        if (!Instance.gameObject.activeSelf)
        {
            BootLog.Checkpoint("QuestGpsArrow.SetActiveBoot → SetActive(true)");
            Instance.gameObject.SetActive(true);
            BootLog.Checkpoint("QuestGpsArrow.SetActiveBoot ← Awake done");
        }

        // Repeated so the arrows stay behind siblings added to the Canvas since creation.
        Instance.SendToBackOfCanvas();
        BootLog.Checkpoint("QuestGpsArrow.SetActiveBoot end");
    }

    /// <summary>Ensures the instance exists, activates it and sends it to the back of the Canvas.</summary>
    public static void ActivateBoot()
    {
        // Unlike SetActiveBoot, this creates the instance when it is missing, as long as
        // CanvasInterface exists.
        EnsureExists();
        if (Instance != null && !Instance.gameObject.activeSelf)
        {
            Instance.gameObject.SetActive(true);
        }

        if (Instance != null)
        {
            Instance.SendToBackOfCanvas();
        }
    }

    /// <summary>Lazy runtime create under Canvas.</summary>
    public static void EnsureExists()
    {
        BootLog.Info("QuestGpsArrow.EnsureExists begin Instance=" + (Instance != null));
        if (Instance != null)
        {
            BootLog.Info("QuestGpsArrow.EnsureExists reuse active=" + Instance.gameObject.activeSelf +
                " parent=" + (Instance.transform.parent != null ? Instance.transform.parent.name : "null"));
            return;
        }

        if (CanvasInterface.Instance == null)
        {
            BootLog.Warn("QuestGpsArrow.EnsureExists CanvasInterface.Instance null");
            return;
        }

        BootLog.Info("QuestGpsArrow.EnsureExists → GetComponentInChildren");
        // Passing true also finds a deactivated instance, so an inactive object created earlier is
        // reused rather than duplicated.
        var existing = CanvasInterface.Instance.GetComponentInChildren<QuestGpsArrow>(true);
        if (existing != null)
        {
            Instance = existing;
            BootLog.Info("QuestGpsArrow.EnsureExists found existing");
            return;
        }

        BootLog.Info("QuestGpsArrow.EnsureExists → new under Canvas");
        // Same shell as CreateUnderCanvasInactive, but the RectTransform is added after
        // construction instead of being passed to the constructor.
        var go = new GameObject("UIGpsArrows");
        go.SetActive(false);
        var rt = go.AddComponent<RectTransform>();
        go.transform.SetParent(CanvasInterface.Instance.transform, false);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        rt.pivot = new Vector2(0.5f, 0.5f);
        go.transform.SetAsFirstSibling();
        Instance = go.AddComponent<QuestGpsArrow>();
        BootLog.Info("QuestGpsArrow.EnsureExists shell under Canvas ready");
    }

    private void OnEnable()
    {
        // Runs on every activation, so re-enabling the overlay also moves it back to the first
        // sibling position.
        SendToBackOfCanvas();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void EnsureRootLayout()
    {
        // A RectTransform is required because ArrowView positions and
        // ScreenPointToLocalPointInRectangle work in this rect's local space.
        var rt = GetComponent<RectTransform>();
        if (rt == null)
        {
            rt = gameObject.AddComponent<RectTransform>();
        }

        // Equal anchors mean a point anchor, so the rect is stretched over its whole parent; an
        // existing stretch layout is kept.
        if (rt.anchorMin == rt.anchorMax)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
        }
    }

    private void SendToBackOfCanvas()
    {
        // Only reorders when there is a parent; a root object has no sibling order that affects
        // the Canvas.
        if (transform.parent != null)
        {
            transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// Called from Awake and from every LateUpdate, so it has to be idempotent: it only builds
    /// views that are missing, and logs only on the call that creates something.
    /// </summary>
    private void EnsureArrows()
    {
        if (arrowColor.a > 0.01f)
        {
            questArrowColor = arrowColor;
        }

        // True whenever either view is missing, which also covers re-creation after a view was
        // cleared.
        var firstCreate = _quest == null || _combat == null;
        var arrowSpr = ResolveArrowSprite();
        var arrowSz = ResolveArrowSize();
        if (firstCreate)
        {
            BootLog.Info("QuestGpsArrow.EnsureArrows spr=" +
                (arrowSpr != null ? arrowSpr.name : "null") + " size=" + arrowSz);
        }

        if (_quest == null)
        {
            BootLog.Info("QuestGpsArrow.EnsureArrows → ArrowView.Create ArrowQuest");
            // The colour given here is only the starting colour; LateUpdate writes the current
            // colour field into each view every frame.
            _quest = ArrowView.Create(transform, "ArrowQuest", questArrowColor, arrowSz, arrowSpr);
            BootLog.Info("QuestGpsArrow.EnsureArrows ← ArrowQuest ok");
        }

        if (_combat == null)
        {
            BootLog.Info("QuestGpsArrow.EnsureArrows → ArrowView.Create ArrowCombatTarget");
            _combat = ArrowView.Create(transform, "ArrowCombatTarget", combatTargetArrowColor, arrowSz, arrowSpr);
            BootLog.Info("QuestGpsArrow.EnsureArrows ← ArrowCombatTarget ok");
        }

        if (arrowPivot != null && arrowPivot.transform.parent == transform &&
            _quest != null && _quest.root != null)
        {
            arrowPivot.gameObject.SetActive(false);
        }

        if (firstCreate)
        {
            BootLog.Info("QuestGpsArrow.EnsureArrows done");
        }
    }

    /// <summary>Inspector override, then Canvas serialized field.</summary>
    private Sprite ResolveArrowSprite()
    {
        if (arrowSprite != null)
        {
            return arrowSprite;
        }

        if (CanvasInterface.Instance != null && CanvasInterface.Instance.gpsArrowSprite != null)
        {
            return CanvasInterface.Instance.gpsArrowSprite;
        }

        return null;
    }

    /// <summary>
    /// LateUpdate runs after the other Update calls, so the character and camera positions it reads
    /// are final for this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (!_trackingEnabled)
        {
            return;
        }

        // Rebuilds any missing view before use; if building still fails the frame is skipped.
        EnsureArrows();
        if (_quest == null || _combat == null)
        {
            return;
        }

        // Unscaled time keeps the smoothing, fade and bob running even when Time.timeScale is 0.
        float dt = Time.unscaledDeltaTime;
        var mine = CharacterContainer.Mine;
        var cam = Camera.main;
        var canvas = GetComponentInParent<Canvas>();
        // A Screen Space Overlay canvas needs a null camera for screen-to-local conversion; the
        // other modes use the canvas' worldCamera.
        var eventCam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
            ? canvas.worldCamera
            : null;
        var parentRt = transform as RectTransform;

        bool wantQuest = false;
        Vector3 questWorld = default;
        bool questDoor = false;

        // The quest arrow is wanted only when the resolver finds a target that is not yet reached
        // and the player is at least hideWhenCloserThan away from it in the XY plane.
        if (mine != null && cam != null && QuestGpsTargetResolver.TryResolve(out var target) && !target.arrived)
        {
            questWorld = target.worldPos;
            questDoor = target.isDoorOrExit;
            // Vector2.Distance drops Z, so only XY separation counts; with the default 0.35, a
            // target 0.3 units away hides the arrow.
            wantQuest = Vector2.Distance(mine.transform.position, questWorld) >= hideWhenCloserThan;
        }

        _quest.color = questArrowColor;
        // Tick is called even when the arrow is not wanted, so it can fade out and reset its
        // smoothing.
        _quest.Tick(wantQuest, questWorld, questDoor, mine != null ? mine.transform.position : Vector3.zero,
            cam, parentRt, eventCam, dt, this);

        bool wantCombat = false;
        Vector3 combatWorld = default;
        // Called every frame so CurrentTarget can be read safely; a dead or inactive target gives
        // no combat arrow.
        CombatTargetManager.EnsureExists();
        var combatTarget = CombatTargetManager.Instance != null ? CombatTargetManager.Instance.CurrentTarget : null;
        if (mine != null && cam != null && combatTarget != null && !combatTarget.IsDead() &&
            combatTarget.gameObject.activeInHierarchy)
        {
            combatWorld = combatTarget.transform.position;
            wantCombat = Vector2.Distance(mine.transform.position, combatWorld) >= hideWhenCloserThan;
        }

        _combat.color = combatTargetArrowColor;
        _combat.Tick(wantCombat, combatWorld, false, mine != null ? mine.transform.position : Vector3.zero,
            cam, parentRt, eventCam, dt, this);

        // Scans the scene for CharacterContainer objects at most four times a second instead of
        // every frame; between scans the cached list is reused and rechecked below.
        if (Time.unscaledTime >= _playersCacheUntil)
        {
            _playersCacheUntil = Time.unscaledTime + 0.25f;
            _otherPlayersScratch.Clear();
            if (mine != null)
            {
                var all = FindObjectsByType<CharacterContainer>(FindObjectsSortMode.None);
                foreach (var p in all)
                {
                    // Skips the local player, NPCs and inactive objects, so only other players get
                    // arrows.
                    if (p == null || p.IsMine() || p.IsNPC || !p.gameObject.activeInHierarchy)
                    {
                        continue;
                    }

                    _otherPlayersScratch.Add(p);
                }
            }
        }

        // Counts the pooled views used this frame; each visible player takes the next index.
        int useCount = 0;
        if (mine != null && cam != null)
        {
            for (int i = 0; i < _otherPlayersScratch.Count; i++)
            {
                var other = _otherPlayersScratch[i];
                // Rechecked because a cached entry can be destroyed or deactivated before the next
                // rescan.
                if (other == null || !other.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (Vector2.Distance(mine.transform.position, other.transform.position) < hideWhenCloserThan)
                {
                    continue;
                }

                // Players that are clearly visible on screen get no arrow; only those behind the
                // camera, off screen or inside the edge band get one.
                bool clipEdge = IsOffScreenOrHalfCut(cam, other.transform.position);
                if (!clipEdge)
                {
                    continue;
                }

                // Grows the pool so index useCount exists; new views use the currently resolved
                // size and sprite.
                while (_playerPool.Count <= useCount)
                {
                    _playerPool.Add(ArrowView.Create(transform, "ArrowPlayer" + _playerPool.Count,
                        otherPlayerArrowColor, ResolveArrowSize(), ResolveArrowSprite()));
                }

                var pv = _playerPool[useCount];
                pv.color = otherPlayerArrowColor;
                // pinToScreenEdge keeps player arrows on the padded screen border even when the
                // player is partly visible.
                pv.Tick(true, other.transform.position, false, mine.transform.position, cam, parentRt,
                    eventCam, dt, this, pinToScreenEdge: true);
                useCount++;
            }
        }

        // Ticks the remaining pooled views as inactive so arrows for players who left view fade
        // out instead of freezing.
        for (int i = useCount; i < _playerPool.Count; i++)
        {
            _playerPool[i].color = otherPlayerArrowColor;
            _playerPool[i].Tick(false, default, false, mine != null ? mine.transform.position : Vector3.zero,
                cam, parentRt, eventCam, dt, this);
        }
    }

    /// <summary>
    /// A CanvasInterface size wins only if both components are above 0.01; otherwise the local
    /// arrowSize is used.
    /// </summary>
    public Vector2 ResolveArrowSize()
    {
        if (CanvasInterface.Instance != null)
        {
            var s = CanvasInterface.Instance.gpsArrowSize;
            if (s.x > 0.01f && s.y > 0.01f)
            {
                return s;
            }
        }

        return arrowSize;
    }

    private float PadLeft()
    {
        return edgePadding;
    }

    private float PadRight()
    {
        return edgePadding;
    }

    /// <summary>
    /// With the defaults, max(72, 220) = 220, which keeps arrows higher above the bottom edge than
    /// the 72-pixel inset on the other sides.
    /// </summary>
    private float PadBottom()
    {
        return Mathf.Max(edgePadding, bottomEdgePadding);
    }

    private float PadTop()
    {
        return edgePadding;
    }

    /// <summary>
    /// Works in raw screen pixels, without the edge paddings: with the default band of 56 on a
    /// 1920-wide screen, x below 56 or above 1864 counts as cut.
    /// </summary>
    private bool IsOffScreenOrHalfCut(Camera cam, Vector3 worldPos)
    {
        var s = cam.WorldToScreenPoint(worldPos);
        // A non-positive depth means the point is behind the camera, which is treated as off
        // screen.
        if (s.z <= 0f)
        {
            return true;
        }

        // A negative band is clamped to 0, so then only points fully outside the screen count.
        float band = Mathf.Max(0f, otherPlayerClipBandPixels);
        return s.x < band || s.x > Screen.width - band ||
               s.y < band || s.y > Screen.height - band;
    }

    /// <summary>
    /// Wrapper that lets ArrowView.Tick reach the private sprite lookup through the host.
    /// </summary>
    public Sprite ResolveArrowSpriteForViews()
    {
        return ResolveArrowSprite();
    }

    public Vector2 ResolveArrowSizeForViews()
    {
        return ResolveArrowSize();
    }

    /// <summary>
    /// Keeps a point inside the padded rectangle; on 1920x1080 with defaults, x stays in 72..1848
    /// and y in 220..1008.
    /// </summary>
    private void ClampToScreen(ref Vector2 screen)
    {
        screen.x = Mathf.Clamp(screen.x, PadLeft(), Screen.width - PadRight());
        screen.y = Mathf.Clamp(screen.y, PadBottom(), Screen.height - PadTop());
    }

    /// <summary>
    /// Casts a ray from the centre of the padded rectangle along dir and returns where it first
    /// meets a side; with defaults on 1920x1080 the centre is (960, 614), dir (1, 0) gives (1848,
    /// 614) and (0.707, 0.707) hits the top first at (1354, 1008).
    /// </summary>
    private Vector2 ProjectToScreenEdge(Vector2 dir)
    {
        float left = PadLeft();
        float right = Screen.width - PadRight();
        float bottom = PadBottom();
        float top = Screen.height - PadTop();

        var center = new Vector2((left + right) * 0.5f, (bottom + top) * 0.5f);
        // A near-zero direction would divide by zero below, so it falls back to pointing up.
        if (dir.sqrMagnitude < 0.0001f)
        {
            dir = Vector2.up;
        }

        dir.Normalize();
        // Starts at MaxValue and takes the smallest positive distance over the x and y sides; an
        // axis with a near-zero component is skipped, as its side is never reached.
        float t = float.MaxValue;
        if (dir.x > 0.0001f)
        {
            t = Mathf.Min(t, (right - center.x) / dir.x);
        }
        else if (dir.x < -0.0001f)
        {
            t = Mathf.Min(t, (left - center.x) / dir.x);
        }

        if (dir.y > 0.0001f)
        {
            t = Mathf.Min(t, (top - center.y) / dir.y);
        }
        else if (dir.y < -0.0001f)
        {
            t = Mathf.Min(t, (bottom - center.y) / dir.y);
        }

        var edge = center + dir * t;
        // Final clamp catches floating-point overshoot at the corners.
        ClampToScreen(ref edge);
        return edge;
    }

    /// <summary>Pooled GPS marker under QuestGpsArrow (same look as quest arrow).</summary>
    private sealed class ArrowView
    {
        public RectTransform root;
        public RectTransform arrowPivot;
        public Image arrowImage;
        public CanvasGroup canvasGroup;
        public Color color;

        private Vector2 _imageBaseAnchoredPos;
        /// <summary>
        /// Set again on each Tick; true only when a screen position was found this frame.
        /// </summary>
        private bool _wantVisible;
        /// <summary>
        /// False until the first visible placement and again after a full fade-out; a view without
        /// a position snaps instead of smoothing.
        /// </summary>
        private bool _hasPos;
        private Vector2 _posVelocity;
        private float _angleVelocity;
        /// <summary>
        /// Current Z rotation in degrees, carried across frames so SmoothDampAngle can ease towards
        /// the new aim.
        /// </summary>
        private float _currentAngle;
        private float _currentAlpha;

        public static ArrowView Create(Transform parent, string name, Color color, Vector2 size, Sprite sprite)
        {
            // CanvasGroup on the root lets Tick fade the whole arrow with one alpha value.
            var arrowRoot = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
            arrowRoot.transform.SetParent(parent, false);
            var arrowRootRt = arrowRoot.GetComponent<RectTransform>();
            arrowRootRt.anchorMin = new Vector2(0.5f, 0.5f);
            arrowRootRt.anchorMax = new Vector2(0.5f, 0.5f);
            arrowRootRt.pivot = new Vector2(0.5f, 0.5f);
            arrowRootRt.sizeDelta = size;

            var view = new ArrowView
            {
                root = arrowRootRt,
                canvasGroup = arrowRoot.GetComponent<CanvasGroup>(),
                color = color
            };
            // The arrow never takes clicks or focus, so UI under it stays usable; it starts hidden
            // at alpha 0.
            view.canvasGroup.blocksRaycasts = false;
            view.canvasGroup.interactable = false;
            view.canvasGroup.alpha = 0f;

            var pivotGo = new GameObject("ArrowPivot", typeof(RectTransform));
            pivotGo.transform.SetParent(arrowRoot.transform, false);
            view.arrowPivot = pivotGo.GetComponent<RectTransform>();
            view.arrowPivot.anchorMin = new Vector2(0.5f, 0.5f);
            view.arrowPivot.anchorMax = new Vector2(0.5f, 0.5f);
            view.arrowPivot.pivot = new Vector2(0.5f, 0.5f);
            view.arrowPivot.sizeDelta = size;
            view.arrowPivot.anchoredPosition = Vector2.zero;

            var arrowGo = new GameObject("Arrow", typeof(RectTransform), typeof(Image));
            arrowGo.transform.SetParent(view.arrowPivot, false);
            var arrowRt = arrowGo.GetComponent<RectTransform>();
            arrowRt.anchorMin = new Vector2(0.5f, 0.5f);
            arrowRt.anchorMax = new Vector2(0.5f, 0.5f);
            arrowRt.sizeDelta = size;
            arrowRt.anchoredPosition = Vector2.zero;
            view.arrowImage = arrowGo.GetComponent<Image>();
            view.arrowImage.raycastTarget = false;
            view.arrowImage.color = color;
            // A null sprite makes ApplySprite return at once, leaving the image at the plain size
            // and colour set above.
            ApplySprite(view, sprite, size);
            return view;
        }

        public static void ApplySprite(ArrowView view, Sprite sprite, Vector2 maxSize)
        {
            if (view == null || view.arrowImage == null || sprite == null)
            {
                return;
            }

            // Both the pivot object and the image use the sprite's own pivot, so rotation and bob
            // turn around that point of the art rather than the rect centre.
            var pivot = SpritePivot01(sprite);
            var fitted = FitSize(sprite, maxSize);
            view.arrowImage.sprite = sprite;
            // Aspect is already handled by FitSize, so the Image stretches to the fitted rect.
            view.arrowImage.preserveAspect = false;
            if (view.root != null)
            {
                view.root.pivot = new Vector2(0.5f, 0.5f);
                view.root.sizeDelta = fitted;
            }

            if (view.arrowPivot != null)
            {
                view.arrowPivot.pivot = pivot;
                view.arrowPivot.sizeDelta = fitted;
                view.arrowPivot.anchoredPosition = Vector2.zero;
            }

            var imgRt = view.arrowImage.rectTransform;
            imgRt.pivot = pivot;
            imgRt.sizeDelta = fitted;
            view._imageBaseAnchoredPos = Vector2.zero;
            imgRt.anchoredPosition = view._imageBaseAnchoredPos;
        }

        /// <summary>
        /// Largest size with the sprite's aspect that fits inside maxSize; a 64x128 sprite (aspect
        /// 0.5) in 56x56 gives 28x56, while a 128x64 sprite gives 56x28.
        /// </summary>
        private static Vector2 FitSize(Sprite sprite, Vector2 maxSize)
        {
            // Limits of at least 1 and a height of at least 0.001 avoid dividing by zero for empty
            // sizes or sprites.
            float maxW = Mathf.Max(1f, maxSize.x);
            float maxH = Mathf.Max(1f, maxSize.y);
            float spriteAspect = sprite.rect.width / Mathf.Max(0.001f, sprite.rect.height);
            if (maxW / maxH > spriteAspect)
            {
                return new Vector2(maxH * spriteAspect, maxH);
            }

            return new Vector2(maxW, maxW / spriteAspect);
        }

        /// <summary>
        /// Lets Tick re-fit the arrow when the configured size changes at runtime, ignoring
        /// differences of 0.1 pixels or less.
        /// </summary>
        private bool NeedsSizeRefresh(Vector2 maxSize)
        {
            if (root == null || arrowImage == null || arrowImage.sprite == null)
            {
                return false;
            }

            var fitted = FitSize(arrowImage.sprite, maxSize);
            return (root.sizeDelta - fitted).sqrMagnitude > 0.01f;
        }

        /// <summary>Normalized pivot from the sprite's pivot metadata.</summary>
        private static Vector2 SpritePivot01(Sprite sprite)
        {
            if (sprite == null)
            {
                return new Vector2(0.5f, 0.5f);
            }

            var r = sprite.rect;
            if (r.width < 0.001f || r.height < 0.001f)
            {
                return new Vector2(0.5f, 0.5f);
            }

            // Sprite.pivot is in pixels relative to the rect; a pivot of (32, 0) on a 64x128
            // sprite gives (0.5, 0).
            return new Vector2(sprite.pivot.x / r.width, sprite.pivot.y / r.height);
        }

        /// <summary>
        /// Called once per frame for every view, wanted or not; it refreshes the sprite and colour,
        /// finds a target screen position and angle, then smooths, bobs and fades.
        /// </summary>
        public void Tick(bool active, Vector3 worldPos, bool isDoorOrExit, Vector3 playerPos,
            Camera cam, RectTransform parentRt, Camera eventCam, float dt, QuestGpsArrow host,
            bool pinToScreenEdge = false)
        {
            if (arrowImage != null)
            {
                var spr = host.ResolveArrowSpriteForViews();
                var sz = host.ResolveArrowSizeForViews();
                // Re-applies only when the resolved sprite changed or the fitted size is off, so
                // the layout is not rewritten every frame.
                if (spr != null && (arrowImage.sprite != spr || NeedsSizeRefresh(sz)))
                {
                    ApplySprite(this, spr, sz);
                }

                arrowImage.color = color;
            }

            _wantVisible = false;

            // When no new position is found, the desired values stay at the current ones, so the
            // arrow holds still while it fades out.
            Vector2 desiredAnchored = _hasPos ? root.anchoredPosition : Vector2.zero;
            float desiredAngle = _currentAngle;

            if (active && cam != null && parentRt != null && CharacterContainer.Mine != null)
            {
                var sp = cam.WorldToScreenPoint(worldPos);
                // A point behind the camera projects mirrored; flipping both axes makes the aim
                // point to the side the target is really on.
                if (sp.z < 0f)
                {
                    sp.x = Screen.width - sp.x;
                    sp.y = Screen.height - sp.y;
                }

                // Centre of the padded rectangle, the same centre ProjectToScreenEdge uses, so aim
                // and edge placement agree.
                var center = new Vector2((host.PadLeft() + (Screen.width - host.PadRight())) * 0.5f,
                    (host.PadBottom() + (Screen.height - host.PadTop())) * 0.5f);
                var targetScreen = new Vector2(sp.x, sp.y);
                var aim = targetScreen - center;
                if (aim.sqrMagnitude < 0.01f)
                {
                    aim = Vector2.up;
                }

                // Inside means in front of the camera and strictly within the padded rectangle,
                // not just within the raw screen.
                bool inside = sp.z > 0f && sp.x > host.PadLeft() && sp.x < Screen.width - host.PadRight() &&
                               sp.y > host.PadBottom() && sp.y < Screen.height - host.PadTop();

                Vector2 screenPos;
                if (pinToScreenEdge)
                {
                    screenPos = host.ProjectToScreenEdge(aim.normalized);
                }
                else if (isDoorOrExit && inside)
                {
                    // A door or exit on screen gets its arrow below it; e.g. a door at (800, 500)
                    // with the default 70 gives (800, 430), then clamped.
                    screenPos = targetScreen + new Vector2(0f, -host.doorArrowBelowPixels);
                    host.ClampToScreen(ref screenPos);
                }
                else if (inside)
                {
                    var playerScreen = cam.WorldToScreenPoint(playerPos);
                    // An on-screen target gets its arrow 55% of the way from the player to the
                    // target; player (960, 540) and target (1200, 700) give (1092, 628).
                    screenPos = Vector2.Lerp(new Vector2(playerScreen.x, playerScreen.y),
                        targetScreen, 0.55f);
                    host.ClampToScreen(ref screenPos);
                }
                else
                {
                    screenPos = host.ProjectToScreenEdge(aim.normalized);
                }

                var aimTowardTarget = targetScreen - screenPos;
                // When the arrow sits on the target itself the aim is undefined, so a door points
                // up and anything else uses the direction from the centre.
                if (aimTowardTarget.sqrMagnitude < 1f)
                {
                    aimTowardTarget = isDoorOrExit ? Vector2.up : aim;
                }

                // Converts screen pixels to the parent's local space; if the conversion fails the
                // view stays unwanted this frame and fades.
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRt, screenPos, eventCam,
                        out var local))
                {
                    desiredAnchored = local;
                    _wantVisible = true;
                }

                // Atan2 gives the aim in degrees and 90 is added to line it up with the sprite's
                // axis; an aim of (1, 0) gives 90 and (0, 1) gives 180.
                desiredAngle = Mathf.Atan2(aimTowardTarget.y, aimTowardTarget.x) * Mathf.Rad2Deg + 90f;
            }

            if (_wantVisible)
            {
                // First placement, or a jump beyond snapIfJumpBeyond, sets position and angle
                // directly and clears both velocities so no old motion carries over.
                if (!_hasPos || Vector2.Distance(root.anchoredPosition, desiredAnchored) > host.snapIfJumpBeyond)
                {
                    root.anchoredPosition = desiredAnchored;
                    _posVelocity = Vector2.zero;
                    _currentAngle = desiredAngle;
                    _angleVelocity = 0f;
                    if (arrowPivot != null)
                    {
                        arrowPivot.localRotation = Quaternion.Euler(0f, 0f, _currentAngle);
                    }

                    _hasPos = true;
                }
                else
                {
                    // Both smooth times are at least 0.01 s, so a zero setting cannot stall
                    // SmoothDamp; dt is passed in, so the smoothing also uses unscaled time.
                    root.anchoredPosition = Vector2.SmoothDamp(root.anchoredPosition, desiredAnchored, ref _posVelocity,
                        Mathf.Max(0.01f, host.positionSmoothTime), Mathf.Infinity, dt);
                    _currentAngle = Mathf.SmoothDampAngle(_currentAngle, desiredAngle, ref _angleVelocity,
                        Mathf.Max(0.01f, host.rotationSmoothTime), Mathf.Infinity, dt);
                    if (arrowPivot != null)
                    {
                        arrowPivot.localRotation = Quaternion.Euler(0f, 0f, _currentAngle);
                    }
                }
            }
            else
            {
                // Velocities are cleared while hidden so the next appearance does not start with
                // old momentum.
                _posVelocity = Vector2.zero;
                _angleVelocity = 0f;
            }

            // Bob runs even while the arrow is hidden or fading, so the motion stays in phase with
            // unscaled time.
            ApplyBob(host.bobAmplitude, host.bobSpeed);

            float targetAlpha = _wantVisible ? 1f : 0f;
            // MoveTowards changes alpha by fadeSpeed per second; with the default 8 a full fade in
            // or out takes 0.125 s.
            _currentAlpha = Mathf.MoveTowards(_currentAlpha, targetAlpha, host.fadeSpeed * dt);
            if (canvasGroup != null)
            {
                canvasGroup.alpha = _currentAlpha;
            }

            // Once fully faded and unwanted, the view forgets its position, so the next time it
            // appears it snaps to the new place instead of sliding from the old one.
            if (_currentAlpha <= 0.001f && !_wantVisible)
            {
                _hasPos = false;
            }
        }

        private void ApplyBob(float amplitude, float speedHz)
        {
            if (arrowImage == null)
            {
                return;
            }

            var imgRt = arrowImage.rectTransform;
            float amp = Mathf.Max(0f, amplitude);
            // Amplitudes of 0.01 or less switch the bob off; speed is at least 0.05 Hz. With the
            // defaults the image moves ±10 pixels about 1.35 times per second.
            float offset = amp <= 0.01f
                ? 0f
                : Mathf.Sin(Time.unscaledTime * Mathf.PI * 2f * Mathf.Max(0.05f, speedHz)) * amp;
            // The offset is applied to the image inside the rotated pivot, so the bob moves along
            // the arrow's own Y axis whatever way it points.
            imgRt.anchoredPosition = _imageBaseAnchoredPos + new Vector2(0f, -offset);
        }
    }
}
