/*
 * Runs a modal aiming state for the "magic_ball" spell through a single component that lives under
 * the interface canvas. TryBegin shows a full-screen tinted overlay canvas and a separate
 * crosshair canvas. LateUpdate, together with pointer events relayed from the overlay, then moves
 * a pulsing crosshair. On desktop a press on the overlay casts at once; on mobile or touch a press
 * arms a drag and the release casts, aiming above the finger. ConfirmAtScreen maps the point to
 * world space, snaps it to a nearby wild creature, ends the mode and calls
 * PanelActionBar.CastSpell. The flags _active, _waitReleaseBeforeConfirm, _pointerDownOnOverlay
 * and _mobileDragArmed are shared by every path, set in BeginInternal and all cleared in
 * EndInternal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Mode de visée de la balle magique : un clic/tap hors HUD affiche un viseur sur le terrain.
/// Le placement lance le sort au point monde visé (écran → caméra).
/// </summary>
[DisallowMultipleComponent]
public class MagicBallAimMode : MonoBehaviour
{
    /// <summary>
    /// Counted in unscaled time from BeginInternal and never reset by input, so aiming always ends
    /// 10 s after it starts unless it is confirmed or cancelled first.
    /// </summary>
    const float AimTimeoutSeconds = 10f;
    /// <summary>
    /// Screen pixels added to Y for touch aiming; input Y grows upward, so a touch at (500, 300)
    /// aims at (500, 396), above the finger.
    /// </summary>
    const float MobileFingerOffsetY = 96f;
    /// <summary>
    /// World units, compared squared (1.35² = 1.8225) against squared distances in SoftSnapToWild.
    /// </summary>
    const float SoftSnapWorldRadius = 1.35f;

    /// <summary>
    /// The crosshair root uses one more than the overlay, and the prefab's own canvases and sprite
    /// renderers use +1 and +2, so the crosshair always draws above the dim layer.
    /// </summary>
    const int OverlaySortOrder = 10000;
    const int CrosshairSortOrder = 10001;

    /// <summary>
    /// Edge length used when neither the prefab rect nor its sprite gives at least 4 pixels.
    /// </summary>
    const float FallbackCrosshairSize = 96f;

    /// <summary>
    /// Set by Awake or EnsureExists, and cleared in OnDestroy only while it still points at the
    /// destroyed component.
    /// </summary>
    public static MagicBallAimMode Instance { get; private set; }

    public static bool IsActive => Instance != null && Instance._active;

    bool _active;
    /// <summary>
    /// Set on begin so the press that opened aiming cannot also confirm; LateUpdate clears it once
    /// neither mouse button 0 nor any touch is held.
    /// </summary>
    bool _waitReleaseBeforeConfirm;
    /// <summary>
    /// True from a press on the overlay (or a polled touch on mobile) until its release; while
    /// true, LateUpdate redraws at _lastScreenPos instead of following the mouse.
    /// </summary>
    bool _pointerDownOnOverlay;
    /// <summary>
    /// Marks a press that must cast on release rather than on press.
    /// </summary>
    bool _mobileDragArmed;
    float _armedAtUnscaled;
    /// <summary>
    /// Raw pointer position without the finger offset; GetAimScreenPos adds the offset whenever it
    /// is drawn or confirmed.
    /// </summary>
    Vector2 _lastScreenPos;

    GameObject _overlayGo;
    RectTransform _overlayRect;
    Image _overlayImage;

    /// <summary>Racine dédiée, enfant de la Canvas (pas dans la hiérarchie du panel overlay).</summary>
    GameObject _crosshairRootGo;
    /// <summary>
    /// Rect that ShowCrosshairAt converts screen points into; the overlay rect is used when this is
    /// null.
    /// </summary>
    RectTransform _crosshairRootRect;

    RectTransform _crosshairRect;
    CanvasGroup _crosshairCg;
    /// <summary>
    /// Limits the missing-crosshair log to once per component, since ShowCrosshairAt retries
    /// binding on every call.
    /// </summary>
    bool _loggedMissingCrosshair;

    /// <summary>
    /// Reused buffer for IsScreenOverMagicBallSlot, cleared before each raycast.
    /// </summary>
    static readonly List<RaycastResult> s_raycasts = new List<RaycastResult>(16);

    /// <summary>
    /// Finds or creates the component under CanvasInterface; until that canvas exists nothing
    /// happens and TryBegin returns false. Existing components are searched including inactive ones
    /// before a new object is made.
    /// </summary>
    public static void EnsureExists()
    {
        if (Instance != null)
            return;
        if (CanvasInterface.Instance == null)
            return;

        var existing = CanvasInterface.Instance.GetComponentInChildren<MagicBallAimMode>(true);
        if (existing != null)
        {
            Instance = existing;
            existing.EnsureRootStretch();
            return;
        }

        // The RectTransform lets EnsureRootStretch fill the canvas; EnsureOverlay returns early
        // once built, so repeating it after Awake has no further effect.
        var go = new GameObject("MagicBallAimMode", typeof(RectTransform));
        go.transform.SetParent(CanvasInterface.Instance.transform, false);
        Instance = go.AddComponent<MagicBallAimMode>();
        Instance.EnsureRootStretch();
        Instance.EnsureOverlay();
        Instance.HideVisuals();
    }

    /// <summary>
    /// Claims the static slot unconditionally, so a second copy that wakes later replaces the first
    /// as Instance.
    /// </summary>
    void Awake()
    {
        Instance = this;
        EnsureRootStretch();
        EnsureOverlay();
        HideVisuals();
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// Makes the root fill its parent exactly; a plain Transform is left untouched.
    /// </summary>
    void EnsureRootStretch()
    {
        if (transform is not RectTransform root)
            return;
        root.anchorMin = Vector2.zero;
        root.anchorMax = Vector2.one;
        root.pivot = new Vector2(0.5f, 0.5f);
        root.offsetMin = Vector2.zero;
        root.offsetMax = Vector2.zero;
        root.localScale = Vector3.one;
    }

    /// <summary>
    /// Entrée depuis <see cref="PanelActionBar"/>.
    /// </summary>
    public static bool TryBegin()
    {
        EnsureExists();
        if (Instance == null)
            return false;
        return Instance.BeginInternal();
    }

    /// <summary>
    /// Ends aiming without casting; does nothing when no aiming is active.
    /// </summary>
    public static void Cancel(string reason = null)
    {
        if (Instance == null || !Instance._active)
            return;
        Instance.EndInternal(false);
    }

    bool BeginInternal()
    {
        if (Engine.IsSoftReconnecting)
            return false;
        if (_active)
            return true;

        // A refusal leaves all state unchanged; its message is posted to the ROOM channel only
        // when it is non-empty.
        if (!PanelActionBar.CanClientGateCast("magic_ball", out var gateMsg))
        {
            if (!string.IsNullOrEmpty(gateMsg))
                CanvasInterface.Instance?.AddCanalMessage(gateMsg, EnumCanalMessageType.ROOM);
            return false;
        }

        EnsureRootStretch();
        EnsureOverlay();
        if (_overlayGo == null)
            return false;

        // A missing crosshair does not block aiming: the overlay still shows and clicks still
        // cast, only no crosshair is drawn.
        BindCrosshairFromRessources();
        if (_crosshairRect == null && !_loggedMissingCrosshair)
        {
            _loggedMissingCrosshair = true;
            Debug.LogWarning("MagicBallAimMode: MagicBallAimCrosshairPrefab missing or failed to spawn.");
        }

        _active = true;
        _waitReleaseBeforeConfirm = true;
        _pointerDownOnOverlay = false;
        _mobileDragArmed = false;
        _armedAtUnscaled = Time.unscaledTime;
        // Mobile has no hover position, so it starts at the default point; desktop starts at the
        // mouse.
        _lastScreenPos = UseMobileAimUx() ? GetDefaultAimScreenPos() : (Vector2)Input.mousePosition;

        _overlayGo.SetActive(true);
        if (_crosshairRootGo != null)
            _crosshairRootGo.SetActive(true);
        if (_crosshairRect != null)
            _crosshairRect.gameObject.SetActive(true);
        BringOverlayFront();
        ShowCrosshairAt(GetAimScreenPos(_lastScreenPos, UseMobileAimUx()));
        PanelTooltip.HideMe();
        return true;
    }

    /// <summary>
    /// Shared by cancel and confirm; clearing every flag here makes the next BeginInternal start
    /// from a known state.
    /// </summary>
    void EndInternal(bool confirm)
    {
        _active = false;
        _waitReleaseBeforeConfirm = false;
        _pointerDownOnOverlay = false;
        _mobileDragArmed = false;
        HideVisuals();
    }

    /// <summary>
    /// Cancels are checked before any input handling, so a frame that cancels never also confirms.
    /// </summary>
    void LateUpdate()
    {
        if (!_active)
            return;
        if (Engine.IsSoftReconnecting)
        {
            EndInternal(false);
            return;
        }

        if (Time.unscaledTime - _armedAtUnscaled >= AimTimeoutSeconds)
        {
            EndInternal(false);
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1))
        {
            EndInternal(false);
            return;
        }

        if (_waitReleaseBeforeConfirm && !IsAnyPressHeld())
            _waitReleaseBeforeConfirm = false;

        bool mobileAim = UseMobileAimUx();

        // While pressed on desktop, OnPointerDown and OnDrag supply the position, so the crosshair
        // is only redrawn.
        if (_pointerDownOnOverlay && !mobileAim)
        {
            ShowCrosshairAt(GetAimScreenPos(_lastScreenPos, mobileAim));
        }
        else if (mobileAim)
        {
            // On mobile, touches are polled directly, so any touch after the opening press is
            // released arms a drag, not only touches routed through the overlay.
            if (!_waitReleaseBeforeConfirm && TryGetPrimaryTouchScreenPos(out var touchPos))
            {
                _lastScreenPos = touchPos;
                _pointerDownOnOverlay = true;
                _mobileDragArmed = true;
                ShowCrosshairAt(GetAimScreenPos(_lastScreenPos, true));
            }
            else
            {
                ShowCrosshairAt(GetAimScreenPos(_lastScreenPos, true));
            }

            // The release is detected by touchCount reaching zero, and the cast uses the last
            // polled position. The return skips BringOverlayFront because the visuals are already
            // hidden.
            if (_mobileDragArmed && _pointerDownOnOverlay && Input.touchCount == 0 && !_waitReleaseBeforeConfirm)
            {
                var releasePos = _lastScreenPos;
                _pointerDownOnOverlay = false;
                _mobileDragArmed = false;
                ConfirmAtScreen(releasePos, true);
                return;
            }
        }
        else if (Input.mousePresent)
        {
            _lastScreenPos = Input.mousePosition;
            ShowCrosshairAt(GetAimScreenPos(_lastScreenPos, false));
        }

        // Sibling order and sort orders are re-asserted every frame, so UI added later under the
        // same canvas does not cover the overlay.
        BringOverlayFront();
    }

    /// <summary>
    /// Reached through MagicBallAimOverlayRelay. During the opening-press phase a press only moves
    /// the crosshair. A press on the magic ball slot cancels, and a desktop mouse press casts
    /// immediately; touch instead arms the cast for release.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_active || eventData == null)
            return;
        if (_waitReleaseBeforeConfirm)
        {
            _lastScreenPos = eventData.position;
            ShowCrosshairAt(GetAimScreenPos(_lastScreenPos, IsTouchAim(eventData)));
            return;
        }
        if (IsScreenOverMagicBallSlot(eventData.position))
        {
            EndInternal(false);
            return;
        }
        _pointerDownOnOverlay = true;
        _lastScreenPos = eventData.position;
        bool touchAim = IsTouchAim(eventData);
        ShowCrosshairAt(GetAimScreenPos(_lastScreenPos, touchAim));
        if (touchAim || UseMobileAimUx())
        {
            _mobileDragArmed = true;
            return;
        }
        ConfirmAtScreen(eventData.position, false);
        _pointerDownOnOverlay = false;
    }

    /// <summary>
    /// Keeps the raw position current so a later release or poll confirms where the finger last
    /// was.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (!_active || eventData == null)
            return;
        _lastScreenPos = eventData.position;
        ShowCrosshairAt(GetAimScreenPos(_lastScreenPos, IsTouchAim(eventData)));
    }

    /// <summary>
    /// The press flag is cleared before the early returns, so an ignored release never leaves
    /// LateUpdate pinned to a stale position.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (!_active || eventData == null)
            return;
        var wasDown = _pointerDownOnOverlay;
        _pointerDownOnOverlay = false;
        if (_waitReleaseBeforeConfirm)
            return;
        if (!wasDown)
            return;
        // Desktop presses already cast on down and left _mobileDragArmed false, so their release
        // does nothing here.
        if (_mobileDragArmed && (IsTouchAim(eventData) || UseMobileAimUx()))
        {
            _mobileDragArmed = false;
            ConfirmAtScreen(eventData.position, true);
        }
    }

    /// <summary>
    /// Callers pass raw positions and the finger offset is applied here. EndInternal runs before
    /// CastSpell, so IsActive is already false while the cast is made.
    /// </summary>
    void ConfirmAtScreen(Vector2 screenPos, bool touch)
    {
        if (!_active)
            return;
        var aim = GetAimScreenPos(screenPos, touch);
        var world = ScreenToWorld(aim);
        // Créature sauvage sous le viseur : on force le centre du corps (évite tête/corps « hors cible »).
        world = SoftSnapToWild(world);
        EndInternal(true);
        PanelActionBar.CastSpell("magic_ball", world);
    }

    /// <summary>
    /// The nearest eligible creature within the radius wins because bestSqr shrinks as matches are
    /// found; with two pets at 1.2 and 1.3 units (1.44 and 1.69), the first is chosen. Beyond 1.35
    /// units the point is returned unchanged.
    /// </summary>
    static Vector2 SoftSnapToWild(Vector2 world)
    {
        PetContainer best = null;
        float bestSqr = SoftSnapWorldRadius * SoftSnapWorldRadius;
        var list = PetContainer.GetAllActive();
        if (list == null)
            return world;
        for (int i = 0; i < list.Count; i++)
        {
            var pet = list[i];
            // Only live wild creatures that are not the player's own team pets can attract the
            // aim.
            if (pet == null || !pet.IsWild() || pet.IsDead() || pet.IsOwnedTeamPet())
                continue;
            float sqr = ((Vector2)pet.transform.position - world).sqrMagnitude;
            // With <=, a later pet at exactly the same distance replaces an earlier one.
            if (sqr <= bestSqr)
            {
                bestSqr = sqr;
                best = pet;
            }
        }
        if (best == null)
            return world;
        return (Vector2)best.transform.position;
    }

    /// <summary>
    /// Without Camera.main, the local character's position, or otherwise the origin, is the target.
    /// The depth |camera z| lands the point on the z = 0 plane when the camera looks along the z
    /// axis; z is then dropped.
    /// </summary>
    static Vector2 ScreenToWorld(Vector2 screen)
    {
        var cam = Camera.main;
        if (cam == null)
        {
            var mine = CharacterContainer.Mine;
            if (mine != null)
                return mine.transform.position;
            return Vector2.zero;
        }

        var p = cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, Mathf.Abs(cam.transform.position.z)));
        return new Vector2(p.x, p.y);
    }

    /// <summary>
    /// On a 1920×1080 screen this gives (960, 626.4), a little above the centre.
    /// </summary>
    static Vector2 GetDefaultAimScreenPos()
    {
        return new Vector2(Screen.width * 0.5f, Screen.height * 0.58f);
    }

    static Vector2 GetAimScreenPos(Vector2 raw, bool touch)
    {
        if (touch || UseMobileAimUx())
            return raw + new Vector2(0f, MobileFingerOffsetY);
        return raw;
    }

    static bool UseMobileAimUx()
    {
        return Application.isMobilePlatform;
    }

    /// <summary>
    /// On desktop an event counts as touch only with a non-negative pointer id while a touch is
    /// down; EventSystems gives mouse buttons negative ids.
    /// </summary>
    static bool IsTouchAim(PointerEventData eventData)
    {
        if (UseMobileAimUx())
            return true;
        return eventData != null && eventData.pointerId >= 0 && Input.touchCount > 0;
    }

    /// <summary>
    /// Only the first touch is read, and ended or cancelled touches are rejected, so a release
    /// frame never overwrites the last aimed position.
    /// </summary>
    static bool TryGetPrimaryTouchScreenPos(out Vector2 screenPos)
    {
        screenPos = Vector2.zero;
        if (Input.touchCount <= 0)
            return false;
        var touch = Input.GetTouch(0);
        if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            return false;
        screenPos = touch.position;
        return true;
    }

    static bool IsAnyPressHeld()
    {
        return Input.GetMouseButton(0) || Input.touchCount > 0;
    }

    /// <summary>
    /// The overlay carries its own sorted Canvas and GraphicRaycaster, so its raycast-target image
    /// receives presses ahead of the rest of the UI. The relay routes those events here, and the
    /// overlay starts hidden.
    /// </summary>
    void EnsureOverlay()
    {
        if (_overlayGo != null)
            return;

        _overlayGo = new GameObject("MagicBallAimOverlay",
            typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Canvas), typeof(GraphicRaycaster));
        _overlayGo.transform.SetParent(transform, false);
        _overlayRect = _overlayGo.GetComponent<RectTransform>();
        StretchFull(_overlayRect);

        _overlayImage = _overlayGo.GetComponent<Image>();
        // Dark blue tint at 22% opacity, so the scene stays visible behind it.
        _overlayImage.color = new Color(0.02f, 0.04f, 0.1f, 0.22f);
        _overlayImage.raycastTarget = true;

        var canvas = _overlayGo.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.overrideSorting = true;
        canvas.sortingOrder = OverlaySortOrder;
        var gr = _overlayGo.GetComponent<GraphicRaycaster>();
        gr.ignoreReversedGraphics = true;

        _overlayGo.SetActive(false);
        _overlayGo.AddComponent<MagicBallAimOverlayRelay>().owner = this;
    }

    /// <summary>
    /// The crosshair root sits under CanvasInterface rather than under the overlay, so hiding the
    /// overlay does not hide it. It has no GraphicRaycaster, so it takes no input.
    /// </summary>
    void EnsureCrosshairRoot()
    {
        if (_crosshairRootGo != null)
            return;

        var parent = CanvasInterface.Instance != null ? CanvasInterface.Instance.transform : transform;
        _crosshairRootGo = new GameObject("MagicBallAimCrosshairRoot", typeof(RectTransform), typeof(Canvas));
        _crosshairRootGo.transform.SetParent(parent, false);
        _crosshairRootGo.hideFlags = HideFlags.None;

        _crosshairRootRect = _crosshairRootGo.GetComponent<RectTransform>();
        StretchFull(_crosshairRootRect);

        var canvas = _crosshairRootGo.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.overrideSorting = true;
        canvas.sortingOrder = CrosshairSortOrder;
        _crosshairRootGo.SetActive(false);
    }

    /// <summary>
    /// Unlike EnsureRootStretch, this also resets rotation.
    /// </summary>
    static void StretchFull(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        rt.localScale = Vector3.one;
        rt.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Instantiates the prefab once under the crosshair root and normalises its size and sorting,
    /// turning off raycasts on all of its graphics.
    /// </summary>
    void BindCrosshairFromRessources()
    {
        if (_crosshairRect != null)
            return;

        var prefab = ResolveCrosshairPrefab();
        if (prefab == null)
        {
            if (!_loggedMissingCrosshair)
            {
                _loggedMissingCrosshair = true;
                Debug.LogError("MagicBallAimMode: MagicBallAimCrosshairPrefab is NULL at runtime. " +
                               "Assign it on #LoadGame → RessourcesManager → Magic Ball Aim Crosshair Prefab, SAVE the scene. " +
                               $"Main={(RessourcesManager.Main != null ? RessourcesManager.Main.gameObject.name : "null")}");
            }
            return;
        }

        EnsureCrosshairRoot();
        if (_crosshairRootGo == null)
        {
            Debug.LogError("MagicBallAimMode: crosshair root create failed.");
            return;
        }

        _crosshairRootGo.SetActive(true);

        var instance = Object.Instantiate(prefab, _crosshairRootGo.transform, false);
        if (instance == null)
        {
            Debug.LogError($"MagicBallAimMode: Instantiate failed for {prefab.name}");
            return;
        }
        instance.name = "MagicBallAimCrosshair";
        instance.SetActive(true);
        instance.hideFlags = HideFlags.None;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
        instance.transform.localScale = Vector3.one;

        _crosshairRect = instance.GetComponent<RectTransform>();
        if (_crosshairRect == null)
            _crosshairRect = instance.AddComponent<RectTransform>();

        // A rect smaller than 4 px falls back to the sprite's size, then to 96; e.g. no usable
        // rect or sprite gives 96×96.
        float w = Mathf.Abs(_crosshairRect.rect.width);
        float h = Mathf.Abs(_crosshairRect.rect.height);
        var img = instance.GetComponentInChildren<Image>(true);
        if ((w < 4f || h < 4f) && img != null && img.sprite != null)
        {
            w = Mathf.Max(img.preferredWidth, img.sprite.rect.width);
            h = Mathf.Max(img.preferredHeight, img.sprite.rect.height);
        }
        if (w < 4f)
            w = FallbackCrosshairSize;
        if (h < 4f)
            h = FallbackCrosshairSize;

        // Only shrinks, never enlarges: a 256×128 prefab on desktop gets scale min(1, 112/256) =
        // 0.4375, becoming 112×56, while 96×96 stays as it is.
        float maxEdge = UseMobileAimUx() ? 140f : 112f;
        float scale = Mathf.Min(1f, maxEdge / Mathf.Max(w, h));
        w *= scale;
        h *= scale;

        _crosshairRect.anchorMin = new Vector2(0.5f, 0.5f);
        _crosshairRect.anchorMax = new Vector2(0.5f, 0.5f);
        _crosshairRect.pivot = new Vector2(0.5f, 0.5f);
        _crosshairRect.sizeDelta = new Vector2(w, h);
        _crosshairRect.anchoredPosition = Vector2.zero;
        _crosshairRect.localScale = Vector3.one;

        // Nested canvases are forced above the root so they are not drawn beneath the overlay.
        foreach (var c in instance.GetComponentsInChildren<Canvas>(true))
        {
            if (c == null)
                continue;
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.overrideSorting = true;
            c.sortingOrder = CrosshairSortOrder + 1;
        }

        // A CanvasGroup that blocks no raycasts and ignores parent groups lets presses fall
        // through to the overlay image while the crosshair stays fully opaque.
        _crosshairCg = instance.GetComponent<CanvasGroup>();
        if (_crosshairCg == null)
            _crosshairCg = instance.AddComponent<CanvasGroup>();
        _crosshairCg.blocksRaycasts = false;
        _crosshairCg.interactable = false;
        _crosshairCg.alpha = 1f;
        _crosshairCg.ignoreParentGroups = true;

        // Images with alpha below 0.05 are forced opaque, and none of them can take raycasts.
        foreach (var g in instance.GetComponentsInChildren<Image>(true))
        {
            if (g == null)
                continue;
            g.raycastTarget = false;
            g.enabled = true;
            var c = g.color;
            if (c.a < 0.05f)
            {
                c.a = 1f;
                g.color = c;
            }

            g.preserveAspect = true;
        }

        foreach (var sr in instance.GetComponentsInChildren<SpriteRenderer>(true))
        {
            if (sr == null)
                continue;
            sr.sortingOrder = CrosshairSortOrder + 2;
            sr.enabled = true;
        }

        instance.transform.SetAsLastSibling();

        Debug.Log($"MagicBallAimMode: spawned crosshair from '{prefab.name}' size={w}x{h} parent={_crosshairRootGo.transform.parent.name}");
    }

    /// <summary>
    /// Falls back to scanning every RessourcesManager, inactive ones included; the first one
    /// holding the prefab becomes Main only if Main is null.
    /// </summary>
    static GameObject ResolveCrosshairPrefab()
    {
        if (RessourcesManager.Main != null && RessourcesManager.Main.MagicBallAimCrosshairPrefab != null)
            return RessourcesManager.Main.MagicBallAimCrosshairPrefab;

        foreach (var rm in Object.FindObjectsByType<RessourcesManager>(
                     FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (rm == null)
                continue;
            if (rm.MagicBallAimCrosshairPrefab != null)
            {
                if (RessourcesManager.Main == null)
                    RessourcesManager.Main = rm;
                return rm.MagicBallAimCrosshairPrefab;
            }
        }

        return null;
    }

    /// <summary>
    /// Retries binding on each call, so a prefab assigned late still appears. The null camera in
    /// the conversion matches the Screen Space Overlay canvases built here.
    /// </summary>
    void ShowCrosshairAt(Vector2 screenPos)
    {
        if (_crosshairRect == null)
            BindCrosshairFromRessources();
        if (_crosshairRect == null)
            return;

        if (_crosshairRootGo != null && !_crosshairRootGo.activeSelf)
            _crosshairRootGo.SetActive(true);
        if (!_crosshairRect.gameObject.activeSelf)
            _crosshairRect.gameObject.SetActive(true);

        var parent = _crosshairRootRect != null ? _crosshairRootRect : _overlayRect;
        if (parent != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(
                parent, screenPos, null, out var local))
        {
            _crosshairRect.anchoredPosition = local;
        }

        // Scale swings between 0.92 and 1.08 with a period of 2π/9 ≈ 0.70 s, in unscaled time so a
        // paused timescale does not freeze it.
        float pulse = 1f + 0.08f * Mathf.Sin(Time.unscaledTime * 9f);
        _crosshairRect.localScale = new Vector3(pulse, pulse, 1f);
    }

    void HideVisuals()
    {
        if (_overlayGo != null)
            _overlayGo.SetActive(false);
        if (_crosshairRootGo != null)
            _crosshairRootGo.SetActive(false);
        if (_crosshairRect != null)
            _crosshairRect.gameObject.SetActive(false);
    }

    /// <summary>
    /// The root, the crosshair root and the crosshair are each moved last among their siblings, and
    /// both canvases get their sort orders back.
    /// </summary>
    void BringOverlayFront()
    {
        if (transform.parent != null)
            transform.SetAsLastSibling();
        if (_overlayGo != null)
        {
            var c = _overlayGo.GetComponent<Canvas>();
            if (c != null)
            {
                c.overrideSorting = true;
                c.sortingOrder = OverlaySortOrder;
            }
        }
        if (_crosshairRootGo != null)
        {
            _crosshairRootGo.transform.SetAsLastSibling();
            var rc = _crosshairRootGo.GetComponent<Canvas>();
            if (rc != null)
            {
                rc.overrideSorting = true;
                rc.sortingOrder = CrosshairSortOrder;
            }
        }
        if (_crosshairRect != null)
            _crosshairRect.SetAsLastSibling();
    }

    /// <summary>
    /// The overlay's raycast target is switched off for the raycast so the hit reaches the slots
    /// below, then restored to its saved value. A hit on any child of a slot counts.
    /// </summary>
    static bool IsScreenOverMagicBallSlot(Vector2 screenPos)
    {
        if (EventSystem.current == null || PanelActionBar.Instance == null)
            return false;

        s_raycasts.Clear();
        var pointer = new PointerEventData(EventSystem.current) { position = screenPos };
        var mode = Instance;
        bool saved = false;
        if (mode != null && mode._overlayImage != null)
        {
            saved = mode._overlayImage.raycastTarget;
            mode._overlayImage.raycastTarget = false;
        }

        EventSystem.current.RaycastAll(pointer, s_raycasts);

        if (mode != null && mode._overlayImage != null)
            mode._overlayImage.raycastTarget = saved;

        for (int i = 0; i < s_raycasts.Count; i++)
        {
            var go = s_raycasts[i].gameObject;
            if (go == null)
                continue;
            var slot = go.GetComponentInParent<UIActionBarSlot>();
            if (slot != null && PanelActionBar.IsSlotMagicBall(slot.slotIndex))
                return true;
        }

        return false;
    }
}

/// <summary>
/// Sits on the overlay object and forwards its pointer events to the aim mode; with no owner,
/// events are dropped.
/// </summary>
public class MagicBallAimOverlayRelay : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public MagicBallAimMode owner;
    public void OnPointerDown(PointerEventData eventData) => owner?.OnPointerDown(eventData);
    public void OnPointerUp(PointerEventData eventData) => owner?.OnPointerUp(eventData);
    public void OnDrag(PointerEventData eventData) => owner?.OnDrag(eventData);
}
