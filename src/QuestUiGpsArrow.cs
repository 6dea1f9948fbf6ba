/*
 * Keeps a single guide arrow under the main canvas and, every frame after other updates, moves it
 * beside whichever UI rect the player should tap next. Static helpers create the arrow's host
 * object (either all at once or in two phases: create inactive, then activate) and record it in
 * Instance. LateUpdate chooses the target: the guest gate button for guests, otherwise the
 * resolved quest rect, and none while the login panel is showing. It then fixes the draw order and
 * passes the target to the nested ArrowView, which owns the smoothed position, rotation, bob and
 * fade.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI-quest GPS arrow: sits under <see cref="Canvas"/>, points from screen center to the
/// quest target rect or the guest gate button.
/// Sprite and size come from <see cref="CanvasInterface"/> gpsArrow* (Canvas inspector).
/// </summary>
[DisallowMultipleComponent]
public class QuestUiGpsArrow : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance and read at the top of LateUpdate; while false no tick runs, so the
    /// arrow keeps whatever position and alpha it last had.
    /// </summary>
    private static bool _trackingEnabled = true;

    /// <summary>
    /// Set by Awake and by the creation helpers, which check it first so they never build a second
    /// arrow.
    /// </summary>
    public static QuestUiGpsArrow Instance { get; private set; }

    [Header("Look")]
    [Tooltip("Optional local override. Prefer CanvasInterface.gpsUiArrowSprite / gpsArrowSprite — no procedural fallback.")]
    public Sprite arrowSprite;

    /// <summary>
    /// Created lazily by EnsureArrow; its null check lets Awake and each LateUpdate call it
    /// repeatedly at no cost.
    /// </summary>
    private ArrowView _arrow;

    public static void SetTrackingEnabled(bool enabled)
    {
        _trackingEnabled = enabled;
        BootLog.Info($"QuestUiGpsArrow.SetTrackingEnabled {enabled}");
    }

    private void Awake()
    {
        BootLog.Info($"QuestUiGpsArrow.Awake begin parent={(transform.parent != null ? transform.parent.name : "null")}");
        // Instance is assigned before the layout and arrow setup, so it is already set while the
        // rest of Awake runs.
        Instance = this;
        EnsureRootLayout();
        BootLog.Info("QuestUiGpsArrow.Awake → EnsureArrow");
        EnsureArrow();
        BringToFrontOfCanvas();
        BootLog.Info("QuestUiGpsArrow.Awake end");
    }

    private void OnEnable()
    {
        // Re-raises the arrow on each activation, because canvas children added while it was
        // disabled would otherwise draw over it.
        BringToFrontOfCanvas();
    }

    private void OnDestroy()
    {
        // Only the registered instance clears Instance, so destroying a stray duplicate leaves the
        // live reference alone.
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// Finds or builds the host but leaves a newly built one inactive; ActivateBoot or
    /// SetActiveBoot must run before Awake and the arrow creation happen.
    /// </summary>
    public static void EnsureExists()
    {
        BootLog.Info($"QuestUiGpsArrow.EnsureExists begin Instance={(Instance != null)}");
        if (Instance != null)
        {
            BootLog.Info($"QuestUiGpsArrow.EnsureExists reuse active={Instance.gameObject.activeSelf} parent={(Instance.transform.parent != null ? Instance.transform.parent.name : "null")}");
            return;
        }

        if (CanvasInterface.Instance == null)
        {
            BootLog.Warn("QuestUiGpsArrow.EnsureExists CanvasInterface.Instance null");
            return;
        }

        BootLog.Info("QuestUiGpsArrow.EnsureExists → GetComponentInChildren");
        // Passing true includes inactive children, so a host that was placed in the scene but
        // switched off is reused instead of being duplicated.
        var existing = CanvasInterface.Instance.GetComponentInChildren<QuestUiGpsArrow>(true);
        if (existing != null)
        {
            Instance = existing;
            BootLog.Info("QuestUiGpsArrow.EnsureExists found existing");
            return;
        }

        BootLog.Info("QuestUiGpsArrow.EnsureExists → new under Canvas");
        var go = new GameObject("UIQuestUiGpsArrow");
        // Deactivating before AddComponent postpones the component's Awake until the object is
        // activated, which Unity does not call on inactive objects.
        go.SetActive(false);
        var rect = go.AddComponent<RectTransform>();
        // Passing false keeps local values, and the stretch anchors with zero offsets below make
        // the host cover the whole canvas.
        go.transform.SetParent(CanvasInterface.Instance.transform, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.pivot = new Vector2(0.5f, 0.5f);
        go.transform.SetAsLastSibling();
        // Awake does not run here because the object is inactive, so the arrow child does not
        // exist yet.
        Instance = go.AddComponent<QuestUiGpsArrow>();
        BootLog.Info("QuestUiGpsArrow.EnsureExists shell under Canvas ready");
    }

    /// <summary>
    /// The first half of the two-phase start; it differs from EnsureExists in that it never
    /// searches for an existing child.
    /// </summary>
    public static void CreateUnderCanvasInactive()
    {
        BootLog.Checkpoint("QuestUiGpsArrow.CreateUnderCanvasInactive begin");
        if (Instance != null)
        {
            BootLog.Info("QuestUiGpsArrow.CreateUnderCanvasInactive already exists");
            return;
        }

        if (CanvasInterface.Instance == null)
        {
            BootLog.Warn("QuestUiGpsArrow.CreateUnderCanvasInactive CanvasInterface null");
            return;
        }

        BootLog.Checkpoint("QuestUiGpsArrow CreateUnderCanvas → new GameObject under Canvas inactive");
        var go = new GameObject("UIQuestUiGpsArrow", typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(CanvasInterface.Instance.transform, false);
        var rect = go.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.pivot = new Vector2(0.5f, 0.5f);
        go.transform.SetAsLastSibling();

        BootLog.Checkpoint("QuestUiGpsArrow CreateUnderCanvas → AddComponent (inactive, no Awake)");
        Instance = go.AddComponent<QuestUiGpsArrow>();
        BootLog.Checkpoint($"QuestUiGpsArrow CreateUnderCanvas done Instance={(Instance != null)}");
    }

    public static void SetActiveBoot()
    {
        BootLog.Checkpoint("QuestUiGpsArrow.SetActiveBoot begin");
        if (Instance == null)
        {
            BootLog.Warn("QuestUiGpsArrow.SetActiveBoot no Instance");
            return;
        }

        // Activating an inactive host runs Awake synchronously inside SetActive, which is why the
        // next log line reports Awake as finished.
        if (!Instance.gameObject.activeSelf)
        {
            BootLog.Checkpoint("QuestUiGpsArrow.SetActiveBoot → SetActive(true)");
            Instance.gameObject.SetActive(true);
            BootLog.Checkpoint("QuestUiGpsArrow.SetActiveBoot ← Awake done");
        }

        Instance.BringToFrontOfCanvas();
        BootLog.Checkpoint("QuestUiGpsArrow.SetActiveBoot end");
    }

    /// <summary>Single-phase activate.</summary>
    public static void ActivateBoot()
    {
        // The single-call path: it finds or creates the host, activates it, then raises it to the
        // top.
        EnsureExists();
        if (Instance != null && !Instance.gameObject.activeSelf)
            Instance.gameObject.SetActive(true);
        if (Instance != null)
            Instance.BringToFrontOfCanvas();
    }

    /// <summary>
    /// Makes the host fill its parent, but only when the anchors are collapsed to one point; a host
    /// that already has a stretched or spread layout is left unchanged.
    /// </summary>
    private void EnsureRootLayout()
    {
        var rect = GetComponent<RectTransform>();
        if (rect == null)
            rect = gameObject.AddComponent<RectTransform>();

        if (rect.anchorMin == rect.anchorMax)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;
        }
    }

    private void BringToFrontOfCanvas()
    {
        // With no parent there are no siblings to reorder.
        if (transform.parent == null)
            return;
        // Unity UI draws later siblings over earlier ones, so the last index puts the arrow above
        // every other panel on the canvas.
        transform.SetAsLastSibling();
    }

    /// <summary>Place the arrow directly above the game panel, or first among siblings when that panel is not a sibling.</summary>
    private void PlaceJustAboveWorldActionChrome()
    {
        Transform canvasRoot = transform.parent;
        if (canvasRoot == null)
            return;

        Transform anchor = PanelUIGame.Instance != null ? PanelUIGame.Instance.transform : null;
        if (anchor == null || anchor.parent != canvasRoot)
        {
            // When the game panel is missing or under another parent, the arrow goes to the bottom
            // of the canvas order.
            transform.SetAsFirstSibling();
            return;
        }

        int panelGameIndex = anchor.GetSiblingIndex();
        int myIndex = transform.GetSiblingIndex();
        // Moving the arrow to the panel's index shifts the panel back by one, so the arrow ends up
        // directly after it. For example, arrow at 2 and panel at 5 become panel at 4 and arrow at
        // 5.
        if (myIndex < panelGameIndex)
        {
            transform.SetSiblingIndex(panelGameIndex);
            return;
        }

        // An index of exactly panel + 1 is already correct, so only an arrow further up is moved
        // down.
        if (myIndex > panelGameIndex + 1)
            transform.SetSiblingIndex(panelGameIndex + 1);
    }

    /// <summary>
    /// Hidden arrows and arrows aimed at map action buttons sit just above the game panel, so
    /// panels opened later cover them; every other active target puts the arrow on top of the whole
    /// canvas.
    /// </summary>
    private void ApplyCanvasSortOrder(bool active, bool worldActionChrome)
    {
        if (!active || worldActionChrome)
        {
            PlaceJustAboveWorldActionChrome();
            return;
        }

        BringToFrontOfCanvas();
    }

    private static bool IsWorldActionChromeTarget(RectTransform rect)
    {
        if (rect == null)
            return false;
        // A target counts as map-action chrome when any of its ancestors, or the target itself,
        // carries a UIMapElementActionButton.
        return rect.GetComponentInParent<UIMapElementActionButton>() != null;
    }

    private void EnsureArrow()
    {
        if (_arrow != null)
            return;

        var sprite = ResolveArrowSprite();
        var size = ResolveArrowSize();
        BootLog.Info($"QuestUiGpsArrow.EnsureArrow spr={(sprite != null ? sprite.name : "null")} size={size}");
        BootLog.Info("QuestUiGpsArrow.EnsureArrow → ArrowView.Create");
        // The initial color and size are passed in, but TickUi refreshes the sprite, size and
        // color every frame, so later canvas changes still take effect.
        _arrow = ArrowView.Create(transform, "ArrowUiQuest", arrowColor, size, sprite);
        BootLog.Info("QuestUiGpsArrow.EnsureArrow ← created ok");
    }

    private void LateUpdate()
    {
        // Checked before EnsureArrow, so while tracking is off the arrow is not even created.
        if (!_trackingEnabled)
            return;

        EnsureArrow();
        if (_arrow == null)
            return;

        // Unscaled time keeps the smoothing, fade and bob running while Time.timeScale is zero,
        // for example in a paused game.
        float dt = Time.unscaledDeltaTime;
        var parentRt = transform as RectTransform;
        bool active = false;
        bool worldActionChrome = false;
        RectTransform targetRect = null;

        var panelLogin = CanvasInterface.Instance != null ? CanvasInterface.Instance.panelLogin : null;
        // A visible login panel suppresses both targets, so the arrow fades out instead of
        // pointing past the login form.
        bool loginBlocking = panelLogin != null && !panelLogin.IsHidden();

        // For guests the quest resolver is never asked; if the gate button is missing or inactive,
        // the arrow simply hides.
        if (!loginBlocking && GuestGate.IsGuest())
        {
            if (GuestGate.TryGetGateButtonRect(out var gate) && gate != null
                && gate.gameObject.activeInHierarchy)
            {
                targetRect = gate;
                active = true;
            }
        }
        else if (!loginBlocking && QuestUiGpsTargetResolver.TryResolve(out var uiTarget) && uiTarget.rect != null
            && uiTarget.rect.gameObject.activeInHierarchy)
        {
            targetRect = uiTarget.rect;
            active = true;
            // Only quest targets can be map-action chrome; the guest gate button always takes the
            // on-top order.
            worldActionChrome = IsWorldActionChromeTarget(uiTarget.rect);
        }

        // Sorting runs every frame, even when nothing is targeted, so a hidden arrow falls back
        // below other panels.
        ApplyCanvasSortOrder(active, worldActionChrome);

        // Copying the inspector color on every frame lets it be adjusted live.
        _arrow.color = arrowColor;
        _arrow.TickUi(
            active,
            targetRect,
            parentRt,
            dt,
            this);
    }

    /// <summary>
    /// Precedence is the local override, then the canvas UI arrow sprite, then the canvas general
    /// arrow sprite. Null means the image is left without a sprite until one becomes available.
    /// </summary>
    private Sprite ResolveArrowSprite()
    {
        if (arrowSprite != null)
            return arrowSprite;
        var ci = CanvasInterface.Instance;
        if (ci != null)
        {
            if (ci.gpsUiArrowSprite != null)
                return ci.gpsUiArrowSprite;
            if (ci.gpsArrowSprite != null)
                return ci.gpsArrowSprite;
        }
        return null;
    }

    public Sprite ResolveArrowSpriteForViews() => ResolveArrowSprite();
    public Vector2 ResolveArrowSizeForViews() => ResolveArrowSize();

    /// <summary>
    /// A canvas size counts only when both sides are above 0.01, so a zero or unset size falls
    /// through. For example, a UI size of (0,0) with a general size of (64,64) returns (64,64); if
    /// both are unset, the local arrowSize is used.
    /// </summary>
    public Vector2 ResolveArrowSize()
    {
        var ci = CanvasInterface.Instance;
        if (ci != null)
        {
            Vector2 ui = ci.gpsUiArrowSize;
            if (ui.x > 0.01f && ui.y > 0.01f)
                return ui;
            Vector2 w = ci.gpsArrowSize;
            if (w.x > 0.01f && w.y > 0.01f)
                return w;
        }
        return arrowSize;
    }

    /// <summary>
    /// Keeps the point at least edgePadding pixels from each screen edge. On a 1080x1920 screen
    /// with the default of 48, x stays within 48..1032 and y within 48..1872.
    /// </summary>
    private void ClampUiArrowToScreen(ref Vector2 screen)
    {
        float pad = edgePadding;
        screen.x = Mathf.Clamp(screen.x, pad, Screen.width - pad);
        screen.y = Mathf.Clamp(screen.y, pad, Screen.height - pad);
    }

    [Header("Tuning")]
    public float edgePadding = 48f;

    [Tooltip("Unused by UI GPS clamp (kept for Inspector compat). World QuestGpsArrow has its own bottom pad.")]
    public float bottomEdgePadding = 120f;
    public Vector2 arrowSize = new Vector2(48f, 48f);

    [Tooltip("Offset from the target rect center toward screen center (pixels).")]
    public float standOffPixels = 42f;

    [Tooltip("Pixels along aim axis (local Y).")]
    public float bobAmplitude = 10f;

    [Tooltip("Full forward/back cycles per second.")]
    public float bobSpeed = 1.35f;

    [Header("Colors")]
    public Color arrowColor = new Color(1f, 0.9f, 0.15f, 0.98f);

    [Header("Smoothing")]
    public float positionSmoothTime = 0.12f;
    public float rotationSmoothTime = 0.1f;
    public float fadeSpeed = 10f;
    /// <summary>
    /// Compared against anchoredPosition, which is in the parent's local canvas units. A larger
    /// jump teleports the arrow instead of gliding it across the screen.
    /// </summary>
    public float snapIfJumpBeyond = 700f;

    /// <summary>
    /// Builds a three-level hierarchy: a root that is moved and faded through its CanvasGroup, a
    /// pivot child that rotates, and an image grandchild that bobs. Because the bob offset lives
    /// inside the rotated pivot, it always runs along the arrow's aim axis.
    /// </summary>
    private sealed class ArrowView
    {
        public RectTransform root;
        public RectTransform arrowPivot;
        public Image arrowImage;
        public CanvasGroup canvasGroup;
        public Color color;
        /// <summary>
        /// Rest offset of the image inside the pivot; ApplySprite resets it to zero, and ApplyBob
        /// adds the oscillation to it.
        /// </summary>
        private Vector2 _imageBaseAnchoredPos;

        private bool _wantVisible;
        /// <summary>
        /// False until the first visible frame, and again after a full fade-out. The next
        /// appearance then snaps into place rather than sliding in from an old spot.
        /// </summary>
        private bool _hasPos;
        private Vector2 _posVelocity;
        private float _angleVelocity;
        private float _currentAngle;
        private float _currentAlpha;

        public static ArrowView Create(Transform parent, string name, Color color, Vector2 size, Sprite sprite)
        {
            var rootGo = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
            rootGo.transform.SetParent(parent, false);

            var root = rootGo.GetComponent<RectTransform>();
            root.anchorMin = new Vector2(0.5f, 0.5f);
            root.anchorMax = new Vector2(0.5f, 0.5f);
            root.pivot = new Vector2(0.5f, 0.5f);
            root.sizeDelta = size;

            var view = new ArrowView
            {
                root = root,
                canvasGroup = rootGo.GetComponent<CanvasGroup>(),
                color = color
            };
            // Turning off raycasts and interaction lets taps pass through the arrow to the button
            // it sits beside.
            view.canvasGroup.blocksRaycasts = false;
            view.canvasGroup.interactable = false;
            // Starts fully transparent, so the first tick fades it in rather than showing it at
            // once.
            view.canvasGroup.alpha = 0f;

            var pivotGo = new GameObject("ArrowPivot", typeof(RectTransform));
            pivotGo.transform.SetParent(rootGo.transform, false);
            view.arrowPivot = pivotGo.GetComponent<RectTransform>();
            view.arrowPivot.anchorMin = new Vector2(0.5f, 0.5f);
            view.arrowPivot.anchorMax = new Vector2(0.5f, 0.5f);
            view.arrowPivot.pivot = new Vector2(0.5f, 0.5f);
            view.arrowPivot.sizeDelta = size;
            view.arrowPivot.anchoredPosition = Vector2.zero;

            var arrowGo = new GameObject("Arrow", typeof(RectTransform), typeof(Image));
            arrowGo.transform.SetParent(view.arrowPivot, false);
            var rt = arrowGo.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = Vector2.zero;

            view.arrowImage = arrowGo.GetComponent<Image>();
            view.arrowImage.raycastTarget = false;
            view.arrowImage.color = color;
            // If the sprite is null, this returns early and the image keeps the plain sizes set
            // above.
            ApplySprite(view, sprite, size);

            return view;
        }

        public static void ApplySprite(ArrowView view, Sprite sprite, Vector2 maxSize)
        {
            if (view == null || view.arrowImage == null || sprite == null)
                return;

            // Using the sprite's own pivot for both the rotating pivot and the image makes the
            // arrow turn around the point the sprite art defines.
            var pivot = SpritePivot01(sprite);
            var imageSize = FitSize(sprite, maxSize);

            view.arrowImage.sprite = sprite;
            // Aspect is handled by FitSize instead, so the rect itself already has the sprite's
            // proportions.
            view.arrowImage.preserveAspect = false;

            if (view.root != null)
            {
                view.root.pivot = new Vector2(0.5f, 0.5f);
                view.root.sizeDelta = imageSize;
            }

            if (view.arrowPivot != null)
            {
                view.arrowPivot.pivot = pivot;
                view.arrowPivot.sizeDelta = imageSize;
                view.arrowPivot.anchoredPosition = Vector2.zero;
            }

            var arrowImageRect = view.arrowImage.rectTransform;
            arrowImageRect.pivot = pivot;
            arrowImageRect.sizeDelta = imageSize;
            view._imageBaseAnchoredPos = Vector2.zero;
            arrowImageRect.anchoredPosition = view._imageBaseAnchoredPos;
        }

        private static Vector2 FitSize(Sprite sprite, Vector2 maxSize)
        {
            float w = Mathf.Max(1f, maxSize.x);
            float h = Mathf.Max(1f, maxSize.y);
            float aspect = sprite.rect.width / Mathf.Max(0.001f, sprite.rect.height);
            // Fits the sprite's aspect inside the box. For a 48x48 box, a 64x128 sprite (aspect
            // 0.5) gives 24x48, because 1 > 0.5 makes height the limit, and a 128x64 sprite
            // (aspect 2) gives 48x24.
            if (w / h > aspect)
                return new Vector2(h * aspect, h);
            return new Vector2(w, w / aspect);
        }

        private bool NeedsSizeRefresh(Vector2 maxSize)
        {
            if (root == null || arrowImage == null || arrowImage.sprite == null)
                return false;
            var expected = FitSize(arrowImage.sprite, maxSize);
            // A squared tolerance of 0.01, about a tenth of a unit, ignores float noise while
            // still catching a change to the configured size.
            return (root.sizeDelta - expected).sqrMagnitude > 0.01f;
        }

        private static Vector2 SpritePivot01(Sprite sprite)
        {
            if (sprite == null)
                return new Vector2(0.5f, 0.5f);

            Rect r = sprite.rect;
            if (r.width < 0.001f || r.height < 0.001f)
                return new Vector2(0.5f, 0.5f);

            // Converts the sprite pivot from pixels into 0..1. For example, pivot (32,0) on a
            // 64x128 sprite becomes (0.5,0).
            return new Vector2(sprite.pivot.x / r.width, sprite.pivot.y / r.height);
        }

        public void TickUi(bool active, RectTransform targetRect, RectTransform parentRt, float dt, QuestUiGpsArrow host)
        {
            if (arrowImage != null)
            {
                var artSprite = host.ResolveArrowSpriteForViews();
                var artSize = host.ResolveArrowSizeForViews();
                // A sprite change or a change in the fitted size triggers a rebuild; a null
                // resolved sprite keeps whatever the image already has.
                if (artSprite != null && (arrowImage.sprite != artSprite || NeedsSizeRefresh(artSize)))
                    ApplySprite(this, artSprite, artSize);
                arrowImage.color = color;
            }

            _wantVisible = false;
            // These defaults hold the current position and angle, so an arrow that is fading out
            // stays where it was.
            Vector2 screenTarget = _hasPos ? root.anchoredPosition : Vector2.zero;
            float desiredAngle = _currentAngle;

            if (active && parentRt != null && targetRect != null)
            {
                Canvas canvas = parentRt.GetComponentInParent<Canvas>();
                // RectTransformUtility expects a null camera for overlay canvases and the canvas
                // camera for the other render modes.
                Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                    ? canvas.worldCamera
                    : null;
                float scaleFactor = canvas != null ? Mathf.Max(0.01f, canvas.scaleFactor) : 1f;
                Vector2 rectScreen = RectTransformUtility.WorldToScreenPoint(cam, targetRect.TransformPoint(targetRect.rect.center));
                Vector2 screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                // Points from the target toward the screen center, so the arrow sits on the
                // target's inward side. A target at the exact center falls back to straight down,
                // which puts the arrow below it.
                Vector2 dir = screenCenter - rectScreen;
                if (dir.sqrMagnitude < 1f)
                    dir = Vector2.down * 40f;
                dir.Normalize();

                // Worked example on 1080x1920 with a target at (540,1760): dir is (0,-1), so stand
                // is (540,1718), 42 px toward the center.
                Vector2 stand = rectScreen + dir * host.standOffPixels;
                host.ClampUiArrowToScreen(ref stand);

                // If the screen point cannot be mapped into the parent rect, the fallback offsets
                // the target's local position toward the parent's origin, converting the pixel
                // stand-off into canvas units.
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRt, stand, cam, out screenTarget))
                {
                    Vector2 rectLocal = (Vector2)parentRt.InverseTransformPoint(targetRect.TransformPoint(targetRect.rect.center));
                    screenTarget = rectLocal + (-rectLocal).normalized * (host.standOffPixels / scaleFactor);
                }

                Vector2 aimDir = rectScreen - stand;
                // If clamping has pushed the stand point onto the target, the arrow aims from the
                // screen center toward the target instead.
                if (aimDir.sqrMagnitude < 1f)
                    aimDir = -dir;
                // Adding 90 degrees turns the pivot's local negative Y onto aimDir. For the
                // example above, aimDir (0,42) gives 90 + 90 = 180.
                desiredAngle = Mathf.Atan2(aimDir.y, aimDir.x) * Mathf.Rad2Deg + 90f;
                _wantVisible = true;
            }

            if (_wantVisible)
            {
                // On the first frame or after a large jump, the position and angle are set
                // directly and both velocities are reset, so the smoothing starts fresh.
                if (!_hasPos || Vector2.Distance(root.anchoredPosition, screenTarget) > host.snapIfJumpBeyond)
                {
                    root.anchoredPosition = screenTarget;
                    _posVelocity = Vector2.zero;
                    _currentAngle = desiredAngle;
                    _angleVelocity = 0f;
                    if (arrowPivot != null)
                        arrowPivot.localRotation = Quaternion.Euler(0f, 0f, _currentAngle);
                    _hasPos = true;
                }
                else
                {
                    // The dt passed in is unscaled time, and the smooth times are floored at 0.01
                    // because a zero smooth time would leave SmoothDamp without a usable duration.
                    root.anchoredPosition = Vector2.SmoothDamp(
                        root.anchoredPosition,
                        screenTarget,
                        ref _posVelocity,
                        Mathf.Max(0.01f, host.positionSmoothTime),
                        Mathf.Infinity,
                        dt);

                    _currentAngle = Mathf.SmoothDampAngle(
                        _currentAngle,
                        desiredAngle,
                        ref _angleVelocity,
                        Mathf.Max(0.01f, host.rotationSmoothTime),
                        Mathf.Infinity,
                        dt);

                    if (arrowPivot != null)
                        arrowPivot.localRotation = Quaternion.Euler(0f, 0f, _currentAngle);
                }
            }
            else
            {
                // Dropping the velocities while hidden stops old momentum from carrying into the
                // next target.
                _posVelocity = Vector2.zero;
                _angleVelocity = 0f;
            }

            ApplyBob(host.bobAmplitude, host.bobSpeed);

            // MoveTowards changes alpha linearly; with fadeSpeed 10, a full fade in or out takes
            // 0.1 seconds.
            float targetAlpha = _wantVisible ? 1f : 0f;
            _currentAlpha = Mathf.MoveTowards(_currentAlpha, targetAlpha, host.fadeSpeed * dt);
            if (canvasGroup != null)
                canvasGroup.alpha = _currentAlpha;

            // The position is forgotten only once the arrow is fully transparent and still
            // unwanted, so a brief loss of target during a fade keeps the smooth motion.
            if (_currentAlpha <= 0.001f && !_wantVisible)
                _hasPos = false;
        }

        private void ApplyBob(float amplitude, float speedHz)
        {
            if (arrowImage == null)
                return;

            var imageRect = arrowImage.rectTransform;
            float amp = Mathf.Max(0f, amplitude);
            // Amplitudes of 0.01 or less turn the bob off. Otherwise this is a sine wave of at
            // least 0.05 Hz: the defaults of 10 and 1.35 give ±10 units every 0.74 seconds.
            float final = amp <= 0.01f
                ? 0f
                : Mathf.Sin(Time.unscaledTime * Mathf.PI * 2f * Mathf.Max(0.05f, speedHz)) * amp;

            // The offset is applied along the image's local Y inside the rotated pivot, so the
            // arrow moves toward and away from its target.
            imageRect.anchoredPosition = _imageBaseAnchoredPos + new Vector2(0f, -final);
        }
    }
}
