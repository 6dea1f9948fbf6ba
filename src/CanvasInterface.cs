/*
 * Runs the game HUD canvas as a singleton. It wires HUD buttons to their panels and collects
 * movement, jump, throw and zoom input from keys, on-screen buttons and joysticks. It also turns
 * chat input into role-gated slash commands or plain room messages sent through
 * Engine.Main.SendClass, and keeps a capped, coloured chat log. Awake sets Instance, prepares the
 * GPS arrows and hides the touch action slots; desktop Start, or the WebGL boot steps, then call
 * WireStartBindings, which adds button listeners and ends with Refresh. Update records which UI
 * element is selected, and LateUpdate acts on Return using that record. FixedUpdate samples the
 * joysticks, so a throw trigger stays readable for exactly one physics step.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A negative DefaultExecutionOrder makes this component's Awake and Update run before scripts with
/// the default order, so scripts that read Instance in their own Awake find it already set.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class CanvasInterface : MonoBehaviour
{
    /// <summary>
    /// Set in both Awake and Start, so the last CanvasInterface to run either method becomes the
    /// instance every static caller reaches.
    /// </summary>
    public static CanvasInterface Instance { get; internal set; }

    public GameObject goScrollView;
    public GameObject goInputMessage;
    public GameObject goButtonSendMessage;
    public GameObject goButtonTriggerMessageField;
    public GameObject goEnergyBar;
    public GameObject goLifeBar;
    public GameObject goButtonRechargeEnergyTechtron;
    public GameObject goButtonLogin;
    public GameObject goTextNameMap;
    public GameObject goTextLocal;
    public GameObject goTextGameTotalPlayersOnline;
    /// <summary>
    /// Written only by SetGameCounterTotalOnlinePlayers. onClickSendMessage reads it to let any
    /// player send a global message while fewer than 10 players are online.
    /// </summary>
    int gameTotalPlayersCount = 0;
    public GameObject goTextUsername;
    public GameObject goTextExperience;
    public GameObject goTextExperienceLevel;
    public GameObject goTextLevelNumber;
    public GameObject goTextExperienceNumber;
    public GameObject goImageExperienceProgress;
    public GameObject goThrowBallButton;
    public GameObject goSkillsPanel;
    public GameObject goInventoryButton;
    public GameObject goKnowledgesButton;

    public GameObject goPanelButtonsGuest;
    public GameObject goPanelLogin;
    public GameObject goPanelWardrobe;
    public GameObject goPanelTop;
    public GameObject goGameEventInfoContainer;
    public GameObject goButtonOpenWardrobe;
    public GameObject goButtonOpenWorldMap;
    public GameObject goButtonOpenLogin;
    public GameObject goButtonOpenQuests;
    public GameObject goButtonOpenInventory;
    public GameObject goButtonOpenHelpBook;
    public GameObject goButtonOpenAchievements;
    public GameObject goButtonSoundOn;
    public GameObject goButtonSoundOff;
    public GameObject buttonMoveLeft;
    public GameObject buttonMoveRight;
    public GameObject buttonMoveUp;
    [Tooltip("Optional mobile-only: hold to drop through one-way platforms (same as S / Down). Shown only when pass-below is possible.")]
    public GameObject buttonMoveDown;
    public GameObject mobileControls;

    [Header("Mobile touch actions")]
    [Tooltip("Big primary tap (hand / open / Manage). Scene GO only — CanvasInterface owns click + icon. Hidden when no world primary.")]
    public GameObject goTouchMainAction;
    [Tooltip("Big secondary tap (Attack / fert). Scene GO only — CanvasInterface owns click + icon. Hidden when no secondary.")]
    public GameObject goTouchSecondaryAction;

    /// <summary>
    /// Actions run by the fixed click dispatchers. HideTouchMain and HideTouchSecondary set them to
    /// null, and a null action makes a click do nothing.
    /// </summary>
    Func<bool> _touchMainFn;
    Func<bool> _touchSecondaryFn;
    Button _touchMainBtn;
    Button _touchSecondaryBtn;
    /// <summary>
    /// Icon images found once when a slot is wired, then reused by StampTouchIcon so each stamp
    /// skips a new search of the slot's children.
    /// </summary>
    Image _touchMainIcon;
    Image _touchSecondaryIcon;
    /// <summary>
    /// Dark grey tint for touch icons when fullColor is false. It is also always used for the
    /// fallback hand icon, because StampTouchIcon forces fullColor off in that case.
    /// </summary>
    static readonly Color TouchSilhouetteIconColor = new Color(0.254717f, 0.254717f, 0.254717f, 1f);

    [Header("GPS Arrows")]
    [Tooltip("World GPS (quest / combat / other players). GPS point = this Sprite's pivot (Sprite Editor). Art points down toward the tip. Required on WebGL — no procedural fallback.")]
    public Sprite gpsArrowSprite;
    [Tooltip("UI guide GPS (craft / seed / talk buttons). Same: GPS point = sprite pivot. Leave empty = uses gpsArrowSprite. Required on WebGL — no procedural fallback.")]
    public Sprite gpsUiArrowSprite;
    [Tooltip("Max UI size (px) for world GPS arrows. Sprite is fitted inside this box (aspect kept).")]
    public Vector2 gpsArrowSize = new Vector2(56f, 56f);
    [Tooltip("Max UI size (px) for UI guide GPS arrow. Leave (0,0) to use gpsArrowSize.")]
    public Vector2 gpsUiArrowSize = new Vector2(48f, 48f);

    public PanelButtonsGuest panelButtonsGuest;
    public PanelRegister panelRegister;
    public PanelLogin panelLogin;
    public PanelAlert panelAlert;
    public PanelProfilPlayerCharacter panelCharacterProfil;
    public PanelSpecialMapInfo panelSpecialMapInfo;
    public PanelInventory panelInventory;
    public PanelSelectSeeds panelSelectSeeds;
    public PanelTop panelTop;
    public VariableJoystick variableJoystick;
    public VariableJoystick variableJoystickThrowBall;
    public VariableJoystick variableJoystickZoom;
    Coroutine joysticksAnimationCoroutine;
    /// <summary>
    /// Copy of the on-screen keyboard text, refreshed every Update while the keyboard is open. It
    /// seeds the keyboard when it is reopened and is cleared once a message is sent.
    /// </summary>
    public string currentMobileTabletMessage = "";
    /// <summary>
    /// Normalized throw-joystick direction stored at the end of the previous FixedUpdate. A trigger
    /// always reports this earlier value, not the current stick position.
    /// </summary>
    Vector2 lastFrameThrowBallDirection = Vector2.zero;
    /// <summary>
    /// Direction captured at the last throw trigger. It stays unchanged between triggers and is
    /// what GetThrowBallInterfaceDirection returns.
    /// </summary>
    Vector2 lastTriggerThrowBallDirection = Vector2.zero;

    readonly List<GameObject> _webGlDeferredPanels = new List<GameObject>(64);

    /// <summary>
    /// Phase labels for the next game event. RefreshGameEventInfoContainer compares the stored
    /// phase against these to show the start and end banners only once per phase.
    /// </summary>
    private string EVENT_STATUS_STARTING = "starting";
    private string EVENT_STATUS_IN_PROGRESS = "inprogress";
    private string EVENT_STATUS_ENDING = "ending";
    private string EVENT_STATUS_ENDED = "ended";

    /// <summary>
    /// Colour name written into the TextMeshPro color tag for SYSTEM channel lines by
    /// GetColorCanal.
    /// </summary>
    public const string COLOR_SYSTEM = "purple";

    /// <summary>
    /// onClickSendMessage's switches compare these to the first space-separated word of a message
    /// by exact, case-sensitive string equality, so "/Sleep" does not match "/sleep".
    /// </summary>
    public const string COMMAND_EXCHANGE = "/exchange",
        COMMAND_PRIVATE_MESSAGE = "/p",
        COMMAND_PRIVATE_MESSAGE2 = "/message",
        COMMAND_SLEEP = "/sleep",
        COMMAND_DORMIR = "/dormir",
        COMMAND_VERSION = "/version",
        COMMAND_VERSION2 = "/v",
        COMMAND_POSITION = "/pos",
        COMMAND_FPS = "/fps",
        COMMAND_STAFF_MESSAGE = "/staff",
        COMMAND_GLOBAL_MESSAGE = "/global",
        COMMAND_WORLD_MESSAGE = "/world",
        COMMAND_ALL_MESSAGE = "/all",
        COMMAND_KICK = "/kick",
        COMMAND_TP_P2P = "/tp",
        COMMAND_TP_MAP = "/tpmap",
        COMMAND_JAIL = "/jail",
        COMMAND_SET_COLOR = "/setcolor <playername> red",
        COMMAND_SET_COLOR2 = "/color <playername> red",
        COMMAND_SET_BLUE = "/setblue",
        COMMAND_SET_BLUE2 = "/blue",
        COMMAND_SET_RED = "/setred",
        COMMAND_SET_RED2 = "/red",
        COMMAND_SET_GREEN = "/setgreen",
        COMMAND_SET_GREEN2 = "/green",
        COMMAND_SET_YELLOW = "/setyellow",
        COMMAND_SET_YELLOW2 = "/yellow",
        COMMAND_SET_MAGIC_INSECT = "/setmagicinsect",
        COMMAND_SET_SIZE_BIG = "/big",
        COMMAND_SET_SIZE_SMALL = "/small",
        COMMAND_SET_SIZE = "/setsize <playername> 0.5",
        COMMAND_SET_SIZE2 = "/size <playername> 0.5",
        COMMAND_SET_OPACITY = "/setopacity <playername> 0.5",
        COMMAND_SET_OPACITY2 = "/opacity <playername> 0.5",
        COMMAND_SET_FLIP = "/setflip",
        COMMAND_SET_FLIP2 = "/flip";

    /// <summary>
    /// Scales the zoom joystick's vertical value into a pixels-per-unit change on each physics
    /// step. For example, Vertical -0.5 changes the zoom by -2 every FixedUpdate while the stick is
    /// held.
    /// </summary>
    const int ZOOM_SPEED_MULTIPLIER_MOBILE = 4;

    /// <summary>
    /// The bot and RPC commands are checked only in the first staff switch, which is open to super
    /// moderators, admins, moderators and animators.
    /// </summary>
    public const string COMMAND_ADD_RPC = "/addrpc",
        COMMAND_ADD_PNJ = "/addpnj",
        COMMAND_ADD_BOT = "/addbot",
        COMMAND_REMOVE_BOT = "/delbot",
        COMMAND_RECORD_BOT = "/recordbot",
        COMMAND_END_RECORD_BOT = "/endrecordbot",
        COMMAND_PLAY_RECORD_BOT = "/playbot",
        COMMAND_STOP_RECORD_BOT = "/stopbot";

    /// <summary>
    /// The team and event commands from this group are dispatched in the switch open to admins,
    /// moderators, super moderators and animators.
    /// </summary>
    public const string COMMAND_SET_PLAYER_TEAM_COLOR = "/team",
        COMMAND_START_EVENT = "/startevent",
        COMMAND_END_EVENT = "/endevent",
        COMMAND_STOP_EVENT = "/stopevent",
        COMMAND_SHOW_EVENT_SCORE = "/showscore",
        COMMAND_ADD_POINTS_EVENT = "/addpoints",
        COMMAND_TESTING_DISCUSSION = "/testtext",
        COMMAND_TESTING_XP = "/testxp",
        COMMAND_TESTING_METEO = "/testmeteo",
        COMMAND_RAIN_GIFT = "/raingift";


    /// <summary>
    /// These two are matched only inside the switch that runs for the ADMIN role alone.
    /// </summary>
    public const string COMMAND_TRIGGER_PLAY_REVIEW = "/triggerplayreview",
            COMMAND_TRIGGER_ANDROID_NOTIF = "/triggerandroidnotif";
    
    public const string COMMAND_GET_SKIN_SETTINGS = "/getskinsettings",
        COMMAND_GET_SKIN_CONFIG = "/getskinconfig";

    /// <summary>
    /// Chat field text as it was at the end of the previous Update. Update compares its length with
    /// the current text to spot the empty/non-empty changes that drive the writing indicator.
    /// </summary>
    string previousMessageUpdate = "";
    /// <summary>
    /// Character cap on the chat log in AddCanalMessage. A log that would reach 6050 characters
    /// first loses its oldest 50, then is cut forward to the next line boundary, so it usually ends
    /// up a little shorter than 6000.
    /// </summary>
    const int MaxLength = 6000;

    /// <summary>
    /// Sent messages, oldest first, after tags are stripped. FinishOutgoingChatUi skips a message
    /// equal to the newest entry, so sending "hi" twice in a row stores it once.
    /// </summary>
    readonly List<string> chatHistory = new List<string>();
    /// <summary>
    /// -1 means the player is not browsing history; any other value is an index into chatHistory
    /// shown in the chat field.
    /// </summary>
    int chatHistoryIndex = -1;
    /// <summary>
    /// Draft text saved on the first Up arrow press and put back when Down steps past the newest
    /// history entry.
    /// </summary>
    string currentEditingMessageBeforeHistory = "";
    /// <summary>
    /// On-screen keyboard opened by onClickTriggerMessageField. Update polls it each frame and sets
    /// it to null once its text has been sent.
    /// </summary>
    TouchScreenKeyboard keyboard;

    void Awake()
    {
        // Instance is assigned before any helper runs, so code reached from EnsureExists or
        // ActivateBoot that reads CanvasInterface.Instance already sees this component.
        Instance = this;
        // Safe to repeat in FinishWebGlInterfaceBoot: it adds an input module only when the
        // EventSystem has none, and it raises only sensitivities between 0 and 40.
        FixUnity6ScrollRects();
        QuestGpsArrow.EnsureExists();
        QuestUiGpsArrow.EnsureExists();
        MovementTutorialHints.EnsureExists();
        // Before Start() — WebGL bootstrap never runs Unity Start() on this CanvasInterface.
        QuestGpsArrow.ActivateBoot();
        QuestUiGpsArrow.ActivateBoot();
        // Wiring the touch slots here also hides them, so no touch action button shows before a
        // later call assigns one.
        EnsureTouchHudWired();
    }

    /// <summary>
    /// WebGL counterpart to the canvas part of Awake. It repeats the scroll fix and touch wiring,
    /// logs the referenced sprites and energy bar, and does not call WireStartBindings. Touch
    /// wiring removes runtime listeners before adding its own, so running it again still leaves one
    /// click listener per slot.
    /// </summary>
    public void FinishWebGlInterfaceBoot()
    {
        BootLog.Info("FinishWebGlInterfaceBoot begin (no WireStart yet) gpsArrowSprite=" +
                     (gpsArrowSprite != null ? gpsArrowSprite.name : "null") +
                     " gpsUiArrowSprite=" + (gpsUiArrowSprite != null ? gpsUiArrowSprite.name : "null") +
                     " goEnergyBar=" + (goEnergyBar != null ? goEnergyBar.name : "null") +
                     " goEnergyBar.active=" + (goEnergyBar != null && goEnergyBar.activeInHierarchy));
        BootLog.Info("FinishWebGlInterfaceBoot → FixUnity6ScrollRects()");
        FixUnity6ScrollRects();
        BootLog.Info("FinishWebGlInterfaceBoot ← FixUnity6ScrollRects done");
        BootLog.Info("FinishWebGlInterfaceBoot → EnsureTouchHudWired()");
        EnsureTouchHudWired();
        BootLog.Info("FinishWebGlInterfaceBoot ← EnsureTouchHudWired returned");
        BootLog.Info("FinishWebGlInterfaceBoot done (WireStartBindings next, stepped by Engine)");
    }

    /// <summary>
    /// Turns UI arrow tracking off before creating the arrow inactive under the canvas.
    /// WebGlGpsActivateUi and EnableWebGlGpsTrackingOnly are the separate steps that activate it
    /// and turn tracking back on.
    /// </summary>
    public void WebGlGpsCreateUiInactive()
    {
        BootLog.Checkpoint("WebGlGpsCreateUiInactive");
        QuestUiGpsArrow.SetTrackingEnabled(false);
        QuestUiGpsArrow.CreateUnderCanvasInactive();
    }

    /// <summary>
    /// Activates the UI arrow created inactive by WebGlGpsCreateUiInactive, without changing its
    /// tracking flag.
    /// </summary>
    public void WebGlGpsActivateUi()
    {
        BootLog.Checkpoint("WebGlGpsActivateUi");
        QuestUiGpsArrow.SetActiveBoot();
    }

    /// <summary>
    /// Turns tracking on for both arrows without activating or creating them, so it assumes the
    /// create and activate steps have already run.
    /// </summary>
    public void EnableWebGlGpsTrackingOnly()
    {
        BootLog.Checkpoint("EnableWebGlGpsTrackingOnly world+ui");
        QuestGpsArrow.SetTrackingEnabled(true);
        QuestUiGpsArrow.SetTrackingEnabled(true);
    }

    /// <summary>
    /// Turns tracking off for both arrows, despite the method name, and leaves their objects in
    /// place.
    /// </summary>
    public void FinishWebGlGpsArrows()
    {
        BootLog.Checkpoint("FinishWebGlGpsArrows no-op (orphans removed)");
        QuestGpsArrow.SetTrackingEnabled(false);
        QuestUiGpsArrow.SetTrackingEnabled(false);
    }

    /// <summary>
    /// Single-call version of the boot sequence: activates both arrows, then turns tracking on for
    /// both.
    /// </summary>
    public void EnableWebGlGpsTracking()
    {
        QuestGpsArrow.ActivateBoot();
        QuestUiGpsArrow.ActivateBoot();
        QuestGpsArrow.SetTrackingEnabled(true);
        QuestUiGpsArrow.SetTrackingEnabled(true);
    }

    /// <summary>
    /// World-arrow counterpart of WebGlGpsCreateUiInactive: tracking is turned off first, then the
    /// arrow is created inactive under the canvas.
    /// </summary>
    public void WebGlGpsCreateWorldInactive()
    {
        BootLog.Checkpoint("WebGlGpsCreateWorldInactive");
        QuestGpsArrow.SetTrackingEnabled(false);
        QuestGpsArrow.CreateUnderCanvasInactive();
    }

    /// <summary>
    /// Activates the world arrow created by WebGlGpsCreateWorldInactive, leaving its tracking flag
    /// unchanged.
    /// </summary>
    public void WebGlGpsActivateWorld()
    {
        BootLog.Checkpoint("WebGlGpsActivateWorld");
        QuestGpsArrow.SetActiveBoot();
    }

    public void ActivateDeferredWebGlPanels()
    {
        // WebGL UI boot: panels stay inactive until opened (see SetInactiveExceptClose / PanelBase.SetAlpha).
    }

    /// <summary>
    /// Returns a new empty list on every call rather than the _webGlDeferredPanels field, so a
    /// caller can change the result without touching this component's state.
    /// </summary>
    public List<GameObject> TakeDeferredWebGlPanels() => new List<GameObject>();

    /// <summary>
    /// WebGL does not run Unity CanvasInterface.Start() before WireStartBindings — we must wire UnityEvents here.
    /// Slots are scene GameObjects only; we attach onClick + optional icon at boot (inactive slot is fine).
    /// </summary>
    void EnsureTouchHudWired()
    {
        // Wires the main slot first, then the secondary, then separates their cached icons and
        // hides both slots.
        BootLog.Info("EnsureTouchHudWired begin");
        EnsureTouchSlotWired(ref goTouchMainAction, "TouchMainAction", ref _touchMainBtn, ref _touchMainIcon,
            OnTouchMainClicked);
        BootLog.Info("EnsureTouchHudWired main done");
        EnsureTouchSlotWired(ref goTouchSecondaryAction, "TouchSecondaryAction", ref _touchSecondaryBtn,
            ref _touchSecondaryIcon, OnTouchSecondaryClicked);
        // If both slots resolved to the same Image, the secondary cache is dropped, so stamping
        // the secondary icon cannot restyle the main button through a shared reference.
        if (_touchMainIcon != null && _touchSecondaryIcon != null && ReferenceEquals(_touchMainIcon, _touchSecondaryIcon))
            _touchSecondaryIcon = null;
        // Hiding clears both click actions, so a click on a button that is still active before it
        // deactivates invokes nothing.
        HideTouchMain();
        HideTouchSecondary();
        if (goTouchMainAction != null) goTouchMainAction.SetActive(false);
        if (goTouchSecondaryAction != null) goTouchSecondaryAction.SetActive(false);
        BootLog.Info("EnsureTouchHudWired done");
    }

    /// <summary>
    /// The ref parameters let a missing inspector reference be filled from a depth-first search by
    /// name under this transform, so the found slot, button and icon are stored back in the fields
    /// for later use.
    /// </summary>
    void EnsureTouchSlotWired(ref GameObject go, string defaultName, ref Button button, ref Image icon,
        UnityEngine.Events.UnityAction onClick)
    {
        BootLog.Info("EnsureTouchSlotWired " + defaultName + " go=" + (go != null));
        // A slot assigned in the inspector is never replaced. The name search runs only when the
        // field is empty.
        if (go == null)
        {
            Transform found = FindDeepChildByName(transform, defaultName);
            if (found != null)
            {
                go = found.gameObject;
                BootLog.Info("EnsureTouchSlotWired found " + defaultName);
            }
        }
        if (go == null)
        {
            BootLog.Info("EnsureTouchSlotWired skip missing " + defaultName);
            return;
        }
        // A Button on the slot itself is preferred; otherwise the first Button among its children
        // is used, searching inactive children too, since slots are wired while inactive.
        button = go.GetComponent<Button>() ?? go.GetComponentInChildren<Button>(true);
        icon = TouchActionIconUtil.FindIconImage(go.transform);
        if (button != null)
        {
            button.interactable = true;
            // RemoveAllListeners clears only listeners added from code, not persistent inspector
            // ones. Calling this again therefore leaves exactly one code listener, the dispatcher.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(onClick);
        }
        BootLog.Info("EnsureTouchSlotWired " + defaultName + " wired btn=" + (button != null));
    }

    // --- Stable, idempotent click dispatchers (registered in EnsureTouchHudWired) ---
    // Clicking the button dispatches to the current action.
    void OnTouchMainClicked() { _touchMainFn?.Invoke(); }
    void OnTouchSecondaryClicked() { _touchSecondaryFn?.Invoke(); }

    /// <summary>
    /// Reads activeSelf, not activeInHierarchy, so this is true even while a parent of the slot is
    /// inactive and the button cannot actually be seen.
    /// </summary>
    public bool IsTouchMainShown
    {
        get { return goTouchMainAction != null && goTouchMainAction.activeSelf; }
    }

    public bool IsTouchSecondaryShown
    {
        get { return goTouchSecondaryAction != null && goTouchSecondaryAction.activeSelf; }
    }

    /// <summary>UI rect for Anim5_BoostActions(touchmain|touchsecondary) highlight overlay.</summary>
    public bool TryGetTouchMainRect(out RectTransform rect)
    {
        // rect stays null and the method returns false when the slot is hidden or has no
        // RectTransform, so callers must check the return value before using rect.
        rect = null;
        if (!IsTouchMainShown) return false;
        rect = goTouchMainAction.GetComponent<RectTransform>();
        return rect != null;
    }

    public bool TryGetTouchSecondaryRect(out RectTransform rect)
    {
        rect = null;
        if (!IsTouchSecondaryShown) return false;
        rect = goTouchSecondaryAction.GetComponent<RectTransform>();
        return rect != null;
    }

    public void ShowTouchMain(Func<bool> action, Sprite icon = null, bool fullColor = false)
    {
        // Scene slot GameObjects only — do not instantiate a second copy at root (caused duplicate overlaps).
        HideTouchMain();
    }

    public void ShowTouchSecondary(Func<bool> action, Sprite icon = null, bool fullColor = false)
    {
        // Scene slot GameObjects only — do not instantiate a second copy at root (caused duplicate overlaps).
        HideTouchSecondary();
    }

    public void HideTouchMain()
    {
        // The action is cleared even when the slot is missing or already inactive, so a callback
        // from an earlier show can never fire after a hide.
        _touchMainFn = null;
        if (goTouchMainAction != null && goTouchMainAction.activeSelf)
            goTouchMainAction.SetActive(false);
    }

    public void HideTouchSecondary()
    {
        _touchSecondaryFn = null;
        if (goTouchSecondaryAction != null && goTouchSecondaryAction.activeSelf)
            goTouchSecondaryAction.SetActive(false);
    }

    /// <summary>
    /// Used to clear both touch actions together, for example when no world action applies.
    /// </summary>
    public void HideAllTouchActions()
    {
        HideTouchMain();
        HideTouchSecondary();
    }

    /// <summary>
    /// Static version of the button wiring in EnsureTouchSlotWired. It looks up the button only
    /// when the cached reference is null and then replaces its code listeners with the single
    /// onClick.
    /// </summary>
    static void RewireTouchButton(GameObject go, ref Button button, UnityEngine.Events.UnityAction onClick)
    {
        if (go == null) return;
        if (button == null) button = go.GetComponent<Button>() ?? go.GetComponentInChildren<Button>(true);
        if (button == null) return;
        button.interactable = true;
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onClick);
    }

    void StampTouchIcon(GameObject go, ref Image cachedIcon, Sprite icon, bool fullColor)
    {
        // Without a sprite, the hand icon from RessourcesManager.Main is used and the silhouette
        // tint is forced. If that manager or sprite is also missing, nothing is stamped.
        if (icon == null)
        {
            icon = RessourcesManager.Main != null ? RessourcesManager.Main.SPRITE_MAKE_ACTION_HAND_CIRCLED : null;
            fullColor = false;
        }
        if (icon == null || go == null) return;
        Color iconTint = fullColor ? Color.white : TouchSilhouetteIconColor;
        if (cachedIcon == null) cachedIcon = TouchActionIconUtil.FindIconImage(go.transform);
        if (cachedIcon != null)
        {
            cachedIcon.enabled = true;
            cachedIcon.sprite = icon;
            // overrideSprite takes precedence over sprite when an Image draws. Setting both makes
            // the new icon show even if another override was set on this Image earlier.
            cachedIcon.overrideSprite = icon;
            cachedIcon.color = iconTint;
        }
        TouchActionIconUtil.StampOnButton(go.transform, icon, iconTint);
    }

    /// <summary>
    /// Depth-first, pre-order search that checks each child before going into its subtree, and
    /// never checks parent itself. For example, if the first child B has a grandchild named X and
    /// the second child is also named X, the grandchild under B is returned.
    /// </summary>
    static Transform FindDeepChildByName(Transform parent, string name)
    {
        if (parent == null || string.IsNullOrEmpty(name)) return null;
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform c = parent.GetChild(i);
            if (c.name == name) return c;
            Transform found = FindDeepChildByName(c, name);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Unity 6: ensure StandaloneInputModule exists and lift tiny wheel sensitivity on ScrollRects
    /// so mouse wheel scrolls inventory / Active Effects lists in the WebGL build.
    /// </summary>
    static void FixUnity6ScrollRects()
    {
        // Falls back to searching the scene when EventSystem.current is not set yet, which can
        // happen this early in boot.
        BootLog.Info("FixUnity6ScrollRects → EventSystem");
        UnityEngine.EventSystems.EventSystem es = UnityEngine.EventSystems.EventSystem.current;
        if (es == null)
            es = UnityEngine.Object.FindAnyObjectByType<UnityEngine.EventSystems.EventSystem>();
        // A StandaloneInputModule is added only when the EventSystem has no input module of any
        // kind, so an existing module of another type is left alone.
        if (es != null && es.GetComponent<UnityEngine.EventSystems.BaseInputModule>() == null)
        {
            BootLog.Info("FixUnity6ScrollRects → AddComponent StandaloneInputModule");
            es.gameObject.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
        }

        BootLog.Info("FixUnity6ScrollRects → FindObjectsByType ScrollRect");
        // Inactive ScrollRects are included, so lists in panels that are opened later also get the
        // higher sensitivity.
        var rects = UnityEngine.Object.FindObjectsByType<ScrollRect>(FindObjectsInactive.Include,
            FindObjectsSortMode.None);
        BootLog.Info("FixUnity6ScrollRects ScrollRect count=" + (rects != null ? rects.Length : 0));
        for (int i = 0; i < rects.Length; i++)
        {
            ScrollRect sr = rects[i];
            // Raises only sensitivities above 0 and below 40: 1 becomes 40, while 0, negative
            // values and 55 stay unchanged.
            if (sr != null && sr.scrollSensitivity > 0f && sr.scrollSensitivity < 40f)
                sr.scrollSensitivity = 40f;
        }
        BootLog.Info("FixUnity6ScrollRects done");
    }

    /// <summary>
    /// Does nothing when panelAlert is unassigned or destroyed, since Unity's object-to-bool
    /// conversion treats both as false.
    /// </summary>
    public void Alert(string message)
	{
		if (panelAlert)
		{
			panelAlert.ShowWithMessage(message);
		}
	}

	void Start()
	{
        // Desktop path: repeats Awake's instance and helper setup, then wires the HUD. WebGL boot
        // calls WireStartBindings or WireStartBindingsAfterEnergy itself.
        Instance = this;
        QuestGpsArrow.EnsureExists();
        QuestUiGpsArrow.EnsureExists();
        MovementTutorialHints.EnsureExists();
        WireStartBindings();
    }

	/// <summary>
	/// Panel/button wiring shared by desktop Start() and WebGL loading wave.
	/// Never logs raw exceptions — only checkpoints (PlayerLog unreliable on first WebGL install).
	/// </summary>
	public void WireStartBindings()
	{
		BootLog.Checkpoint("WireStartBindings begin");
		BootLog.Checkpoint("WireStartBindings → SetEnergyBar");
		// Resets the energy display to empty before any other wiring. The WebGL path skips this by
		// calling WireStartBindingsAfterEnergy directly.
		SetEnergyBar(0f);
		BootLog.Checkpoint("WireStartBindings ← SetEnergyBar returned");
		WireStartBindingsAfterEnergy();
	}

	/// <summary>
	/// Skips SetEnergyBar — WebGL wires energy at Trisoula player spawn only.
	/// </summary>
	public void WireStartBindingsAfterEnergy()
	{
		BootLog.Checkpoint("WireStartBindingsAfterEnergy begin");
		MovementTutorialHints.EnsureExists();
		BootLog.Checkpoint("WireStartBindings → Welcome TMP");
		if (goScrollView != null)
		{
			// The welcome text replaces the whole chat log. AddCanalMessage later appends each new
			// line after it.
			TMP_InputField inputField = goScrollView.GetComponentInChildren<TMP_InputField>();
			if (inputField != null)
			{
				inputField.text = Translate.Get("Welcome");
			}
		}

		BootLog.Checkpoint("WireStartBindings → SendMessage listener");
		if (goButtonSendMessage != null)
		{
			// Listeners in this method are added without removing earlier ones. Each button
			// therefore gets one handler per call, and calling the method more than once stacks
			// handlers. Passing null makes onClickSendMessage read the chat field.
			goButtonSendMessage.GetComponent<Button>().onClick.AddListener(delegate { onClickSendMessage(null); });
		}

		if (goButtonTriggerMessageField)
		{
			// This button opens the on-screen keyboard. Its text is sent later from Update once
			// the keyboard reports Done.
			goButtonTriggerMessageField.GetComponentInChildren<Button>().onClick.AddListener(delegate { onClickTriggerMessageField(); });
		}

		CursorHover.WireInteractiveUnder(gameObject);

		BootLog.Checkpoint("WireStartBindings → ThrowBall");
		if (goThrowBallButton != null)
		{
			goThrowBallButton.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				Engine.Main.ToggleCursorHit();
			});
		}

		BootLog.Checkpoint("WireStartBindings → Wardrobe");
		if (goButtonOpenWardrobe != null)
		{
			goButtonOpenWardrobe.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				// When GuestGate.Block returns true, the handler stops before touching the
				// wardrobe or the zoom.
				if (GuestGate.Block("wardrobe"))
					return;
				// Toggle comes first, and the state is read afterwards: if the wardrobe is now
				// hidden, the zoom is reset; if it is now shown, it is refreshed and the game area
				// zooms to the maximum pixels per unit. IsHidden is read from a PanelWardrobe on
				// goPanelWardrobe itself, not from its children.
				goPanelWardrobe.GetComponentInChildren<PanelWardrobe>().Toggle();
				if (goPanelWardrobe.GetComponent<PanelWardrobe>().IsHidden())
				{
					Engine.Main.ResetRealGameAreaZoomPixelsPerUnit();
				}
				else
				{
					goPanelWardrobe.GetComponentInChildren<PanelWardrobe>().Refresh();
					Engine.Main.SetGameAreaZoomPixelsPerUnit(Engine.Main.MAX_ZOOM_PIXELS_PER_UNIT, true);
				}
			});
		}

		// World map button
		if (goButtonOpenWorldMap)
		{
			// Unlike the quests, inventory and achievements buttons, the world map and help book
			// are not guest-gated. Both are refreshed after every toggle, including one that
			// closes them.
			goButtonOpenWorldMap.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				if (PanelWorldMap.Instance)
				{
					PanelWorldMap.Instance.Toggle();
					PanelWorldMap.Instance.Refresh();
				}
			});
		}

		// Quests button
		if (goButtonOpenQuests)
		{
			goButtonOpenQuests.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				if (GuestGate.Block("panel_quests"))
					return;
				if (PanelQuests.Instance)
				{
					PanelQuests.Instance.Toggle();
					PanelQuests.Instance.Refresh();
				}
			});
		}

		// Inventory button
		if (goButtonOpenInventory)
		{
			goButtonOpenInventory.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				if (GuestGate.Block("panel_inventory"))
					return;
				if (PanelInventory.Instance)
				{
					PanelInventory.Instance.Toggle();
					PanelInventory.Instance.Refresh();
				}
			});
		}

		// Help book button
		if (goButtonOpenHelpBook)
		{
			goButtonOpenHelpBook.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				if (PanelHelpBook.Instance)
				{
					PanelHelpBook.Instance.Toggle();
					PanelHelpBook.Instance.Refresh();
				}
			});
		}

		// Achievements button (main HUD — only if button exists in scene)
		if (goButtonOpenAchievements)
		{
			goButtonOpenAchievements.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				if (GuestGate.Block("panel_achievements"))
					return;
				if (PanelAchievements.Instance)
				{
					PanelAchievements.Instance.Toggle();
				}
			});
		}

		if (goButtonOpenLogin)
		{
			goButtonOpenLogin.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				// Goes through the static Instance rather than this, so the handler reaches
				// whichever CanvasInterface was assigned last.
				Instance.panelLogin.Toggle();
			});
		}

		if (goButtonSoundOn)
		{
			goButtonSoundOn?.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				// Sound on restores the saved master volume, loading settings first if needed.
				// Each handler then shows only the opposite button, so exactly one of the pair is
				// visible.
				GameSettings.EnsureLoaded();
				AudioListener.volume = GameSettings.MasterVolume;
				goButtonSoundOn?.SetActive(false);
				goButtonSoundOff?.SetActive(true);
			});
		}

		if (goButtonSoundOff)
		{
			goButtonSoundOff?.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				// Muting sets the global AudioListener volume to 0 and leaves the saved
				// MasterVolume untouched, so turning sound back on restores the earlier level.
				AudioListener.volume = 0f;
				goButtonSoundOn?.SetActive(true);
				goButtonSoundOff?.SetActive(false);
			});
		}

		// Hide legacy techtron-based recharge (Recharge button handles the new gold-coin flow now).
		if (goButtonRechargeEnergyTechtron)
		{
			BootLog.Checkpoint("WireStartBindings → hide techtron recharge btn");
			goButtonRechargeEnergyTechtron.SetActive(false);
		}

		// Hide mobile joystick controls – keyboard-only input now.
		BootLog.Checkpoint("WireStartBindings → mobileControls");
		if (mobileControls)
		{
			// Destroy takes effect at the end of the frame. After that, mobileControls compares
			// equal to null through Unity's equality.
			Destroy(mobileControls.gameObject);
		}

		BootLog.Checkpoint("WireStartBindings → Refresh");
		// Refresh runs last, so labels, the action bar and the knowledges button reflect the
		// account once all listeners are in place.
		Refresh();
		BootLog.Checkpoint("WireStartBindings end");
	}

	public void startJoysticksAnimation()
	{
	}

	/// <summary>
	/// Switches all three joysticks between Fixed and Floating five times, 0.5 s per state after a
	/// 0.5 s delay, about 5.5 s in total, and leaves them Floating. All three joystick references
	/// must be set.
	/// </summary>
	private IEnumerator IEAnimationJoysticks()
	{
		yield return new WaitForSeconds(0.5f);
		for (int i = 0; i < 5; i++)
		{
			variableJoystick.SetMode(JoystickType.Fixed);
			variableJoystickThrowBall.SetMode(JoystickType.Fixed);
			variableJoystickZoom.SetMode(JoystickType.Fixed);

			yield return new WaitForSeconds(0.5f);

			variableJoystick.SetMode(JoystickType.Floating);
			variableJoystickThrowBall.SetMode(JoystickType.Floating);
			variableJoystickZoom.SetMode(JoystickType.Floating);

			yield return new WaitForSeconds(0.5f);
		}

		variableJoystick.SetMode(JoystickType.Floating);
		variableJoystickThrowBall.SetMode(JoystickType.Floating);
		variableJoystickZoom.SetMode(JoystickType.Floating);
		yield return null;
	}

	/// <summary>
	/// AZERTY mapping by default (Q left, Z up), QWERTY (A, W) when isKeyboardQwerty is set.
	/// IsUserWantGoLeft and IsUserWantJump check both letters directly, whatever this flag says.
	/// </summary>
	public KeyCode getCharKeyLeft()
	{
		return !isKeyboardQwerty ? KeyCode.Q : KeyCode.A;
	}

	public KeyCode getCharKeyRight()
	{
		return KeyCode.D;
	}

	public KeyCode getCharKeyUp()
	{
		return !isKeyboardQwerty ? KeyCode.Z : KeyCode.W;
	}

	public KeyCode getCharKeyDown()
	{
		return KeyCode.S;
	}

	/// <summary>
	/// Cleared by IsUserWantJump when the on-screen Up button is what caused the jump.
	/// </summary>
	public bool isUserRequestToJump = false;
	/// <summary>
	/// Chooses the letters returned by getCharKeyLeft and getCharKeyUp; false means the AZERTY
	/// letters.
	/// </summary>
	public bool isKeyboardQwerty = false;
	public bool isKeyboardTypeDetectedYet = false;

	/// <summary>
	/// Keep Move Down visible briefly after letting go so a quick hit still sends a drop-through request
	/// (otherwise the same press one-shots Move Up into a jump while the button hides too early).
	/// </summary>
	float _moveDownVisibleUntil;
	/// <summary>
	/// Grace period measured in Time.unscaledTime, so pausing or slowing the game's time scale does
	/// not lengthen or shorten it.
	/// </summary>
	const float MoveDownHideGraceSeconds = 0.2f;

	/// <summary>
	/// Recomputed each FixedUpdate from the movement joystick with a ±0.05 dead zone. A Horizontal
	/// of -0.03 counts as neither left nor right.
	/// </summary>
	bool isJoystickIsLeft = false;

	bool isJoystickIsRight = false;

    /// <summary>
    /// True for exactly one FixedUpdate after a throw trigger, because the next FixedUpdate clears
    /// it before checking again.
    /// </summary>
    bool isJoystickThrowBallTriggerLastUpdate = false;

	public bool IsUserWantGoLeft()
	{
		// Keys A and Q both count whatever the layout flag. If buttonMoveLeft is set, it must have
		// a UIButtonPress component.
		if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.Q) || (buttonMoveLeft != null && buttonMoveLeft.GetComponent<UIButtonPress>().Pressed))
			return true;
		return isJoystickIsLeft;
	}

	public bool IsUserWantGoRight()
	{
		if (Input.GetKey(getCharKeyRight()) || (buttonMoveRight != null && buttonMoveRight.GetComponent<UIButtonPress>().Pressed))
			return true;
		return isJoystickIsRight;
	}

	public bool IsUserWantPassBelow()
	{
		// The down button's press counts only while the button is active in the hierarchy, so a
		// press left set on a hidden button cannot cause a drop-through. The S key always counts.
		bool moveDownPressed = buttonMoveDown != null && buttonMoveDown.activeInHierarchy &&
		                       buttonMoveDown.GetComponent<UIButtonPress>() != null &&
		                       buttonMoveDown.GetComponent<UIButtonPress>().Pressed;
		return Input.GetKey(getCharKeyDown()) || moveDownPressed;
	}

	/// <summary>
	/// Runs every frame from LateUpdate. The button stays visible while the character can pass
	/// below a platform, while it is pressed, or for the grace period after either ends.
	/// </summary>
	void RefreshMoveDownButtonVisibility()
	{
		if (buttonMoveDown == null)
			return;
		UIButtonPress press = buttonMoveDown.GetComponent<UIButtonPress>();
		bool pressedNow = press != null && press.Pressed;
		bool canPass = false;
		CharacterContainer mine = CharacterContainer.Mine;
		if (mine != null)
		{
			PlatformerCharacter2DCustom pc = mine.GetComponent<PlatformerCharacter2DCustom>();
			if (pc != null)
				canPass = pc.CanPassBelowThroughPlatform();
		}
		if (canPass)
			_moveDownVisibleUntil = Time.unscaledTime + MoveDownHideGraceSeconds;
		// Example: canPass is last true at t=10.0, so the button stays until 10.2; if it is not
		// pressed at 10.25, it hides. Pressed is reset only on the frame the button hides, so a
		// release missed while inactive cannot leave it stuck down.
		bool shouldShow = canPass || pressedNow || Time.unscaledTime < _moveDownVisibleUntil;
		if (buttonMoveDown.activeSelf != shouldShow)
		{
			buttonMoveDown.SetActive(shouldShow);
			if (!shouldShow && press != null)
				press.Pressed = false;
		}
	}

	public bool IsUserWantJump()
	{
		if (buttonMoveUp != null && buttonMoveUp.GetComponent<UIButtonPress>().Pressed)
		{
			// Pressing the on-screen Up button counts as a jump and clears the pending jump
			// request. Keyboard jumps leave that flag unchanged.
			isUserRequestToJump = false;
			return true;
		}

		// W and Z both jump whatever the keyboard layout flag says.
		return Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.Z);
	}

    public bool IsJoystickThrowBallTriggered()
    {
        return isJoystickThrowBallTriggerLastUpdate;
    }

	/// <summary>
	/// Space is read as held, so it reports true on every call while the key is down. The joystick
	/// gives only single-step triggers.
	/// </summary>
	public bool IsUserWantThrowBall()
	{
		return isJoystickThrowBallTriggerLastUpdate || Input.GetKey(KeyCode.Space);
	}

    /// <summary>
    /// Always a unit vector or zero, since it is copied from the normalized previous direction at
    /// the moment of a trigger.
    /// </summary>
    public Vector2 GetThrowBallInterfaceDirection()
    {
        return lastTriggerThrowBallDirection;
    }

	public void FixedUpdate()
	{
		if (variableJoystick != null)
		{
			// Sampled in FixedUpdate, so left/right reads between physics steps see the value from
			// the last step.
			isJoystickIsLeft = variableJoystick.Horizontal < -0.05f;
			isJoystickIsRight = variableJoystick.Horizontal > 0.05f;
		}

        if (variableJoystickThrowBall != null)
        {
            // set as not triggered if it was
            if (isJoystickThrowBallTriggerLastUpdate)
                isJoystickThrowBallTriggerLastUpdate = false;

            // Release trigger: the stick is centred now but was pushed on the previous step, so
            // that earlier direction is thrown. Example: the previous step stored (1,0) and
            // Direction is now zero, so a trigger fires with (1,0).
            if (variableJoystickThrowBall.Direction == Vector2.zero && lastFrameThrowBallDirection != Vector2.zero)
            {
                isJoystickThrowBallTriggerLastUpdate = true;
                lastTriggerThrowBallDirection = lastFrameThrowBallDirection;
            }
            else
            {
                // Push trigger: while either axis is beyond 0.5 and the previous step already had
                // a direction, a trigger fires on every step. The very first step out of centre
                // never fires because the stored direction is still zero, and a later release
                // fires once more.
                if (Math.Abs(variableJoystickThrowBall.Direction.x) > 0.5f
                || Math.Abs(variableJoystickThrowBall.Direction.y) > 0.5f)
                {
                    if (lastFrameThrowBallDirection != Vector2.zero)
                    {
                        isJoystickThrowBallTriggerLastUpdate = true;
                        lastTriggerThrowBallDirection = lastFrameThrowBallDirection;
                    }
                }
            }

            // Stored normalized, so a stick at (0.3,0.4) records (0.6,0.8), and any later trigger
            // direction has length 1.
            lastFrameThrowBallDirection = variableJoystickThrowBall.Direction.normalized;
        }

        if (variableJoystickZoom != null)
		{
			if (variableJoystickZoom.Vertical < -0.05f)
			{
                // Both branches apply the same formula. The ±0.05 dead zone only keeps small stick
                // drift from changing the zoom. Pushing down lowers pixels per unit and pushing up
                // raises them.
                Engine.Main.SetGameAreaZoomPixelsPerUnit(Engine.Main.GetGameAreaZoomPixelsPerUnit() + ZOOM_SPEED_MULTIPLIER_MOBILE*variableJoystickZoom.Vertical, false, true);
            }
			else if (variableJoystickZoom.Vertical > 0.05f)
			{
                Engine.Main.SetGameAreaZoomPixelsPerUnit(Engine.Main.GetGameAreaZoomPixelsPerUnit() + ZOOM_SPEED_MULTIPLIER_MOBILE*variableJoystickZoom.Vertical, false, true);
            }
		}
	}

	/// <summary>
	/// Returns false when no EventSystem exists, instead of throwing.
	/// </summary>
	public static bool IsSelectedInWritableArea()
	{
		GameObject selectedObject = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
		return IsSelectedEditableInput(selectedObject);
	}

	public string GetCountdownTimeString(TimeSpan timeSpanCountdown)
	{
		string final = "";
		// The format is picked by total hours. 26 h 5 m gives "1d 2h 5m" (Days 1, Hours 2); 90
		// minutes gives "1h 30m 0s"; 59 minutes gives "59m 0s". Each part is the TimeSpan
		// component, not a total, so hours never exceed 23.
		if (timeSpanCountdown.TotalHours > 24)
		{
			final = Translate.Get("{0}d {1}h {2}m", timeSpanCountdown.Days.ToString(), timeSpanCountdown.Hours.ToString(), timeSpanCountdown.Minutes.ToString(), timeSpanCountdown.Seconds.ToString());
		}
		else if (timeSpanCountdown.TotalHours > 1)
		{
			final = Translate.Get("{0}h {1}m {2}s", timeSpanCountdown.Hours.ToString(), timeSpanCountdown.Minutes.ToString(), timeSpanCountdown.Seconds.ToString());
		}
		else
		{
			final = Translate.Get("{0}m {1}s", timeSpanCountdown.Minutes.ToString(), timeSpanCountdown.Seconds.ToString());
		}

		return final;
	}

	/// <summary>
	/// The event phase last applied; null while the event is still upcoming. A change of phase is
	/// what triggers the one-time banner.
	/// </summary>
	private string gameEventCurrentStatus;
	/// <summary>
	/// Kept between calls, so the throttled Update calls, which pass no settings, keep showing the
	/// last settings a caller supplied.
	/// </summary>
	private RaNextGameEventSettings NextEventGameSettings;

	// Cached values for performance
	private TextMeshProUGUI cachedGameEventTextComponent;
	/// <summary>
	/// Parsed start time, valid only while cachedEventStartDateTimeString equals the settings'
	/// current start string.
	/// </summary>
	private DateTime? cachedEventStartDateTime;
	private string cachedEventStartDateTimeString;
	private string cachedEventName;
	/// <summary>
	/// Time.time of the last refresh that was not throttled. It is updated even when no text
	/// component is found.
	/// </summary>
	private float lastGameEventUpdateTime = 0f;
	private const float GAME_EVENT_UPDATE_INTERVAL = 0.5f; // Update every 500ms
	/// <summary>
	/// Last text written to the label. The label is reassigned only when the new text differs.
	/// </summary>
	private string lastGameEventText;

	/// <summary>
	/// Update calls this every frame with no argument, and the throttle limits the real work to
	/// about twice per second. Passing new settings skips the throttle and clears every cache, so
	/// the name, start time and text are rebuilt at once.
	/// </summary>
	public void RefreshGameEventInfoContainer(RaNextGameEventSettings eventGameSettings = null)
	{
		bool hasNewSettings = eventGameSettings != null;
		
		if (hasNewSettings)
		{
			// Clearing the caches together with the settings keeps a stale title or parsed start
			// time from the previous event from being shown.
			NextEventGameSettings = eventGameSettings;
			// Reset cache when new settings are provided
			cachedEventStartDateTime = null;
			cachedEventStartDateTimeString = null;
			cachedEventName = null;
			lastGameEventText = null;
		}

		// Throttle updates to reduce performance impact - only update every 500ms unless new settings
		if (!hasNewSettings && Time.time - lastGameEventUpdateTime < GAME_EVENT_UPDATE_INTERVAL)
		{
			return;
		}
		// Example: a refresh at 10.0 s makes calls at 10.3 s return early; the next full refresh
		// happens at 10.5 s or later.
		lastGameEventUpdateTime = Time.time;

		// Cache the component to avoid repeated GetComponentInChildren calls
		if (cachedGameEventTextComponent == null && goGameEventInfoContainer != null)
		{
			cachedGameEventTextComponent = goGameEventInfoContainer.GetComponentInChildren<TextMeshProUGUI>();
		}

		// Without a TextMeshProUGUI under the container there is nothing to write to, so no status
		// or banner logic runs either.
		if (cachedGameEventTextComponent == null)
		{
			return;
		}

		// The default message stays when there are no settings or no start string, and also when
		// parsing throws, because the catch only logs.
		string htmlCurrentEventText = string.Format(Translate.Get("In-game events coming soon, please be patient!"));
		if (NextEventGameSettings != null && NextEventGameSettings.startDateTimeStringISO8601 != null)
		{
			// Cache event name - only resolve language once per settings change or cache miss (all platforms)
			if (cachedEventName == null || hasNewSettings)
			{
				string languageString = Engine.Main.GetLanguageString();
				// French titles are used only when the language string is exactly "fr"; every
				// other language gets the English title.
				cachedEventName = languageString == "fr" ? NextEventGameSettings.title_fr : NextEventGameSettings.title_en;
			}
			
			try
			{
				DateTime nextEventDateTime;
				
				// Cache parsed DateTime - only parse if string changed (all platforms)
				if (!cachedEventStartDateTime.HasValue || cachedEventStartDateTimeString != NextEventGameSettings.startDateTimeStringISO8601)
				{
					// Parsing happens only when nothing is cached yet or the start string changed,
					// so repeated refreshes of the same event reuse one parsed DateTime.
					cachedEventStartDateTime = CommonUtility.ParseStringISO8601ToDateTime(NextEventGameSettings.startDateTimeStringISO8601);
					cachedEventStartDateTimeString = NextEventGameSettings.startDateTimeStringISO8601;
				}
				
				nextEventDateTime = cachedEventStartDateTime.Value;
				
				DateTime now = DateTime.Now;
				// countdown is positive before the start and negative afterwards.
				var countdown = nextEventDateTime - now;
				string countdownStr = GetCountdownTimeString(countdown);
				
				// Absolute time to or since the end. Example: duration 600 s and a start 100 s ago
				// give countdown -100 s and timeElapsed 500 s, shown as "8m 20s" remaining.
				var timeElapsed = now - nextEventDateTime.AddSeconds(NextEventGameSettings.durationSeconds);
				timeElapsed = timeElapsed.Duration();
				string htmlElapsedTime = GetCountdownTimeString(timeElapsed);


				if (goGameEventInfoContainer) {
					// Event is running! Display remaining time.
					if (countdown.TotalSeconds < 0 && countdown.TotalSeconds > -NextEventGameSettings.durationSeconds)
					{
						// The event is running while -duration < countdown < 0, and the label then
						// shows the time left before the end.
						htmlCurrentEventText = "<b>" + cachedEventName + "</b> " + htmlElapsedTime;
						
						// First 30 s after the start. Because the phase is compared before it is
						// stored, the banner shows only on the step that enters this phase. With
						// duration 600, this window is -30 < countdown < 0, and the ending window
						// is -600 < countdown < -570. If the duration is 60 s or less, the windows
						// overlap and this check wins because it is tested first.
						if(countdown.TotalSeconds > -30)
						{
							// First 30 seconds after the start. Show visuals!
							if(gameEventCurrentStatus != EVENT_STATUS_STARTING) {
								PanelGameSentenceAlert.Instance?.DisplayText(htmlCurrentEventText);
							}
							// Stored after the comparison above, so later refreshes inside the
							// same window skip the banner.
							gameEventCurrentStatus = EVENT_STATUS_STARTING;
						}
						else if(countdown.TotalSeconds < -(NextEventGameSettings.durationSeconds-30)) 
						{
							// 30 seconds left before the end. Show visuals!
							if(gameEventCurrentStatus != EVENT_STATUS_ENDING) {
								PanelGameSentenceAlert.Instance?.DisplayText(htmlCurrentEventText);
							}
							// Same one-time banner rule for the last 30 s before the end.
							gameEventCurrentStatus = EVENT_STATUS_ENDING;
						}
						else
						{
							// It is ongoing!
							gameEventCurrentStatus = EVENT_STATUS_IN_PROGRESS;
						}
					}
					// Event passed: clean display without time
					else if(countdown.TotalSeconds < 0)
					{
						// After the end, the label shows only the event name, without any time.
						htmlCurrentEventText = "<b>" + cachedEventName + "</b>";
						gameEventCurrentStatus = EVENT_STATUS_ENDED;
					}
					// Event is coming! Display countdown.
					else
					{
						htmlCurrentEventText = "<b>" + cachedEventName + "</b> " + countdownStr;
						// Null while upcoming, so the first refresh after the start differs from
						// STARTING and shows the banner.
						gameEventCurrentStatus = null;
					}
				}
			}
			catch (Exception ex)
			{
				// The start string is logged next to the exception so an input that fails to parse
				// can be identified.
				Debug.LogError(ex);
				Debug.LogError(NextEventGameSettings?.startDateTimeStringISO8601 ?? "");
			}
		}

		// Only update UI if text changed
		if (lastGameEventText != htmlCurrentEventText)
		{
			// Skipping unchanged text avoids a TextMeshPro layout rebuild on each refresh while
			// the countdown text is unchanged.
			cachedGameEventTextComponent.text = htmlCurrentEventText;
			lastGameEventText = htmlCurrentEventText;
		}
	}

	/// <summary>
	/// Legacy InputField of the chat object, looked up once. If the component is missing, it stays
	/// null for good, because the initialized flag is set anyway.
	/// </summary>
	InputField cachedInputField;
	bool cachedInputFieldInitialized;
	/// <summary>
	/// Selection snapshot taken in Update before anything is deselected. LateUpdate reads it,
	/// because by then the selection may have been cleared or changed by the field's own submit
	/// handling.
	/// </summary>
	GameObject _selectedAtUpdate;
	/// <summary>
	/// Whether a login input was focused at Update time while the login panel was visible, passed
	/// on to PanelLogin.TryHandleReturnKey in LateUpdate.
	/// </summary>
	bool _loginInputFocusedAtUpdate;

	void Update()
	{
		// Update game events
		RefreshGameEventInfoContainer();
		
		GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
		// EventSystem.current must exist here, unlike in the static helpers, which check it for
		// null.
		_selectedAtUpdate = selectedObject;
		_loginInputFocusedAtUpdate = panelLogin != null && !panelLogin.IsHidden() &&
			panelLogin.IsLoginInput(selectedObject);
		// Anything selected that is not an editable field, such as a clicked button, is
		// deselected. Shortcuts are listened for only in this branch, so they never fire while the
		// player is typing.
		if (IsSelectedEditableInput(selectedObject) == false)
		{
			EventSystem.current.SetSelectedGameObject(null);

			if (goButtonRechargeEnergyTechtron && goButtonRechargeEnergyTechtron.activeSelf)
			{
				// The R shortcut for the techtron recharge button works only while that button is
				// active and the RPC message panel is missing or hidden.
				if (PanelRPCMessage.Instance == null || PanelRPCMessage.Instance.IsHidden())
				{
					ShortcutManager.ListenForShortcutOnClick(goButtonRechargeEnergyTechtron, KeyCode.R);
				}
			}

			ShortcutManager.ListenForShortcutTooltipSourceHandler();
		}

		// Cache chat input field component to avoid repeated GetComponent calls
		if (!cachedInputFieldInitialized && goInputMessage != null)
		{
			cachedInputField = goInputMessage.GetComponent<InputField>();
			cachedInputFieldInitialized = true;
		}

		if (selectedObject == goInputMessage && cachedInputField != null)
		{
			// Handle Up Arrow
			if (Input.GetKeyDown(KeyCode.UpArrow) && chatHistory.Count > 0)
			{
				// Example with history [a, b, c]: the first Up saves the draft and shows c (index
				// 2), the next Ups show b and then a, and further Ups stay on a. Down from c moves
				// the index to 3, which is at or past Count, so the draft comes back and browsing
				// ends.
				if (chatHistoryIndex == -1)
				{
					// Entering history mode: save current draft
					currentEditingMessageBeforeHistory = cachedInputField.text;
					chatHistoryIndex = chatHistory.Count - 1;
				}
				else if (chatHistoryIndex > 0)
				{
					// Moving backward in history
					chatHistoryIndex--;
				}
				
				cachedInputField.text = chatHistory[chatHistoryIndex];
				cachedInputField.caretPosition = cachedInputField.text.Length;
			}
			// Handle Down Arrow
			else if (Input.GetKeyDown(KeyCode.DownArrow) && chatHistoryIndex != -1)
			{
				// Moving forward in history
				chatHistoryIndex++;
				
				if (chatHistoryIndex >= chatHistory.Count)
				{
					// Exiting history mode: restore draft
					chatHistoryIndex = -1;
					cachedInputField.text = currentEditingMessageBeforeHistory;
				}
				else
				{
					cachedInputField.text = chatHistory[chatHistoryIndex];
				}
				cachedInputField.caretPosition = cachedInputField.text.Length;
			}
		}

		// Listen for typing to update isWriting
		if (CharacterContainer.Mine != null && cachedInputField != null)
		{
			// The writing indicator is sent only on changes: "" to "h" sends true once, "hi" to
			// "h" sends nothing, and "h" to "" sends false. IsMobile is always false here.
			int textLength = cachedInputField.text.Length;
			int prevLength = previousMessageUpdate.Length;

			if (prevLength <= 0 && textLength > 0)
			{
				// Started typing
				CharacterContainer.Mine.SetIsWriting(true);
				Engine.Main.SendClass(new CTSWritingRoomMessage() { IsMobile = false, IsWriting = true });
			}
			else if (prevLength > 0 && textLength <= 0)
			{
				// Stopped typing
				CharacterContainer.Mine.SetIsWriting(false);
				Engine.Main.SendClass(new CTSWritingRoomMessage() { IsMobile = false, IsWriting = false });
			}
		}

		if (keyboard != null)
		{
			// only on mobile
			if (keyboard.status == TouchScreenKeyboard.Status.Done && keyboard.text != "")
			{
				// The keyboard's text is sent only when it reports Done with non-empty text. Done
				// with empty text falls through to the mirror branch, and polling continues.
				currentMobileTabletMessage = keyboard.text;
				onClickSendMessage(currentMobileTabletMessage);

				// onClickSendMessage may already have set keyboard to null through
				// FinishOutgoingChatUi, hence the null check before clearing its text.
				if (keyboard != null) keyboard.text = "";
				currentMobileTabletMessage = "";
				keyboard = null;
			}
			else
			{
				// Mirrors the text on every frame the keyboard is open, so reopening it starts
				// from what was typed.
				currentMobileTabletMessage = keyboard.text;
			}
		}

		// Save previous for next update for isWriting listening
		if (cachedInputField != null)
		{
			// Stored last, so next frame's writing-indicator comparison measures against this
			// frame's final text.
			previousMessageUpdate = cachedInputField.text;
		}
	}

	/// <summary>Handle Return at end of frame so InputField still receives field-submit when typing.</summary>
	void LateUpdate()
	{
		// Runs before the Return check, because the early return below would otherwise skip it on
		// every frame without Return.
		RefreshMoveDownButtonVisibility();

		if (!Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.KeypadEnter))
			return;
		// Both Return and keypad Enter send from the chat field when it was selected during
		// Update, then give focus back to the game view.
		if (_selectedAtUpdate == goInputMessage)
		{
			onClickSendMessage();
			Engine.Main.FocusGameView();
			return;
		}
		// Login gets the next chance. It is told whether one of its inputs was focused at Update
		// time, because the selection may have changed since.
		if (panelLogin != null && panelLogin.TryHandleReturnKey(_loginInputFocusedAtUpdate))
		{
			panelLogin.RefocusAfterSubmit();
			return;
		}
		// Return pressed in any other editable field is left to that field.
		if (IsSelectedEditableInput(_selectedAtUpdate))
			return;
		// Return with nothing editable selected focuses the chat field, so Enter opens the chat
		// and a second Enter sends.
		EventSystem.current.SetSelectedGameObject(goInputMessage.gameObject);
	}

	/// <summary>
	/// Fills the chat field, activates and selects it, then moves the caret to the end.
	/// MoveTextEnd(false) moves without selecting the text.
	/// </summary>
	public void PrepareTemplateMessageAndFocus(string templateMessage)
	{
		goInputMessage.GetComponent<InputField>().text = templateMessage;
		goInputMessage.GetComponent<InputField>().ActivateInputField();
		goInputMessage.GetComponent<InputField>().Select();
		goInputMessage.GetComponent<InputField>().MoveTextEnd(false);
	}

	public void SetEnergyBar(float ratio)
	{
		BootLog.Checkpoint("SetEnergyBar enter ratio=" + ratio.ToString("0.###") +
			" goEnergyBar=" + (goEnergyBar != null ? goEnergyBar.name : "null") +
			" activeSelf=" + (goEnergyBar != null && goEnergyBar.activeSelf) +
			" activeInHierarchy=" + (goEnergyBar != null && goEnergyBar.activeInHierarchy));
		if (goEnergyBar == null)
		{
			BootLog.Warn("SetEnergyBar goEnergyBar null — skip");
			return;
		}
		BootLog.Checkpoint("SetEnergyBar → GetComponentInChildren<Image>");
		// Takes the first Image on the bar or its children, inactive ones included, so the fill
		// image must come before any other Image in that order.
		var image = goEnergyBar.GetComponentInChildren<Image>(true);
		BootLog.Checkpoint("SetEnergyBar ← Image=" + (image != null ? image.name : "null"));
		if (image != null)
		{
			BootLog.Checkpoint("SetEnergyBar → fillAmount=" + ratio.ToString("0.###"));
			// Unity clamps fillAmount to 0..1, so a ratio of 1.2 fills the bar fully while the
			// label still shows 120.
			image.fillAmount = ratio;
			BootLog.Checkpoint("SetEnergyBar ← fillAmount ok");
		}
		BootLog.Checkpoint("SetEnergyBar → GetComponentInChildren<Text>");
		var text = goEnergyBar.GetComponentInChildren<Text>(true);
		BootLog.Checkpoint("SetEnergyBar ← Text=" + (text != null ? text.name : "null"));
		if (text != null)
		{
			// Default float formatting for the current culture: 0.755 shows as "75.5", with the
			// culture's decimal separator, and with no percent sign.
			text.text = (ratio * 100).ToString();
			BootLog.Checkpoint("SetEnergyBar ← Text set");
		}
		BootLog.Checkpoint("SetEnergyBar techtronBtn=" + (goButtonRechargeEnergyTechtron != null ? goButtonRechargeEnergyTechtron.name : "null") + " active=" + (goButtonRechargeEnergyTechtron != null && goButtonRechargeEnergyTechtron.activeSelf));
		// Every energy update hides the techtron recharge button again if it is active.
		if (goButtonRechargeEnergyTechtron != null && goButtonRechargeEnergyTechtron.activeSelf)
		{
			BootLog.Checkpoint("SetEnergyBar → SetActive(false) techtron");
			goButtonRechargeEnergyTechtron.SetActive(false);
			BootLog.Checkpoint("SetEnergyBar ← techtron hidden");
		}
		BootLog.Checkpoint("SetEnergyBar end");
	}

	/// <summary>
	/// Same first-Image and first-Text lookup as SetEnergyBar, without logging or touching the
	/// techtron button.
	/// </summary>
	public void SetLifeBar(float ratio)
	{
		if (goLifeBar == null)
			return;
		var image = goLifeBar.GetComponentInChildren<Image>(true);
		if (image != null)
			image.fillAmount = ratio;
		var text = goLifeBar.GetComponentInChildren<Text>(true);
		if (text != null)
			text.text = (ratio * 100).ToString();
	}

	public bool onClickTriggerMessageField()
	{
		// Opens the keyboard with autocorrection on, a single line, no secure entry, alert style
		// on, a translated placeholder and a 500-character limit. The text is read back in Update,
		// not here.
		keyboard = TouchScreenKeyboard.Open(currentMobileTabletMessage, TouchScreenKeyboardType.Default, true, false, false, true, Translate.Get("Write your message here"), 500);
		return true;
	}

	/// <summary>
	/// Sends a teleport command for the given username to a fixed map name and fixed coordinates.
	/// </summary>
	public void FreeSomeone(string username)
	{
		Engine.Main.SendClass(new CTSTeleportMapCommand()
		{
			Username = username,
			Map = "Map_-2_0",
			X = 7.106f,
			Y = 0.714f
		});
	}

	/// <summary>
	/// Goes through the role-gated command blocks in sequence rather than with else-if, so one word
	/// can be matched by several blocks. For example, a moderator's "/global hi" is sent by the
	/// staff block, and the shared switch then sees commandFound set and sends nothing more.
	/// Returns false only for empty input or when energy cannot be spent.
	/// </summary>
	public bool onClickSendMessage(string optionalOverrideMessage = null)
	{
		// An explicit non-blank override wins over the field text, and both are trimmed.
		string messageContent = ResolveOutgoingChatText(optionalOverrideMessage);
		// Removes anything shaped like a tag: "<b>hi</b>" becomes "hi", while "a < b" stays
		// unchanged because it has no closing bracket.
		messageContent = Regex.Replace(messageContent, "<[^>]*>", string.Empty);

		// Empty input returns before any energy is spent or the field is cleared.
		if (messageContent.Length == 0) return false;

		bool commandFound = false;

		// Splits on single spaces, so split always returns at least one element and index 0 is
		// always valid. A double space produces an empty word: "/p  bob" gives ["/p", "", "bob"].
		List<string> splittedMessage = messageContent.Split(' ').ToList<string>();

		string firstWord = "";

		if (splittedMessage.Count > 0)
		{
			firstWord = splittedMessage[0];
		}

		string commandFullMessage;

		// First staff block: staff messages and bot commands for super moderators, admins,
		// moderators and animators.
		if ((Engine.GetAccount().role == EnumUserRole.SUPERMODO || Engine.GetAccount().role == EnumUserRole.ADMIN
		|| Engine.GetAccount().role == EnumUserRole.MODO || Engine.GetAccount().role == EnumUserRole.ANIMATOR))
		{
			switch (splittedMessage[0])
			{
				case COMMAND_STAFF_MESSAGE:
					// send staff message
					commandFullMessage = messageContent.Replace(splittedMessage[0] + " ", "");
					Engine.Main.SendClass(new CTSSendStaffMessage()
					{
						Message = commandFullMessage,
					});
					commandFound = true;
					break;
				case COMMAND_ADD_BOT:
					commandFullMessage = messageContent.Replace(splittedMessage[0] + " ", "");
					Engine.Main.SendClass(new CTSAddBotRoom()
					{
						Playername = commandFullMessage,
					});
					commandFound = true;
					break;
				case COMMAND_REMOVE_BOT:
					commandFullMessage = messageContent.Replace(splittedMessage[0] + " ", "");
					Engine.Main.SendClass(new CTSRemoveBotRoom()
					{
						Playername = commandFullMessage,
					});
					commandFound = true;
					break;
				case COMMAND_ADD_RPC:
				case COMMAND_ADD_PNJ:
					// Both aliases only log the account's skin config as JSON and count as
					// handled, so nothing is sent to the room.
					UnityEngine.Debug.Log(JsonConvert.SerializeObject(Engine.GetAccount().SkinConfig));
					commandFound = true;
					break;
				case COMMAND_RECORD_BOT:
					commandFullMessage = messageContent.Replace(splittedMessage[0] + " ", "");
					Engine.Main.SendClass(new CTSRemoveBotRoom()
					{
						Playername = commandFullMessage,
					});
					commandFound = true;
					break;
				case COMMAND_END_RECORD_BOT:
					commandFullMessage = messageContent.Replace(splittedMessage[0] + " ", "");
					Engine.Main.SendClass(new CTSRemoveBotRoom()
					{
						Playername = commandFullMessage,
					});
					commandFound = true;
					break;
				case COMMAND_PLAY_RECORD_BOT:
					commandFullMessage = messageContent.Replace(splittedMessage[0] + " ", "");
					Engine.Main.SendClass(new CTSRemoveBotRoom()
					{
						Playername = commandFullMessage,
					});
					commandFound = true;
					break;
				case COMMAND_STOP_RECORD_BOT:
					commandFullMessage = messageContent.Replace(splittedMessage[0] + " ", "");
					Engine.Main.SendClass(new CTSRemoveBotRoom()
					{
						Playername = commandFullMessage,
					});
					commandFound = true;
					break;
			}
		}

		// Thresholds for inserting the sender's own name as the target. "/blue" has 1 word (below
		// 2), so it becomes ["/blue", me]; "/blue bob" targets bob. Opacity uses 3 because it also
		// needs a value: "/opacity 0.5" becomes ["/opacity", me, "0.5"].
		int iWhenNoPlayername = 2;
		int iWhenWithPlayername = 3;
		// The whole message is stored before matching, because TryExecuteAnyMatchingCommand
		// receives only the first word and the role. A non-null result marks the command handled
		// but does not stop the switches below.
		ChatCommandSettings.SetCurrentUserCommand(messageContent);

		if (ChatCommandSettings.TryExecuteAnyMatchingCommand(firstWord, Engine.GetAccount().role) != null)
		{
			commandFound = true;
		}

		if (Engine.GetAccount().role == EnumUserRole.ADMIN || Engine.GetAccount().role == EnumUserRole.MODO || Engine.GetAccount().role == EnumUserRole.SUPERMODO)
		{
			// The commands in this switch are available to the ADMIN role only; the switch after
			// it also covers moderators and super moderators.
			if(Engine.GetAccount().role == EnumUserRole.ADMIN){
				switch(splittedMessage[0]) {
					case COMMAND_TRIGGER_ANDROID_NOTIF:
						AndroidCustomNotificationsManager.TriggerTestNotification();
						commandFound = true;
						break;
					case COMMAND_TRIGGER_PLAY_REVIEW:
						PlayInAppReview.GetInstance().DisplayReviewRequestFlow();
						commandFound = true;
						break;
					case COMMAND_GET_SKIN_SETTINGS:
					case COMMAND_GET_SKIN_CONFIG:
						// This will bring the current PlayerSkinConfig as a JSON object,
						// you can store it and paste it in PlayerSkinConfig script to make default settings in client side.
						string skinSettingsJsonObject = JsonConvert.SerializeObject(Engine.GetAccount().SkinConfig);
						Debug.Log("Skin Settings JSON below:");
						Debug.Log(skinSettingsJsonObject);
						commandFound = true;
						break;
				}
			}
			
			switch (splittedMessage[0])
			{
				// Expects two names after the command: the player to move and the player to move
				// next to. Extra words are ignored.
				case COMMAND_TP_P2P:
					Engine.Main.SendClass(new CTSTeleportP2PCommand()
					{
						UsernameFrom = splittedMessage[1],
						UsernameTo = splittedMessage[2],
					});

					commandFound = true;
					break;
				case COMMAND_TP_MAP:
					// Moves the named player to the named map at coordinates 0, 0.
					Engine.Main.SendClass(new CTSTeleportMapCommand()
					{
						Username = splittedMessage[1],
						Map = splittedMessage[2],
						X = 0,
						Y = 0,
					});

					commandFound = true;
					break;
				case COMMAND_SET_BLUE:
				case COMMAND_SET_BLUE2:
					// Inserting the sender's name at index 1 keeps splittedMessage[1] valid for
					// the self-targeted form.
					if (splittedMessage.Count < iWhenNoPlayername)
					{
						// insert player name
						splittedMessage.Insert(1, Engine.GetAccount().playername);
					}

					// Each colour command sends the same SET_COLOR effect with a different hex
					// string: blue #0000FF, red #FF0000, green #00FF00, yellow #FFFF00.
					Engine.Main.SendClass(new CTSApplyEffect()
					{
						Username = splittedMessage[1],
						characterEffect = new CharacterEffect()
						{
							EffectType = ApplyEffectType.SET_COLOR,
							stringValue = "#0000FF"
						}
					});

					commandFound = true;
					break;
				case COMMAND_SET_RED:
				case COMMAND_SET_RED2:
					if (splittedMessage.Count < iWhenNoPlayername)
					{
						// insert player name
						splittedMessage.Insert(1, Engine.GetAccount().playername);
					}

					Engine.Main.SendClass(new CTSApplyEffect()
					{
						Username = splittedMessage[1],
						characterEffect = new CharacterEffect()
						{
							EffectType = ApplyEffectType.SET_COLOR,
							stringValue = "#FF0000"
						}
					});

					commandFound = true;
					break;
				case COMMAND_SET_GREEN:
				case COMMAND_SET_GREEN2:
					if (splittedMessage.Count < iWhenNoPlayername)
					{
						// insert player name
						splittedMessage.Insert(1, Engine.GetAccount().playername);
					}

					Engine.Main.SendClass(new CTSApplyEffect()
					{
						Username = splittedMessage[1],
						characterEffect = new CharacterEffect()
						{
							EffectType = ApplyEffectType.SET_COLOR,
							stringValue = "#00FF00"
						}
					});

					commandFound = true;
					break;
				case COMMAND_SET_YELLOW:
				case COMMAND_SET_YELLOW2:
					if (splittedMessage.Count < iWhenNoPlayername)
					{
						// insert player name
						splittedMessage.Insert(1, Engine.GetAccount().playername);
					}

					Engine.Main.SendClass(new CTSApplyEffect()
					{
						Username = splittedMessage[1],
						characterEffect = new CharacterEffect()
						{
							EffectType = ApplyEffectType.SET_COLOR,
							stringValue = "#FFFF00"
						}
					});

					commandFound = true;
					break;
				case COMMAND_SET_MAGIC_INSECT:
					if (splittedMessage.Count < iWhenNoPlayername)
					{
						// insert player name
						splittedMessage.Insert(1, Engine.GetAccount().playername);
					}

					Engine.Main.SendClass(new CTSApplyEffect()
					{
						Username = splittedMessage[1],
						characterEffect = new CharacterEffect()
						{
							EffectType = ApplyEffectType.SET_MAGIC_INSECT
						}
					});

					commandFound = true;
					break;
				case COMMAND_SET_SIZE_BIG:
					if (splittedMessage.Count < iWhenNoPlayername)
					{
						// insert player name
						splittedMessage.Insert(1, Engine.GetAccount().playername);
					}

					// /big and /small send fixed SET_SIZE values of 2 and 0.25.
					Engine.Main.SendClass(new CTSApplyEffect()
					{
						Username = splittedMessage[1],
						characterEffect = new CharacterEffect()
						{
							EffectType = ApplyEffectType.SET_SIZE,
							floatValue = 2f
						}
					});

					commandFound = true;
					break;
				case COMMAND_SET_SIZE_SMALL:
					if (splittedMessage.Count < iWhenNoPlayername)
					{
						// insert player name
						splittedMessage.Insert(1, Engine.GetAccount().playername);
					}

					Engine.Main.SendClass(new CTSApplyEffect()
					{
						Username = splittedMessage[1],
						characterEffect = new CharacterEffect()
						{
							EffectType = ApplyEffectType.SET_SIZE,
							floatValue = 0.25f
						}
					});

					commandFound = true;
					break;
				case COMMAND_SET_OPACITY:
				case COMMAND_SET_OPACITY2:
					// After insertion the list is always command, target, value. The value is
					// parsed with the invariant culture, so "0.5" reads as one half whatever the
					// player's locale.
					if (splittedMessage.Count < iWhenWithPlayername)
					{
						// insert player name
						splittedMessage.Insert(1, Engine.GetAccount().playername);
						// splitted message will contain command, playername, floatvalue
					}

					Engine.Main.SendClass(new CTSApplyEffect()
					{
						Username = splittedMessage[1],
						characterEffect = new CharacterEffect()
						{
							EffectType = ApplyEffectType.SET_OPACITY,
							floatValue = float.Parse(splittedMessage[2], CultureInfo.InvariantCulture)
						}
					});

					commandFound = true;
					break;
				case COMMAND_SET_FLIP:
				case COMMAND_SET_FLIP2:
					if (splittedMessage.Count < iWhenNoPlayername)
					{
						// insert player name
						splittedMessage.Insert(1, Engine.GetAccount().playername);
					}

					Engine.Main.SendClass(new CTSApplyEffect()
					{
						Username = splittedMessage[1],
						characterEffect = new CharacterEffect()
						{
							EffectType = ApplyEffectType.SET_FLIP_VERTICAL,
						}
					});

					commandFound = true;
					break;
			}
		}

		// Messaging, kick, team and event commands; animators are included here, unlike in the
		// effect commands above.
		if (Engine.GetAccount().role == EnumUserRole.ADMIN || Engine.GetAccount().role == EnumUserRole.MODO || Engine.GetAccount().role == EnumUserRole.SUPERMODO || Engine.GetAccount().role == EnumUserRole.ANIMATOR)
		{
			switch (splittedMessage[0])
			{
				case COMMAND_ALL_MESSAGE:
				case COMMAND_WORLD_MESSAGE:
				case COMMAND_GLOBAL_MESSAGE:
					// send global message
					commandFullMessage = messageContent.Replace(splittedMessage[0] + " ", "");
					Engine.Main.SendClass(new CTSSendGlobalMessage()
					{
						Message = commandFullMessage,
					});
					commandFound = true;
					break;
				case COMMAND_KICK:
					// send kick command
					string playerToKick = splittedMessage[1];
					// The reason is the text left after removing "command name " from the message:
					// "/kick bob spam" gives To bob and reason "spam".
					string reason = messageContent.Replace(splittedMessage[0] + " " + splittedMessage[1] + " ", "");
					Engine.Main.SendClass(new CTSKickCommand()
					{
						To = playerToKick,
						Message = reason,
					});
					commandFound = true;
					break;
				case COMMAND_SET_PLAYER_TEAM_COLOR:
					Engine.Main.SendClass(new CTSSetPlayerTeam()
					{
						To = splittedMessage[1],
						ColorTeam = splittedMessage[2],
					});
					commandFound = true;
					break;
				case COMMAND_STOP_EVENT:
				case COMMAND_END_EVENT:
					Engine.Main.SendClass(new CTSEndEvent());
					commandFound = true;
					break;
				// Expects a one-word event name followed by an integer duration in minutes.
				case COMMAND_START_EVENT:
					// event name and DurationMinutes
					Engine.Main.SendClass(new CTSStartEvent()
					{
						Name = splittedMessage[1],
						DurationMinutes = Convert.ToInt32(splittedMessage[2]),
					});
					commandFound = true;
					break;
				case COMMAND_SHOW_EVENT_SCORE:
					Engine.Main.SendClass(new CTSScoreEvent());
					commandFound = true;
					break;
				case COMMAND_ADD_POINTS_EVENT:
					// Word order is team colour first, then the integer number of points.
					Engine.Main.SendClass(new CTSAddPointsEvent()
					{
						AddedPoints = Convert.ToInt32(splittedMessage[2]),
						ToTeamColor = splittedMessage[1],
					});
					commandFound = true;
					break;
			}
		}

		// Open to every role. Cases here that a staff block already handled check commandFound so
		// they do not send twice.
		switch (splittedMessage[0])
		{
			// allow all people to send global messages if very active
			case COMMAND_ALL_MESSAGE:
			case COMMAND_WORLD_MESSAGE:
			case COMMAND_GLOBAL_MESSAGE:
				if (commandFound)
				{
					break;
				}

				// Non-staff players may post globally only while fewer than 10 players are online.
				// With 12 online, "/global hi" is not handled here and goes out as an ordinary
				// room message, spending energy.
				if (gameTotalPlayersCount < 10)
				{
					// send global message
					commandFullMessage = messageContent.Replace(splittedMessage[0] + " ", "");
					Engine.Main.SendClass(new CTSSendGlobalMessage()
					{
						Message = commandFullMessage,
					});
					commandFound = true;
				}
				break;
			case COMMAND_PRIVATE_MESSAGE:
			case COMMAND_PRIVATE_MESSAGE2:
				// A bare "/p" counts as handled: nothing is sent, but the field is still cleared.
				if (splittedMessage.Count < 2) { commandFound = true; break; }
				// The message is what follows "command name " in the trimmed text: "/p bob see
				// you" sends "see you" to bob.
				string commandMessage = messageContent.Trim().Replace(splittedMessage[0] + " " + splittedMessage[1] + " ", "");
				Engine.Main.SendClass(new CTSSendPrivateMessage()
				{
					To = splittedMessage[1],
					Message = commandMessage
				});
				// Echoes the private message into the local chat, since the sender's own line is
				// added here.
				AddCanalMessage("To <b>" + splittedMessage[1] + "</b>: " + commandMessage, EnumCanalMessageType.PRIVATE_MESSAGE);
				commandFound = true;
				break;
			case COMMAND_EXCHANGE:
				// Offering an exchange to one's own player name is refused locally, with an error
				// line and without contacting the server.
				if (splittedMessage.Count > 1 && splittedMessage[1] == Engine.GetAccount().playername)
				{
					AddCanalMessage("You cannot exchange with yourself!", EnumCanalMessageType.ERROR);
					commandFound = true;
					break;
				}

				if (splittedMessage.Count < 2) { commandFound = true; break; }
				// Sends the offer, then opens the local exchange panel with an empty offer from
				// this player and shows the inventory so items can be added.
				Engine.Main.SendClass(new CTSCommerce_SendExchangeOfferToPlayer() { playerNameDestOffer = splittedMessage[1] });

				PanelExchangePlayers.Instance.ShowWithReceiveExchangeOffer(new STCCommerce_SendExchangeOfferToPlayer()
				{
					playerNameDestOffer = splittedMessage[1],
					playerNameSenderOffer = Engine.GetAccount().playername,

					isDestDecliningCurrentOffer = false,
					isDestAcceptingCurrentOffer = false,
					isSenderDecliningCurrentOffer = false,
					isSenderAcceptingCurrentOffer = false,

					itemsDestOffer = new GdbCharacterInventoryItem[0],
					itemsSenderOffer = new GdbCharacterInventoryItem[0],
					moneyDestOffer = 0,
					moneySenderOffer = 0,
				});
				PanelInventory.Instance.Show();
				commandFound = true;
				break;
			// Every listed spelling, exact and case-sensitive, sets the sleep posture; any other
			// number of z's is sent as normal chat.
			case "ZZZZ":
			case "ZZzz":
			case "zzzz":
			case "/zzz":
			case "!zzz":
			case "zzzzzz":
			case "/zzzzz":
			case "!zzzzz":
			case COMMAND_SLEEP:
			case "zzzzzzz":
			case "/zzzzzz":
			case COMMAND_DORMIR:
			case "ZZ":
			case "zz":
			case "zzzzzzzz":
			case "/zzzzzzz":
			case "zzzzzzzzz":
			case "ZZZ":
			case "ZZz":
			case "Zzz":
			case "zzz":
			case "zzzzz":
			case "/zzzz":
			case "!zzzz":
			case "zzzzzzzzzz":
			case "zzzzzzzzzzz":
			case "zzzzzzzzzzzz":
			case "zzzzzzzzzzzzz":
			case "zzzzzzzzzzzzzz":
				Engine.Main.SendClass(new CTSSetPosture()
				{
					PostureId = "sleep"
				});
				commandFound = true;
				break;
			// French and English sit aliases all send the "sit" posture.
			case "/sit":
			case "/assis":
			case "/asseoir":
			case "/sasseoir":
			case "/assi":
				Engine.Main.SendClass(new CTSSetPosture()
				{
					PostureId = "sit"
				});
				commandFound = true;
				break;

			case COMMAND_VERSION2:
			case COMMAND_VERSION:
				AddCanalMessage("Client Version: " + CommonSettings.VERSION.ToString(), EnumCanalMessageType.INFO_GAME);
				commandFound = true;
				break;
			case COMMAND_POSITION:
				// Needs the player's own character to exist, since it reads
				// CharacterContainer.Mine's position, printed with three decimals.
				AddCanalMessage("Character Position: " + CharacterContainer.Mine.transform.position.x.ToString("0.000") + ' ' + CharacterContainer.Mine.transform.position.y.ToString("0.000"), EnumCanalMessageType.INFO_GAME);
				commandFound = true;
				break;
			case COMMAND_FPS:
				// Reports the average FPS since the game started, not the current frame rate.
				float averageFPS = Engine.GetAverageFPSSinceGameStart();
				AddCanalMessage("Average FPS: " + averageFPS.ToString("0.00"), EnumCanalMessageType.INFO_GAME);
				commandFound = true;
				break;
		}

		// if a command was not found, we'll send a normal room message
		if (commandFound == false)
		{
			// Energy is spent before the room message is sent. If spending fails, nothing is sent,
			// and the field keeps its text so the player can retry.
			if (Engine.Main.RemoveMyEnergyFullFlow(CommonSettings.AMOUNT_ENERGY_SEND_MESSAGE) == false)
				return false;

			Engine.Main.SendClass(new CTSSendRoomMessage()
			{
				Message = messageContent
			});

			// The stored history entry is the tag-stripped text, not the raw field text.
			FinishOutgoingChatUi(messageContent);

			return true;
		}

		// commandFound — if caller passed an explicit message string (chat hand button path),
		// wipe any lingering input field so "/sit" etc. doesn't linger.
		FinishOutgoingChatUi(messageContent);

		return true;
	}

	/// <summary>
	/// An override that is null, empty or only whitespace falls back to the chat field, so "   "
	/// sends the field's content.
	/// </summary>
	string ResolveOutgoingChatText(string optionalOverrideMessage)
	{
		// Prefer explicit non-whitespace overrides (chat action button); empty string uses the field.
		if (!string.IsNullOrWhiteSpace(optionalOverrideMessage))
			return optionalOverrideMessage.Trim();
		// Returns "" when there is no chat object, no InputField on it, or no text.
		if (goInputMessage != null)
		{
			InputField inf = goInputMessage.GetComponent<InputField>();
			if (inf != null && !string.IsNullOrEmpty(inf.text))
				return inf.text.Trim();
		}
		return "";
	}

	void FinishOutgoingChatUi(string originalMessage)
	{
		// Consecutive duplicates are stored once, while the same text separated by another message
		// is stored again.
		if (!string.IsNullOrEmpty(originalMessage) &&
		    (chatHistory.Count == 0 || chatHistory[chatHistory.Count - 1] != originalMessage))
			chatHistory.Add(originalMessage);
		// Ends any history browsing, so the next Up arrow starts again from the newest entry.
		chatHistoryIndex = -1;
		currentEditingMessageBeforeHistory = "";

		// TOUS les chemins de succès (commande slash, message normal) doivent vider le champ.
		// Sans ça, "/sit" resterait dans la barre de chat après un tap sur la main bleue.
		currentMobileTabletMessage = "";
		// The keyboard is released here, which is why Update checks it for null again after
		// sending.
		if (keyboard != null) { keyboard.text = ""; keyboard = null; }
		if (goInputMessage != null)
		{
			InputField inf = goInputMessage.GetComponent<InputField>();
			if (inf != null)
				inf.text = "";
		}
	}

	/// <summary>
	/// The stored count also decides whether non-staff players may use the global message commands.
	/// </summary>
	public void SetGameCounterTotalOnlinePlayers(int gameTotalPlayers)
	{
		gameTotalPlayersCount = gameTotalPlayers;

		if (goTextGameTotalPlayersOnline)
		{
			goTextGameTotalPlayersOnline.GetComponentInChildren<TextMeshProUGUI>().text = gameTotalPlayers + "";
		}
	}

	/// <summary>
	/// Forwards to panelTop, which must be assigned.
	/// </summary>
	internal void SetTechtron(int techtron)
	{
		panelTop.SetTechtron(techtron);
	}

	/// <summary>
	/// Decides whether to follow new text before appending. If the text's y position plus a 5-unit
	/// margin reaches the bottom, it scrolls: preferred height 500, viewport 200 and y 296 give 301
	/// ≥ 300, so it scrolls, while y 200 does not. Content shorter than the viewport always
	/// scrolls.
	/// </summary>
	public void AddCanalMessage(string str, EnumCanalMessageType canal = EnumCanalMessageType.ROOM)
	{
		bool _scrollToMax = false;

		TMP_InputField inputField = goScrollView.GetComponentInChildren<TMP_InputField>();
		TMP_Text textComp = inputField.textComponent;
		RectTransform viewportRect = inputField.textViewport;
		
		Debug.Log("DebugStep1 ");
		Debug.Log(textComp.rectTransform.anchoredPosition.y);
		Debug.Log(textComp.preferredHeight - viewportRect.rect.height);
		Debug.Log(textComp.preferredHeight);
		Debug.Log(viewportRect.rect.height);

		// The margin lets a position a few units short of the bottom still count as following the
		// log.
		float heightMargin = 5;
		if (textComp.rectTransform.anchoredPosition.y + heightMargin >= textComp.preferredHeight - viewportRect.rect.height
			|| textComp.preferredHeight < viewportRect.rect.height)
		{
			_scrollToMax = true;
		}

		var newMessage = "";
		if (GameSettings.ChatTimestamps) {
			DateTime timeNow = DateTime.Now;
			// Local time as two-digit hours and minutes in a grey colour tag, placed before the
			// channel-coloured text.
			var compactedTimestamp = String.Format("{0:D2}:{1:D2} ", timeNow.Hour, timeNow.Minute);
			newMessage = goScrollView.GetComponentInChildren<TMP_InputField>().text + "\n<color=#888888>" + compactedTimestamp + "</color>" + "<color=" + GetColorCanal(canal) + ">" + str + "</color>";
		}
		else {
			newMessage = goScrollView.GetComponentInChildren<TMP_InputField>().text + "\n<color=" + GetColorCanal(canal) + ">" + str + "</color>";
		}

		// Drop oldest text off the front in ~6000-character chunks so per-frame
		// string-churn (`newMessage` rebuild + UGUI Rebuild pass on the InputField
		// content) doesn't stack up as the log grows during long sessions.
		// Cutting at the next "</color>\n" boundary keeps the close-color / leading-\n
		// pair glued together, so the slice can't leak an unclosed colour tag into
		// the visible chat for the rest of the session.
		int trimBy = newMessage.Length - MaxLength;
		// Example: a new log of 6040 characters gives trimBy 40. The last 6000 characters are
		// kept, then everything up to and including the first "</color>\n" is dropped, so the log
		// starts at a whole line.
		if (newMessage.Length > MaxLength)
		{
			newMessage = newMessage.Substring(trimBy, MaxLength);
			string closeColorBreak = "</color>\n";
			int firstBreak = newMessage.IndexOf(closeColorBreak);
			if (firstBreak >= 0)
			{
				newMessage = newMessage.Substring(firstBreak + closeColorBreak.Length);
			}
			else
			{
				// With no colour boundary, the text is cut after the first newline instead. A
				// single unbroken 6000-character tail is kept as it is.
				int newlineIdx = newMessage.IndexOf('\n');
				if (newlineIdx >= 0 && newlineIdx + 1 < newMessage.Length)
				{
					newMessage = newMessage.Substring(newlineIdx + 1);
				}
			}
		}

		// The whole log string is reassigned on every call, so the log's length is what the cap
		// above controls.
		goScrollView.GetComponentInChildren<TMP_InputField>().text = newMessage;

		// Room and far-away room lines share one sound; every other channel uses the
		// global/private-message sound.
		PlaySfxByCanal(canal);

		if(_scrollToMax) {
			StartCoroutine(IEScrollMax());
		}
	}

	private void PlaySfxByCanal(EnumCanalMessageType canal)
	{
		switch (canal)
		{
			case EnumCanalMessageType.ROOM:
			case EnumCanalMessageType.ROOM_FAR_AWAY:
				AudioManager.Instance.PlaySfx(EnumSfx.MESSAGE_BUBBLE_ROOM);
				break;

			default:
				AudioManager.Instance.PlaySfx(EnumSfx.MESSAGE_GLOBAL_OR_DM);
				break;
		}
	}

	/// <summary>
	/// Where a case assigns more than once, only the last value counts: far-away room gets #E5D9FF,
	/// game info #0075A0 and private messages #00A7E5. Channels without a case stay #FFF.
	/// </summary>
	private string GetColorCanal(EnumCanalMessageType canal)
	{
		string colorToReturn = "#FFF";
		switch (canal)
		{
			case EnumCanalMessageType.ROOM:
				colorToReturn = "#FFF";
				break;
			case EnumCanalMessageType.ROOM_FAR_AWAY:
				colorToReturn = "#BFBFBF";
				colorToReturn = "#CFE8FF";
				colorToReturn = "#E5D9FF";
				break;
			case EnumCanalMessageType.GLOBAL:
				colorToReturn = "orange";
				break;
			case EnumCanalMessageType.INFO_GAME:
				colorToReturn = "green";
				colorToReturn = "#0075A0";
				break;
			case EnumCanalMessageType.PRIVATE_MESSAGE:
				colorToReturn = "blue";
				colorToReturn = "#00A7E5";
				break;
			case EnumCanalMessageType.ERROR:
				colorToReturn = "red";
				break;
			case EnumCanalMessageType.SYSTEM:
				colorToReturn = COLOR_SYSTEM;
				break;
		}

		return colorToReturn;
	}

	private IEnumerator IEScrollMax()
	{
		// Measures only after the next fixed step rather than in the same call that changed the
		// text.
		yield return new WaitForFixedUpdate();
		TMP_InputField inputField = goScrollView.GetComponentInChildren<TMP_InputField>();
		TMP_Text textComp = inputField.textComponent;
		RectTransform viewportRect = inputField.textViewport;

		// Moves the text to y = preferred height − viewport height, the same bottom position
		// AddCanalMessage tests. With content shorter than the viewport, this value is negative.
		textComp.rectTransform.anchoredPosition = new Vector2(textComp.rectTransform.anchoredPosition.x, (textComp.preferredHeight - viewportRect.rect.height) * 1f);
	}

	public void Refresh()
	{
		// Needs an account with a room name and the name, username, inventory, knowledges, guest
		// panel, login and local text objects assigned; goInputMessage and goSkillsPanel are
		// optional.
		goTextNameMap.GetComponent<UnityEngine.UI.Text>().text = GenerateMapLabel(Engine.GetAccount().roomName);
		goTextUsername.GetComponent<UnityEngine.UI.Text>().text = Engine.GetAccount().playername;

		if (goInputMessage)
		{
			goInputMessage.GetComponent<InputField>().placeholder.GetComponent<UnityEngine.UI.Text>().text = Translate.Get("Press Enter to write your message, then Enter again to send it...");
		}

		RefreshLevelExpInfos();
		// The inventory button follows the inventory feature flag. The knowledges button is always
		// shown and the skills panel always starts hidden.
		goInventoryButton.SetActive(FeaturesManager.Instance.InventoryEnabled);
		goKnowledgesButton.SetActive(true);
		if (goSkillsPanel != null)
			goSkillsPanel.SetActive(false);

		BootLog.Checkpoint("Refresh → EnsureExists progression/actionbar");
		PlayerProgressionManager.EnsureExists();
		BootLog.Checkpoint("Refresh ← PlayerProgressionManager");
		CombatTargetManager.EnsureExists();
		BootLog.Checkpoint("Refresh ← CombatTargetManager");
		PanelActionBar.EnsureExists();
		BootLog.Checkpoint("Refresh ← PanelActionBar");
		PanelActionBar.Instance?.ShowBar();

		if (FeaturesManager.Instance != null)
			FeaturesManager.Instance.KnowledgesPanelEnabled = true;

		if (goKnowledgesButton != null)
		{
			Button knowledgesButton = goKnowledgesButton.GetComponentInChildren<Button>();
			if (knowledgesButton != null)
			{
				// Unlike WireStartBindings, this replaces the button's code listeners, so calling
				// Refresh repeatedly leaves a single knowledges handler.
				knowledgesButton.onClick.RemoveAllListeners();
				knowledgesButton.onClick.AddListener(delegate
				{
					if (GuestGate.Block("panel_skills"))
						return;
					PanelSkills.EnsureExists();
					PanelSkills.Instance?.Toggle();
				});
			}
		}

		// Activates the guest buttons and login panel objects. SetModeRole then shows or hides
		// them through their panels according to the role.
		goPanelButtonsGuest.SetActive(true);
		goPanelLogin.SetActive(true);
		goTextLocal.SetActive(false);
	}

	string GenerateMapLabel(string roomName)
	{
		if (roomName == null)
		{
			return "";
		}

		// Expects at least three underscore-separated parts. "Forest_3_-1" becomes the translation
		// of "Forest" followed by " [3, -1]"; any parts after the third are ignored.
		string[] splittedRoomName = roomName.Split('_');
		string mapName = "";

		 mapName = Translate.Get(splittedRoomName[0]);

		mapName += " [" + splittedRoomName[1] + ", " + splittedRoomName[2] + "]";

		return mapName;
	}

	/// <summary>
	/// The top panel is always shown.
	/// </summary>
	internal void SetModeRole(EnumUserRole role)
	{
		panelTop.Show();

		switch (role)
		{
			// Guests get the guest buttons and the login button. Every other role, including any
			// without its own case, hides the guest buttons, the login panel and the login button.
			case EnumUserRole.GUEST:
				panelButtonsGuest.Show();
				if (goButtonOpenLogin)
				{
					goButtonOpenLogin.SetActive(true);
				}
				break;
			case EnumUserRole.USER:
			case EnumUserRole.MODO:
			case EnumUserRole.ADMIN:
			case EnumUserRole.SUPERMODO:
			case EnumUserRole.ANIMATOR:
			default:
				panelButtonsGuest.Hide();
				panelLogin.Hide();
				if (goButtonOpenLogin)
				{
					goButtonOpenLogin.SetActive(false);
				}
				break;
		}
	}

	/// <summary>
	/// The chat line appears only when xPAdded is non-zero. The account's XP is set to the new
	/// total either way, and the labels are refreshed.
	/// </summary>
	internal void AddXPAndRefreshLabels(int xPTotal, int xPAdded = 0)
	{
		if (xPAdded != 0)
		{
			AddCanalMessage(string.Format(Translate.Get("You just received {0} XP"), xPAdded), EnumCanalMessageType.INFO_GAME);
		}

		Engine.GetAccount().XP = xPTotal;

		RefreshLevelExpInfos();
	}

	/// <summary>
	/// Needs goTextExperience, goTextExperienceLevel and goImageExperienceProgress; the number-only
	/// labels are optional.
	/// </summary>
	internal void RefreshLevelExpInfos()
	{
		goTextExperience.GetComponent<UnityEngine.UI.Text>().text = Engine.GetAccount().XP.ToString() + " Exp.";
		if (goTextExperienceNumber)
		{
			goTextExperienceNumber.GetComponent<UnityEngine.UI.Text>().text = Engine.GetAccount().XP.ToString() + "";
		}
		goTextExperienceLevel.GetComponent<UnityEngine.UI.Text>().text = string.Format(Translate.Get("Level {0}"), Engine.GetAccount().Level);
		if (goTextLevelNumber)
		{
			goTextLevelNumber.GetComponent<UnityEngine.UI.Text>().text = Engine.GetAccount().Level + "";
		}

		float result = 0;
		try
		{
			// Progress inside the current level: previous 100, next 300 and XP 250 give (250 −
			// 100) / (300 − 100) = 0.75. Values are converted to float, so the integers are not
			// truncated.
			result = ((Engine.GetAccount().XP * 1f) - (Engine.GetAccount().PreviousLevelXP * 1f)) / ((Engine.GetAccount().NextLevelXP * 1f) - (Engine.GetAccount().PreviousLevelXP * 1f));
		}
		catch { }
		// The result stays 0 if the calculation throws, and Unity clamps fillAmount to 0..1, so XP
		// past the next threshold shows a full bar.
		goImageExperienceProgress.GetComponent<UnityEngine.UI.Image>().fillAmount = result;
	}

	/// <summary>
	/// Announces level-ups in the info channel; a packet with level 0 is ignored.
	/// </summary>
	internal void LevelUpFromSTCLevelUp(STCLevelUp sData)
	{
		// display message in canal
		if (sData.Level != 0)
		{
			AddCanalMessage(string.Format(Translate.Get("Player {0} just reached the level {1}!"), sData.Playername, sData.Level), EnumCanalMessageType.INFO_GAME);
		}
	}

	/// <summary>
	/// Same check as IsSelectedInWritableArea, including returning false when there is no
	/// EventSystem.
	/// </summary>
	public static bool IsUserBusyWithInterfaceInputfield()
	{
		return IsSelectedEditableInput(
			EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null);
	}

	/// <summary>True when <paramref name="selected"/> is an active, interactable editable text field (not a click-forgotten selection).</summary>
	public static bool IsSelectedEditableInput(GameObject selected)
	{
		// A null selection is never an editable input.
		if (selected == null)
			return false;
		// Looks for a legacy InputField on the selection, then among its parents, then a
		// TextMeshPro field on it, then among its parents. The first one found is the one checked.
		var inputField = selected.GetComponent<InputField>() as Behaviour;
		if (inputField == null)
			inputField = selected.GetComponentInParent<InputField>();
		if (inputField == null)
			inputField = selected.GetComponent<TMP_InputField>() as Behaviour;
		if (inputField == null)
			inputField = selected.GetComponentInParent<TMP_InputField>();
		if (inputField == null || !inputField.isActiveAndEnabled)
			return false;
		if (inputField is InputField legacyInput && !legacyInput.IsInteractable())
			return false;
		if (inputField is TMP_InputField tmpInput && !tmpInput.IsInteractable())
			return false;
		// Any ancestor CanvasGroup that is non-interactable or has alpha at or below 0.01 rejects
		// the field, so a field inside a faded-out panel does not count as selected for typing.
		for (Transform t = inputField.transform; t != null; t = t.parent)
		{
			var cg = t.GetComponent<CanvasGroup>();
			if (cg != null && (!cg.interactable || cg.alpha <= 0.01f))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Shared result buffer, cleared before each raycast, so pointer checks do not allocate a new
	/// list on every call.
	/// </summary>
	static readonly List<RaycastResult> s_blockingUiRaycasts = new List<RaycastResult>(16);

	/// <summary>True when pointer is free for magic-ball aim / throw (not over toolbar, panels, buttons, joysticks).</summary>
	public static bool IsPointerFreeForAim()
	{
		// Returns true when the pointer is not over blocking UI.
		return !IsPointerOverBlockingUI();
	}

	/// <summary>
	/// True when pointer is over UI that should block gauge drag / screen-aim throw.
	/// Scrollbar is not a Button — if Inventory is open, treat the whole scroll viewport as UI.
	/// </summary>
	public static bool IsPointerOverBlockingUI()
	{
		// While aim mode is active, this reports blocking UI wherever the pointer is.
		if (MagicBallAimMode.IsActive)
			return true;

		if (EventSystem.current == null)
			return false;

		s_blockingUiRaycasts.Clear();
		// The ray uses Input.mousePosition only, not individual touch positions.
		var ped = new PointerEventData(EventSystem.current)
		{
			position = Input.mousePosition
		};
		EventSystem.current.RaycastAll(ped, s_blockingUiRaycasts);

		// One blocking hit is enough. A hit on a plain Image that is not under a panel, button,
		// scroll view, input field, toggle, slider or joystick does not block.
		for (int i = 0; i < s_blockingUiRaycasts.Count; i++)
		{
			GameObject go = s_blockingUiRaycasts[i].gameObject;
			if (go == null)
				continue;

			if (go.GetComponentInParent<PanelBase>() != null)
				return true;
			if (go.GetComponentInParent<Button>() != null)
				return true;
			if (go.GetComponentInParent<ScrollRect>() != null)
				return true;
			if (go.GetComponentInParent<InputField>() != null || go.GetComponentInParent<TMP_InputField>() != null)
				return true;
			if (go.GetComponentInParent<Toggle>() != null || go.GetComponentInParent<Slider>() != null)
				return true;
			if (go.GetComponentInParent<VariableJoystick>() != null)
				return true;
		}

		// No hit, or only non-blocking hits, leaves the pointer free for aiming.
		return false;
	}

	internal void RefreshInventory()
	{
		// PanelInventory.Instance must exist, while the action bar refresh is skipped when the bar
		// is missing.
		PanelInventory.Instance.Refresh();
		PanelActionBar.Instance?.RefreshVisuals();
	}
}
