/*
 * Shows movement-tutorial prompts and reports the first press of the control that a movement quest
 * asks for. On each LateUpdate one path is chosen. If a move-left, move-right or jump objective is
 * active, it draws keyboard key icons on PC, or animates the touch joystick or jump button on
 * mobile, and reports new presses to QuestsManager. Otherwise a guest gets soft hints after a
 * short delay, until any movement input dismisses them. Otherwise everything is hidden. Mobile
 * teaching changes shared CanvasInterface controls: the Release methods undo those changes, and
 * RestoreMobileControls runs on hide, disable and destroy. The taught rect is exposed for a GPS
 * indicator.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Requisitos de movimiento: teclas (PC) o flechas bajo el mando o los botones táctiles (móvil).
/// El ancla GPS se alinea con el mismo botón que pulsa el jugador.
/// </summary>
[DefaultExecutionOrder(50)]
public class MovementTutorialHints : MonoBehaviour
{
    /// <summary>
    /// Set by Awake or EnsureExists. OnDestroy clears it only if it still points at this component.
    /// </summary>
    public static MovementTutorialHints Instance { get; private set; }

    /// <summary>
    /// Created on demand by EnsurePcHintRoot under the canvas. It is the parent of every key icon.
    /// </summary>
    private RectTransform _hintRoot;
    /// <summary>
    /// Pool of key icons. It grows but never shrinks, and unused entries are hidden rather than
    /// destroyed.
    /// </summary>
    private Image[] _keyImages = System.Array.Empty<Image>();

    /// <summary>
    /// Press state from the previous poll. PollAndReport compares against it so that only the frame
    /// a control goes down is reported.
    /// </summary>
    private bool _wasLeft;
    private bool _wasRight;
    private bool _wasJump;

    /// <summary>
    /// PC layout: square key icons with a gap between them, in a row raised above the bottom edge
    /// of the canvas.
    /// </summary>
    private const float KeySize = 64f;
    private const float KeyGap = 10f;
    private const float HintBottomPad = 160f;

    private const float JoystickPulseScale = 0.08f;
    private const float JoystickNudgeAmp = 0.55f;
    private const float JumpPulseAlphaMin = 0.45f;
    private const float JumpPulseAlphaMax = 0.92f;
    private static readonly Color JumpRevealTint = new Color(1f, 0.92f, 0.22f, 1f);
    private static readonly Color JoystickGlowTint = new Color(1f, 0.95f, 0.35f, 1f);

    /// <summary>
    /// Set once the joystick is forced to Fixed and its base scale has been captured. It tells
    /// ReleaseJoystickTeach there is something to undo.
    /// </summary>
    private bool _joystickForcedFixed;
    private Image _joystickBgImage;
    private Color _joystickBgOriginalColor;
    private Vector3 _joystickBgBaseScale = Vector3.one;
    private bool _joystickBgColorSaved;

    /// <summary>
    /// Jump-button originals are captured once, on reveal, so the per-frame pulse never overwrites
    /// them.
    /// </summary>
    private bool _jumpButtonRevealed;
    private Image _jumpButtonImage;
    private Color _jumpButtonOriginalColor;
    private float _jumpButtonOriginalAlpha = 1f;
    private bool _jumpButtonWasActive;
    private CanvasGroup _jumpButtonCanvasGroup;

    /// <summary>
    /// Last objective type taught on mobile. When it changes, the GPS target cache is invalidated.
    /// </summary>
    private QuestObjectiveType _shownMobileType = default(QuestObjectiveType);
    private RectTransform _gpsTargetRect;
    private const float GuestPcIdleSeconds = 2.5f;
    private const float GuestMobileDelaySeconds = 0.35f;
    /// <summary>
    /// Guest state. Dismissed stays set while the player remains a guest, even across quest
    /// periods. Armed and armed-at time the show delay.
    /// </summary>
    private bool _guestHintsDismissed;
    private bool _guestArmed;
    private float _guestArmedAt;
    private bool _guestSoftShowing;

    /// <summary>Crea el indicador de movimiento si hay objetivos de movimiento activos (p. ej. tras cargar el background).</summary>
    public static void EnsureExists()
    {
        // Reuses a component already on the canvas before adding a new one. Without a
        // CanvasInterface nothing is created.
        if (Instance != null) return;
        CanvasInterface canvas = CanvasInterface.Instance;
        if (canvas == null) return;
        Instance = canvas.GetComponent<MovementTutorialHints>();
        if (Instance == null)
            Instance = canvas.gameObject.AddComponent<MovementTutorialHints>();
    }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        // Undoes any joystick or jump-button changes so shared controls do not stay tinted, scaled
        // or fixed.
        RestoreMobileControls();
        if (Instance == this)
            Instance = null;
    }

    void OnDisable()
    {
        // LateUpdate stops while disabled, so nothing would revert the animated controls
        // otherwise.
        RestoreMobileControls();
    }

    void LateUpdate()
    {
        // During a soft reconnect every hint is hidden and no presses are reported.
        if (Engine.IsSoftReconnecting) { HideAll(); return; }

        if (TryGetActiveMoveObjective(out QuestObjectiveType activeType))
        {
            // Quest hints take priority over guest hints. The guest timer is reset so it restarts
            // afterwards, but a dismissal survives.
            ClearGuestSoftFlagsKeepDismiss();
            RefreshHints(activeType);
            PollAndReport(activeType);
            if (_hintRoot != null && _hintRoot.gameObject.activeSelf)
                KeepPcHintsUnderHelpPanel();
            return;
        }

        // True means the guest path handled this frame, even if it is only waiting, so HideAll is
        // skipped.
        if (TickGuestSoftHints())
        {
            if (_hintRoot != null && _hintRoot.gameObject.activeSelf)
                KeepPcHintsUnderHelpPanel();
            return;
        }

        HideAll();
    }

    /// <summary>
    /// Checked in a fixed order. If left and jump are both active, MoveLeft is returned, and jump
    /// is taught only after left is done.
    /// </summary>
    public static bool TryGetActiveMoveObjective(out QuestObjectiveType type)
    {
        type = default(QuestObjectiveType);
        if (QuestsManager.HasActiveObjectiveOfType(QuestObjectiveType.MoveLeft))
        {
            type = QuestObjectiveType.MoveLeft;
            return true;
        }
        if (QuestsManager.HasActiveObjectiveOfType(QuestObjectiveType.MoveRight))
        {
            type = QuestObjectiveType.MoveRight;
            return true;
        }
        if (QuestsManager.HasActiveObjectiveOfType(QuestObjectiveType.MoveJump))
        {
            type = QuestObjectiveType.MoveJump;
            return true;
        }
        return false;
    }

    /// <summary>Rect del mando o botón de salto activo para el indicador GPS (móvil).</summary>
    public static bool TryGetMobileMoveButtonRect(out RectTransform rect)
    {
        rect = null;
        // Guests never get a GPS target. An inactive target rect counts as no target.
        if (Instance == null || GuestGate.IsGuest()) return false;
        if (Instance._gpsTargetRect == null || !Instance._gpsTargetRect.gameObject.activeInHierarchy) return false;
        rect = Instance._gpsTargetRect;
        return true;
    }

    /// <summary>Guest sin quests: 2.5 s inactivo en PC (teclas) o 0.35 s en móvil (mando + pulso).</summary>
    private bool TickGuestSoftHints()
    {
        // Leaving guest mode clears the session, so a later guest session arms afresh.
        if (!GuestGate.IsGuest())
        {
            ResetGuestSoftSession();
            return false;
        }

        if (_guestHintsDismissed)
            return false;

        if (!IsGuestHintContextReady())
            return false;

        // While the login panel is open, visuals are hidden. True is returned so the guest flags
        // are left untouched.
        if (IsPanelLoginOpen())
        {
            HideGuestVisualsOnly();
            return true;
        }

        // The delay counts from the first ready frame. It uses unscaled time, so time scale does
        // not stretch it.
        if (!_guestArmed)
        {
            _guestArmed = true;
            _guestArmedAt = Time.unscaledTime;
        }

        // Any movement press dismisses guest hints for the rest of the guest session.
        if (IsAnyMoveOrJumpPressed())
        {
            _guestHintsDismissed = true;
            _guestSoftShowing = false;
            HideAll();
            return true;
        }

        // Example: armed at t=10.0, PC keys appear at 12.5 and mobile hints at 10.35. Any press
        // before that dismisses them instead.
        float delay = IsMobileTouchPlatform() ? GuestMobileDelaySeconds : GuestPcIdleSeconds;
        if (Time.unscaledTime - _guestArmedAt < delay)
        {
            HideGuestVisualsOnly();
            return true;
        }

        _guestSoftShowing = true;
        if (IsMobileTouchPlatform())
        {
            HidePcKeys();
            ShowGuestMobileJoystick();
        }
        else
        {
            RestoreMobileControls();
            ShowPcGuestKeys();
        }
        return true;
    }

    /// <summary>
    /// Guest hints need the local player's own character to exist.
    /// </summary>
    private static bool IsGuestHintContextReady()
    {
        return CharacterContainer.Mine != null && CharacterContainer.Mine.IsMine();
    }

    private static bool IsPanelLoginOpen()
    {
        PanelLogin login = CanvasInterface.Instance != null ? CanvasInterface.Instance.panelLogin : null;
        return login != null && !login.IsHidden();
    }

    private static bool IsAnyMoveOrJumpPressed()
    {
        return IsPressingLeft() || IsPressingRight() || IsPressingJump();
    }

    private void ClearGuestSoftFlagsKeepDismiss()
    {
        _guestArmed = false;
        _guestSoftShowing = false;
    }

    private void ResetGuestSoftSession()
    {
        // Skips the writes when nothing is set, which is the usual per-frame case for non-guests.
        if (!_guestArmed && !_guestSoftShowing && !_guestHintsDismissed)
            return;
        _guestArmed = false;
        _guestSoftShowing = false;
        _guestHintsDismissed = false;
    }

    private void HideGuestVisualsOnly()
    {
        HidePcKeys();
        // Mobile controls are restored only if guest hints had actually taken them over.
        if (_guestSoftShowing)
        {
            RestoreMobileControls();
            _guestSoftShowing = false;
        }
    }

    private void PollAndReport(QuestObjectiveType type)
    {
        // Returns before the previous state is updated. Typing in a field cannot count as a press
        // and leaves the old state in place.
        if (CanvasInterface.IsUserBusyWithInterfaceInputfield()) return;

        bool left = IsPressingLeft();
        bool right = IsPressingRight();
        bool jump = IsPressingJump();

        // Only the control matching the objective is reported, at most one per frame, and only on
        // the frame its press begins.
        if (type == QuestObjectiveType.MoveLeft && left && !_wasLeft)
            QuestsManager.ReportCombatHudAction("move_left");
        else if (type == QuestObjectiveType.MoveRight && right && !_wasRight)
            QuestsManager.ReportCombatHudAction("move_right");
        else if (type == QuestObjectiveType.MoveJump && jump && !_wasJump)
            QuestsManager.ReportCombatHudAction("jump");

        _wasLeft = left;
        _wasRight = right;
        _wasJump = jump;
    }

    private static bool IsPressingLeft()
    {
        // Both A and Q count as left whatever the keyboard-layout setting. Touch input comes from
        // the canvas.
        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.Q))
            return true;
        CanvasInterface canvas = CanvasInterface.Instance;
        return canvas != null && canvas.IsUserWantGoLeft();
    }

    private static bool IsPressingRight()
    {
        if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
            return true;
        CanvasInterface canvas = CanvasInterface.Instance;
        return canvas != null && canvas.IsUserWantGoRight();
    }

    private static bool IsPressingJump()
    {
        if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.Z))
            return true;
        CanvasInterface canvas = CanvasInterface.Instance;
        return canvas != null && canvas.IsUserWantJump();
    }

    private void RefreshHints(QuestObjectiveType type)
    {
        // Each platform hides the other's visuals, so switching never leaves both shown.
        if (IsMobileTouchPlatform())
        {
            HidePcKeys();
            ShowMobileControls(type);
        }
        else
        {
            RestoreMobileControls();
            ShowPcKeys(type);
        }
    }

    /// <summary>Móvil o editor simulando móvil: sin letras; UI táctil visible.</summary>
    private static bool IsMobileTouchPlatform()
    {
        CanvasInterface canvas = CanvasInterface.Instance;
        // Needs a mobile platform plus at least one touch control. Otherwise the PC keys are
        // shown.
        return Application.isMobilePlatform && canvas != null &&
               (canvas.variableJoystick != null || canvas.buttonMoveUp != null);
    }

    private void ShowPcKeys(QuestObjectiveType type)
    {
        ShowPcKeyNames(GetKeyResourceNames(type));
    }

    private void ShowPcGuestKeys()
    {
        string[] left = GetKeyResourceNames(QuestObjectiveType.MoveLeft);
        string[] right = GetKeyResourceNames(QuestObjectiveType.MoveRight);
        string[] jump = GetKeyResourceNames(QuestObjectiveType.MoveJump);
        // Guests see every movement key at once. For example, QWERTY gives a, arrowL, d, arrowR,
        // w, arrowU: six icons.
        string[] combined = new string[left.Length + right.Length + jump.Length];
        int n = 0;
        for (int i = 0; i < left.Length; i++) combined[n++] = left[i];
        for (int i = 0; i < right.Length; i++) combined[n++] = right[i];
        for (int i = 0; i < jump.Length; i++) combined[n++] = jump[i];
        ShowPcKeyNames(combined);
    }

    private void ShowPcKeyNames(string[] names)
    {
        EnsurePcHintRoot();
        // The root is created first. Without a canvas, or with no names, nothing is shown.
        if (_hintRoot == null || names == null || names.Length == 0) return;

        // While the help book is open, the keys are hidden instead of drawn.
        if (PanelHelpBook.Instance != null && !PanelHelpBook.Instance.IsHidden())
        {
            HidePcKeys();
            return;
        }

        _hintRoot.gameObject.SetActive(true);
        KeepPcHintsUnderHelpPanel();
        EnsureKeyImageCount(names.Length);

        // Centres the row on the root. Two keys: totalW = 128 + 10 = 138, startX = -37, positions
        // -37 and 37. Six keys: startX = -185, step 74.
        float totalW = names.Length * KeySize + Mathf.Max(0, names.Length - 1) * KeyGap;
        float startX = -totalW * 0.5f + KeySize * 0.5f;
        // Alpha breathes between 0.70 and 1.00, shared by all keys.
        float pulse = 0.85f + 0.15f * Mathf.Sin(Time.unscaledTime * 4.5f);

        for (int i = 0; i < _keyImages.Length; i++)
        {
            Image img = _keyImages[i];
            if (img == null) continue;
            if (i >= names.Length)
            {
                img.gameObject.SetActive(false);
                continue;
            }

            // A missing sprite hides its slot but keeps the position, leaving a gap in the row.
            Sprite sprite = KeyboardKeyIconLoader.Load(names[i]);
            if (sprite == null)
            {
                img.gameObject.SetActive(false);
                continue;
            }

            img.sprite = sprite;
            img.preserveAspect = true;
            img.color = new Color(1f, 1f, 1f, pulse);
            img.gameObject.SetActive(true);

            RectTransform rt = img.rectTransform;
            rt.sizeDelta = new Vector2(KeySize, KeySize);
            rt.anchoredPosition = new Vector2(startX + i * (KeySize + KeyGap), 0f);
        }
    }

    private static string[] GetKeyResourceNames(QuestObjectiveType type)
    {
        GameSettings.EnsureLoaded();
        // The layout setting chooses a/w versus q/z. Right uses d on both layouts.
        bool qwerty = GameSettings.KeyboardQwerty;

        switch (type)
        {
            case QuestObjectiveType.MoveLeft:
                return qwerty ? new[] { "a", "arrowL" } : new[] { "q", "arrowL" };
            case QuestObjectiveType.MoveRight:
                return new[] { "d", "arrowR" };
            case QuestObjectiveType.MoveJump:
                return qwerty ? new[] { "w", "arrowU" } : new[] { "z", "arrowU" };
        }
        // Other objective types give an empty list, so ShowPcKeyNames shows nothing.
        return System.Array.Empty<string>();
    }

    private void EnsurePcHintRoot()
    {
        if (_hintRoot != null)
        {
            KeepPcHintsUnderHelpPanel();
            return;
        }

        CanvasInterface canvas = CanvasInterface.Instance;
        if (canvas == null) return;

        // The root is anchored and pivoted at bottom centre and raised by HintBottomPad. Its 400
        // by 72 box is the layout frame for the keys.
        GameObject rootGo = new GameObject("MovementTutorialKeys", typeof(RectTransform));
        rootGo.transform.SetParent(canvas.transform, false);
        _hintRoot = rootGo.GetComponent<RectTransform>();
        _hintRoot.anchorMin = new Vector2(0.5f, 0f);
        _hintRoot.anchorMax = new Vector2(0.5f, 0f);
        _hintRoot.pivot = new Vector2(0.5f, 0f);
        _hintRoot.anchoredPosition = new Vector2(0f, HintBottomPad);
        _hintRoot.sizeDelta = new Vector2(400f, 72f);

        KeepPcHintsUnderHelpPanel();
    }

    /// <summary>Help Book a pantalla completa tapa el HUD del juego; las teclas deben dibujarse debajo.</summary>
    private void KeepPcHintsUnderHelpPanel()
    {
        if (_hintRoot == null)
            return;

        // As first sibling it is drawn before every other canvas child, so any later panel covers
        // it.
        if (_hintRoot.GetSiblingIndex() != 0)
            _hintRoot.SetAsFirstSibling();
    }

    private void EnsureKeyImageCount(int count)
    {
        // Existing icons are reused and the array holds at least two. New icons start hidden until
        // ShowPcKeyNames fills them.
        if (_keyImages != null && _keyImages.Length >= count) return;

        Image[] next = new Image[Mathf.Max(count, 2)];
        for (int i = 0; i < next.Length; i++)
        {
            if (_keyImages != null && i < _keyImages.Length && _keyImages[i] != null)
            {
                next[i] = _keyImages[i];
                continue;
            }

            GameObject go = new GameObject("Key_" + i, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            go.transform.SetParent(_hintRoot, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            Image img = go.GetComponent<Image>();
            // Icons ignore raycasts, so they never block clicks or touches on the HUD.
            img.raycastTarget = false;
            img.preserveAspect = true;
            go.SetActive(false);
            next[i] = img;
        }
        _keyImages = next;
    }

    private void HidePcKeys()
    {
        if (_hintRoot != null && _hintRoot.gameObject.activeSelf)
            _hintRoot.gameObject.SetActive(false);
    }

    private void ShowMobileControls(QuestObjectiveType type)
    {
        bool typeChanged = _shownMobileType != type;
        _shownMobileType = type;

        // The joystick and the jump button are never taught at the same time. The one not needed
        // is released first.
        if (type == QuestObjectiveType.MoveJump)
        {
            ReleaseJoystickTeach();
            TeachJumpButton();
        }
        else
        {
            ReleaseJumpButton();
            TeachMoveJoystick(type, setGpsTarget: true);
        }

        if (typeChanged)
            QuestUiGpsTargetResolver.InvalidateCache();
    }

    /// <summary>Invitado sin quest: mismo pulso de mando, flecha izq./dcha. alternada (sin destello dorado fuerte de objetivo).</summary>
    private void ShowGuestMobileJoystick()
    {
        // Cleared so no objective type counts as shown. The next quest frame then registers a type
        // change.
        _shownMobileType = default(QuestObjectiveType);
        ReleaseJumpButton();
        TeachMoveJoystick(QuestObjectiveType.MoveLeft, setGpsTarget: false, alternateNudge: true);
    }

    private void TeachMoveJoystick(QuestObjectiveType type, bool setGpsTarget = true, bool alternateNudge = false)
    {
        CanvasInterface canvas = CanvasInterface.Instance;
        VariableJoystick joystick = canvas != null ? canvas.variableJoystick : null;
        if (joystick == null)
        {
            // The GPS target is cleared only when this call is meant to set it. The guest path
            // leaves it alone.
            if (setGpsTarget) _gpsTargetRect = null;
            return;
        }

        RectTransform bg = joystick.BackgroundRect;
        if (bg == null)
        {
            // Without a background, the GPS target falls back to the joystick's own rect.
            if (setGpsTarget) _gpsTargetRect = joystick.GetComponent<RectTransform>();
            return;
        }

        // On the first call the base scale is captured before pulsing changes it. A near-zero
        // scale falls back to one.
        if (!_joystickForcedFixed)
        {
            joystick.SetMode(JoystickType.Fixed);
            _joystickForcedFixed = true;
            _joystickBgBaseScale = bg.localScale;
            if (_joystickBgBaseScale.sqrMagnitude < 0.01f)
                _joystickBgBaseScale = Vector3.one;

            _joystickBgImage = bg.GetComponent<Image>();
            if (_joystickBgImage != null && !_joystickBgColorSaved)
            {
                _joystickBgOriginalColor = _joystickBgImage.color;
                _joystickBgColorSaved = true;
            }
        }
        else
        {
            joystick.SetMode(JoystickType.Fixed);
        }

        // Pulse runs 0 to 1 at 3.2 cycles per second. Scale swings between 1.00 and 1.08 times the
        // base.
        float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 3.2f * Mathf.PI * 2f);
        float scale = 1f + JoystickPulseScale * pulse;
        bg.localScale = _joystickBgBaseScale * scale;

        if (_joystickBgImage != null)
        {
            // Colour moves 35% to 60% toward the glow. Alpha never drops below 0.85 or the
            // original alpha.
            Color tint = Color.Lerp(_joystickBgOriginalColor, JoystickGlowTint, 0.35f + 0.25f * pulse);
            tint.a = Mathf.Max(_joystickBgOriginalColor.a, 0.85f + 0.15f * pulse);
            _joystickBgImage.color = tint;
        }

        RectTransform handle = joystick.HandleRect;
        // The handle is nudged only when the player is not touching the joystick, so it never
        // fights a real drag.
        if (handle != null && !joystick.HasActiveInput)
        {
            // Example: a 200-wide background gives half 100, so the handle reaches at most 55
            // units off centre. Under 1 unit, half is 40.
            float half = bg.sizeDelta.x * 0.5f;
            if (half < 1f) half = 40f;
            // The nudge peaks 2.4 times per second. For guests the sign of sin(1.1πt) flips
            // direction about every 0.91 seconds.
            float nudge = Mathf.Abs(Mathf.Sin(Time.unscaledTime * 2.4f * Mathf.PI));
            float dir;
            if (alternateNudge)
                dir = Mathf.Sin(Time.unscaledTime * 1.1f * Mathf.PI) >= 0f ? 1f : -1f;
            else
                dir = type == QuestObjectiveType.MoveLeft ? -1f : 1f;
            handle.anchoredPosition = new Vector2(dir * JoystickNudgeAmp * nudge * half, 0f);
        }

        _gpsTargetRect = setGpsTarget ? bg : null;
    }

    private void TeachJumpButton()
    {
        CanvasInterface canvas = CanvasInterface.Instance;
        GameObject buttonUp = canvas != null ? canvas.buttonMoveUp : null;
        if (buttonUp == null)
        {
            _gpsTargetRect = null;
            return;
        }

        // On the first reveal the active state, colour and group alpha are stored. The button is
        // then shown at full alpha.
        if (!_jumpButtonRevealed)
        {
            _jumpButtonWasActive = buttonUp.activeSelf;
            if (!buttonUp.activeSelf)
                buttonUp.SetActive(true);

            _jumpButtonImage = buttonUp.GetComponent<Image>();
            if (_jumpButtonImage != null)
                _jumpButtonOriginalColor = _jumpButtonImage.color;

            _jumpButtonCanvasGroup = buttonUp.GetComponent<CanvasGroup>();
            if (_jumpButtonCanvasGroup != null)
            {
                _jumpButtonOriginalAlpha = _jumpButtonCanvasGroup.alpha;
                _jumpButtonCanvasGroup.alpha = 1f;
            }

            _jumpButtonRevealed = true;
        }

        // Pulse runs 0 to 1 at 3.5 cycles per second.
        float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 3.5f * Mathf.PI * 2f);

        if (_jumpButtonImage != null)
        {
            Color tint = JumpRevealTint;
            tint.a = Mathf.Lerp(JumpPulseAlphaMin, JumpPulseAlphaMax, pulse);
            // A nearly invisible button (alpha under 0.2) gets the pure tint at alpha 0.45 to
            // 0.92. Otherwise its colour is blended 40% to 70% toward the tint, with alpha at
            // least 0.7 to 1.
            if (_jumpButtonOriginalColor.a < 0.2f)
            {
                _jumpButtonImage.color = tint;
            }
            else
            {
                Color blended = Color.Lerp(_jumpButtonOriginalColor, JumpRevealTint, 0.4f + 0.3f * pulse);
                blended.a = Mathf.Max(_jumpButtonOriginalColor.a, Mathf.Lerp(0.7f, 1f, pulse));
                _jumpButtonImage.color = blended;
            }
        }

        RectTransform rt = buttonUp.GetComponent<RectTransform>();
        if (rt != null)
        {
            // Scale bounces between 1.0 and 1.1.
            float bounce = 1f + 0.1f * pulse;
            rt.localScale = new Vector3(bounce, bounce, 1f);
        }

        _gpsTargetRect = rt;
    }

    private void ReleaseJoystickTeach()
    {
        // Returns early if the joystick was never taught, so calling this every frame is cheap.
        if (!_joystickForcedFixed && !_joystickBgColorSaved) return;

        CanvasInterface canvas = CanvasInterface.Instance;
        VariableJoystick joystick = canvas != null ? canvas.variableJoystick : null;
        if (joystick != null)
        {
            RectTransform bg = joystick.BackgroundRect;
            if (bg != null)
                bg.localScale = _joystickBgBaseScale;
            if (_joystickBgImage != null && _joystickBgColorSaved)
                _joystickBgImage.color = _joystickBgOriginalColor;

            RectTransform handle = joystick.HandleRect;
            if (handle != null && !joystick.HasActiveInput)
                handle.anchoredPosition = Vector2.zero;

            // Releasing switches the joystick to Floating mode.
            joystick.SetMode(JoystickType.Floating);
        }

        // Flags are cleared even if the joystick is gone, so the next teach captures fresh
        // originals.
        _joystickForcedFixed = false;
        _joystickBgColorSaved = false;
        _joystickBgImage = null;
    }

    private void ReleaseJumpButton()
    {
        if (!_jumpButtonRevealed) return;

        CanvasInterface canvas = CanvasInterface.Instance;
        GameObject buttonUp = canvas != null ? canvas.buttonMoveUp : null;
        if (buttonUp != null)
        {
            if (_jumpButtonImage != null)
                _jumpButtonImage.color = _jumpButtonOriginalColor;
            if (_jumpButtonCanvasGroup != null)
                _jumpButtonCanvasGroup.alpha = _jumpButtonOriginalAlpha;

            RectTransform rt = buttonUp.GetComponent<RectTransform>();
            if (rt != null)
                rt.localScale = Vector3.one;

            // The button is hidden again only if it started inactive and this code had activated
            // it.
            if (!_jumpButtonWasActive && buttonUp.activeSelf)
                buttonUp.SetActive(false);
        }

        _jumpButtonRevealed = false;
        _jumpButtonImage = null;
        _jumpButtonCanvasGroup = null;
    }

    private void RestoreMobileControls()
    {
        ReleaseJoystickTeach();
        ReleaseJumpButton();
        // Clearing the target makes TryGetMobileMoveButtonRect return false until teaching
        // resumes.
        _gpsTargetRect = null;
        _shownMobileType = default(QuestObjectiveType);
    }

    private void HideAll()
    {
        HidePcKeys();
        RestoreMobileControls();
        // The press state is reset, so a control already held when hints reappear is reported as a
        // new press.
        _wasLeft = false;
        _wasRight = false;
        _wasJump = false;
        _guestSoftShowing = false;
    }
}
