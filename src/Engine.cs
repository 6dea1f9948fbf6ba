/*
 * Runs the client's single engine object. It boots localization and the additive interface and
 * atmosphere scenes, then opens a TLS websocket that alternates between a primary and a backup
 * host. Each incoming "TypeName|||json" frame becomes a typed object that a per-type handler table
 * routes. Handlers update the shared Account, spawn or remove characters, pets and decorations,
 * and start reward arcs, while SendClass numbers, Base64-wraps and sends every outgoing class with
 * the running socketKey. Map changes go through GoToRoom, which tears down the old map before
 * announcing the new room, because several handlers filter packets by account.roomName. A dropped
 * socket either starts a soft reconnect that keeps the world and resumes with the stored JWT, or
 * falls back to a reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One instance is expected. Start stores it in Main, and static helpers such as GetAccount reach
/// instance state through Main, so they return null before Start has run.
/// </summary>
public class Engine : MonoBehaviour
{
    /// <summary>
    /// Set in Start, not Awake, so code running in another object's Awake still sees null here.
    /// </summary>
    public static Engine Main;
    public GameObject canvasLoading;
    /// <summary>
    /// Handles of the running regeneration loops, kept so StartTimers can stop the previous loop
    /// before starting a new one.
    /// </summary>
    private Coroutine CIERegenEnergy;
    private Coroutine CIERegenHP;
    /// <summary>
    /// Kept so a new GoToRoom stops an unfinished room change before starting its own.
    /// </summary>
    private Coroutine CGoToRoom;
    /// <summary>
    /// Non-null only while IEZoomAnimation runs, which clears it at its end.
    /// SetGameAreaZoomPixelsPerUnit starts a new animation only when this is null and otherwise
    /// lets the running one pick up the new target.
    /// </summary>
    public Coroutine coIEZoomAnimation;
    /// <summary>
    /// Chooses which stored value the running animation chases: TemporaryZoomPixelsPerUnit when
    /// true, RealZoomPixelsPerUnit when false. It is read on every step, so the latest
    /// SetGameAreaZoomPixelsPerUnit call wins.
    /// </summary>
    private bool isZoomAnimationTemporary = false;
    private float lastDist = 0;
    private float touchDist = 0;
    private bool _pinchZoomActive = false;
    private readonly List<RaycastResult> _pinchRaycastResults = new List<RaycastResult>(16);
    /// <summary>
    /// When false, Update skips both scroll-wheel zoom and the pinch tick; explicit
    /// SetGameAreaZoomPixelsPerUnit calls still work.
    /// </summary>
    public bool IsZoomEnabled = true;
    
    /// <summary>
    /// These act as floors, not clamps: CalculateMaxZoom never returns less than
    /// MAX_ZOOM_PIXELS_PER_UNIT and CalculateMinZoom never less than MIN_ZOOM_PIXELS_PER_UNIT. On
    /// screens at or below the reference size, the allowed range therefore stays 100 to 200 with
    /// these defaults.
    /// </summary>
    public float MAX_ZOOM_PIXELS_PER_UNIT = 200;
    public float MIN_ZOOM_PIXELS_PER_UNIT = 100;
    
    /// <summary>
    /// RealZoomPixelsPerUnit is the player's chosen zoom and TemporaryZoomPixelsPerUnit a
    /// short-lived override. Both hold values already clamped by SetGameAreaZoomPixelsPerUnit, and
    /// ResetRealGameAreaZoomPixelsPerUnit animates back to the real one.
    /// </summary>
    public float RealZoomPixelsPerUnit = 100;
    public float TemporaryZoomPixelsPerUnit = 100;
    
    
    /// <summary>
    /// The reference resolution is 1920 wide, and 1080 high inside the calculators. Zoom limits
    /// scale linearly from these, so a 3840 by 2160 screen doubles both the 100 and 200 references
    /// before the 4K bonus.
    /// </summary>
    private const float REFERENCE_SCREEN_WIDTH = 1920f;
    private const float REFERENCE_MIN_ZOOM = 100f;
    private const float REFERENCE_MAX_ZOOM = 200f;
    
    /// <summary>
    /// Last seen screen size, first captured in Awake; Update compares against it so onResizeWindow
    /// runs once per change.
    /// </summary>
    private Vector2 resolution;

    private const string SOCKET_SYSTEM_USED_WEBSOCKETSHARP = "socketSharp";
    private const string SOCKET_SYSTEM_USED_NATIVEWEBSOCKET = "nativeWebSocket";
    private const string SOCKET_SYSTEM_USED_UNITYWEBSOCKET = "unityWebSocket";
    /// <summary>
    /// Only the websocket-sharp path is used; this name is written to the socket boot log.
    /// </summary>
    private const string currentSocketSystemUsed = SOCKET_SYSTEM_USED_WEBSOCKETSHARP;
    /// <summary>
    /// Client-side mirror of the logged-in player. STCSendLoginInfo fills it, many handlers patch
    /// it, and GetAccount hands it out.
    /// </summary>
    private Account account = new Account();
    /// <summary>
    /// Static so the static SendSocket00 can reach it. It is null whenever no connection is open,
    /// and both send methods refuse to send in that case.
    /// </summary>
    private static WebSocket websocketSharpClient;
    /// <summary>
    /// Handler table rebuilt on every received frame and stored here; CheckTypeAction looks the
    /// message type up in it.
    /// </summary>
    private Dictionary<Type, Action<object>> typeTests;
    /// <summary>
    /// Outgoing message counter seeded from STCSendSecurityKey.InitialKey. SendClass increments it
    /// before each send, so the first message after a key of 10 carries 11.
    /// </summary>
    private int socketKey;
    /// <summary>
    /// Session id from the same security-key packet, exposed through GetSocketUID.
    /// </summary>
    private int SID; //Session ID
    public List<SkMapPlayersCounter> mapPlayersCounters;
    /// <summary>
    /// Cleared only when the server reports a newer minimum client version, which ends the
    /// reconnect cycle.
    /// </summary>
    private bool isAllowedToRetryConnection = true;
    /// <summary>
    /// Keeps the receive loop of ISocketClientWebSocketSharp running. The outdated-version handler
    /// clears it, and so does the loop itself when the client field turns null.
    /// </summary>
    private bool isWaitingForSocketIncoming = true;
    /// <summary>
    /// Last JWT known to this session, taken from stored prefs during auto-login or from
    /// STCSendLoginInfo. CanEnterSoftReconnect falls back to prefs when it is empty.
    /// </summary>
    public string jwt = null;
    /// <summary>
    /// Attempt counter whose parity picks the host, even for primary and odd for backup. It is
    /// incremented on every attempt, whether the attempt succeeds or not.
    /// </summary>
    private int reconnectTime = 0;

    public bool isCursorHitEnabled = false;
    /// <summary>
    /// Set after one automatic JWT login is sent, so later STCSendLoginInfo packets on the same
    /// connection fall through to normal handling. RestartConnectionWebSocketSharp clears it for
    /// each new connection.
    /// </summary>
    public static bool mustNotTryAutoLoginAnymore = false;
    private Coroutine CIESetChestAvailable;
    
    /// <summary>
    /// Room the player is sent to on death; ApplyLocalHP does not send the player again while
    /// already there.
    /// </summary>
    public const string HEAVEN_MAP_NAME = "Map_0_3";
    
    /// <summary>
    /// Starts far in the past so HP regeneration is not locked before the first hit: Time.time
    /// minus -999 exceeds any lockout shorter than 999 s.
    /// </summary>
    private float lastPlayerDamageTime = -999f;
    
    /// <summary>
    /// A connect attempt gives up after 3.5 s. A failed open is retried after 0.4 s against the
    /// other host, and any other ended session after 2 s.
    /// </summary>
    private const float SOCKET_CONNECT_TIMEOUT_SECONDS = 3.5f;
    private const float SOCKET_RETRY_PAUSE_AFTER_CONNECT_FAIL_SECONDS = 0.4f;
    private const float SOCKET_RETRY_PAUSE_DEFAULT_SECONDS = 2f;
    
    /// <summary>True while performing silent reconnect after a dropped socket (no world teardown).</summary>
    public static bool IsSoftReconnecting { get; private set; }
    /// <summary>
    /// Realtime moment after which the overlay coroutine gives up and reloads. BeginSoftReconnect
    /// sets it 25 s ahead and pushes it forward on each further drop.
    /// </summary>
    private float softReconnectDeadlineRealtime;
    /// <summary>
    /// Overlay coroutine handle, stopped whenever soft reconnect ends, whether it succeeded or
    /// failed.
    /// </summary>
    private Coroutine softReconnectOverlayCoroutine;
    /// <summary>
    /// The overlay only appears after 1.5 s, so drops resolved faster than that never show it.
    /// </summary>
    private const float SoftReconnectOverlayDelaySeconds = 1.5f;
    private const float SoftReconnectClientTimeoutSeconds = 25f;
    /// <summary>First login info after soft resume only refreshes HP/Energy; world stays.</summary>
    private bool skipNextLoginInfoBecauseSoftResume = false;

    // Last attempt could not open a socket (distinct from mid-session read failure after IsSoftReconnecting).
    private bool isNotAbleToConnect = false;

    /// <summary>
    /// Reward arc tuning: at most 50 icons per packet and 0.95 units between different sprites.
    /// Same-sprite spacing shrinks from 0.85 to 0.5 to 0.42 as the pile grows, with a 22-unit width
    /// budget for piles over 20 icons.
    /// </summary>
    private const int MaxGainArcIcons = 50;
    private const float GainArcGroupSpacing = 0.95f;
    private const float GainArcSameSpriteSpacingFew = 0.85f;
    private const float GainArcSameSpriteSpacingMid = 0.5f;
    private const float GainArcSameSpriteSpacingMany = 0.42f;
    private const float GainArcMaxPileWidth = 22f;
    
    /// <summary>
    /// Returns the engine's account, or null before Start has assigned Main.
    /// </summary>
    public static Account GetAccount()
    {
        if (Engine.Main != null)
        {
            return Engine.Main.account;
        }

        return null;
    }

    /// <summary>
    /// Main is assigned first so the static helpers work for everything Start triggers. The rest of
    /// the boot runs in IStart across several frames, and Start returns right away.
    /// </summary>
    private void Start() {
        BootLog.Info("Engine.Start begin platform=" + Application.platform + " version=" + Application.version);
        Main = this;
        SetBootLoading("Starting Dranono...", "E");

        BootLog.Info("Engine.Start → DOTween.Init");
        DOTween.Init();
        // Presets DOTween's pools to 200 tweeners and 10 sequences.
        DOTween.SetTweensCapacity(200, 10);

        BootLog.Info("Engine.Start → GameSettings.LoadAndApply");

        // Settings load before IStart, so language, audio and UI scale read the saved values.
        GameSettings.LoadAndApply();
        SetBootLoading("Starting Dranono...", "E");
        BootLog.Info("Engine.Start → StartCoroutine(IStart)");
        Debug.Log(GetClientLanguage());
        StartCoroutine(IStart());
        BootLog.Info("Engine.Start end (IStart coroutine scheduled)");
    }

    public void FocusGameView()
    {
        // Clearing the selected UI object takes focus away from any selected field or button.
        EventSystem.current.SetSelectedGameObject(null);
    }
    
    public static string GetMyPlayername()
    {
        // Null until login has filled the account name.
        if (Engine.Main != null && Engine.Main.account != null && Engine.Main.account.playername != null)
        {
            return Engine.Main.account.playername;
        }

        return null;
    }
    
    public static bool IsMyPlayername(string playername)
    {
        // Before login both sides can be null, so a null name counts as this player's then.
        return playername == Engine.GetMyPlayername();
    }


    public float GetGameAreaZoomPixelsPerUnit()
    {
        // Reads the live camera value, which lies between the old and the target zoom while an
        // animation is running.
        return Camera.main.gameObject.GetComponent<PixelPerfectCamera>().assetsPixelsPerUnit;
    }

    /// <summary>
    /// Reset zoom animation to real view (not any temporary zoom used for towns)
    /// </summary>
    public void ResetRealGameAreaZoomPixelsPerUnit()
    {
        // Animated. It also switches the running animation back to the real slot, dropping any
        // temporary zoom target.
        SetGameAreaZoomPixelsPerUnit(RealZoomPixelsPerUnit);
    }
    
    /// <summary>
    /// The lower bound grows with whichever screen dimension is larger relative to 1920 by 1080 and
    /// never goes below MIN_ZOOM_PIXELS_PER_UNIT. A 2560 by 1440 screen gives max(133.3, 133.3,
    /// 100) = 133.3, while 1280 by 720 gives 66.7 and stays at 100.
    /// </summary>
    private float CalculateMinZoom()
    {
        // Calcul proportionnel bas√© sur la largeur
        float widthScale = Screen.width / REFERENCE_SCREEN_WIDTH;
        float widthBasedMin = REFERENCE_MIN_ZOOM * widthScale;
        
        // Calcul proportionnel bas√© sur la hauteur
        float referenceHeight = 1080f;
        float heightScale = Screen.height / referenceHeight;
        float heightBasedMin = REFERENCE_MIN_ZOOM * heightScale;
        
        // Utiliser le maximum des deux pour √©viter les probl√®mes sur les r√©solutions √©tranges
        return Mathf.Max(Mathf.Max(widthBasedMin, heightBasedMin), MIN_ZOOM_PIXELS_PER_UNIT);
    }
    
   
    /// <summary>
    /// The upper bound uses the smaller of the two scales and adds 20% at widths of 3840 and above,
    /// or 10% from 2560. It never drops below MAX_ZOOM_PIXELS_PER_UNIT: 3840 by 2160 gives min(400,
    /// 400) × 1.2 = 480, and 2560 by 1440 gives 266.7 × 1.1 = 293.3.
    /// </summary>
    private float CalculateMaxZoom()
    {
        // Calcul proportionnel bas√© sur la largeur
        float widthScale = Screen.width / REFERENCE_SCREEN_WIDTH;
        float widthBasedMax = REFERENCE_MAX_ZOOM * widthScale;
        
        // Calcul proportionnel bas√© sur la hauteur
        float referenceHeight = 1080f;
        float heightScale = Screen.height / referenceHeight;
        float heightBasedMax = REFERENCE_MAX_ZOOM * heightScale;
        
        // Utiliser le minimum pour √©viter un zoom trop √©lev√©, puis appliquer un plafond r√©aliste
        float calculatedMax = Mathf.Min(widthBasedMax, heightBasedMax);
        
        // Appliquer un ratio plus conservateur pour les tr√®s hautes r√©solutions
        if (Screen.width >= 3840f)
        {
            calculatedMax = calculatedMax * 1.2f; // +20% max pour 4K+
        }
        else if (Screen.width >= 2560f)
        {
            calculatedMax = calculatedMax * 1.1f; // +10% max pour 2K+
        }
        // En dessous de 2560, pas de limite, zoom proportionnel pur
        
        // Appliquer au moins le maximum de base
        return Mathf.Max(calculatedMax, MAX_ZOOM_PIXELS_PER_UNIT);
    }
    
    /// <summary>
    /// Get speed zoom changer factor from actual screen resolution
    /// </summary>
    /// <returns>Speed multipler</returns>
    public float GetZoomSpeedMultiplier()
    {
        // Scroll speed follows width relative to 1920, with a floor of 0.5. A width of 3840 gives
        // 2 and 1280 gives 0.667; 800 would give 0.417 but returns 0.5.
        float screenWidth = Screen.width;
        return Mathf.Max(screenWidth / REFERENCE_SCREEN_WIDTH, 0.5f);
    }

    /// <summary>
    /// Animation zoom camera
    /// </summary>
    /// <param name="assetsPixelsPerUnit">Zoom target value</param>
    /// <param name="IsTemporary">True tmp zoom</param>
    /// <param name="IsInstant">bool</param>
    /// 
    public void SetGameAreaZoomPixelsPerUnit(float assetsPixelsPerUnit, bool IsTemporary = false, bool IsInstant = false)
    {
        // Both limits are recomputed on every call from the current screen size, so a resize
        // changes what later calls accept.
        float maxZoom = CalculateMaxZoom();
        float minZoom = CalculateMinZoom();
        
        // The max clamp runs before the min clamp, so the minimum wins when the bounds cross. A
        // 1080 by 2400 portrait screen has a min of max(56.3, 222.2, 100) = 222.2 and a max of
        // max(112.5, 200) = 200, so any request ends at 222.2.
        if (assetsPixelsPerUnit > maxZoom)
        {
            assetsPixelsPerUnit = maxZoom;
        }
        
        if (assetsPixelsPerUnit < minZoom)
        {
            assetsPixelsPerUnit = minZoom;
        }
       
        
        // Only the selected slot is stored. The other keeps its value, so a temporary zoom leaves
        // the player's real zoom ready for ResetRealGameAreaZoomPixelsPerUnit.
        if (IsTemporary) {
            TemporaryZoomPixelsPerUnit = assetsPixelsPerUnit;
        } else {
            RealZoomPixelsPerUnit = assetsPixelsPerUnit;
        }
        
        // Instant mode writes the camera at once without touching a running animation or its mode
        // flag.
        if (IsInstant)
        {
            Camera.main.gameObject.GetComponent<PixelPerfectCamera>().assetsPixelsPerUnit = assetsPixelsPerUnit;
            Camera.main.gameObject.GetComponent<PixelPerfectCamera>().adjustCameraFOV();
        }
        else
        {
            isZoomAnimationTemporary = IsTemporary;
            // A second call during an animation only updates the stored target and mode; the
            // running coroutine picks them up on its next step. A zoom already there is not
            // animated: that coroutine would end inside StartCoroutine and stay stored as running.
            if (coIEZoomAnimation == null && Mathf.Abs(GetGameAreaZoomPixelsPerUnit() - assetsPixelsPerUnit) > 0.1f)
            {
                coIEZoomAnimation = StartCoroutine(IEZoomAnimation());
            }
        }
    }
    
    /// <summary>
    /// Animation zoom over time
    /// </summary>
    /// <returns>Animation</returns>
    /// 
    IEnumerator IEZoomAnimation()
    {
        // Starts from the camera's actual value, not the stored one, so an interrupted change
        // continues from where the view really is.
        float currentZoom = GetGameAreaZoomPixelsPerUnit();
        float targetZoom = isZoomAnimationTemporary ? TemporaryZoomPixelsPerUnit : RealZoomPixelsPerUnit;

        Camera2DMaxAreaView camController = Camera.main.gameObject.GetComponent<Camera2DMaxAreaView>();
        
        if (camController != null)
        {
            // Camera position clamping is called with false once before the zoom changes, then
            // with true on every step and at the end.
            camController.ForceClampCameraPosition(false);
        }

        // Each step moves half the remaining distance, at least 1 unit, and never past the target.
        // Going from 100 to 200 gives 150, 175, 187.5, 193.75, 196.9, 198.4, 199.4, then 200, and
        // the loop ends once the gap is 0.1 or less.
        while (Mathf.Abs(currentZoom - targetZoom) > 0.1f) // Use the tiny gap between current and target zoom to animate
        {
            // The target is re-read every step, so a newer SetGameAreaZoomPixelsPerUnit call, or a
            // switch between real and temporary, redirects the animation in place.
            targetZoom = isZoomAnimationTemporary ? TemporaryZoomPixelsPerUnit : RealZoomPixelsPerUnit;
            
            float diff = targetZoom - currentZoom;
            float step = Mathf.Max(Mathf.Abs(diff) * 0.5f, 1f); // 50% of current distance
            
            // Apply the zoom directly
            if (diff > 0)
            {
                currentZoom = Mathf.Min(currentZoom + step, targetZoom);
            }
            else
            {
                currentZoom = Mathf.Max(currentZoom - step, targetZoom);
            }
            
            // Each step writes the camera value, lets PixelPerfectCamera recompute its view, then
            // re-clamps the camera position to the new view size.
            Camera.main.gameObject.GetComponent<PixelPerfectCamera>().assetsPixelsPerUnit = currentZoom;
            Camera.main.gameObject.GetComponent<PixelPerfectCamera>().adjustCameraFOV();

            Camera2DMaxAreaView CameraController = Camera.main.gameObject.GetComponent<Camera2DMaxAreaView>();
            if (CameraController != null)
            {
                CameraController.ForceClampCameraPosition(true);
            }

            // Takes one step per physics tick, so the animation's duration depends on the fixed
            // timestep rather than the frame rate.
            yield return new WaitForFixedUpdate();
        }
        
        // The final write snaps exactly to the current target, covering the last 0.1 the loop may
        // leave.
        targetZoom = isZoomAnimationTemporary ? TemporaryZoomPixelsPerUnit : RealZoomPixelsPerUnit;
        // Final value
        Camera.main.gameObject.GetComponent<PixelPerfectCamera>().assetsPixelsPerUnit = targetZoom;
        Camera.main.gameObject.GetComponent<PixelPerfectCamera>().adjustCameraFOV();

        Camera2DMaxAreaView finalCameraController = Camera.main.gameObject.GetComponent<Camera2DMaxAreaView>();
        
        if (finalCameraController != null)
        {
            finalCameraController.ForceClampCameraPosition(true);
        }

        // Cleared last so the next SetGameAreaZoomPixelsPerUnit call starts a fresh coroutine.
        coIEZoomAnimation = null;
    }

    private void Awake()
    {
        BootLog.Info("Engine.Awake begin");
        // Caching the size here means Update sees no change at launch; IStart calls onResizeWindow
        // itself once the interface scene exists.
        resolution = new Vector2(Screen.width, Screen.height);
        BootLog.Info("Engine.Awake end res=" + Screen.width + "x" + Screen.height);
    }

    /// <summary>
    /// Reapplies the UI scale and a resolution-based default zoom. It returns early until the
    /// interface scene has created CanvasInterface with a CanvasScaler, so calls during early boot
    /// do nothing.
    /// </summary>
    public void onResizeWindow()
    {
        BootLog.Info("onResizeWindow begin CanvasInterface=" + (CanvasInterface.Instance != null));
        if (CanvasInterface.Instance == null)
        {
            BootLog.Info("onResizeWindow skip (no CanvasInterface)");
            return;
        }

        // Only the CanvasScaler on the interface canvas is adjusted.
        CanvasScaler Scaler = CanvasInterface.Instance.gameObject.GetComponent<CanvasScaler>();
        if (Scaler == null)
        {
            BootLog.Info("onResizeWindow skip (no CanvasScaler)");
            return;
        }

        GameSettings.EnsureLoaded();
        // Constant pixel size makes scaleFactor the only scale applied, so the base factor times
        // the user multiplier is the final UI scale. A multiplier of 1.25 on a 2560-wide screen
        // gives 1.4 × 1.25 = 1.75.
        Scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        
        float baseScaleFactor = GetDefaultCanvasScaleFactor();
        float finalScaleFactor = baseScaleFactor * GameSettings.UiScaleMultiplier;
        
        // Avec ConstantPixelSize, le scaleFactor doit √™tre en "pixels de r√©f√©rence"
        // Donc on ne le multiplie PAS par la r√©solution, juste appliquer le ratio DPI
        Scaler.scaleFactor = finalScaleFactor;
        
        Debug.Log("DebugStep5122121 Screen.width");
        Debug.Log(Screen.width);
        
        // Adapter le zoom de la cam√©ra et les limites proportionnellement √† la r√©solution
        if (Screen.width > 1920f)
        {
            // Each resize resets the player's real zoom: to 150 above 1920 wide and to 125 above
            // 1024, both then clamped. At 1024 or narrower the zoom is left as it was.
            SetGameAreaZoomPixelsPerUnit(150f, false, false);
        }
        else if (Screen.width > 1024)
        {
            SetGameAreaZoomPixelsPerUnit(125, false, false);
        }
        
        // Les limites de zoom sont maintenant calcul√©es dynamiquement dans CalculateMinZoom() et CalculateMaxZoom()
        // bas√©es sur la largeur et hauteur r√©elles de l'√©cran
        
        BootLog.Info("onResizeWindow end base=" + baseScaleFactor + " uiScale=" + GameSettings.UiScalePercent + "% final=" + finalScaleFactor + " screen=" + Screen.width + "x" + Screen.height + " dpi=" + Screen.dpi);
    }
    
    /// <summary>
    /// Width bands: above 1920 gives 1.4, above 1080 up to 1920 gives 1.2, and anything narrower
    /// gives 1. A width of exactly 1920 falls in the 1.2 band.
    /// </summary>
    public float GetDefaultCanvasScaleFactor()
    {
        if (Screen.width > 1920)
        {
            return 1.4f;
        }
        else if (Screen.width > 1080)
        {
            return 1.2f;
        }
        else
        {
            return 1f;
        }
    }

    private void Update()
    {
        // Runs onResizeWindow once per size change and then stores the new size, so dragging a
        // window fires it on each frame where the size differs.
        if (resolution.x != Screen.width || resolution.y != Screen.height) {
            
            onResizeWindow();
            resolution.x = Screen.width;
            resolution.y = Screen.height;
        }
        
        if (IsZoomEnabled)
        {
            if (CanvasInterface.IsPointerFreeForAim())
            {
                // Scroll adds zoomSpeed times the axis value to the current camera zoom. At 1920
                // wide an axis of 0.1 gives 400 × 1 × 0.1 = +40, and negative values zoom out by
                // the same rule; SetGameAreaZoomPixelsPerUnit then clamps and animates.
                float zoomSpeed = 400f * GetZoomSpeedMultiplier();
                if (Input.GetAxis("Mouse ScrollWheel") > 0) {
                    float toAdd = zoomSpeed * Input.GetAxis("Mouse ScrollWheel");
                    SetGameAreaZoomPixelsPerUnit(GetGameAreaZoomPixelsPerUnit() + toAdd);
                }

                if (Input.GetAxis("Mouse ScrollWheel") < 0) {
                    float toDiscount = zoomSpeed * Input.GetAxis("Mouse ScrollWheel");
                    SetGameAreaZoomPixelsPerUnit(GetGameAreaZoomPixelsPerUnit() + toDiscount);
                }
            }

            TickMobilePinchZoom();
        }
    }

    private void TickMobilePinchZoom()
    {
        
    }

    /// <summary>
    /// Reports whether a touch at this screen point lands on UI that should keep the touch. It
    /// checks the joystick rectangles first, then runs a full EventSystem raycast where any hit
    /// inside a joystick, panel, button, scroll view, input field, toggle, slider or dropdown
    /// blocks it.
    /// </summary>
    private bool IsPinchTouchBlocked(Vector2 screenPos)
    {
        if (IsScreenPosOverVariableJoystick(screenPos))
        {
            return true;
        }
        // Without an EventSystem no UI raycast is possible, so only the joystick rectangle check
        // above can block.
        if (EventSystem.current == null)
        {
            return false;
        }

        var data = new PointerEventData(EventSystem.current) { position = screenPos };
        // The results list is a reused field, cleared before each raycast so no new list is
        // allocated per call.
        _pinchRaycastResults.Clear();
        EventSystem.current.RaycastAll(data, _pinchRaycastResults);
        for (int i = 0; i < _pinchRaycastResults.Count; i++)
        {
            // GetComponentInParent also matches the hit object itself, so hitting a child graphic
            // of a button or panel still counts.
            GameObject hit = _pinchRaycastResults[i].gameObject;
            if (hit == null)
            {
                continue;
            }

            if (hit.GetComponentInParent<VariableJoystick>() != null)
            {
                return true;
            }
            if (hit.GetComponentInParent<PanelBase>() != null)
            {
                return true;
            }
            if (hit.GetComponentInParent<Button>() != null)
            {
                return true;
            }
            if (hit.GetComponentInParent<ScrollRect>() != null)
            {
                return true;
            }
            if (hit.GetComponentInParent<InputField>() != null)
            {
                return true;
            }
            if (hit.GetComponentInParent<TMP_InputField>() != null)
            {
                return true;
            }
            if (hit.GetComponentInParent<Toggle>() != null)
            {
                return true;
            }
            if (hit.GetComponentInParent<Slider>() != null)
            {
                return true;
            }
            if (hit.GetComponentInParent<Dropdown>() != null)
            {
                return true;
            }
            if (hit.GetComponentInParent<TMP_Dropdown>() != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True while the screen position is over an active joystick rect. On touch, Unity UI can miss
    /// PointerDown, so raycasts alone may fall through to map clicks.
    /// </summary>
    private static bool IsScreenPosOverVariableJoystick(Vector2 screenPos)
    {
        // Checks the three joysticks by rectangle rather than by raycast result.
        CanvasInterface ci = CanvasInterface.Instance;
        if (ci == null)
        {
            return false;
        }

        return RectContainsScreenPoint(ci.variableJoystick, screenPos)
            || RectContainsScreenPoint(ci.variableJoystickThrowBall, screenPos)
            || RectContainsScreenPoint(ci.variableJoystickZoom, screenPos);
    }

    private static bool RectContainsScreenPoint(Component root, Vector2 screenPos)
    {
        // Missing or inactive joysticks never contain the point.
        if (root == null || !root.gameObject.activeInHierarchy)
        {
            return false;
        }

        RectTransform rt = root.transform as RectTransform;
        if (rt == null)
        {
            return false;
        }

        Canvas canvas = root.GetComponentInParent<Canvas>();
        Camera cam = null;
        // Screen-space-overlay canvases need a null camera for RectangleContainsScreenPoint; the
        // other render modes use the canvas's world camera.
        if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
        {
            cam = canvas.worldCamera;
        }

        return RectTransformUtility.RectangleContainsScreenPoint(rt, screenPos, cam);
    }

    public void PlayGeneralSound(AudioClip audioClip)
    {
        // Volume is reset from the effects setting on every call, so a settings change applies
        // from the next sound.
        GetComponent<AudioSource>().volume = RessourcesManager.Main.VolumeEffect;
        GetComponent<AudioSource>().PlayOneShot(audioClip);
    }
    
    /// <summary>2-letter code for localization, socket login, and content keys.</summary>
    public string ResolveUiLanguageCode()
    {
        // Only Application.systemLanguage is passed in; GameSettings.FromSystemLanguage maps it to
        // the two-letter code.
        return GameSettings.FromSystemLanguage(Application.systemLanguage);
    }

    /// <summary>Maps <see cref="GameSettings"/> to <see cref="SystemLanguage"/> for compatibility.</summary>
    private SystemLanguage GetClientLanguage()
    {
        return GameSettings.CodeToSystemLanguage(ResolveUiLanguageCode());
    }
   
    /// <summary>
    /// Boot sequence, run as a coroutine so each wait can span frames. Localization must be ready
    /// before UI text, CanvasLoading must exist before the interface scene loads, and
    /// CanvasInterface must exist before onResizeWindow. That is why the additive scenes come first
    /// and the socket last.
    /// </summary>
    private IEnumerator IStart()
    {
        BootLog.Info("IStart begin");
        BootLog.SetPhase("istart");
        // The language resolved here picks the localization file through LocaleCatalog.
        string langCode = ResolveUiLanguageCode();
        BootLog.Info("IStart language=" + langCode);
        SetBootLoading("Preparing world...", "L");
        LocalizationManager.instance.LoadLocalizedText(LocaleCatalog.GetLocFileName(langCode));
        BootLog.Info("IStart waiting LocalizationManager…");
        SetBootLoading("Preparing world...", "L");

        // Polls once per frame with no timeout, so boot stalls here if localization never reports
        // ready.
        while (!LocalizationManager.instance.GetIsReady()) {
            yield return null;
        }
        BootLog.Info("IStart LocalizationManager ready");

        BootLog.Info("IStart ApplyKeyboardToCanvas + ApplyAudio");
        GameSettings.ApplyKeyboardToCanvas();
        GameSettings.ApplyAudio();
        BootLog.Info("IStart SetupAllNotifications");
        // Notification setup runs before any additive scene loads.
        GetComponent<AndroidCustomNotificationsManager>().SetupAllNotifications();
        SetBootLoading("Preparing world...", "C");

        // Waits for the loading canvas, which SetBootLoading needs to show any text; earlier calls
        // are silently dropped.
        while (CanvasLoading.Instance == null) {
            yield return null;
        }
        BootLog.Info("IStart Missing translations log");
        Debug.Log("Missing translations: " + Translate.GetMissingTranslations());

        /* Small scenes additive first, then a frame to finish Awake/Start before Atmosphere */
        BootLog.Info("IStart LoadSceneAsync #InterfaceComputer BEGIN");
        {
            // Loaded additively so the engine's scene stays loaded. The loop waits until the scene
            // is fully loaded and its active objects have run Awake.
            AsyncOperation loadUi = SceneManager.LoadSceneAsync("#InterfaceComputer", LoadSceneMode.Additive);
            int waitFrames = 0;
            while (loadUi != null && !loadUi.isDone)
            {
                waitFrames++;
                // Logs progress on the first frame and then on every 30th, e.g. frames 1, 30, 60.
                if (waitFrames == 1 || waitFrames % 30 == 0)
                {
                    BootLog.Info("IStart InterfaceComputer loading progress=" + loadUi.progress.ToString("0.00") + " frames=" + waitFrames);
                }
                yield return null;
            }
            BootLog.Info("IStart InterfaceComputer isDone after " + waitFrames + " frames (Awakes of active GOs finished)");
            BootLog.Info("IStart #InterfaceComputer Awakes done — CanvasInterface.Instance=" + (CanvasInterface.Instance != null));

            /* Do not LoadSceneAsync Atmosphere in the same frame as Interface isDone: Editor often falls over (addressables / load ordering). */
            BootLog.Info("IStart WaitForEndOfFrame after Interface");
            yield return new WaitForEndOfFrame();
            BootLog.Info("IStart WaitForSeconds(1) after Interface");
            // In total one second plus two frame ends separate the interface load from the
            // atmosphere load.
            yield return new WaitForSeconds(1.0f);
            yield return new WaitForEndOfFrame();
            BootLog.Info("IStart Interface settle done");

            BootLog.SetPhase("atmosphere");
            BootLog.Info("IStart Loading #AtmosphereMapLayer…");
            // The variable is reused for the second additive load, so the two scenes load one
            // after the other, never in parallel.
            loadUi = SceneManager.LoadSceneAsync("#AtmosphereMapLayer", LoadSceneMode.Additive);
            while (loadUi != null && !loadUi.isDone)
            {
                yield return null;
            }
        }
        BootLog.Info("IStart #AtmosphereMapLayer Awakes done");
        BootLog.Info("IStart AnalyticsTracker.StartAnalyticsWhenReady()");
        // Analytics start once the interface exists and before the first connection.
        AnalyticsTracker.StartAnalyticsWhenReady();
        BootLog.Info("IStart onResizeWindow()");
        // First explicit resize pass; Update would not run it, because the size has not changed
        // since Awake.
        onResizeWindow();
        BootLog.SetPhase("connect");

        BootLog.Info("IStart Initial Connection / RestartConnection…");
        SetBootLoading("Connecting...", "S");

        BootLog.Info("IStart RestartConnectionWebSocketSharp()");
        // Starts the connect coroutine. IStart ends here, while the socket coroutine keeps running
        // and restarts itself after every disconnect.
        RestartConnectionWebSocketSharp();
        BootLog.Info("IStart end (connection kicked off)");
    }

    /// <summary>
    /// Even attempt counts use the primary address and odd counts the backup;
    /// ISocketClientWebSocketSharp reduces the counter modulo 2 before calling this.
    /// </summary>
    private string GetServerHostForAttempt()
    {
        if (reconnectTime != 0)
        {
            return CommonSettings.EXTERNAL_ADRESS_2;
        }

        return CommonSettings.EXTERNAL_ADRESS;
    }

    private string GetServerUrl()
    {
        string host = GetServerHostForAttempt();
        string serverUrl = "wss://" + host + ":" + CommonSettings.SOCKET_SERVER_PORT + "/DranonoSocketService";
        Debug.Log("Env is " + CommonSettings.ENV + " - IP server: " + host);
        return serverUrl;
    }

    /// <summary>
    /// Text sent before the loading canvas exists is dropped.
    /// </summary>
    private static void SetLoadingText(string text)
    {
        if (CanvasLoading.Instance != null)
        {
            CanvasLoading.Instance.SetText(text);
        }
    }

    /// <summary>
    /// Appends the step code in parentheses, e.g. "Connecting..." with "S" shows "Connecting...
    /// (S)".
    /// </summary>
    private static void SetBootLoading(string playerText, string code)
    {
        SetLoadingText(playerText + " (" + code + ")");
    }

    public int GetSocketUID()
    {
        return SID;
    }

    /// <summary>
    /// Installed as the global ServicePointManager callback. It accepts a certificate only when the
    /// platform reported no chain, name or availability error.
    /// </summary>
    public bool MyRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        Debug.Log("DebugStep6 ");
        Debug.Log("DebugStep6 MyRemoteCertificateValidationCallback");
        return sslPolicyErrors == SslPolicyErrors.None;
    }

    public string GetLanguageString()
    {
        return ResolveUiLanguageCode();
    }

    public string GetSpokenLanguageString()
    {
        return GameSettings.DetectBestSpokenLanguage(null);
    }

    /// <summary>
    /// The spoken language falls back to the client UI language when the join packet leaves it null
    /// or empty.
    /// </summary>
    private static string ResolveSpokenLanguageFromJoin(STCJoinRoom sData)
    {
        if (!string.IsNullOrEmpty(sData.SpokenLanguage))
        {
            return sData.SpokenLanguage;
        }

        return sData.ClientLanguage;
    }

    public string GetNetworkInterfacesMacAddresses()
    {
        return "";
    }

    /// <summary>
    /// Instant rate from the last frame only: a 0.25 s frame reads as 4 FPS.
    /// </summary>
    public static float GetCurrentFPS()
    {
        return 1f / Time.deltaTime;
    }

    /// <summary>
    /// Low means 5 FPS or less on the last frame, so one long hitch is enough to count.
    /// </summary>
    public static bool HasGameLowFPS()
    {
        if (GetCurrentFPS() <= 5f)
        {
            return true;
        }

        return false;
    }

    public static bool HasGameGoodFPS()
    {
        return !HasGameLowFPS();
    }

    /// <summary>
    /// The average since launch uses scaled time: 3000 frames after 60 s gives 50, and a time scale
    /// other than 1 skews it.
    /// </summary>
    public static float GetAverageFPSSinceGameStart()
    {
        return Time.frameCount / Time.time;
    }

    /// <summary>
    /// Unaffected by Time.timeScale, so it stays meaningful while the game is paused or slowed.
    /// </summary>
    public static float GetCurrentFPSUnscaledDeltaTime()
    {
        return 1f / Time.unscaledDeltaTime;
    }

    /// <summary>
    /// Covers one full connection lifetime: pick a host, connect with a timeout, and pump received
    /// frames until an error or a stop. It then chooses between soft reconnect, scene reload and
    /// retry. It ends by calling RestartConnectionWebSocketSharp, which starts a fresh copy of
    /// itself, so the copies chain one after another.
    /// </summary>
    private IEnumerator ISocketClientWebSocketSharp()
    {
        BootLog.SetPhase("socket");
        BootLog.Checkpoint("ISocketClientWebSocketSharp begin reconnectTime=" + reconnectTime + " system=" + currentSocketSystemUsed);
        isNotAbleToConnect = false;
        // Keeps the counter at 0 or 1 before it picks the host, and the increment below then flips
        // it. Attempts therefore alternate primary, backup, primary, even after a successful
        // session: a drop after connecting to the primary retries on the backup first.
        reconnectTime = reconnectTime % 2;
        bool isPrimary = (reconnectTime == 0);
        // During a soft reconnect the loading text is left alone, because the overlay coroutine
        // owns the screen then.
        if (!IsSoftReconnecting)
        {
            if (isPrimary)
            {
                SetBootLoading("Connecting...", "S");
            }
            else
            {
                SetBootLoading("Connecting to backup...", "B");
            }
        }

        // Sets process-wide .NET networking settings before each attempt: TLS 1.2 and this class's
        // certificate check.
        ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;
        ServicePointManager.Expect100Continue = true;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        BootLog.Checkpoint("ISocket → DisconnectSocket");
        // Any client left from the last attempt is closed before a new one replaces the static
        // field.
        DisconnectSocket();

        string url = GetServerUrl();
        BootLog.Checkpoint("ISocket → new WebSocket host=" + GetServerHostForAttempt() + " urlLen=" + (url != null ? url.Length : 0));
        websocketSharpClient = new WebSocket(new Uri(url));
        BootLog.Checkpoint("ISocket ← WebSocket constructed");
        
        Log.show("Try to connect to " + url, EnumLogLevel.MAIN_FUNCTION);
        // Incremented after the host was chosen, so the log, the URL and isPrimary all refer to
        // the same host.
        reconnectTime++;
        BootLog.Checkpoint("ISocket → Connect timeout=" + SOCKET_CONNECT_TIMEOUT_SECONDS);
        // Waits for the client's own connect coroutine with the 3.5 s timeout; afterwards error is
        // null on success.
        yield return StartCoroutine(websocketSharpClient.Connect(SOCKET_CONNECT_TIMEOUT_SECONDS));
        BootLog.Checkpoint("ISocket ← Connect done error=" + (websocketSharpClient == null ? "null-client" : (websocketSharpClient.error ?? "null")));

        // Only a successful open is recorded here; failures surface as an error string inside the
        // loop below.
        if (websocketSharpClient != null && websocketSharpClient.error == null)
        {
            GameAnalytics.Record("socket_connected");
            if (!IsSoftReconnecting)
            {
                SetBootLoading("Connected...", "S");
            }
            BootLog.Checkpoint("ISocket connected OK — entering recv loop");
        }

        // Receive loop: it drains every queued frame, checks for an error, then yields about one
        // frame. It stops on the first error or when isWaitingForSocketIncoming is cleared.
        while (isWaitingForSocketIncoming)
        {
            if (websocketSharpClient == null)
            {
                isWaitingForSocketIncoming = false;
                break;
            }

            string reply = websocketSharpClient.RecvString();
            while (reply != null)
            {
                handleSocketStringMessage(reply);
                // A handler can call DisconnectSocket and null the static client mid-drain (the
                // kick and outdated-version handlers do), hence the null-conditional; a null
                // result ends the drain.
                reply = websocketSharpClient?.RecvString();
            }

            if (websocketSharpClient != null && websocketSharpClient.error != null)
            {
                // Errors are told apart by their exact message text: a failed open, a lost or
                // closed connection, and everything else.
                if (websocketSharpClient.error == "An exception has occurred while connecting.")
                {
                    Debug.LogWarning("Can't connect to server, server maybe unavailable: " + websocketSharpClient.error);
                    // Marks this attempt as a failed open, which skips the explicit disconnect
                    // below and shortens the retry pause to 0.4 s. No soft reconnect starts here,
                    // so a running one keeps its existing deadline.
                    isNotAbleToConnect = true;
                    GameAnalytics.Record("socket_failed", "reason", "connect");
                    if (isPrimary)
                    {
                        // The status text names the host the next attempt will use, since the
                        // counter has already been flipped.
                        SetBootLoading("Server unreachable... trying backup...", "B");
                    }
                    else
                    {
                        SetBootLoading("Backup unreachable... trying primary...", "S");
                    }
                    break;
                }
                else if (websocketSharpClient.error == "A WebSocket connection isn't established." ||websocketSharpClient.error == "The WebSocket connection has already been closed.")
                {
                    Debug.LogWarning("Not connected to server anymore: " + websocketSharpClient.error);
                    // Also flagged as unable to connect, so DisconnectSocket is skipped below and
                    // the next attempt closes the old client before replacing it; the retry pause
                    // is 0.4 s.
                    isNotAbleToConnect = true;
                    GameAnalytics.Record("socket_disconnected", "reason", "closed");
                    // Eligible sessions keep the world and retry in place; otherwise the #Reload
                    // scene is loaded.
                    if (CanEnterSoftReconnect()) { BeginSoftReconnect("closed"); break; }
                    SceneManager.LoadScene("#Reload");
                    break;
                }
                else
                {
                    Debug.LogError("Error: " + websocketSharpClient.error);
                    GameAnalytics.Record("socket_disconnected", "reason", "error");
                    // Unknown errors follow the same choice but leave isNotAbleToConnect false, so
                    // the socket is closed explicitly below and the retry waits 2 s.
                    if (CanEnterSoftReconnect()) { BeginSoftReconnect("error"); break; }
                    SceneManager.LoadScene("#Reload");
                    break;
                }
            }

            // A near-zero realtime wait, in practice one frame, so frames are polled every frame
            // whatever the time scale.
            yield return new WaitForSecondsRealtime(0.001f);
        }

        // Outside soft reconnect the loading screen comes back. The "Reconnecting" text is only
        // set when a session had ended, not when the open failed.
        if (CanvasLoading.Instance != null && !IsSoftReconnecting)
        {
            CanvasLoading.Instance.Show("");
            if (!isNotAbleToConnect)
            {
                SetBootLoading("Reconnecting...", "R");
            }
        }

        // Also reached when the loop stopped because the flag was cleared; in that case the socket
        // is closed here.
        if (!isNotAbleToConnect)
        {
            Debug.Log("DisconnectSocket(); because isWaitingForSocketIncoming got stopped from the code.");
            DisconnectSocket();
        }
        
        // Keeps retrying with the alternating host unless the outdated-version handler turned
        // retrying off. Example: primary unreachable, a 0.4 s pause, then the backup is tried, and
        // so on.
        if (isAllowedToRetryConnection)
        {
            float retryPauseSeconds = isNotAbleToConnect
                ? SOCKET_RETRY_PAUSE_AFTER_CONNECT_FAIL_SECONDS
                : SOCKET_RETRY_PAUSE_DEFAULT_SECONDS;
            yield return new WaitForSeconds(retryPauseSeconds);
            RestartConnectionWebSocketSharp();
        }
    }

    /// <summary>
    /// Decodes one frame of the form TypeName|||json, raises it through EventManager for generic
    /// listeners, then runs the matching typed handler from the table built below. Handler
    /// exceptions and unknown types are caught and logged so the receive loop continues. A type
    /// name that Type.GetType cannot resolve throws before that try.
    /// </summary>
    private void handleSocketStringMessage(string reply)
    {
        if (reply != null)
        {
            string packetTypeName = "?";
            // The event name is only extracted when "|||" appears after position 0; otherwise "?"
            // is logged.
            int separatorIndex = reply.IndexOf("|||", StringComparison.Ordinal);
            if (separatorIndex > 0)
                packetTypeName = reply.Substring(0, separatorIndex);
            BootLog.Info("SOCKET RECV type=" + packetTypeName + " len=" + reply.Length);
            // Login-info frames log only their type name, keeping their payload, which can carry
            // the JWT, out of the log.
            Log.show("RECV: " + (packetTypeName == "STCSendLoginInfo" ? packetTypeName : reply), EnumLogLevel.DATA_RECEIVED);
            string[] replyExplode = reply.Split(new string[]{"|||"},StringSplitOptions.None);
            
            // The part before the first separator must be a type name Type.GetType can resolve,
            // i.e. in this assembly or with assembly qualification. The second part is parsed with
            // JsonUtility into that type, and anything after a further separator is ignored.
            Type resultType = Type.GetType(replyExplode[0], true);
            System.Object messageObject = JsonUtility.FromJson(replyExplode[1], resultType);
            
            BootLog.Info("SOCKET EmitSTCAuto " + packetTypeName);
            // Generic listeners receive the object before the typed handler below runs.
            EventManager.Instance.EmitSTCAuto(messageObject);
            BootLog.Info("SOCKET EmitSTCAuto ok " + packetTypeName);
            
            // The table is rebuilt for every frame and assigned to typeTests just before the
            // lookup. Each lambda captures this engine and reads its current fields.
            Dictionary<Type, System.Action<object>> typeTests = new Dictionary<Type, System.Action<object>>
            {
                {
                    typeof(STCSendSecurityKey), (object sObj) =>
                    {                            
                        
                        // Compares this client's version with the server minimum. When older, it
                        // stops retries and the receive loop, disconnects and loads #OldVersion.
                        // The remaining lines still run, but SendClass then finds no client and
                        // returns false.
                        STCSendSecurityKey sData = (STCSendSecurityKey)sObj;
                        if (CommonSettings.VERSION < sData.MinimumRequiredClientVersion)
                        {
                            isAllowedToRetryConnection = false;
                            isWaitingForSocketIncoming = false;
                            DisconnectSocket();
    
                            GameAnalytics.Record("client_outdated", "version", CommonSettings.VERSION.ToString("0.0000"));
                            SceneManager.LoadScene("#OldVersion", LoadSceneMode.Single);
                        }
                        // socketKey seeds the counter used by SendClass, and SID identifies the
                        // session.
                        socketKey = sData.InitialKey;
                        SID = sData.SID;

                        // Server time, atmosphere, quests, NPCs, recipes, item settings and
                        // achievement settings are stored here, ahead of the login handling that
                        // reads them.
                        TimeServer.SetTimeServer(sData.TimestampServer);
                        AtmosphereBox.SetGlobalAtmosphere(sData.Atmosphere);
                        QuestsManager.SetQuests(sData.Quests);
                        GameManager.SetNPCS(sData.Npcs);
                        ServerGameSettingsManager.SetServerRecipes(sData.Recipes);
                        ServerGameSettingsManager.SetServerInventoryItemSettings(sData.InventoryItemSettings);
                        ServerGameSettingsManager.SetServerAchievementsSettings(sData.AchievementsSettings);
                        

                        // Replies with client version, UI language, spoken language and operating
                        // system, numbered from the socketKey seeded just above.
                        Engine.Main.SendClass(new CTSSendClientInfo() { 
                            ClientVersion = CommonSettings.VERSION,
                            MacAddressList = GetNetworkInterfacesMacAddresses(),
                            ClientLanguage = GetLanguageString(),
                            SpokenLanguage = GetSpokenLanguageString(),
                            OperatingSystem = SystemInfo.operatingSystem
                        });
                    }
                },
                {
                    typeof(STCSendLoginInfo), (object sObj) =>
                    {
                        // Works in three modes, checked in this order. First, it sends an
                        // automatic JWT login once per connection when a stored token and the
                        // remember flag exist. Second, after a soft resume, it only refreshes HP
                        // and energy. Otherwise it loads the full account, UI and room.
                        string persistentToken = null;
                        bool wasLoggedInWithJWT = false;
                        // A stored empty string means no token, so null and "" are both treated as
                        // absent.
                        persistentToken = PlayerPrefs.GetString(Account.PLAYERPREFS_TOKEN_KEY, null);
                        if (persistentToken == "") {
                            persistentToken = null;
                        }
                        // If we get back from a disconnect, we try to restaure the session automatically
                        wasLoggedInWithJWT = PlayerPrefs.GetInt(Account.PLAYERPREFS_WAS_LOGGED_IN_WITH_JWT_KEY, 0) == 1;
                        // mustNotTryAutoLoginAnymore limits this to one attempt per connection, so
                        // the next login info on the same connection is handled normally instead
                        // of resending the JWT.
                        if (persistentToken != null && wasLoggedInWithJWT && (Engine.mustNotTryAutoLoginAnymore == false)) {
                            // STCSendLoginInfo Sends => CTSLoginFromJWT
                            Engine.Main.jwt = persistentToken;
                            Debug.Log("Auto-login with JWT on reconnect. Token exists and wasLoggedInWithJWT flag is set.");
                            Engine.Main.SendClass(new CTSLoginFromJWT()
                            {
                                Jwt = Engine.Main.jwt
                            });
                            AnalyticsTracker.PendingLoginMethod = "auto_jwt";

                            Engine.mustNotTryAutoLoginAnymore = true;
                            return;
                        }
                        
                        // Checked after the auto-login branch. On a resumed session that branch
                        // has already fired once, so the following login info lands here and only
                        // updates HP and energy, leaving the world and character untouched.
                        if (skipNextLoginInfoBecauseSoftResume)
                        {
                            skipNextLoginInfoBecauseSoftResume = false;
                            STCSendLoginInfo lightInfo = (STCSendLoginInfo)sObj;
                            if (lightInfo?.User != null && account != null)
                            {
                                // Only HP and energy are copied; level, inventory and room stay as
                                // they were.
                                account.HP = lightInfo.User.HP;
                                account.Energy = lightInfo.User.Energy;
                                try
                                {
                                    float maxHp = account.GetPlayerMaxHP();
                                    if (maxHp > 0.01f)
                                    {
                                        // The life bar fraction needs a positive maximum; a
                                        // maximum of 0.01 or less skips the bar update.
                                        CanvasInterface.Instance?.SetLifeBar(account.HP / maxHp);
                                    }
                                    CanvasInterface.Instance?.SetEnergyBar(account.Energy / CommonSettings.DEFAULT_MAX_ENERGY);
                                }
                                catch {}
                            }
                            Debug.Log("Skipped STCSendLoginInfo after soft resume (world kept)");
                            return;
                        }
                        
                        // Still soft reconnecting here means no STCSessionResumed arrived first.
                        // The world is rebuilt from this full login, and the attempt is recorded
                        // as failed.
                        if (Engine.IsSoftReconnecting)
                        {
                            Engine.IsSoftReconnecting = false;
                            if (softReconnectOverlayCoroutine != null)
                            {
                                StopCoroutine(softReconnectOverlayCoroutine);
                                softReconnectOverlayCoroutine = null;
                            }
                            GameAnalytics.Record("soft_reconnect_fail", "reason", "grace_expired_rejoin");
                        }
                        
                        
                        STCSendLoginInfo sData = (STCSendLoginInfo)sObj;
                        SkUser user = sData.User;
                        CombatFavorClient.ResetSession();
                        // A JWT in the packet replaces the stored one and makes persistentToken
                        // non-null, which the remember flag below depends on.
                        if (!string.IsNullOrEmpty(sData.Jwt))
                        {
                            Engine.Main.jwt = sData.Jwt;
                            persistentToken = sData.Jwt;
                            PlayerPrefs.SetString(Account.PLAYERPREFS_TOKEN_KEY, sData.Jwt);
                        }
                        Debug.Log(user.Username);
                        Debug.Log(user.Wardrobe);
                        // Every profile field is overwritten from the packet, replacing values
                        // kept from an earlier login in this session.
                        this.account.playername = user.Username;
                        this.account.gender = user.Gender; 
                        this.account.money = user.Money; 
                        
                        // Techtron is always reset to 0 on login rather than read from the user
                        // record.
                        this.account.techtron = 0;
                        
                        this.account.role = user.Role; 
                        this.account.ColorEventTeam = user.TeamColor; 
                        this.account.XP = user.XP; 
                        this.account.HP = user.HP; 
                        this.account.Energy = user.Energy; 
                        this.account.IsPVPMode = user.IsPVPMode; 
                        this.account.PremiumType = user.PremiumType; 
                        this.account.CountryCode = user.CountryCode; 
                        this.account.SkinConfig = user.SkinConfig; 
                        this.account.Wardrobe = user.Wardrobe; 
                        // Wardrobe lists are ensured before the skin config is checked against
                        // them, and cloth bonuses are recomputed afterwards.
                        this.account.Wardrobe?.EnsureLists();
                        ClothAffixRuntime.SanitizeSkinConfigAgainstWardrobe(this.account.SkinConfig, this.account.Wardrobe);
                        PlayerProgressionManager.EnsureExists();
                        PlayerProgressionManager.Instance?.NotifyClothBonusesChanged();
                        this.account.StacksInventory = sData.Inventory;
                        this.account.ItemsInventory = sData.ItemsInventory;
                        // Owned pets are only replaced when the packet carries a list; a null list
                        // keeps the previous ones.
                        if (sData.OwnedPets != null)
                        {
                            this.account.OwnedPets = sData.OwnedPets;
                            // The owned pets manager is created on demand and receives the pets as
                            // an array.
                            EnsureOwnedPetsManager().ApplySync(sData.OwnedPets.ToArray());
                        }

                        
                        // Quest tracking is reset before the new progress is applied.
                        QuestsManager.ResetProgressTracking();
                        this.account.SetQuestsProgress(sData.QuestsProgress);
                        // Level and the XP bounds of the current level come from the user record.
                        account.Level = user.Level; 
                        account.NextLevelXP = user.NextLevelXP; 
                        account.PreviousLevelXP = user.PreviousLevelXP;
                        Debug.Log(sObj);
                        Debug.Log("Username got:" + account.playername);
                        // A non-guest login with a token turns the remember flag on, enabling
                        // auto-login and soft reconnect after later drops. Guest and token-less
                        // logins turn it off.
                        if (account.role != EnumUserRole.GUEST && persistentToken != null) {
                            // Login successful with JWT token (automatic or manual). Set flag to enable auto-login on next reconnect.
                            PlayerPrefs.SetInt(Account.PLAYERPREFS_WAS_LOGGED_IN_WITH_JWT_KEY, 1);
                            Debug.Log("JWT login successful. Setting wasLoggedInWithJWT flag. Role: " + account.role);

                            // Stored only when nothing is remembered yet, so an existing
                            // remembered name is kept.
                            if (Account.GetRememberedLastLogin() == null && !string.IsNullOrEmpty(account.playername))
                            {
                                Account.RememberLastLogin(account.playername);
                            }
                        }
                        else {
                            // Guest mode, no token, or login failed. Clear the flag to prevent unwanted auto-login.
                            PlayerPrefs.SetInt(Account.PLAYERPREFS_WAS_LOGGED_IN_WITH_JWT_KEY, 0);
                            Debug.Log("Guest login or no token. Clearing wasLoggedInWithJWT flag. Role: " + account.role);
                        }
                        
                        // The loading screen shows the player name while the room loads; IGoToRoom
                        // hides it.
                        CanvasLoading.Instance.Show(account.playername);

                        // The XP labels get the total with 0 added, so no gain is shown.
                        CanvasInterface.Instance.AddXPAndRefreshLabels(account.XP, 0);
                        CanvasInterface.Instance.SetTechtron(account.techtron);
                        CanvasInterface.Instance.SetModeRole(account.role);
                        CanvasInterface.Instance.AddCanalMessage(string.Format(Translate.Get("Welcome to you <b>{0}</b> !"), account.playername),  EnumCanalMessageType.INFO_GAME);
                        CanvasInterface.Instance.RefreshInventory();
                        CanvasInterface.Instance.RefreshGameEventInfoContainer(sData.NextGameEventSettings);
                        
                        // Create PlayerProgressionManager before updating ActionBar
                        PlayerProgressionManager.EnsureExists();
                        // The progression, combat target and action bar singletons are ensured
                        // before the bar is shown and skills are requested.
                        CombatTargetManager.EnsureExists();
                        PanelActionBar.EnsureExists();
                        PanelActionBar.Instance?.ShowBar();
                        // Asks the server for skills; the STCSyncSkills handler fills the
                        // progression manager and refreshes the panels.
                        Engine.Main.SendClass(new CTSSyncSkills());

                        Debug.Log("room got:" + user.LastRoom);
                        // Restarts HP and energy regeneration, replacing any loops from a previous
                        // login.
                        StartTimers();
                        // Moves into the last saved room and position. IGoToRoom clears the old
                        // view, loads the map and sends CTSJoinRoom.
                        GoToRoom(user.LastRoom, user.LastX, user.LastY);
                        CanvasInterface.Instance.Refresh();

                        PanelActionBar.EnsureExists();
                        PanelActionBar.Instance?.ShowBar();

                        // Guests get the login panel on boot, with the guest prompt reset and the
                        // guest chrome shown.
                        bool isGuestSession = account != null && account.hasRole(EnumUserRole.GUEST);
                        if (isGuestSession)
                        {
                            PanelLogin boot = CanvasInterface.Instance != null ? CanvasInterface.Instance.panelLogin : null;
                            if (boot != null)
                            {
                                GuestGate.ResetWallLoginPromptForGuestSession();
                                GuestGate.EnsureGuestChromeVisible();
                                boot.Show();
                                GameAnalytics.Record("login_prompt_boot");
                            }
                        }

                        AudioManager.Instance.PlayAmbience(null);
                        // The last argument marks a fresh player, one with fewer than 10 XP.
                        AnalyticsTracker.NotifyLoginSuccess(null, isGuestSession, account != null && account.XP < 10);
                        InventoryWeightUx.RemindOnLogin();
                        PlayerPushNotifications.OnLoggedIn();
                    }
                },     
          
                {
                    typeof(STCSendRoomMessage), (object sObj) =>
                    {
                        
                        STCSendRoomMessage sData =
                            (STCSendRoomMessage) sObj;
                        // Chat from players not present in the room is dropped. A shown message
                        // also clears the typing indicator, wakes the speaker and shows a speech
                        // bubble.
                        CharacterContainer character = CharacterContainer.Find(sData.Username);
                        if (character)
                        {
                            CanvasInterface.Instance.AddCanalMessage("<color=" + character.GetColorUsername() + "><b>" + sData.Username + "</b></color>: " + sData.Message, EnumCanalMessageType.ROOM);
                                
                            character.SetIsWriting(false);
                            character.FallAsleep(false, true);
                            character.Say(sData.Message);
                        }
                    
                    }
                    
                },
                {
                    typeof(STCSendPlayerSmiley), (object sObj) =>
                    {
                    
                        STCSendPlayerSmiley sData =
                            (STCSendPlayerSmiley) sObj;
                        // Same wake-up and typing reset as chat, then shows the smiley by index.
                        CharacterContainer character = CharacterContainer.Find(sData.From);
                        if (character)
                        {
                            character.SetIsWriting(false);
                            character.FallAsleep(false, true);
                            character.ShowSmiley(sData.IndexSmiley);
                        }
                    
                    }
                    
                },
                {
                    typeof(STCSendPrivateMessage), (object sObj) =>
                    {
                        
                        STCSendPrivateMessage sData =
                            (STCSendPrivateMessage) sObj;
                        CharacterContainer character = CharacterContainer.Find(sData.From);
                        // Shown even when the sender is not in this room.
                        CanvasInterface.Instance.AddCanalMessage("From <b>" + sData.From + "</b>: " + sData.Message,  EnumCanalMessageType.PRIVATE_MESSAGE);
                    
                    }
                    
                },
                {
                    typeof(STCSendWorldPlayersCounter), (object sObj) =>
                    {
                        STCSendWorldPlayersCounter sData =
                            (STCSendWorldPlayersCounter) sObj;
                        
                        // Stored for the world map, which is refreshed when open.
                        mapPlayersCounters = sData.MapPlayersCounter.ToList(); 
                        Debug.Log("DebugStep5555 ");
                        Debug.Log(sData.MapPlayersCounter);
                        Debug.Log(mapPlayersCounters);
                        
                        CanvasInterface.Instance.SetGameCounterTotalOnlinePlayers(sData.GameTotalPlayers);
                        if (PanelWorldMap.Instance){
                            PanelWorldMap.Instance.Refresh();
                        }
                    }
                },
                {
                    typeof(STCApplyEffect), (object sObj) =>
                    {
                        STCApplyEffect sData = (STCApplyEffect) sObj;
                        
                        // Effects apply to any character. Only for this player is the account's
                        // list kept, and IGoToRoom replays it on the new character after a map
                        // change. SET_RESET empties the list; other effects append.
                        CharacterContainer character = CharacterContainer.Find(sData.To);
                        character.ApplyEffect(sData.characterEffect);
                        
                        if (character.IsMine())
                        {
                            if (sData.characterEffect.EffectType == ApplyEffectType.SET_RESET)
                            {
                                account.Effects = new List<STCApplyEffect>();   
                            } else {
                                account.Effects.Add(sData); 
                            }
                        }
                        
                    }
                },
                {
                    typeof(STCSendNextSpecialGameEventSettings), (object sObj) =>
                    {
                        STCSendNextSpecialGameEventSettings sData =
                            (STCSendNextSpecialGameEventSettings) sObj;
                        
                        CanvasInterface.Instance.RefreshGameEventInfoContainer(sData.NextGameEventSettings);
                    }
                },
                {
                    typeof(STCRoomServerPrefabCreate), (object sObj) =>
                    {
                        STCRoomServerPrefabCreate sData =
                            (STCRoomServerPrefabCreate) sObj;

                        // Uses CreateServerPrefab, shared with the room snapshot handler.
                        CreateServerPrefab(sData);
                    }
                }, 
                { typeof(STCRoomServerPrefabDestroy), (object sObj) =>
                    {
                        STCRoomServerPrefabDestroy sData =
                            (STCRoomServerPrefabDestroy)sObj;

                        // Scans every RoomServerPrefab and destroys each one whose GOSID matches.
                        // Before destroying, gains are credited (AddPlayerGainFrontendOnly only
                        // credits this player's) and shown flying from the prefab to the
                        // collector.
                        RoomServerPrefab[] roomServerPrefabFound = GameObject.FindObjectsByType<RoomServerPrefab>();
                        foreach (RoomServerPrefab roomServerPrefab in roomServerPrefabFound)
                        {
                            if (roomServerPrefab.GetGOSID() == sData.GOSID)
                            {
                                if (sData.Gains != null && sData.Gains.Length != 0)
                                {
                                   
                                    AddPlayerGainFrontendOnly(sData.Gains, sData.playername);
                                    DisplayUIGainsFrontendOnly(roomServerPrefab.gameObject.transform, sData.Gains, CharacterContainer.Find(sData.playername).gameObject.transform, sData.playername);
                                }
                                GameObject.Destroy(roomServerPrefab.gameObject);
                            }
                        }
                    }
                }, 
                { typeof(STCDecors_PlantSeedOnInteractiveDecor), (object sObj) => {
                        AudioManager.Instance.PlaySfx(EnumSfx.CHARACTER_PLANT_SEED);
                        STCDecors_PlantSeedOnInteractiveDecor sData =
                            (STCDecors_PlantSeedOnInteractiveDecor)sObj;

                        // The plot is found by its IDSID. Visuals update for anyone, while seed
                        // removal, the session plant memory and the ready notification only happen
                        // when this player planted.
                        GameObject matched = InteractiveDecorSID.Find(sData.IDSID)?.gameObject;
                        PlayerPlant interactiveDecor = matched?.GetComponentInChildren<PlayerPlant>();
                        if (interactiveDecor != null) {
                            PlantSeedVfx.PlayFromPacket(sData, interactiveDecor);
                        interactiveDecor.Setup(sData.RessourceSpriteId, sData.PlantedAt, sData.Username,
                            sData.FertilizerAppliedSpriteId, sData.FertilizedAt,
                            sData.PadlockSpriteId, sData.PadlockLockedAt);
                        }
                        if (sData.Username == Engine.GetAccount().playername) {
                            this.account.RemoveInventoryItemFrontendOnly(sData.RessourceSpriteId, 1);
                            PlantsManager.RememberLocalPlantThisSession(this.account.roomName);
                            if (interactiveDecor != null)
                            {
                                int growSeconds = interactiveDecor.GetRemainingSeconds();
                                if (growSeconds > 0)
                                {
                                    // The notification is set for now plus the plot's remaining
                                    // grow time; 0 or less schedules nothing.
                                    PlayerPushNotifications.OnLocalPlantConfirmed(
                                        interactiveDecor.GetPlotIdsid(),
                                        DateTime.UtcNow.AddSeconds(growSeconds));
                                }
                            }
                        }
                    }
                },
                { typeof(STCDecors_FertilizePlant), (object sObj) => {
                        STCDecors_FertilizePlant sData = (STCDecors_FertilizePlant)sObj;

                        GameObject matched = InteractiveDecorSID.Find(sData.IDSID)?.gameObject;
                        PlayerPlant plot = matched?.GetComponentInChildren<PlayerPlant>();
                        if (plot != null) {
                            PlantFertilizerVfx.PlayFromPacket(sData, plot);
                            plot.ApplyFertilizerFromServer(sData.FertilizedAt, sData.fertilizerSpriteId);
                        }

                        // Only this player's fertilizing spends the item, posts the speed message,
                        // invalidates the quest GPS cache and reschedules the ready notification
                        // with the new remaining time.
                        if (sData.Username == GetAccount()?.playername) {
                            this.account.RemoveInventoryItemFrontendOnly(
                                (EnumRessourcesSpriteId)sData.fertilizerSpriteId, 1);
                            // The packet's multiplier is used when positive; otherwise the catalog
                            // value for the fertilizer sprite applies.
                            string multLabel = PlantFertilizerCatalog.FormatMultiplierLabel(
                                sData.growthSpeedMultiplier > 0f
                                    ? sData.growthSpeedMultiplier
                                    : PlantFertilizerCatalog.GetGrowthSpeedMultiplier(sData.fertilizerSpriteId));
                            CanvasInterface.Instance?.AddCanalMessage(
                                "Growth speed " + multLabel + "!",
                                EnumCanalMessageType.SYSTEM);
                            QuestUiGpsTargetResolver.InvalidateCache();
                            if (plot != null)
                            {
                                int fertSeconds = plot.GetRemainingSeconds();
                                if (fertSeconds > 0)
                                {
                                    PlayerPushNotifications.OnLocalPlantFertilized(
                                        plot.GetPlotIdsid(),
                                        DateTime.UtcNow.AddSeconds(fertSeconds));
                                }
                            }
                        }
                        }
                },
                { typeof(STCDecors_LockPlant), (object sObj) => {
                        STCDecors_LockPlant sData = (STCDecors_LockPlant)sObj;

                        GameObject matched = InteractiveDecorSID.Find(sData.IDSID)?.gameObject;
                        PlayerPlant plot = matched?.GetComponentInChildren<PlayerPlant>();
                        if (plot != null)
                        {
                            // The padlock effect flies from the locker when present, else from the
                            // plot itself, to the dirt sprite or to the plot.
                            PlantFertilizerVfx.Play(
                                CharacterContainer.Find(sData.Username)?.transform ?? plot.transform,
                                plot.goSpriteDirt != null ? plot.goSpriteDirt.transform : plot.transform,
                                sData.padlockSpriteId
                            );
                            plot.ApplyPadlockFromServer(
                                sData.Username,
                                sData.padlockSpriteId,
                                sData.LockedAt
                            );
                        }

                        // Only this player's lock spends the padlock, posts the duration message
                        // and schedules the lock notification.
                        if (sData.Username == GetAccount()?.playername) {
                            this.account.RemoveInventoryItemFrontendOnly(
                                (EnumRessourcesSpriteId)sData.padlockSpriteId, 1);
                            // The duration comes from the packet when positive, otherwise from the
                            // padlock catalog.
                            string durationLabel = CommonSettings.FormatTimeRemaining(
                                sData.protectionSeconds > 0
                                    ? sData.protectionSeconds
                                    : PlantPadlockCatalog.GetProtectionDurationSeconds(sData.padlockSpriteId));
                            CanvasInterface.Instance?.AddCanalMessage(
                                "Plant locked for " + durationLabel + " - only you can harvest until then.",
                                EnumCanalMessageType.SYSTEM);
                            QuestUiGpsTargetResolver.InvalidateCache();
                            // Lock time defaults to now and is replaced by the server timestamp
                            // when it parses; a parse failure keeps now.
                            DateTime lockedAt = DateTime.UtcNow;
                            if (!string.IsNullOrEmpty(sData.LockedAt))
                            {
                                try
                                {
                                    lockedAt = CommonUtility.ConvertStringDateTimeDBToDateTime(sData.LockedAt);
                                }
                                catch {}
                            }
                            PlayerPushNotifications.OnLocalLockConfirmed(
                                sData.IDSID,
                                sData.padlockSpriteId,
                                lockedAt);
                        }
                        }
                },
                { typeof(STCDecors_HarvestInteractiveDecor), (object sObj) => {
                        // Stops the chopping loop sound first. The plot is reset and its
                        // notification cleared, and rewards are credited only to this player but
                        // shown to everyone.
                        AudioManager.Instance.StopPlantHarvestChannelSfx();
                        STCDecors_HarvestInteractiveDecor sData =
                                (STCDecors_HarvestInteractiveDecor)sObj;

                        GameObject interactiveDecor =
                            InteractiveDecorSID.Find(sData.IDSID)?.gameObject;
                        interactiveDecor.GetComponentInChildren<PlayerPlant>().HarvestOrResetFrontendOnly();
                        PlayerPushNotifications.OnPlotCleared(sData.IDSID);

                        if (sData.Rewards != null && sData.Rewards.Length != 0)
                        {
                            if (sData.Playername == GetAccount().playername)
                            {
                                AddPlayerGainFrontendOnly(sData.Rewards, sData.Playername);
                            }

                            DisplayUIGainsFrontendOnly(interactiveDecor.transform, sData.Rewards,
                                CharacterContainer.Find(sData.Playername).gameObject.transform, sData.Playername);
                        }
                    }
                },

                { typeof(STCDecors_StartChopPlant), (object sObj) => {
                        // Plays the channel sound for wood or other harvests and shows who is
                        // chopping with which tool; unknown plots are ignored.
                        STCDecors_StartChopPlant sData = (STCDecors_StartChopPlant)sObj;
                        GameObject interactiveDecor =
                            InteractiveDecorSID.Find(sData.IDSID)?.gameObject;
                        PlayerPlant plant = interactiveDecor != null
                            ? interactiveDecor.GetComponentInChildren<PlayerPlant>()
                            : null;
                        if (plant != null)
                        {
                            AudioManager.Instance.PlayPlantHarvestChannelSfx(plant.IsWoodHarvest());
                            plant.SetChoppingFromServer(sData.username, sData.toolSpriteId);
                        }
                    }
                },

                { typeof(STCDecors_CancelChopPlant), (object sObj) => {
                        STCDecors_CancelChopPlant sData = (STCDecors_CancelChopPlant)sObj;
                        // The channel sound stops even when the plot is not found.
                        AudioManager.Instance.StopPlantHarvestChannelSfx();
                        GameObject interactiveDecor =
                            InteractiveDecorSID.Find(sData.IDSID)?.gameObject;
                        PlayerPlant plant = interactiveDecor != null
                            ? interactiveDecor.GetComponentInChildren<PlayerPlant>()
                            : null;
                        if (plant != null)
                        {
                            plant.ClearChopping();
                        }
                    }
                },

                { typeof(STCSendSystemMessage), (object sObj) =>
                    {
                        STCSendSystemMessage sData =
                            (STCSendSystemMessage)sObj;

                        // A null message is shown as an empty line.
                        CanvasInterface.Instance.AddCanalMessage(sData.Message != null ? sData.Message : "",
                            EnumCanalMessageType.SYSTEM);
                    }
                },
                {
                    typeof(STCSendStaffMessage), (object sObj) =>
                    {
                        
                        STCSendStaffMessage sData =
                            (STCSendStaffMessage) sObj;
                        CanvasInterface.Instance.AddCanalMessage("[Staff] <b>" + sData.From + "</b>: " + sData.Message,
                            EnumCanalMessageType.STAFF);
                    }
                    
                },
                { typeof(STCSendGlobalMessage), (object sObj) =>
                    {
                        
                        STCSendGlobalMessage sData =
                            (STCSendGlobalMessage) sObj;
                        CanvasInterface.Instance
                            .AddCanalMessage(
                                "[Global] <b>" + sData.From + ": " + sData.Message + "</b>",
                                EnumCanalMessageType.GLOBAL);
                    }
                    
                },
                {
                    typeof(STCSendCanalMessage), (object sObj) =>
                    {
                        
                        STCSendCanalMessage sData =
                            (STCSendCanalMessage) sObj;
                        CanvasInterface.Instance
                            .AddCanalMessage(
                                "[Outside] <b>" + sData.Playername + ": " + sData.Message + "</b>",
                                EnumCanalMessageType.ROOM_FAR_AWAY);
                    }
                    
                },
                { typeof(STCSetPosture), (object sObj) =>
                    {
                        // Each posture sets both flags: "sleep" puts the character to sleep and
                        // unsits it, "sit" wakes and sits it, and anything else wakes it and
                        // unsits it.
                        STCSetPosture sData = (STCSetPosture) sObj;
                        try
                        {
                            CharacterContainer character = CharacterContainer.Find(sData.Playername);

                            if (character == null)
                            {
                                return;
                            }

                            if (sData.PostureId == "sleep")
                            {
                                character.FallAsleep(true, false);
                            }
                            else
                            {
                                character.FallAsleep(false, false);
                            }

                            if (sData.PostureId == "sit")
                            {
                                character.SetIsSit(true);
                            }
                            else
                            {
                                character.SetIsSit(false);
                            }

                        }
                        catch (Exception ex)
                        {
                            Debug.LogWarning("Try to set destination posture on character doesnt exist. maybe character didn't appear yet?");
                        }
                    }
                } ,
                {
                    typeof(STCSpokenLanguage), (object sObj) => {
                        STCSpokenLanguage data = (STCSpokenLanguage)sObj;
                        CharacterContainer character = CharacterContainer.Find(data.Username);
                        if (character != null)
                        {
                            character.SetSpokenLanguage(data.SpokenLanguage);
                        }
                    }
                },
                {
                    typeof(STCJoinRoom), (object sObj) =>
                    {
                        
                        // Only joins for this room are applied, and a null or empty room name
                        // counts as this room.
                        STCJoinRoom sData =
                            (STCJoinRoom) sObj;
                        // Only add new player if not me
                        if ((sData.RoomName == null) || (sData.RoomName == "") || sData.RoomName == account.roomName)
                        {
                            // Existing containers and pet visuals for the same username are
                            // removed first, so a repeated join replaces the character instead of
                            // duplicating it.
                            OwnedPetsManager.Instance?.ClearPlayerTeamVisuals(sData.Username);
                            CharacterContainer.DestroyAllForUsername(sData.Username);
                                
                            AudioManager.Instance.PlaySfx(EnumSfx.ENTER_ROOM);
                            // A fresh container is spawned at the reported position with zero
                            // velocity and is given that same position as its next destination.
                            var characterContainer =
                                UnityEngine.Object.Instantiate(RessourcesManager.Main
                                    .CharacterContainerPrefab).GetComponent<CharacterContainer>();
                            characterContainer.Setup(false, false, sData.Money, sData.Gender, sData.Role,
                                sData.Level, sData.Username, sData.SkinConfig, new Vector2(sData.X, sData.Y),
                                Vector3.zero,
                                sData.IsRight, sData.PremiumType, ResolveSpokenLanguageFromJoin(sData), sData.CountryCode);
                            characterContainer.SetNextDestination(sData.X, sData.Y);
                            characterContainer.SetEffects(sData.Effects);
                            characterContainer.SetTeamColor(sData.ColorEventTeam);

                            // Either the posture id or the explicit flag can mark sleep or sit;
                            // sit is only ever turned on here.
                            if ((sData.PostureId == "sleep") || (sData.IsSleeping))
                            {
                                characterContainer.FallAsleep(true, true);
                            }
                            else
                            {
                                characterContainer.FallAsleep(false, true);
                            }

                            if (sData.PostureId == "sit" || sData.IsSitting)
                                characterContainer.SetIsSit(true);
                        
                        }

                        // The players list refreshes for joins from any room.
                        PanelPlayersList.Instance?.Refresh();
                    }
                    
                },
                {
                    typeof(STCSendInfoRoom), (object sObj) =>
                    {
                        
                        STCSendInfoRoom
                            sData =
                                (STCSendInfoRoom)sObj;

                        // Room snapshot after joining: wild pets, server prefabs, public chest
                        // state, plant plots, sticky decorations and resource respawns. All of it
                        // is dropped if the snapshot names another room, and wild pets carry their
                        // own room name and are filtered again.
                        if ((sData.RoomName == null) || (sData.RoomName == "") || sData.RoomName == account.roomName)
                        {
                            foreach (STCSendInfoRoom_WildPets wildPet in sData.Pets)
                            {
                                if ((wildPet.RoomName == null) || (wildPet.RoomName == "") || wildPet.RoomName == account.roomName)
                                {
                                    PetContainer.Instantiate(wildPet, false);
                                }
                            }

                            // Server prefabs are created in order, each gift picking its spawn
                            // point from its RandIndex.
                            foreach (STCRoomServerPrefabCreate sDataServerPrefab in sData.ServerPrefabs)
                            {
                                CreateServerPrefab(sDataServerPrefab);
                            }
                            
                            // The public chest is polled for up to 5 s by IESetChestAvailable, so
                            // it can still be found if it spawns a little later.
                            SetChestAvailable("public", sData.isPublicChestAvailable);

                            // Plant plots are handed to PlantsManager as a whole list.
                            PlantsManager.SetInteractiveDecorsInRoom(sData.InteractiveDecors);
                            if (sData.StickyDecorations != null)
                            {
                                foreach (STCSendInfoRoom_StickyDecoration stickyDecorationData in sData
                                             .StickyDecorations)
                                {
                                    // Each sticky decoration keeps its server id, creator,
                                    // rotation and parsed creation date.
                                    StickyDecorationPrefab.CreateStickyDecoration(stickyDecorationData.idsid,
                                        stickyDecorationData.spriteId, stickyDecorationData.x,
                                        stickyDecorationData.y, stickyDecorationData.createdBy,
                                        stickyDecorationData.rotation,
                                        CommonUtility.ConvertStringDateTimeDBToDateTime(
                                            stickyDecorationData.createdAt));
                                }
                            }

                            // For each resource whose prefab id exists in this map, the next
                            // respawn time is applied. An ongoing harvest is shown with the
                            // resource's own tool sprite; otherwise stale harvest effects are
                            // cleared.
                            foreach (STCSendInfoRoom_ResourceRespawn resourceRespawnData in sData
                                         .ResourceRespawns)
                            {
                                Debug.Log("DebugStep10000 ");
                                Debug.Log(resourceRespawnData.predictablePrefabId);
                                Debug.Log(resourceRespawnData.nextRespawnServerTimestamp);
                                InteractiveNaturalResource naturalResource =
                                    InteractiveNaturalResource.FindByPredictablePrefabId(
                                        resourceRespawnData.predictablePrefabId);
                                Debug.Log("DebugStep10001 ");
                                Debug.Log(naturalResource);
                                if (naturalResource != null)
                                {
                                    Debug.Log("DebugStep10003 ");
                                    Debug.Log("DebugStep10003.5 - About to convert timestamp: " + resourceRespawnData.nextRespawnServerTimestamp);
                                    var convertedTime = TimeServer.FromUnixTimeSeconds(resourceRespawnData.nextRespawnServerTimestamp);
                                    Debug.Log("DebugStep10003.6 - Converted timestamp: " + convertedTime.ToString());
                                    Debug.Log("DebugStep10003.7 - About to call SetServerNextRespawnTime");
                                    naturalResource.SetServerNextRespawnTime(convertedTime);
                                    Debug.Log("DebugStep10005 ");
                                    if (resourceRespawnData.isHarvesting && !string.IsNullOrEmpty(resourceRespawnData.harvestedByUsername)) {
                                        int toolSpriteId = naturalResource.getSpriteIdUsedTool();
                                        
                                        // Apply harvesting effects immediately with correct auto showAnimation
                                        naturalResource.SetHarvestingFromServer(resourceRespawnData.harvestedByUsername, toolSpriteId);
                                    } else {
                                        // Resource is not being harvested, ensure no stale effects remain
                                        naturalResource.ClearHarvesting();
                                    }
                                }

                                Debug.Log("DebugStep10006 ");
                            }
                                
                        } 
                    }
                },
                {
                    typeof(STCLeaveRoom), (object sObj) =>
                    {
                    
                        STCLeaveRoom sData =
                            (STCLeaveRoom) sObj;

                        // Removal runs as a coroutine that waits until the character is destroyed
                        // before refreshing the list.
                        StartCoroutine(IERemoveCharacterFromRoom(sData.Username));
                    }
                },
                { typeof(STCSendSkinConfigUpdate), (object sObj) =>
                    {
                        
                        STCSendSkinConfigUpdate sData =
                            (STCSendSkinConfigUpdate) sObj;
                        CharacterContainer.Find(sData.Playername).UpdateSkinConfig(sData.SkinConfig);
                    } 
                },
                {
                    typeof(STCLoginFail), (object sObj) =>
                    {
                        
                        STCLoginFail sData =
                            (STCLoginFail) sObj;

                        // Clears the stored token, the remember flag and the session JWT, so no
                        // further automatic login uses them. During a soft reconnect this ends in
                        // a full reload; otherwise the login panel shows the reason.
                        CanvasInterface.Instance.AddCanalMessage("Login fail, please try again! " + sData.Message,
                            EnumCanalMessageType.ERROR);

                        PlayerPrefs.SetString(Account.PLAYERPREFS_TOKEN_KEY, "");
                        PlayerPrefs.SetInt(Account.PLAYERPREFS_WAS_LOGGED_IN_WITH_JWT_KEY, 0);
                        Engine.Main.jwt = null;

                        if (Engine.IsSoftReconnecting)
                        {
                            FailSoftReconnect("login_fail");
                            return;
                        }

                        if (CanvasInterface.Instance != null && CanvasInterface.Instance.panelLogin != null)
                        {
                            CanvasInterface.Instance.panelLogin.ShowLoginFail(sData.Message);
                        }
                    }
                } ,
                {
                    typeof(STCSessionResumed), (object sObj) =>
                    {
                        // Only acts during a soft reconnect. It refreshes HP and energy, marks the
                        // next STCSendLoginInfo to be skipped and ends the overlay.
                        STCSessionResumed sData = (STCSessionResumed)sObj;
                        if (!Engine.IsSoftReconnecting)
                        {
                            Debug.Log("STCSessionResumed received while not soft-reconnecting — ignore");
                            return;
                        }

                        if (account != null)
                        {
                            account.HP = sData.HP;
                            account.Energy = sData.Energy;
                            try
                            {
                                if (CanvasInterface.Instance != null)
                                {
                                    float maxHp = account.GetPlayerMaxHP();
                                    if (maxHp > 0.01f)
                                    {
                                        CanvasInterface.Instance.SetLifeBar(account.HP / maxHp);
                                    }
                                    CanvasInterface.Instance.SetEnergyBar(account.Energy / CommonSettings.DEFAULT_MAX_ENERGY);
                                }
                            }
                            catch {}
                        }

                        // Both branches end the soft reconnect the same way; only the other-room
                        // case also moves the player to the server-given room and position.
                        if (sData.SameRoom)
                        {
                            skipNextLoginInfoBecauseSoftResume = true;
                            EndSoftReconnectSuccess();
                            PlayerPushNotifications.OnLoggedIn();
                        }
                        else
                        {
                            skipNextLoginInfoBecauseSoftResume = true;
                            EndSoftReconnectSuccess();
                            PlayerPushNotifications.OnLoggedIn();
                            if (!string.IsNullOrEmpty(sData.Room))
                            {
                                GoToRoom(sData.Room, sData.X, sData.Y);
                            }
                        }
                    }
                },
                {
                    typeof(STCChangeAtmosphere), (object sObj) =>
                    {
                        
                        STCChangeAtmosphere sData =
                            (STCChangeAtmosphere) sObj;
                        // Only admins see the weather message, but the atmosphere is applied for
                        // everyone. An empty From uses the translated generic text.
                        if (GetAccount().role == EnumUserRole.ADMIN) {
                            if (sData.From != "") {
                                CanvasInterface.Instance.AddCanalMessage(sData.From + " modified weather to " + sData.AtmosphereMode.ToString() + " !", EnumCanalMessageType.INFO_GAME);
                            }  else {
                                CanvasInterface.Instance.AddCanalMessage(
                                    string.Format(Translate.Get("Weather change to {0} !"),
                                        sData.AtmosphereMode), EnumCanalMessageType.INFO_GAME);
                            }
                        }

                        AtmosphereBox.Main.SetAtmosphere((int) sData.AtmosphereMode);
                    }
                    
                },
                {
                    typeof(STCUpdatePosition), (object sObj) =>
                    {
                    
                        STCUpdatePosition sData =
                            (STCUpdatePosition) sObj;
                        try
                        {
                            // Movement for characters not yet spawned or already removed throws
                            // inside the try and is only logged.
                            CharacterContainer character = CharacterContainer.Find(sData.Username);
                            character.SetNextDestination(sData.X, sData.Y, sData.Speed, sData.vSpeed);
                            character.SetAnimatorParams(sData.Ground, sData.Speed, sData.vSpeed, false,  false, false );
                            character.UpdateSide(sData.isRight);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogWarning("Try to set destination position on character doesnt exist. maybe character didn't appear yet? Or you changed room too quickly?");
                        }
                    }
                },
                {
                    typeof(STCSendSequencePositions), (object sObj) =>
                    {
                        
                        STCSendSequencePositions sData =
                            (STCSendSequencePositions) sObj;
                        try {
                            // Plays a whole recorded path; the same missing-character rule
                            // applies.
                            CharacterContainer character = CharacterContainer.Find(sData.Username);
                            character.SetSequencePositionsToPlay(sData.Sequence);
                        } catch (Exception ex) {
                            Debug.LogWarning("Try to set destination position on character doesnt exist. maybe character didn't appear yet? Or you changed room too quickly?");
                        }
                        
                        
                    }
                },
                {
                    typeof(STCWritingRoomMessage), (object sObj) =>
                    {
                        
                        STCWritingRoomMessage sData =
                            (STCWritingRoomMessage) sObj;
                        
                        try {
                            CharacterContainer character = CharacterContainer.Find(sData.From);
                            character.SetIsWriting(sData.IsWriting);
                        } catch (Exception ex)
                        {
                            Debug.LogWarning("Try to set IsWriting on character doesnt exist. maybe character didn't appear yet? Or you changed room too quickly?");
                        }
                        
                    }
                }, 
                {
                    typeof(STCTeleportMapCommand), (object sObj) =>
                    {
                    
                        STCTeleportMapCommand sData =
                            (STCTeleportMapCommand) sObj;
                        CanvasInterface.Instance.AddCanalMessage("You have been teleported you to " + sData.Map + " !", EnumCanalMessageType.INFO_GAME);
                        // A map teleport also ends the jail state before moving to the given map
                        // and position.
                        CanvasInterface.Instance.panelSpecialMapInfo.StopJail();
                        GoToRoom(sData.Map, sData.X, sData.Y);
                    }
                    
                },
                {
                    typeof(STCTeleportP2PCommand), (object sObj) =>
                    {
                    
                        STCTeleportP2PCommand sData =
                            (STCTeleportP2PCommand) sObj;
                        CanvasInterface.Instance.AddCanalMessage(sData.UsernameStaff + " teleported you to " + sData.UsernameTo + " !", EnumCanalMessageType.INFO_GAME);
                        // Staff teleports to another player simply move to the given map and
                        // position.
                        GoToRoom(sData.Map, sData.X, sData.Y);
                    }
                    
                },
                {
                    typeof(STCKickCommand), (object sObj) =>
                    {
                    
                        STCKickCommand sData =
                            (STCKickCommand) sObj;
                        CanvasInterface.Instance.AddCanalMessage(sData.From + " disconnected you for " + sData.Message + " !", EnumCanalMessageType.INFO_GAME);
                    
                        // Disconnects before loading the kick scene. IEKickScene then waits for
                        // the kick panel to exist to show the reason; it runs on an object kept
                        // across the load, since the kick scene replaces this Engine's scene.
                        DisconnectSocket();
                        SceneManager.LoadScene("#KickScene", LoadSceneMode.Single);
                        GameObject kickMessageHost = new GameObject("KickMessageHost");
                        DontDestroyOnLoad(kickMessageHost);
                        kickMessageHost.AddComponent<KickScene>().StartCoroutine(IEKickScene(sData.Message));
                    }
                    
                },
                {
                    typeof(STCMuteCommand), (object sObj) =>
                    {
                    
                        STCMuteCommand sData =
                            (STCMuteCommand) sObj;
                        // Only a notice; this handler blocks nothing.
                        CanvasInterface.Instance.AddCanalMessage(sData.From + " muted you for " + sData.TimeSeconds + " seconds !", EnumCanalMessageType.INFO_GAME);
                        
                    }
                    
                },
                {
                    typeof(STCThrowBall), (object sObj) =>
                    {
                    
                        STCThrowBall sData =
                            (STCThrowBall) sObj;
                        CharacterContainer character = CharacterContainer.Find(sData.Username);
                        character.ThrowBallAnim(sData.X,sData.Y, sData.IsRightDirection, sData.DirX, sData.DirY);
                    
                    }
                    
                },
                {
                    typeof(STCAddXP), (object sObj) =>
                    {
                    
                        STCAddXP sData =
                            (STCAddXP) sObj;
                        CanvasInterface.Instance.AddXPAndRefreshLabels(sData.XPTotal, sData.XPAdded);
                    }
                    
                },
                {
                    typeof(STCLevelUp), (object sObj) =>
                    {
                    
                        STCLevelUp sData =
                            (STCLevelUp) sObj;
                        // The level badge updates for any player found in the room, and the
                        // interface shows the level-up.
                        CharacterContainer.Find(sData.Playername)?.SetLevelUp(sData.Level);
                        CanvasInterface.Instance.LevelUpFromSTCLevelUp(sData);
                        // Review prompts compare against the stored level before it is
                        // overwritten. A non-guest going from 1 to 2 or more gets one, and from 3
                        // or below to 4 or more gets another, so a jump from 1 to 4 requests both.
                        if (sData.Playername == account.playername)
                        {
                            if (!account.hasRole(EnumUserRole.GUEST)) {
                                if ((account.Level <= 1) && (sData.Level > 1)) {
                                    PlayInAppReview.GetInstance().DisplayReviewRequestFlow();
                                }

                                if ((account.Level <= 3) && (sData.Level > 3))
                                {
                                    PlayInAppReview.GetInstance().DisplayReviewRequestFlow();
                                }
                            }

                            // The previous level is kept so spells unlocked between the two levels
                            // can be placed on the bar.
                            int prevLevel = account.Level;
                            account.Level = sData.Level; 
                            account.NextLevelXP = sData.NextLevelXP; 
                            account.PreviousLevelXP = sData.PreviousLevelXP; 
                            CanvasInterface.Instance.RefreshLevelExpInfos();
                            PlayerProgressionManager.EnsureExists();
                            PlayerProgressionManager.Instance?.AutoPlaceNewlyUnlockedSpells(prevLevel, sData.Level);
                        }
                    }
                    
                },
                {
                    typeof(STCSocketViewPlantGeneratingPetTriggerEnter), (object sObj) =>
                    {
                    
                        STCSocketViewPlantGeneratingPetTriggerEnter sData =
                            (STCSocketViewPlantGeneratingPetTriggerEnter) sObj;                            
                        PetContainer.Instantiate(sData.Pet, true);
                    }
                    
                },
                {
                    typeof(STCWildPetForceDisappears), (object sObj) =>
                    {
                    
                        STCWildPetForceDisappears sData =
                            (STCWildPetForceDisappears) sObj;
                        // Wild pets the client does not know are ignored.
                        PetContainer pc = PetContainer.Find(sData.ServerDBPetId);
                        if (pc != null)
                            pc.ForceDisappears(false);
                        CombatFavorClient.ClearWild(sData.ServerDBPetId);
                    }
                    
                },
                {
                    typeof(STCWildPetAggroTarget), (object sObj) =>
                    {
                    
                        STCWildPetAggroTarget sData =
                            (STCWildPetAggroTarget) sObj;
                        PetContainer pc = PetContainer.Find(sData.ServerDBPetId);
                        if (pc != null)
                            pc.SetCurrentPlayernameTarget(sData.CurrentPlayernamePetTarget);
                    }
                    
                },
                {
                    typeof(STCFeedPet), (object sObj) =>
                    {
                        STCFeedPet sData = (STCFeedPet)sObj;
                        // The pet id arrives as text and is only applied when it parses as an
                        // integer.
                        if (!string.IsNullOrEmpty(sData.petId) && int.TryParse(sData.petId, out int petDbId))
                        {
                            PetContainer.Find(petDbId)?.ApplyFeedServer(sData);
                        }

                        if (sData.username == Engine.GetAccount()?.playername && sData.foodGiven != null)
                        {
                            // When this player fed, the food leaves the local inventory; the type
                            // defaults to resource and the quantity is at least 1.
                            string invType = string.IsNullOrEmpty(sData.foodGiven.type) ? "resource" : sData.foodGiven.type;
                            CommonUtilityInventory.RemoveInventoryItemMemoryOnly(
                                Engine.GetAccount().ItemsInventory,
                                invType,
                                sData.foodGiven.sprite_id,
                                Math.Max(1, sData.foodGiven.quantity));
                            CanvasInterface.Instance?.RefreshInventory();
                            PanelPetManager.Instance?.Refresh();
                        }

                        // The feeding effect plays for every observer, whoever fed.
                        FeedFoodVfx.PlayFromPacket(sData);
                    }
                },
                {
                    typeof(STCSyncOwnedPets), (object sObj) =>
                    {
                        STCSyncOwnedPets sData = (STCSyncOwnedPets)sObj;
                        EnsureOwnedPetsManager().ApplySync(sData.Pets);
                        PanelPetManager.Instance?.Refresh();
                    }
                },
                {
                    typeof(STCOwnedPetXp), (object sObj) =>
                    {
                        // Creates the owned pets manager if missing, then updates XP and HP on the
                        // cached pet before the panel is told.
                        EnsureOwnedPetsManager();
                        STCOwnedPetXp sData = (STCOwnedPetXp)sObj;
                        var pet = OwnedPetsManager.Instance?.Find(sData.OwnedPetUuid);
                        if (pet != null)
                        {
                            pet.xp = sData.XpTotal;
                            pet.current_hp = sData.CurrentHP;
                        }
                        PanelPetManager.Instance?.OnOwnedPetXp(sData);
                    }
                },
                {
                    typeof(STCAllocatePetSkillPoint), (object sObj) =>
                    {
                        STCAllocatePetSkillPoint sData = (STCAllocatePetSkillPoint)sObj;
                        if (sData.Success)
                        {
                            var pet = OwnedPetsManager.Instance?.Find(sData.OwnedPetUuid);
                            if (pet != null)
                            {
                                // The pet's skills are stored as JSON text: it is parsed, the one
                                // skill is set to its new point count, and the map is serialized
                                // back.
                                var parsed = PetSkillCatalog.ParseSkillsJson(pet.skills_json);
                                parsed[sData.SkillId] = sData.PointsOnSkill;
                                pet.skills_json = PetSkillCatalog.ToSkillsJson(parsed);
                            }
                        }

                        PanelPetManager.Instance?.OnAllocatePetSkill(sData);
                    }
                },
                {
                    typeof(STCSyncSkills), (object sObj) =>
                    {
                        PlayerProgressionManager.EnsureExists();
                        // A skills sync replaces the local skill state, then the skills panel and
                        // inventory refresh.
                        PlayerProgressionManager.Instance.ApplySyncSkills((STCSyncSkills)sObj);
                        PanelSkills.Instance?.Refresh();
                        CanvasInterface.Instance?.RefreshInventory();
                    }
                },
                {
                    typeof(STCSyncProfessions), (object sObj) =>
                    {
                        PlayerProgressionManager.EnsureExists();
                        PlayerProgressionManager.Instance.ApplySyncProfessions((STCSyncProfessions)sObj);
                        PanelProfessions.EnsureExists();
                        PanelProfessions.Instance?.Refresh();
                    }
                },
                {
                    typeof(STCProfessionXp), (object sObj) =>
                    {
                        PlayerProgressionManager.EnsureExists();
                        PlayerProgressionManager.Instance.ApplyProfessionXp((STCProfessionXp)sObj);
                        PanelProfessions.Instance?.Refresh();
                    }
                },
                {
                    typeof(STCAllocateSkillPoint), (object sObj) =>
                    {
                        PlayerProgressionManager.EnsureExists();
                        STCAllocateSkillPoint sData = (STCAllocateSkillPoint)sObj;
                        // Failures only post the error; the allocation is applied locally only on
                        // success.
                        if (!sData.success)
                        {
                            CanvasInterface.Instance?.AddCanalMessage(sData.error ?? "Skill allocate failed", EnumCanalMessageType.ERROR);
                        }
                        else
                        {
                            PlayerProgressionManager.Instance.ApplyAllocate(sData);
                            PanelSkills.Instance?.Refresh();
                            CanvasInterface.Instance?.RefreshInventory();
                        }
                    }
                },
                {
                    typeof(STCSyncActionBar), (object sObj) =>
                    {
                        PlayerProgressionManager.EnsureExists();
                        // The server's action bar layout is applied before the bar is redrawn.
                        PlayerProgressionManager.Instance.ApplyActionBar((STCSyncActionBar)sObj);
                        PanelActionBar.EnsureExists();
                        PanelActionBar.Instance?.RefreshVisuals();
                    }
                },
                {
                    typeof(STCCastSpell), (object sObj) =>
                    {
                        STCCastSpell sData = (STCCastSpell)sObj;
                        // Failed casts notify only the caster. Successful ones start the caster's
                        // cooldown and apply the local effects of energy_surge and heal_human,
                        // while protection and freeze visuals show for every observer.
                        if (!sData.success)
                        {
                            if (Engine.IsMyPlayername(sData.playername))
                            {
                                CanvasInterface.Instance?.AddCanalMessage(sData.error ?? "Cast failed", EnumCanalMessageType.ERROR);
                            }
                            return;
                        }

                        PlayerProgressionManager.EnsureExists();
                        if (Engine.IsMyPlayername(sData.playername))
                        {
                            PlayerProgressionManager.Instance.StartCooldown(sData.spellId, sData.cooldownSeconds);
                            if (sData.spellId == "energy_surge")
                            {
                                // Surge energy is added locally and the energy bar refreshed.
                                Engine.GetAccount()?.AddEnergy(sData.effectPower);
                                CanvasInterface.Instance?.SetEnergyBar(Engine.GetAccount().Energy / CommonSettings.DEFAULT_MAX_ENERGY);
                            }
                            if (sData.spellId == "heal_human")
                            {
                                Engine.GetAccount().HP = sData.playerHpLeft;
                            }
                        }

                        if (sData.spellId == "protection")
                        {
                            // A shield duration of 0 or less is shown for 1 s.
                            CharacterContainer.Find(sData.playername)?.ShowProtectionShield(
                                sData.effectDuration > 0f ? sData.effectDuration : 1f);
                        }
                        if (sData.spellId == "freeze")
                        {
                            PetContainer.Find(sData.targetPetId)?.ShowFrozenVfx(sData.effectDuration);
                        }
                    }
                },
                {
                    typeof(STCPlayerProtected), (object sObj) =>
                    {
                        STCPlayerProtected sData = (STCPlayerProtected)sObj;
                        // Shows the shield on any protected player for the server's duration.
                        CharacterContainer.Find(sData.playername)?.ShowProtectionShield(sData.durationSeconds);
                    }
                },
                {
                    typeof(STCWildPetFrozen), (object sObj) =>
                    {
                        STCWildPetFrozen sData = (STCWildPetFrozen)sObj;
                        PetContainer.Find(sData.petId)?.ShowFrozenVfx(sData.durationSeconds);
                    }
                },
                {
                    typeof(STCMarketplace_Browse), (object sObj) =>
                    {
                        // Each marketplace answer ensures the panel exists first, so results have
                        // a panel to land in even if it was never opened.
                        PanelMarketplace.EnsureExists();
                        PanelMarketplace.Instance?.ApplyBrowse((STCMarketplace_Browse)sObj);
                    }
                },
                {
                    typeof(STCMarketplace_MyListings), (object sObj) =>
                    {
                        PanelMarketplace.EnsureExists();
                        PanelMarketplace.Instance?.ApplyMyListings((STCMarketplace_MyListings)sObj);
                    }
                },
                {
                    typeof(STCMarketplace_CreateListing), (object sObj) =>
                    {
                        PanelMarketplace.EnsureExists();
                        PanelMarketplace.Instance?.OnCreateResult((STCMarketplace_CreateListing)sObj);
                    }
                },
                {
                    typeof(STCMarketplace_Buy), (object sObj) =>
                    {
                        PanelMarketplace.EnsureExists();
                        PanelMarketplace.Instance?.OnBuyResult((STCMarketplace_Buy)sObj);
                    }
                },
                {
                    typeof(STCMarketplace_CancelOrReclaim), (object sObj) =>
                    {
                        PanelMarketplace.EnsureExists();
                        PanelMarketplace.Instance?.OnCancelResult((STCMarketplace_CancelOrReclaim)sObj);
                    }
                },
                {
                    typeof(STCMarketplace_SoldNotify), (object sObj) =>
                    {
                        PanelMarketplace.EnsureExists();
                        PanelMarketplace.Instance?.OnSoldNotify((STCMarketplace_SoldNotify)sObj);
                    }
                },
                {
                    typeof(STCGuild_Sync), (object sObj) =>
                    {
                        // Guild packets ensure the panel exists, then hand the data to
                        // GuildsManager.
                        PanelGuild.EnsureExists();
                        GuildsManager.ApplySync((STCGuild_Sync)sObj);
                    }
                },
                {
                    typeof(STCGuild_InviteReceived), (object sObj) =>
                    {
                        PanelGuild.EnsureExists();
                        GuildsManager.OnInviteReceived((STCGuild_InviteReceived)sObj);
                    }
                },
                {
                    typeof(STCGuild_Error), (object sObj) =>
                    {
                        PanelGuild.EnsureExists();
                        GuildsManager.OnError((STCGuild_Error)sObj);
                    }
                },
                {
                    typeof(STCPlayerTeamPets), (object sObj) =>
                    {
                        STCPlayerTeamPets sData = (STCPlayerTeamPets)sObj;
                        // Team pets of any player are applied by the owned pets manager.
                        EnsureOwnedPetsManager().ApplyPlayerTeamPets(sData);
                    }
                },
                {
                    typeof(STCCapturePetResult), (object sObj) =>
                    {
                        STCCapturePetResult sData = (STCCapturePetResult)sObj;
                        if (!sData.Success)
                        {
                            CanvasInterface.Instance?.AddCanalMessage(
                                sData.Error ?? "Capture failed.",
                                EnumCanalMessageType.ERROR);
                            return;
                        }
                        if (sData.WentToStorage)
                        {
                            CanvasInterface.Instance?.AddCanalMessage(
                                "Pet captured and sent to storage!",
                                EnumCanalMessageType.INFO_GAME);
                        }
                        else
                        {
                            CanvasInterface.Instance?.AddCanalMessage(
                                "Pet captured! It now follows you.",
                                EnumCanalMessageType.INFO_GAME);
                        }
                        // A removed wild pet id of 0 or more makes that wild pet vanish; a
                        // negative id means none was removed.
                        if (sData.RemovedWildPetDbId >= 0)
                        {
                            PetContainer.Find(sData.RemovedWildPetDbId)?.ForceDisappears(false);
                        }
                    }
                },
                {
                    typeof(STCSwapPetWithStorageResult), (object sObj) =>
                    {
                        STCSwapPetWithStorageResult sData = (STCSwapPetWithStorageResult)sObj;
                        if (!sData.Success)
                        {
                            CanvasInterface.Instance?.AddCanalMessage(
                                sData.Error ?? "Swap failed.",
                                EnumCanalMessageType.ERROR);
                            return;
                        }
                        // Swap and release answers carry the full owned pet list, applied as a
                        // sync before the storage panel refreshes.
                        EnsureOwnedPetsManager().ApplySync(sData.Pets);
                        PanelPetStorage.Instance?.Refresh();
                    }
                },
                {
                    typeof(STCReleaseOwnedPetResult), (object sObj) =>
                    {
                        STCReleaseOwnedPetResult sData = (STCReleaseOwnedPetResult)sObj;
                        if (!sData.Success)
                        {
                            CanvasInterface.Instance?.AddCanalMessage(
                                sData.Error ?? "Release failed.",
                                EnumCanalMessageType.ERROR);
                            return;
                        }
                        EnsureOwnedPetsManager().ApplySync(sData.Pets);
                        PanelPetStorage.Instance?.Refresh();
                        CanvasInterface.Instance?.AddCanalMessage(
                            "Pet released.",
                            EnumCanalMessageType.INFO_GAME);
                    }
                },
                {
                    typeof(STCOwnedPetHP), (object sObj) =>
                    {
                        // Owned pet HP, hits and attacks all go to the owned pets manager, which
                        // is created on demand.
                        EnsureOwnedPetsManager().ApplyOwnedPetHP((STCOwnedPetHP)sObj);
                    }
                },
                {
                    typeof(STCOwnedPetGotHit), (object sObj) =>
                    {
                        EnsureOwnedPetsManager().ApplyOwnedPetGotHit((STCOwnedPetGotHit)sObj);
                    }
                },
                {
                    typeof(STCOwnedPetAttackAction), (object sObj) =>
                    {
                        EnsureOwnedPetsManager().OnOwnedPetAttackAction((STCOwnedPetAttackAction)sObj);
                    }
                },
                {
                    typeof(STCStartEvent), (object sObj) =>
                    {
                    
                        STCStartEvent sData =
                            (STCStartEvent) sObj;
                        CanvasInterface.Instance.AddCanalMessage(sData.From + " started event " + sData.Name + " in map " + sData.MapName + " for " + sData.DurationMinutes + " minutes !", EnumCanalMessageType.INFO_GAME);
                    }
                    
                },
                {
                    typeof(STCEndEvent), (object sObj) =>
                    {
                    
                        STCEndEvent sData =
                            (STCEndEvent) sObj;
                        CanvasInterface.Instance.AddCanalMessage(sData.From + " stoped event " + sData.Name + " ! ", EnumCanalMessageType.INFO_GAME);
                    }
                    
                },
                {
                    typeof(STCScoreEvent), (object sObj) =>
                    {
                    
                        STCScoreEvent sData =
                            (STCScoreEvent) sObj;

                        // DataScore holds entries separated by "&", each with fields separated by
                        // "+": team, captain, score and a further part. The first three are
                        // printed for each entry.
                        String[] dataScoreSplited = sData.DataScore.Split("&".ToCharArray());
                        
                        CanvasInterface.Instance.AddCanalMessage("Scores for event: " + sData.Name, EnumCanalMessageType.INFO_GAME);
                        
                        foreach (String dataScoreSplit in dataScoreSplited) 
                        {
                            String[] detailScoreSplited = dataScoreSplit.Split("+".ToCharArray());
                            CanvasInterface.Instance.AddCanalMessage("Team <b>" + detailScoreSplited[0] + "</b> with captain <b>"+ detailScoreSplited[1]+"</b> got <b>" + detailScoreSplited[2] +"</b> !", EnumCanalMessageType.INFO_GAME);
                            String[] detailScoreSplited2 = detailScoreSplited[3].Split('$');
                        }
                    
                    }
                    
                },
                {typeof(STCSetPlayerTeam), (object sObj) =>
                    {
                    
                        STCSetPlayerTeam sData =
                            (STCSetPlayerTeam) sObj;
                        CanvasInterface.Instance.AddCanalMessage(sData.From + " changed team of " + sData.To + " to " + sData.ColorTeam + " !", EnumCanalMessageType.INFO_GAME);
                        // The team colour applies to the character on screen and, for this player,
                        // also to the account, so the next spawn of this player keeps it.
                        CharacterContainer.Find(sData.To).SetTeamColor(sData.ColorTeam);
                        if (sData.To == account.playername)
                        {
                            account.ColorEventTeam = sData.ColorTeam;
                        }
                    }
                    
                },                      
                {
                    typeof(STCAddPointsEvent), (object sObj) =>
                    {
                    
                        STCAddPointsEvent sData =
                            (STCAddPointsEvent) sObj;
                        CanvasInterface.Instance.AddCanalMessage("<b>" + sData.From + "</b> added <b>" + sData.AddedPoints + "</b> points to team <b>" + sData.TeamColor + "</b> (" + sData.TotalPoints + " points)", EnumCanalMessageType.INFO_GAME);
                    }
                    
                },                              
                {
                    typeof(STCSendChestAvailable), (object sObj) =>
                    {
                    
                        STCSendChestAvailable sData =
                            (STCSendChestAvailable) sObj;

                        // Availability notices always mark the public chest available.
                        SetChestAvailable(sData.StringId, true);
                    }
                    
                },
                {
                    typeof(STCOpenChest), (object sObj) =>
                    {
                        
                        STCOpenChest sData =
                            (STCOpenChest) sObj;

                        // Opening empties the public chest for everyone, credits the gains to the
                        // opener only and flies them from the chest when one is on the map.
                        SetChestAvailable("public", false);

                        AddPlayerGainFrontendOnly(sData.Gains, sData.Username);
                        AudioManager.Instance.PlaySfx(EnumSfx.CRAFT_SUCCESS);

                        InteractivePublicChest InteractivePublicChestFound = GameObject.FindAnyObjectByType<InteractivePublicChest>();
                        if (InteractivePublicChestFound != null)
                            DisplayUIGainsFrontendOnly(InteractivePublicChestFound.gameObject.transform, sData.Gains, CharacterContainer.Find(sData.Username).gameObject.transform, sData.Username);
                    }
                },
                { typeof(STCWinGain), (object sObj) =>
                    {
                        STCWinGain sData = (STCWinGain)sObj;
                        // A win without gains does nothing.
                        if (sData.Gains == null || sData.Gains.Length == 0) {
                            return;
                        }
                        AddPlayerGainFrontendOnly(sData.Gains, sData.Username);

                        // Origin priority: the live pet, then the pet's recorded death position,
                        // then the winner. Icons fly to the winner, or to this player's character
                        // if the winner is not found.
                        Transform originTransform = CharacterContainer.Find(sData.Username)?.transform ??
                                                    CharacterContainer.Mine?.transform;

                        Vector2 arcOrigin = Vector2.zero;
                        bool hasOrigin = false;
                        if (sData.DbIdPet > 0) {
                            PetContainer sourcePet = PetContainer.Find(sData.DbIdPet);
                            if (sourcePet != null) {
                                arcOrigin = sourcePet.transform.position;
                                hasOrigin = true;
                            } else if (PetContainer.TryGetLastDeathPosition(sData.DbIdPet, out Vector3 deathPos)) {
                                arcOrigin = deathPos;
                                hasOrigin = true;
                            }
                        }
                        if (!hasOrigin && originTransform != null) {
                            arcOrigin = originTransform.position;
                            hasOrigin = true;
                        }

                        if (hasOrigin && originTransform != null) {
                            DisplayUIGainsFrontendOnly(arcOrigin, sData.Gains, originTransform, sData.Username);
                        }
                    }
                },
                { typeof(STCSocketViewPlantTriggerEnter), (object sObj) =>
                    {
                        STCSocketViewPlantTriggerEnter sData = (STCSocketViewPlantTriggerEnter)sObj;
                        if (sData.Gains == null || sData.Gains.Length == 0) {
                            return;
                        }
                        AddPlayerGainFrontendOnly(sData.Gains, sData.Playername);

                        // Gains fly from the triggering view when it exists, otherwise from the
                        // player, and always end on the player.
                        GameObject sourceView = SocketView.FindGameObjectById(sData.ViewId);
                        Transform origin = sourceView != null
                            ? sourceView.transform
                            : CharacterContainer.Find(sData.Playername)?.transform;

                        Transform playerTransform = CharacterContainer.Find(sData.Playername)?.transform;
                        if (origin != null && playerTransform != null)
                        {
                            DisplayUIGainsFrontendOnly(origin, sData.Gains, playerTransform, sData.Playername);
                        }
                    }
                },
                { typeof(STCSendPetGotHit), (object sObj) => {
                        STCSendPetGotHit sData = (STCSendPetGotHit)sObj;
                        // Server HP is authoritative. Damage numbers are skipped for this player's
                        // own hits, and 0 HP or less forces the pet out (this player's kill counts
                        // for CombatFavor's heat, as on the server).
                        PetContainer pc = PetContainer.Find(sData.DbID);
                        if (pc == null)
                            return;
                        pc.SetActualServerConfirmedLife(sData.HPLeft);
                        if (sData.From != account.playername)
                            pc.DisplayDamage(sData.HPDamage, sData.CritTier);
                        pc.SetCurrentPlayernameTarget(sData.CurrentPlayernamePetTarget);
                        if (sData.HPLeft <= 0.0f)
                        {
                            if (sData.From == account.playername)
                                CombatFavorClient.OnKill(account.Level, pc.GetLevel(), sData.DbID);
                            pc.ForceDisappears(true);
                        }
                    }
                },
                { typeof(STCSendPlayerGotHit), (object sObj) => {
                        BootLog.Info("STCSendPlayerGotHit handler enter");
                        STCSendPlayerGotHit sData = (STCSendPlayerGotHit)sObj;
                        // For this player the HP goes through ApplyServerConfirmedHP as damage,
                        // which blocks regeneration and can trigger death. Other players only get
                        // damage numbers and hit feedback.
                        CharacterContainer character = CharacterContainer.Find(sData.HittenPlayername);
                        if (character)
                        {
                            if (IsMyPlayername(sData.HittenPlayername))
                            {
                                BootLog.Info("STCSendPlayerGotHit → ApplyServerConfirmedHP " + sData.HPLeft);
                                ApplyServerConfirmedHP(sData.HPLeft, true);
                                BootLog.Info("STCSendPlayerGotHit ← ApplyServerConfirmedHP ok");
                                CombatTargetManager.EnsureExists();
                                CombatTargetManager.Instance?.NoteIncomingCombat();
                                if (sData.HPLeft <= 0f)
                                {
                                    // Reaching 0 HP from a hit also notifies CombatFavorClient.
                                    CombatFavorClient.OnPlayerDeath();
                                }
                            }
                            else
                            {
                                character.DisplayDamage(sData.HPDamage, true);
                                character.PlayIncomingHitFeedback(character.transform.position);
                            }
                        }
                        BootLog.Info("STCSendPlayerGotHit handler end");
                    }
                },
                { typeof(STCSendPlayerHP), (object sObj) => {
                        STCSendPlayerHP sData = (STCSendPlayerHP)sObj;
                        // Authoritative HP not counted as damage, so the regeneration lockout is
                        // untouched.
                        ApplyServerConfirmedHP(sData.HP, false);
                    }
                },
                {
                    typeof(STCPetAttackAction), (object sObj) =>
                    {
                        STCPetAttackAction sData = (STCPetAttackAction)sObj;
                        PetContainer pc = PetContainer.Find(sData.PetDbId);
                        // Attacks from unknown or dead pets are ignored.
                        if (pc == null || pc.IsDead()) {
                            return;
                        }
                        pc.ThrowBallAnim(sData);
                    }
                },
                { typeof(STCModuleQuests_UpdatePlayerQuestsProgress), (object sObj) => {
                        STCModuleQuests_UpdatePlayerQuestsProgress sData =
                            (STCModuleQuests_UpdatePlayerQuestsProgress)sObj;
                        // Progress is replaced, start grants are credited and shown, and both GPS
                        // caches are invalidated.
                        GetAccount().SetQuestsProgress(sData.QuestsProgress);
                        if (sData.startGrantGains != null && sData.startGrantGains.Length > 0)
                        {
                            ApplyQuestStartGrants(sData);
                        }
                        PanelRPCMessage.Instance?.OnQuestProgressUpdated();
                        QuestGpsTargetResolver.InvalidateCache();
                    }
                },
                { typeof(STCModuleQuests_UpdatePlayerQuestFinished), (object sObj) => {
                        STCModuleQuests_UpdatePlayerQuestFinished sData =
                            (STCModuleQuests_UpdatePlayerQuestFinished)sObj;
                        GetAccount().SetQuestsProgress(sData.QuestsProgress);
                        // Rewards are credited and animated before the dialog refreshes; finishing
                        // learn_to_move returns quest GPS to automatic.
                        AddAndDisplayQuestRewards(sData);
                        if (PanelRPCMessage.Instance != null && !PanelRPCMessage.Instance.IsHidden())
                        {
                            PanelRPCMessage.Instance.OnQuestProgressUpdated();
                        }
                        if (string.Equals(sData.questGlobalKey, "learn_to_move", StringComparison.Ordinal))
                        {
                            QuestGpsFollow.ClearToAutoFirst();
                        }
                        QuestGpsTargetResolver.InvalidateCache();
                        QuestUiGpsTargetResolver.InvalidateCache();
                    }
                },
                { typeof(STCModuleQuests_QuestError), (object sObj) => {
                        STCModuleQuests_QuestError sData = (STCModuleQuests_QuestError)sObj;
                        if (!string.IsNullOrEmpty(sData.message))
                        {
                            CanvasInterface.Instance?.AddCanalMessage(sData.message,
                                EnumCanalMessageType.ERROR);
                        }
                    }
                },
                { typeof(STCSyncInventory), (object sObj) => {
                        // The server's full inventory replaces the local one.
                        ApplySyncedInventory(((STCSyncInventory)sObj).ItemsInventory);
                    }
                },
                { typeof(STCAdminResetAllApplied), (object sObj) => {
                        ApplyAdminResetAll((STCAdminResetAllApplied)sObj);
                    }
                },
                { typeof(STCBuyAndPlaceCraftableItem), (object sObj) => {
                    }
                },
                {
                    typeof(STCManualUseInventoryItem), (object sObj) =>
                    {
                        STCManualUseInventoryItem sData =
                            (STCManualUseInventoryItem) sObj;

                        // Unknown items are ignored. Heal items also play their effect, and every
                        // use is announced in the global channel.
                        InventoryItemSetting ItemImpacted = CommonSettings.GetInventoryItemBySpriteId(
                            sData.inventoryItemUsed.type,
                            sData.inventoryItemUsed.sprite_id);
                        if (ItemImpacted == null)
                        {
                            return;
                        }

                        if (ItemImpacted.usableFor == EnumInventoryItemUsableFor.HealLife)
                        {
                            UseHealItemVfx.PlayFromPacket(sData);
                        }

                        String messageGlobal = string.Format(
                            "<b>{0}</b> used an item «<b>{1}</b>» in room «<b>{2}</b>»!",
                            sData.playername, UiCatalogLoc.Item(ItemImpacted),
                            CommonUtility.ConvertToRoomNameNicelyFormatted(sData.roomName));
                        CanvasInterface.Instance.AddCanalMessage(messageGlobal,
                            EnumCanalMessageType.GLOBAL);
                    }
                },
                {
                    typeof(STCCrafting_SuccessfullyCraftedItem), (object sObj) =>
                    {
                        STCCrafting_SuccessfullyCraftedItem sData =
                            (STCCrafting_SuccessfullyCraftedItem) sObj;
                        InventoryItemSetting resultingItemSetting = CommonSettings.GetInventoryItemBySpriteId(
                            "resource",
                            sData.resultItemSpriteId);
                        if (resultingItemSetting == null)
                        {
                            return;
                        }

                        String messageGlobal = string.Format(
                            "<b>{0}</b> successfully crafted an item «<b>{1}</b>» in room «<b>{2}</b>»!",
                            sData.playername, UiCatalogLoc.Item(resultingItemSetting),
                            CommonUtility.ConvertToRoomNameNicelyFormatted(sData.roomName));
                        CanvasInterface.Instance.AddCanalMessage(messageGlobal,
                            EnumCanalMessageType.GLOBAL);

                        if (sData.resultItem != null)
                        {
                            // The arc and credits only run for crafts in this room, or with no
                            // room name. The table is found by name, else the first craft table in
                            // the scene is used.
                            if (sData.roomName == null || sData.roomName == "" ||
                                sData.roomName == account.roomName)
                            {
                                GameObject goCraftTable = null;
                                if (!string.IsNullOrEmpty(sData.goTargetCraftingTable))
                                {
                                    goCraftTable = GameObject.Find(sData.goTargetCraftingTable);
                                }
                                if (goCraftTable == null)
                                {
                                    InteractiveCraftTable[] craftTables = FindObjectsByType<InteractiveCraftTable>();
                                    if (craftTables.Length > 0)
                                    {
                                        goCraftTable = craftTables[0].gameObject;
                                    }
                                }

                                SkChestGain[] gainFromCrafting = { sData.resultItem };
                                CharacterContainer craftingCharacter = CharacterContainer.Find(sData.playername);
                                // The arc start falls back from table to crafter to this player,
                                // and the end from crafter to this player; with neither available
                                // no arc plays.
                                Transform arcFrom = goCraftTable != null
                                    ? goCraftTable.transform
                                    : craftingCharacter != null
                                        ? craftingCharacter.transform
                                        : CharacterContainer.Mine != null
                                            ? CharacterContainer.Mine.transform
                                            : null;
                                Transform arcTo = craftingCharacter != null
                                    ? craftingCharacter.transform
                                    : CharacterContainer.Mine != null
                                        ? CharacterContainer.Mine.transform
                                        : null;
                                if (arcFrom != null && arcTo != null)
                                {
                                    DisplayUIGainsFrontendOnly(arcFrom, gainFromCrafting, arcTo, sData.playername);
                                }

                                if (sData.playername == this.account.playername)
                                {
                                    AddPlayerGainFrontendOnly(gainFromCrafting, sData.playername);
                                    // Money follows the server balance when moneyLeft is 0 or
                                    // more. Otherwise the paid amount is subtracted and floored at
                                    // 0, so 30 gold with 50 paid leaves 0.
                                    if (sData.moneyLeft >= 0)
                                    {
                                        this.account.money = sData.moneyLeft;
                                        PanelInventory.Instance?.Refresh();
                                    }
                                    else if (sData.moneyPaidForCraft > 0)
                                    {
                                        this.account.money = Math.Max(0, this.account.money - sData.moneyPaidForCraft);
                                        PanelInventory.Instance?.Refresh();
                                    }

                                    // The crafting panel re-checks whether the next paid craft is
                                    // affordable.
                                    PanelCraftingTable.Instance?.RefreshPayForCraftAffordability();
                                }
                            }
                        }
                    }
                },
                {
                    typeof(STCCrafting_CraftChannel), (object sObj) =>
                    {
                        STCCrafting_CraftChannel sData = (STCCrafting_CraftChannel)sObj;
                        if (sData == null || string.IsNullOrEmpty(sData.playername))
                        {
                            return;
                        }

                        // Packets from other rooms are ignored only when both room names are
                        // known; a missing name on either side lets the packet through.
                        if (!string.IsNullOrEmpty(sData.roomName) &&
                            account != null &&
                            !string.IsNullOrEmpty(account.roomName) &&
                            sData.roomName != account.roomName)
                        {
                            return;
                        }

                        // Marks the player as busy crafting or not.
                        CharacterContainer.SetMakingActionFor(sData.playername, sData.isActive);
                    }
                },
                { typeof(STCCommerce_BuyItemFromNPC), (object sObj) => {
                        STCCommerce_BuyItemFromNPC sData = (STCCommerce_BuyItemFromNPC)sObj;
                        if (sData?.gain == null || string.IsNullOrEmpty(sData.playername)) {
                            return;
                        }

                        CharacterContainer buyer = CharacterContainer.Find(sData.playername);
                        // Icons fly from the NPC, or from the buyer when the NPC is absent, to the
                        // buyer; nothing plays without a buyer.
                        CharacterContainer npc = !string.IsNullOrEmpty(sData.npcName)
                                                     ? CharacterContainer.Find(sData.npcName)
                                                     : null;
                        Transform arcFrom = npc != null
                                                ? npc.transform
                                                : buyer != null
                                                    ? buyer.transform
                                                    : null;
                        Transform arcTo = buyer != null ? buyer.transform : null;
                        if (arcFrom == null || arcTo == null) {
                            return;
                        }

                        DisplayUIGainsFrontendOnly(arcFrom, new[] { sData.gain }, arcTo, sData.playername);
                    }
                },
                { typeof(STCCommerce_SellItemToNPC), (object sObj) => {
                        STCCommerce_SellItemToNPC sData = (STCCommerce_SellItemToNPC)sObj;
                        if (sData?.gain == null || string.IsNullOrEmpty(sData.playername)) {
                            return;
                        }

                        CharacterContainer seller = CharacterContainer.Find(sData.playername);
                        CharacterContainer npc = !string.IsNullOrEmpty(sData.npcName)
                                                     ? CharacterContainer.Find(sData.npcName)
                                                     : null;
                        if (seller == null || npc == null) {
                            return;
                        }

                        // The coin count is parsed from the gain value; non-numeric values show
                        // nothing, and both seller and NPC must be present.
                        if (!int.TryParse(sData.gain.Value, out int coinGain)) {
                            return;
                        }

                        PlantSeedVfx.Play(seller.transform, npc.transform, coinGain);
                    }
                },
                { typeof(STCCommerce_SendExchangeOfferToPlayer), (object sObj) => {
                        STCCommerce_SendExchangeOfferToPlayer sData = (STCCommerce_SendExchangeOfferToPlayer)sObj;
                        if (PanelExchangePlayers.Instance != null)
                        {
                            // Exchange offers only open when the exchange panel instance exists.
                            PanelExchangePlayers.Instance.ShowWithReceiveExchangeOffer(sData);
                        }
                    }
                },
                { typeof(STCCharacterStartHarvestingResource), (object sObj) => {
                        STCCharacterStartHarvestingResource sData =
                            (STCCharacterStartHarvestingResource)sObj;
                        InteractiveNaturalResource naturalResource =
                            InteractiveNaturalResource.FindByPredictablePrefabId(sData.predictablePrefabId);
                        // Only resources present in this map react; the tool sprite comes from the
                        // packet.
                        if (naturalResource != null) {
                            AudioManager.Instance.PlaySfx(EnumSfx.CHARACTER_HARVEST_ORE, false, true, true);
                            // Use the received spriteId directly  
                            naturalResource.SetHarvestingFromServer(sData.username, sData.toolSpriteId);
                        }
                    }
                },

                { typeof(STCCharacterCancelHarvestingResource), (object sObj) => {
                        STCCharacterCancelHarvestingResource sData =
                            (STCCharacterCancelHarvestingResource)sObj;
                        // The harvest sound stops even if the resource is not found.
                        AudioManager.Instance.StopSfx(EnumSfx.CHARACTER_HARVEST_ORE);
                        InteractiveNaturalResource naturalResource =
                            InteractiveNaturalResource.FindByPredictablePrefabId(sData.predictablePrefabId);
                        if (naturalResource != null) {
                            naturalResource.ClearHarvesting();
                        }
                    }
                },

                { typeof(STCCharacterPickUpResource), (object sObj) => {
                        STCCharacterPickUpResource sData =
                            (STCCharacterPickUpResource)sObj;
                        InteractiveNaturalResource naturalResource =
                            InteractiveNaturalResource.FindByPredictablePrefabId(sData.predictablePrefabId);
                        // The picked resource is emptied and given its respawn time before the won
                        // item is handled.
                        if (naturalResource != null) {
                            AudioManager.Instance.PlaySfx(EnumSfx.CHARACTER_HARVEST_ORE_FINISHED);
                            naturalResource.ClearHarvesting();
                            naturalResource.SetAvailability(false);
                            naturalResource.SetServerNextRespawnTime(
                                TimeServer.FromUnixTimeSeconds(sData.nextRespawnServerTimestamp));
                        }

                        handleSTCCharacterWonItem(sData.characterWonItem);
                    }
                },
                { typeof(STCCharacterWonItem), (object sObj) => {
                        STCCharacterWonItem sData = (STCCharacterWonItem)sObj;
                        handleSTCCharacterWonItem(sData);
                    }
                },

                {
                    typeof(STCCharacterPlaceStickyDecoration), (object sObj) =>
                    {
                        STCCharacterPlaceStickyDecoration sData = (STCCharacterPlaceStickyDecoration)sObj;
                        float rotationToSet = sData.rotation;

                        // Only placements in the current room create a decoration. Its id is built
                        // from the coordinates, e.g. x 3 and y 7 give "3_7".
                        if (sData.roomName == account.roomName)
                        {
                            StickyDecorationPrefab.CreateStickyDecoration(
                                sData.x.ToString() + "_" + sData.y.ToString(),
                                sData.spriteId, sData.x, sData.y, sData.username,
                                rotationToSet,
                                CommonUtility.ConvertStringDateTimeDBToDateTime(sData.createdAt)
                            );
                        }
                    }
                },

                {
                    typeof(STCCharacterRemoveStickyDecoration), (object sObj) =>
                    {
                        STCCharacterRemoveStickyDecoration sData = (STCCharacterRemoveStickyDecoration)sObj;
                        StickyDecorationPrefab.RemoveStickyDecoration(sData.idsid);
                    }
                },
                { typeof(STCAchievementsClaimAchievement), (object sObj) => {
                        STCAchievementsClaimAchievement sData = (STCAchievementsClaimAchievement)sObj;

                        // Gains are credited only to the claimer and shown only in the claimer's
                        // room. The claim is announced globally with the achievement name from the
                        // server settings.
                        if (sData.playername == account.playername) {
                            AddPlayerGainFrontendOnly(sData.gains, sData.playername);
                        }

                        if (sData.nameroom == account.roomName) {
                            CharacterContainer characterContainer = CharacterContainer.Find(sData.playername);
                            if (characterContainer != null) {
                                DisplayUIGainsFrontendOnly(characterContainer.transform, sData.gains,
                                    characterContainer.transform, sData.playername);
                                AudioManager.Instance.PlaySfx(EnumSfx.CRAFT_SUCCESS);
                            }
                        }

                        string messageGlobal = string.Format(
                            "<b>{0}</b> has unlocked an achievement «<b>{1}</b>»!",
                            sData.playername, ServerGameSettingsManager.GetServerAchievementsSettings().Find(
                                v => (v.uuid == sData.achievement_uuid)).name);
                        CanvasInterface.Instance.AddCanalMessage(messageGlobal,
                            EnumCanalMessageType.GLOBAL);
                    }
                },
                { typeof(STCAchievementsReadyToClaimAchievement), (object sObj) => {
                        STCAchievementsReadyToClaimAchievement sData =
                            (STCAchievementsReadyToClaimAchievement)sObj;

                        String achievementName = ServerGameSettingsManager.GetServerAchievementsSettings()
                            .FirstOrDefault(v => v.uuid == sData.achievement_uuid).name;

                        String messageGlobal = string.Format(
                            "The achievement «<b>{0}</b>» is now ready to be unlocked in the achievement panel!",
                            achievementName);
                        CanvasInterface.Instance.AddCanalMessage(messageGlobal, EnumCanalMessageType.INFO_GAME);
                    }
                },
                { typeof(STCAchievementsLoadAll), (object sObj) => {
                        PanelAchievements.OnAchievementsLoadAll((STCAchievementsLoadAll)sObj);
                    }
                },
            }; this.typeTests = typeTests;

            try
            {
                // CheckTypeAction returns null for types with no entry. Invoking null throws
                // inside this try, so unhandled types are logged just like handler errors.
                Action<object> processChange = CheckTypeAction(resultType);
                processChange(messageObject);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
                Debug.LogWarning(resultType);
                Debug.LogWarning(messageObject);
            }
        }
    }

    /// <summary>
    /// Wraps the single won item as one gain, then applies the packet's display flags
    /// independently: an arc on the winner, an inventory credit for this player, and optional found
    /// or won announcements. Packets without an item do nothing.
    /// </summary>
    public void handleSTCCharacterWonItem(STCCharacterWonItem sData)
    {
        Account ActualAccount = GetAccount();

        if (sData.inventoryItemWon != null)
        {
            var gain = new SkChestGain[]
            {
                new SkChestGain
                {
                    Type = sData.inventoryItemWon.type,
                    Value = sData.inventoryItemWon.sprite_id.ToString(),
                    Quantity = sData.inventoryItemWon.quantity
                }
            };
            var inventoryItemWon = CommonSettings.GetInventoryItemSettingForTypeAndSpriteId(
                sData.inventoryItemWon.type,
                sData.inventoryItemWon.sprite_id);
            // Unknown items are announced under the translated "Unknown Item" name.
            string itemName = inventoryItemWon != null
                ? UiCatalogLoc.Item(inventoryItemWon)
                : Translate.Get("Unknown Item");

            if (sData.isFrontendAnimationDisplayed)
            {
                CharacterContainer found = CharacterContainer.Find(sData.playername);
                Transform from = null;
                if (found != null)
                {
                    from = found.transform;
                }

                // The arc needs the winner on screen. 'to' falls back to this player but 'from'
                // does not, so a winner who is not in the room shows no arc.
                Transform to = found != null
                    ? found.transform
                    : CharacterContainer.Mine != null
                        ? CharacterContainer.Mine.transform
                        : null;
                if (from != null && to != null)
                {
                    DisplayUIGainsFrontendOnly(from, gain, to, sData.playername);
                }
            }

            if (sData.playername == ActualAccount.playername)
            {
                AddPlayerGainFrontendOnly(gain, sData.playername);
            }

            if (sData.isFrontendHasFoundMessageDisplayed)
            {
                String messageGlobal = string.Format(
                    "<b>{0}</b> has found an item «<b>{1}</b>»!",
                    sData.playername, itemName);
                CanvasInterface.Instance.AddCanalMessage(messageGlobal,
                    EnumCanalMessageType.GLOBAL);
            }

            if (sData.isFrontendHasWonMessageDisplayed)
            {
                String messageGlobal = string.Format(
                    "<b>{0}</b> won an item «<b>{1}</b>»!",
                    sData.playername, itemName);
                CanvasInterface.Instance.AddCanalMessage(messageGlobal,
                    EnumCanalMessageType.GLOBAL);
            }
        }
    }

    /// <summary>
    /// Shortcut that wraps an XP-only quest result, with no money or gains.
    /// </summary>
    public static void AddAndDisplayQuestRewards(int xpTotal, int xpAdded)
    {
        AddAndDisplayQuestRewards(new STCModuleQuests_UpdatePlayerQuestFinished
        {
            xpTotal = xpTotal,
            xpAdded = xpAdded
        });
    }

    /// <summary>
    /// Credits and animates a finished quest's rewards: XP labels, money and resource items. Money
    /// and resources reach the account at their full amounts, while the arc shows at most 12 coins
    /// and 8 of each resource.
    /// </summary>
    public static void AddAndDisplayQuestRewards(STCModuleQuests_UpdatePlayerQuestFinished sData)
    {
        if (sData == null)
        {
            return;
        }

        // Completion feedback and the XP labels come first.
        QuestsManager.PlayQuestCompletedFeedback(sData.questGlobalKey, sData.xpAdded);
        CanvasInterface.Instance?.AddXPAndRefreshLabels(sData.xpTotal, sData.xpAdded);
        if (sData.moneyAdded > 0)
        {
            // Money is credited here at its full amount; the arc below only shows a capped pile of
            // it.
            GetAccount().AddMoneyFrontendOnly(sData.moneyAdded);
            CanvasInterface.Instance?.AddCanalMessage(
                string.Format("You received {0} gold", sData.moneyAdded),
                EnumCanalMessageType.INFO_GAME);
        }

        // One reward source only: prefer `rewardGains[]` for the GET-SOMETHING arc,
        // falling back to the money amount when the packet carries no gains.
        List<SkChestGain> gainsForArc = new List<SkChestGain>();
        // Money listed in rewardGains is only shown, since the credit already came from moneyAdded
        // above. Other types such as hats are shown once each but not credited here.
        if (sData.rewardGains != null && sData.rewardGains.Length != 0)
        {
            foreach (SkChestGain g in sData.rewardGains)
            {
                // Null gains and zero or negative quantities are skipped.
                if (g == null || g.Quantity <= 0)
                {
                    continue;
                }
                if (g.Type == "money")
                {
                    gainsForArc.Add(new SkChestGain
                    {
                        Type = "money",
                        Quantity = Math.Min(g.Quantity, 12) // visual POOL cap, not a real grant cap
                    });
                }
                else if (g.Type == "resource")
                {
                    // Real amount goes to the inventory; only the arc pile is capped.
                    GetAccount().AddInventoryResourceItemFrontendOnly(new SkChestGain[] { g });
                    // Example: a reward of 20 of one resource adds 20 to the inventory and shows 8
                    // icons.
                    gainsForArc.Add(new SkChestGain
                    {
                        Type = "resource",
                        Value = g.Value,
                        Quantity = Math.Min(g.Quantity, 8) // visual POOL cap only
                    });
                }
                else
                {
                    // hat/cape/techtron etc. — show the real thing once each.
                    gainsForArc.Add(g);
                }
            }
        }
        else if (sData.moneyAdded > 0)
        {
            // Without rewardGains the money amount itself drives the arc, e.g. 40 gold shows 12
            // coins.
            gainsForArc.Add(new SkChestGain
            {
                Type = "money",
                Quantity = Math.Min(sData.moneyAdded, 12) // visual POOL cap, not a real grant cap
            });
        }

        // Arcs start and end at this player's position; without a local character nothing is
        // shown.
        Transform playerTransform = CharacterContainer.Mine != null ? CharacterContainer.Mine.transform : null;
        if (gainsForArc.Count > 0 && playerTransform != null)
        {
            Main.DisplayUIGainsFrontendOnly(playerTransform.position, gainsForArc.ToArray(), playerTransform,
                GetAccount().playername);
        }

        // An open merchant panel is refreshed after the rewards are applied.
        if (PanelMerchant.Main != null && !PanelMerchant.Main.IsHidden())
        {
            PanelMerchant.Main.Refresh();
        }
    }

    /// <summary>
    /// Same credit-and-show rule as quest rewards, but only resources are credited; other types are
    /// shown without crediting.
    /// </summary>
    public static void ApplyQuestStartGrants(STCModuleQuests_UpdatePlayerQuestsProgress sData)
    {
        if (sData?.startGrantGains == null || sData.startGrantGains.Length == 0)
        {
            return;
        }

        List<SkChestGain> gainsForArc = new List<SkChestGain>();
        foreach (SkChestGain g in sData.startGrantGains)
        {
            if (g == null || g.Quantity <= 0)
            {
                continue;
            }

            if (g.Type == "resource")
            {
                // Items: real amount flows through, cap only the visual pile.
                GetAccount().AddInventoryResourceItemFrontendOnly(new SkChestGain[] { g });
                gainsForArc.Add(new SkChestGain
                {
                    Type = "resource",
                    Value = g.Value,
                    Quantity = Math.Min(g.Quantity, 8) // visual POOL cap only
                });
            }
            else
            {
                // Other reward types pass through.
                gainsForArc.Add(g);
            }
        }

        // The supplies message needs a quest key, but grants still animate without one.
        if (!string.IsNullOrEmpty(sData.startGrantQuestKey))
        {
            CanvasInterface.Instance?.AddCanalMessage("Quest supplies received!", EnumCanalMessageType.INFO_GAME);
        }

        Transform playerTransform = CharacterContainer.Mine != null ? CharacterContainer.Mine.transform : null;
        if (gainsForArc.Count > 0 && playerTransform != null)
        {
            Main.DisplayUIGainsFrontendOnly(playerTransform.position, gainsForArc.ToArray(), playerTransform,
                GetAccount().playername);
        }
    }

    /// <summary>Replaces the client inventory mirror from the server (authoritative quest item grants).</summary>
    public static void ApplySyncedInventory(List<GdbCharacterInventoryItem> items)
    {
        Account account = GetAccount();
        if (account == null)
        {
            return;
        }

        // A null list clears the inventory. Otherwise a new list is built, so later changes to the
        // packet's list do not reach the account.
        account.ItemsInventory = items != null
            ? new List<GdbCharacterInventoryItem>(items)
            : new List<GdbCharacterInventoryItem>();
        CanvasInterface.Instance?.RefreshInventory();
        PanelInventory.Instance?.Refresh();
        QuestGpsTargetResolver.InvalidateCache();
    }

    /// <summary>Apply server admin wipe (resources + quests) — authoritative, never per-item socket deletes.</summary>
    public static void ApplyAdminResetAll(STCAdminResetAllApplied sData)
    {
        if (sData == null)
        {
            return;
        }

        Account account = GetAccount();
        if (account == null)
        {
            return;
        }

        // Inventory first, then quests, stats and UI. HP is assigned and then passed through
        // ApplyServerConfirmedHP so the life bar refreshes; since the account already holds the
        // new value, a reset to 0 is not treated as a death.
        ApplySyncedInventory(sData.ItemsInventory);

        List<GdbCharacterQuest> questsSnapshot =
            sData.QuestsProgress != null ? sData.QuestsProgress : new List<GdbCharacterQuest>();
        account.SetQuestsProgress(questsSnapshot);
        QuestGpsFollow.ClearToAutoFirst();
        // Stats are written straight to the account before the UI reads them.
        account.XP = sData.XP;
        account.money = sData.Money;
        account.HP = sData.HP;
        account.Energy = sData.Energy;
        account.Level = sData.Level;
        account.NextLevelXP = sData.NextLevelXP;
        account.PreviousLevelXP = sData.PreviousLevelXP;

        // The XP labels are reset to the new total with 0 added.
        CanvasInterface.Instance?.AddXPAndRefreshLabels(sData.XP, 0);
        CanvasInterface.Instance?.RefreshLevelExpInfos();
        CanvasInterface.Instance?.SetEnergyBar(sData.Energy / CommonSettings.DEFAULT_MAX_ENERGY);
        PanelInventory.Instance?.Refresh();
        Engine.Main?.ApplyServerConfirmedHP(sData.HP, false);

        // The quest UI is rebuilt last, from the new progress.
        QuestsManager.RefreshQuestUi();
    }

    private void CreateServerPrefab(STCRoomServerPrefabCreate sData)
    {
        switch (sData.ItemMapTypeId)
        {
            // Only the gift-from-sky type spawns anything. A spawn point tagged ItemSpawnPoint is
            // picked by RandIndex modulo their count, so RandIndex 7 with 3 points picks index 1,
            // and the gift is placed 2 units above it. Maps without spawn points skip it.
            case SkRoomServerPrefabTypeId.GIFT_FROM_SKY:
                GameObject[] goSpawnPointsFound = GameObject.FindGameObjectsWithTag("ItemSpawnPoint");
                if (goSpawnPointsFound == null || goSpawnPointsFound.Length == 0)
                {
                    break;
                }

                GameObject goSpawnPointFound =
                    goSpawnPointsFound[sData.RandIndex % goSpawnPointsFound.Length];
                if (goSpawnPointFound)
                {
                    GameObject GiftInteractiveMapItem = UnityEngine.Object.Instantiate(
                        RessourcesManager.Main.GiftInteractiveMapItemPrefab);
                    GiftInteractiveMapItem.transform.position = new Vector3(
                        goSpawnPointFound.transform.position.x,
                        goSpawnPointFound.transform.position.y + 2f);
                    GiftInteractiveMapItem.GetComponentInChildren<RoomServerPrefab>()
                        ?.SetEssentialsInfos(sData.GOSID, sData.ItemMapTypeId);
                }

                break;
            default:
                break;
        }
    }





    /// <summary>
    /// Credits gains locally only when they belong to this player; for anyone else it only builds
    /// the summary text. Clothing types add wardrobe instances, with gloves and shoes filed under
    /// the left slot, resources go to the inventory and money to the balance. Unknown types are
    /// skipped.
    /// </summary>
    private object AddPlayerGainFrontendOnly(SkChestGain[] Gains, string username)
    {
        if ((Gains == null) || (Gains.Length == 0))
        {
            return null;
        }

        bool isItemForMyself = username == account.playername;

        StringBuilder stringBuilder = new StringBuilder();

        var itemWons = Gains;
        if (itemWons != null && itemWons.Length != 0)
            foreach (var itemWon in itemWons)
            {
                switch (itemWon.Type)
                {
                    case "hat":
                        if (isItemForMyself)
                        {
                            AddWardrobeGainFrontendOnly(EnumClothType.HAT, itemWon);
                        }
                        stringBuilder.Append("\n" + "- 1 hat !");
                        break;
                    case "haircup":
                        if (isItemForMyself)
                        {
                            AddWardrobeGainFrontendOnly(EnumClothType.HAIRCUP, itemWon);
                        }
                        stringBuilder.Append("\n" + "- 1 haircup !");
                        break;
                    case "glasses":
                        if (isItemForMyself)
                        {
                            AddWardrobeGainFrontendOnly(EnumClothType.GLASSES, itemWon);
                        }
                        stringBuilder.Append("\n" + "- 1 glasses !");
                        break;
                    case "cape":
                        if (isItemForMyself)
                        {
                            AddWardrobeGainFrontendOnly(EnumClothType.CAPE, itemWon);
                        }
                        stringBuilder.Append("\n" + "- 1 cape !");
                        break;
                    case "tshirt":
                        if (isItemForMyself)
                        {
                            AddWardrobeGainFrontendOnly(EnumClothType.TSHIRT, itemWon);
                        }
                        stringBuilder.Append("\n" + "- 1 tshirt !");
                        break;
                    case "gloves":
                        if (isItemForMyself)
                        {
                            AddWardrobeGainFrontendOnly(EnumClothType.LEFT_GLOVE, itemWon);
                        }
                        stringBuilder.Append("\n" + "- 1 gloves !");
                        break;
                    case "pant":
                        if (isItemForMyself)
                        {
                            AddWardrobeGainFrontendOnly(EnumClothType.PANTS, itemWon);
                        }
                        stringBuilder.Append("\n" + "- 1 pants !");
                        break;
                    case "shoes":
                        if (isItemForMyself)
                        {
                            AddWardrobeGainFrontendOnly(EnumClothType.LEFT_SHOE, itemWon);
                        }
                        stringBuilder.Append("\n" + "- 1 shoes !");
                        break;
                    case "resource":
                        if (isItemForMyself)
                        {
                            account.AddInventoryResourceItemFrontendOnly(new SkChestGain[] { itemWon });
                        }
                        stringBuilder.Append("\n" + "- 1 ressource !");
                        break;
                    case "money":
                        if (isItemForMyself)
                        {
                            // The full quantity is added to the balance.
                            account.AddMoneyFrontendOnly(itemWon.Quantity);
                        }

                        stringBuilder.Append("\n" + "- 1 money !");
                        break;
                    default:
                        break;
                }
            }

        // The wardrobe panel refreshes whether or not anything was credited.
        CanvasInterface.Instance?.goPanelWardrobe?.GetComponent<PanelWardrobe>().Refresh();

        // Returns an anonymous object with one line per gain, each reading "1" whatever the
        // quantity; the method returns null when there are no gains.
        return new
        {
            infosGainsGot = stringBuilder.ToString()
        };
    }

    /// <summary>
    /// Adds a wardrobe instance built from the gain's metadata. When that cannot be parsed, a plain
    /// instance is made with a new GUID, no affixes and the cloth id parsed from Value, or 0 if
    /// Value is not numeric.
    /// </summary>
    private void AddWardrobeGainFrontendOnly(EnumClothType clothType, SkChestGain gain)
    {
        if (account?.Wardrobe == null || gain == null)
        {
            return;
        }

        account.Wardrobe.EnsureLists();

        SkWardrobeItem instAdd = ClothItemTooltip.TryParseItem(gain.Metadata);
        if (instAdd == null)
        {
            int legacyCid = 0;
            int.TryParse(gain.Value, out legacyCid);
            instAdd = new SkWardrobeItem
            {
                Uuid = Guid.NewGuid().ToString("D"),
                ClothId = legacyCid,
                ClothType = gain.Type,
                Affixes = new List<SkClothAffixRoll>(),
                CatalogVersion = 0,
                RollSeed = 0L
            };
        }

        // The instance is filed under the slot type the caller chose, not under the gain's type
        // string.
        account.Wardrobe.AddInstanceFrontendOnly(clothType, instAdd);
    }

    /// <summary>
    /// Returns silently when the source is gone; otherwise it uses the source's position at the
    /// moment of the call.
    /// </summary>
    private void DisplayUIGainsFrontendOnly(Transform transformFrom, SkChestGain[] gains, Transform transformTo, string playername)
    {
        if (transformFrom == null)
        {
            return;
        }

        DisplayUIGainsFrontendOnly(transformFrom.position, gains, transformTo, playername);
    }

    /// <summary>Coroutine origin should match the visible source (pet sprite, etc.), not the parent logic transform.</summary>
    internal void DisplayUIGainsFrontendOnly(Vector2 positionFrom, SkChestGain[] gains, Transform transformTo, string playername)
    {
        // Each call starts its own coroutine, so several reward arcs can overlap.
        StartCoroutine(IEDisplayUIGainsFrontendOnly(positionFrom, gains, transformTo, playername));
    }

    /// <summary>
    /// Polls once per second until the kick panel exists, then sets the message; it never times
    /// out.
    /// </summary>
    public IEnumerator IEKickScene(string message = null)
    {
        while (PanelKickMessage.Instance == null)
        {
            yield return new WaitForSeconds(1.0f);
        }

        PanelKickMessage.Instance.SetMessage(message);
        yield return null;
    }
    
    /// <summary>
    /// RemoveFromRoom returns the container being removed. The loop waits frame by frame until
    /// Unity reports it destroyed, since a destroyed object compares equal to null, and then
    /// refreshes the players list.
    /// </summary>
    public IEnumerator IERemoveCharacterFromRoom(string playername)
    {
        AudioManager.Instance.PlaySfx(EnumSfx.EXIT_ROOM);
        OwnedPetsManager.Instance?.ClearPlayerTeamVisuals(playername);
        CharacterContainer characterContainer = CharacterContainer.Find(playername)?.RemoveFromRoom();
        while (characterContainer != null)
        {
            yield return new WaitForEndOfFrame();
        }

        PanelPlayersList.Instance?.Refresh();
        yield return null;
    }

    /// <summary>
    /// Creates the manager on a DontDestroyOnLoad object the first time it is needed, so later
    /// scene loads keep it.
    /// </summary>
    private OwnedPetsManager EnsureOwnedPetsManager()
    {
        if (OwnedPetsManager.Instance != null)
        {
            return OwnedPetsManager.Instance;
        }

        GameObject go = new GameObject("OwnedPetsManager");
        DontDestroyOnLoad(go);
        return go.AddComponent<OwnedPetsManager>();
    }

    /// <summary>
    /// Plays a reward burst: icons rise one after another to arc slots above the receiver, wait
    /// until all have settled, hold, pulse and fly away together. With 3 icons, the reveal gaps are
    /// 0.28 and 0.20 s and the rises take 0.4, 0.68 and 0.72 s. The hold is 0.81 s (1.06 s with
    /// equipment), pulses come 0.055 s apart, and 0.22 s pass before flying.
    /// </summary>
    private IEnumerator IEDisplayUIGainsFrontendOnly(Vector2 positionFrom, SkChestGain[] gains, Transform transformTo, string playername)
    {
        // Missing gains, receiver or gain prefab end the burst before anything is spawned.
        if (gains == null || gains.Length == 0 ||
            transformTo == null ||
            RessourcesManager.Main?.UICanvasGainItem == null)
        {
            yield break;
        }

        // One packet can carry many rewards. We compact them into a small representative
        // pile, reveal it quickly, then fly everything together in one celebratory group.
        List<(string type, string value, int visualRarity)> icons = BuildCompactGainArcIcons(gains);
        if (icons.Count == 0)
        {
            yield break;
        }

        int count = icons.Count;
        // Icons come sorted by rarity, so the first one carries the packet's highest rarity.
        int topRarity = icons[0].visualRarity;
        // One or two icons get a ceremonial pulse; more than 24 count as a big pile with faster
        // timings.
        bool ceremonialFinale = count <= 2;
        bool bigPile = count > 24;
        float holdAfterSettled = GetGainHoldAfterSettled(count, topRarity);
        // Pause before flying away: 0.28 s for one icon, 0.22 s up to three, 0.24 s for big piles
        // and 0.18 s otherwise.
        float postPulseBeforeFly = count <= 1 ? 0.28f : count <= 3 ? 0.22f : bigPile ? 0.24f : 0.18f;
        // Pulse gap: 0.09 s when ceremonial, none for big piles and 0.055 s otherwise.
        float finalePulseGap = ceremonialFinale
            ? 0.09f
            : bigPile
                ? 0f
                : 0.055f; // all tops beat together after the arcs settle

        // Build per-index reveal gaps up here (before any yield).
        float[] staggerGaps = new float[Mathf.Max(0, count - 1)];
        // Gaps are computed up front for every pair of neighbours; the last icon has no gap after
        // it.
        for (int i = 0; i < staggerGaps.Length; i++)
        {
            staggerGaps[i] = GetGainRevealStaggerGap(i, count);
        }

        List<UICanvasGainItem> gainItems = new List<UICanvasGainItem>(count);

        // Slots are computed once, from the receiver's position at this moment.
        Vector2 celebrationOrigin = transformTo.position;
        Vector2[] arcSlots = GetGainArcSlots(celebrationOrigin, icons);
        for (int i = 0; i < count; i++)
        {
            var icon = icons[i];
            Vector2 arcSlot = arcSlots[i];
            float riseDuration = GetGainRiseDuration(i, count);

            UICanvasGainItem UICanvasGainItem = UnityEngine.Object
                .Instantiate(RessourcesManager.Main.UICanvasGainItem)
                .GetComponent<UICanvasGainItem>();
            // Every roll rises to a fixed hover slot around the player.
            UICanvasGainItem.BeginRiseToArc(
                icon.type, icon.value,
                positionFrom, arcSlot,
                transformTo, riseDuration);
            // Icons are kept in reveal order, so the finale pulses and flies them in that same
            // order.
            gainItems.Add(UICanvasGainItem);

            // Each beat gets an incrementally higher whoosh pitch.
            if (i < 24)
            {
                // Only the first 24 icons play the whoosh, each one pitch step higher than the
                // last.
                AudioManager.Instance?.PlaySfxPitchStep(EnumSfx.GET_SOMETHING, i);
            }

            if (i < count - 1)
            {
                yield return new WaitForSeconds(staggerGaps[i]);
            }
        }

        // Destroyed icons compare equal to null and are ignored, so removing one does not block
        // the finale.
        while (gainItems.Exists(item => item != null && !item.IsArcSettled))
        {
            yield return null;
        }

        if (holdAfterSettled > 0f)
        {
            yield return new WaitForSeconds(holdAfterSettled);
        }

        // Finale: pile pulse before the icons fly away.
        if (bigPile)
        {
            // Big piles pulse all at once. Smaller ones pulse in sequence with the chosen gap, and
            // 1 or 2 icons use the ceremonial pulse.
            for (int i = 0; i < gainItems.Count; i++)
            {
                if (gainItems[i] != null)
                {
                    gainItems[i].PlayFinalePulse(false);
                }
            }
        }
        else
        {
            for (int i = 0; i < gainItems.Count; i++)
            {
                if (gainItems[i] != null)
                {
                    gainItems[i].PlayFinalePulse(ceremonialFinale);
                }

                if (i < gainItems.Count - 1 && finalePulseGap > 0f)
                {
                    yield return new WaitForSeconds(finalePulseGap);
                }
            }
        }

        yield return new WaitForSeconds(postPulseBeforeFly);

        // Icons destroyed in the meantime are skipped.
        foreach (var item in gainItems)
        {
            if (item != null)
            {
                item.FlyAway();
            }
        }

        yield return null;
    }

    /// <summary>
    /// Collapses huge reward packets to a few representative icons in the reveal arc.
    /// Repeated identical (type, value) rolls share one slot until the visual cap is reached.
    /// </summary>
    private static List<(string type, string value, int visualRarity)> BuildCompactGainArcIcons(SkChestGain[] gains)
    {
        var icons = new List<(string type, string value, int visualRarity)>();
        if (gains == null || gains.Length == 0)
        {
            return icons;
        }

        // Aggregate identical gains
        var aggregated = new List<(string type, string value, int visualRarity, int totalQuantity)>();
        // Identical type and value pairs merge into one entry with summed quantity, where 0 or
        // less counts as 1, and the highest rarity of the group. Null gains are skipped.
        foreach (var gain in gains)
        {
            if (gain == null)
            {
                continue;
            }

            int unitQty = gain.Quantity <= 0 ? 1 : gain.Quantity;
            int visualRarity = GetGainVisualRarity(gain);
            string type = gain.Type ?? "";
            string value = gain.Value ?? "";
            bool merged = false;
            for (int i = 0; i < aggregated.Count; i++)
            {
                var existing = aggregated[i];
                // Values compare ordinally, so "5" and "05" stay separate entries.
                if (existing.type == type && string.Equals(existing.value, value, StringComparison.Ordinal))
                {
                    aggregated[i] = (existing.type, existing.value, Math.Max(existing.visualRarity, visualRarity),
                        existing.totalQuantity + unitQty);
                    merged = true;
                    break;
                }
            }

            if (!merged)
            {
                aggregated.Add((type, value, visualRarity, unitQty));
            }
        }

        // Strongest visual first — rarest rolls lead the celebratory arc.
        aggregated = aggregated
            .OrderByDescending(g => g.visualRarity)
            .ThenBy(g => g.type)
            .ThenBy(g => g.value)
            .ToList();

        // After sorting by rarity, then type, then value, an empty list can only mean every gain
        // was null.
        if (aggregated.Count == 0)
        {
            return icons;
        }

        // Slots are handed out in two passes. First each distinct entry gets one slot until the 50
        // cap. Then each round adds one more slot to every entry that still has quantity left,
        // until the cap is hit or nothing grows. Example: 3 coins (rarity 2) and 2 of a rarity-1
        // resource give 1+1, then 2+2, then 3+2, five icons. Beyond 50 distinct entries only the
        // 50 rarest are kept.
        int[] slotCounts = new int[aggregated.Count];
        int maxSlots = MaxGainArcIcons;
        if (aggregated.Count > maxSlots)
        {
            maxSlots = Math.Min(aggregated.Count, MaxGainArcIcons);
        }

        // One presentation slot per distinct sprite outcome first.
        for (int i = 0; i < aggregated.Count && maxSlots > 0; i++)
        {
            slotCounts[i] = 1;
            maxSlots--;
        }

        // Then repeat extra slots in order (top outcome stays loudest) to show quantity.
        bool slotAdded = true;
        while (maxSlots > 0 && slotAdded)
        {
            slotAdded = false;
            for (int i = 0; i < aggregated.Count && maxSlots > 0; i++)
            {
                if (slotCounts[i] < aggregated[i].totalQuantity)
                {
                    slotCounts[i]++;
                    maxSlots--;
                    slotAdded = true;
                }
            }
        }

        // Icons are emitted grouped per entry, so equal sprites sit next to each other for the arc
        // spacing.
        for (int i = 0; i < aggregated.Count; i++)
        {
            int slots = slotCounts[i];
            for (int s = 0; s < slots; s++)
            {
                icons.Add((aggregated[i].type, aggregated[i].value, aggregated[i].visualRarity));
            }
        }

        return icons;
    }

    /// <summary>
    /// World-space hover targets (not simulated physics). Same sprite repeats cluster close
    /// together; different sprites get a bit more breathing room. Large piles tighten
    /// spacing so the celebration stays readable instead of marching off-screen.
    /// </summary>
    private static Vector2[] GetGainArcSlots(
        Vector2 origin,
        List<(string type, string value, int visualRarity)> icons)
    {
        // Same-sprite spacing depends on the count: 0.85 for a single icon, easing to 0.5 at 6
        // icons and to 0.42 at 20. Larger piles stay at 0.42 unless the 22-unit budget divided by
        // the gaps is smaller, and never go below 0.32. Four icons, for example, use lerp(0.85,
        // 0.5, 0.5) = 0.675.
        int count = icons?.Count ?? 0;
        if (count == 0)
        {
            return Array.Empty<Vector2>();
        }

        float sameSpriteSpacing = GainArcSameSpriteSpacingFew;
        if (count > 1)
        {
            if (count <= 6)
            {
                float t = Mathf.Clamp01((count - 2) / 4f);
                sameSpriteSpacing = Mathf.Lerp(GainArcSameSpriteSpacingFew, GainArcSameSpriteSpacingMid, t);
            }
            else if (count <= 20)
            {
                float t = Mathf.Clamp01((count - 6) / 14f);
                sameSpriteSpacing = Mathf.Lerp(GainArcSameSpriteSpacingMid, GainArcSameSpriteSpacingMany, t);
            }
            else
            {
                sameSpriteSpacing = GainArcSameSpriteSpacingMany;
                sameSpriteSpacing = Mathf.Min(sameSpriteSpacing, GainArcMaxPileWidth / (count - 1));
                sameSpriteSpacing = Mathf.Max(0.32f, sameSpriteSpacing);
            }
        }

        // Centres are laid out left to right: a repeat of the previous sprite adds the same-sprite
        // gap, and a new sprite adds the 0.95 group gap.
        float[] centers = new float[count];
        centers[0] = 0f;
        for (int i = 1; i < count; i++)
        {
            bool sameAsPrevious = icons[i].type == icons[i - 1].type &&
                                  string.Equals(icons[i].value, icons[i - 1].value, StringComparison.Ordinal);
            float gap = sameAsPrevious ? sameSpriteSpacing : GainArcGroupSpacing;
            centers[i] = centers[i - 1] + gap;
        }

        // Center the cluster and bow it slightly so columns read as a fan, not a bar.
        float mid = (centers[0] + centers[count - 1]) * 0.5f;
        // Slots are shifted so the row is centred on the receiver and lifted 1.45 units, dropping
        // 0.06 for each squared group width away from the middle. Three different sprites sit at
        // dx −0.95, 0 and 0.95, at heights 1.39, 1.45 and 1.39.
        Vector2[] slots = new Vector2[count];
        for (int i = 0; i < count; i++)
        {
            float dx = centers[i] - mid;
            float span = dx / GainArcGroupSpacing;
            float arcY = origin.y + 1.45f - (span * span) * 0.06f;
            slots[i] = new Vector2(origin.x + dx, arcY);
        }

        return slots;
    }

    /// <summary>Gap before the *next* icon: a longer first beat, then quickly shrinking gaps.</summary>
    private static float GetGainRevealStaggerGap(int gapIndex, int totalCount = 1)
    {
        // The first gap is 0.28 s, or 0.12 s for piles over 24. Later gaps shrink by a factor of
        // 0.72 each step from 0.20 s (0.20, 0.144, 0.104, …) down to a floor of 0.02 s, or 0.008 s
        // for big piles.
        if (gapIndex == 0)
        {
            return totalCount <= 24
                ? 0.28f
                : 0.12f;
        }

        return Mathf.Max(totalCount > 24 ? 0.008f : 0.02f, 0.20f * Mathf.Pow(0.72f, gapIndex - 1));
    }

    /// <summary>How long the winning stack waits in view after every arc has landed and pulsed.</summary>
    private static float GetGainHoldAfterSettled(int count, int topRarity)
    {
        // Hold time falls linearly from 0.85 s for one icon to 0.45 s at 21 or more, plus 0.25 s
        // when the top rarity is 4 or higher.
        float t = Mathf.Clamp01((count - 1) / 20f);
        float hold = Mathf.Lerp(GainArcSameSpriteSpacingFew, 0.45f, t);
        if (topRarity >= 4)
        {
            hold += 0.25f;
        }

        return hold;
    }

    private static float GetGainRiseDuration(int index, int count)
    {
        // Big piles rise in 0.32 s for the first icon, then 0.28 s plus 0.004 s per index, up to
        // 0.45 s. Smaller ones use 0.6 s for a lone icon or 0.4 s as the first of several, 0.68 s
        // for the second, then 0.6 s plus 0.06 s per index, capped at 0.85 s. Index 2 takes 0.72
        // s, and index 5 onwards 0.85 s.
        if (count > 24)
        {
            if (index == 0)
            {
                return 0.32f;
            }

            // Long packets: subsequent pile-ups snap up quicker; the staircase gap handles the rhythm.
            return Mathf.Min(0.45f, 0.28f + index * 0.004f);
        }

        if (index == 0)
        {
            return count > 1 ? 0.4f : 0.60f;
        }

        if (index == 1)
        {
            return 0.68f;
        }

        return Mathf.Min(0.85f, 0.60f + index * 0.06f);
    }

    /// <summary>Higher = slower rise + longer hold — skewed, not linear, so commons don't share one rhythm.</summary>
    private static int GetGainVisualRarity(SkChestGain gain)
    {
        // Null is 0, techtron 1 and money 2. Resources take their catalog rarity, or 1 when the id
        // or item is unknown, and every other type is 4.
        if (gain == null)
        {
            return 0;
        }

        if (gain.Type == "money")
        {
            return 2;
        }

        if (gain.Type == "techtron")
        {
            return 1;
        }

        if (gain.Type == "resource")
        {
            int spriteId;
            if (int.TryParse(gain.Value, out spriteId))
            {
                var item = CommonSettings.GetInventoryItemBySpriteId("resource", spriteId);
                if (item != null)
                {
                    return item.Rarity;
                }
            }

            return 1;
        }

        // Equipment drops — always dial up the celebration.
        return 4;
    }

    private void SetChestAvailable(string stringChestId, bool isPublicChestAvailable)
    {
        // Stops the previous lookup so only the latest availability is applied.
        if (CIESetChestAvailable != null)
        {
            StopCoroutine(CIESetChestAvailable);
        }

        CIESetChestAvailable = StartCoroutine(IESetChestAvailable(isPublicChestAvailable));
    }

    private IEnumerator IESetChestAvailable(bool isPublicChestAvailable)
    {
        InteractivePublicChest InteractivePublicChestFound = null;
        InteractivePublicChestFound = GameObject.FindAnyObjectByType<InteractivePublicChest>();
        // Retries every 0.1 s for up to 5 s, about 50 tries, then logs a warning and gives up.
        float timeout = 5f;
        float elapsed = 0f;
        while (InteractivePublicChestFound == null && elapsed < timeout)
        {
            yield return new WaitForSeconds(0.1f);
            elapsed += 0.1f;
            InteractivePublicChestFound = GameObject.FindAnyObjectByType<InteractivePublicChest>();
        }
        
        if (InteractivePublicChestFound != null)
        {
            Debug.Log(InteractivePublicChestFound);
            // Availability is applied to whichever public chest the scene search finds first.
            InteractivePublicChestFound.SetAvailability(isPublicChestAvailable);
        }
        else
        {
            Debug.LogWarning("InteractivePublicChest not found after timeout");
        }
    }
    public void ToggleCursorHit()
    {
        isCursorHitEnabled = !isCursorHitEnabled;
        if (isCursorHitEnabled)
        {
            Texture2D cursorTexture2D = RessourcesManager.Main.CursorShotTexture2D;
            // The hotspot is the texture centre, e.g. (16, 16) for a 32 by 32 cursor, and the
            // cursor is drawn in software mode.
            Cursor.SetCursor(cursorTexture2D, new Vector2(cursorTexture2D.width/2, cursorTexture2D.height/2),
                CursorMode.ForceSoftware);
        }
        else
        {
            // Turning it off restores the default cursor.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

    private void StartTimers()
    {
        // Each loop is stopped before it is restarted, so a second login never runs two
        // regeneration loops.
        if (CIERegenEnergy != null)
            StopCoroutine(CIERegenEnergy);

        this.CIERegenEnergy = StartCoroutine(IERegenEnergy());

        if (CIERegenHP != null)
            StopCoroutine(CIERegenHP);

        this.CIERegenHP = StartCoroutine(IERegenHP());
    }

    private IEnumerator IERegenHP()
    {
        while (true)
        {
            // Waits first and checks after, so the first HP tick comes one interval after the
            // timers start. The interval is re-read every loop, so sitting down takes effect at
            // the next wait.
            yield return new WaitForSeconds(GetHPRegenIntervalSeconds());
            if (CanRegenHP())
            {
                AddMyHPFullFlow(CommonSettings.AMOUNT_HP_GAIN_PER_LOOP);
            }
        }
    }

    private float GetHPRegenIntervalSeconds()
    {
        float interval = CommonSettings.TIME_BETWEEN_EACH_HP_GAIN_LOOP;
        if (IsSittingForHPRegen())
        {
            // Sitting divides the interval, e.g. a 4 s interval with a multiplier of 2 ticks every
            // 2 s.
            interval /= CommonSettings.HP_REGEN_SIT_SPEED_MULTIPLIER;
        }

        return interval;
    }

    private bool IsSittingForHPRegen()
    {
        if (CharacterContainer.Mine == null)
        {
            return false;
        }

        // Sitting is read from the local character's movement component; with no character the
        // player counts as not sitting.
        var mover = CharacterContainer.Mine.GetComponent<PlatformerCharacter2DCustom>();
        return mover != null && mover.IsSitting;
    }

    /// <summary>
    /// Regeneration stops at full HP, during the combat lockout after the last real damage, and
    /// while any wild pet targets this player.
    /// </summary>
    private bool CanRegenHP()
    {
        if (account == null || account.HP >= account.GetPlayerMaxHP())
        {
            return false;
        }

        if (Time.time - lastPlayerDamageTime < CommonSettings.HP_REGEN_COMBAT_LOCKOUT_SECONDS)
        {
            return false;
        }

        if (PetContainer.IsAnyWildPetTargeting(account.playername))
        {
            return false;
        }

        return true;
    }

    private IEnumerator IERegenEnergy()
    {
        while (true)
        {
            // Energy is added first and the wait comes after, so a tick happens as soon as the
            // timers start.
            AddMyEnergyFullFlow(CommonSettings.AMOUNT_ENERGY_GAIN_PER_LOOP);
            yield return new WaitForSeconds(CommonSettings.TIME_BETWEEN_EACH_ENERGY_GAIN_LOOP);
        }
    }

    public void AddMyEnergyFullFlow(float e)
    {
        if (PlayerProgressionManager.Instance != null)
        {
            // The energy_regen skill bonus percent scales each tick through
            // SkillCatalog.MultFromPercentBonus.
            float bonusPct = PlayerProgressionManager.Instance.GetSkillBonusPercent("energy_regen");
            e *= SkillCatalog.MultFromPercentBonus(bonusPct);
        }

        // AddEnergy returns the resulting energy, which drives the bar.
        float energyLeft = account.AddEnergy(e);
        CanvasInterface.Instance.SetEnergyBar(energyLeft / CommonSettings.DEFAULT_MAX_ENERGY);
    }

    public bool RemoveMyEnergyFullFlow(float e)
    {
        // Refuses without spending when the cost exceeds the energy: 3 energy against a cost of 5
        // returns false and changes nothing.
        if ((account.Energy - e) < 0)
        {
            return false;
        }

        float energyLeft = account.RemoveEnergy(e);
        CanvasInterface.Instance.SetEnergyBar(energyLeft / CommonSettings.DEFAULT_MAX_ENERGY);
        return true;
    }

    public void BuyRechargeEnergyByTechtron()
    {
    }

    public void BuyBombByTechtron()
    {
    }

    public float GetEnergy()
    {
        return account.Energy;
    }

    public void AddMyHPFullFlow(float e)
    {
        // HP changes go through GameFormula.ApplyPlayerHPDelta and then ApplyLocalHP, which clamps
        // the value, tracks damage time and handles death.
        ApplyLocalHP(GameFormula.ApplyPlayerHPDelta(account.HP, e), false);
    }

    public bool RemoveMyHPFullFlow(float e)
    {
        // Only a positive amount counts as recent damage for the regeneration lockout.
        bool playerRecentlyGotHit = e > 0f;
        ApplyLocalHP(GameFormula.ApplyPlayerHPDelta(account.HP, -e), playerRecentlyGotHit);
        return true;
    }

    public void ApplyServerConfirmedHP(float hp, bool fromDamage)
    {
        // UseHealItemVfx may hold the server value back while its effect plays; otherwise the
        // value is applied at once.
        if (UseHealItemVfx.TryDeferServerHp(hp, fromDamage))
        {
            return;
        }

        ApplyLocalHP(hp, fromDamage);
    }

    private void ApplyLocalHP(float hp, bool fromDamage)
    {
        if (account == null)
        {
            // Nothing happens before an account exists.
            return;
        }

        // The value is clamped against the player's maximum by GameFormula.ClampPlayerHP before it
        // is stored.
        float maxHp = account.GetPlayerMaxHP();
        float cleaned = GameFormula.ClampPlayerHP(hp, maxHp);

        // The damage timestamp only moves when HP actually drops, so absorbed damage or a repeated
        // value does not extend the lockout.
        if (fromDamage && cleaned < account.HP)
        {
            lastPlayerDamageTime = Time.time;
        }

        // Death is the transition from above 0 to 0 or less, so it fires once per death, and a
        // player already in the heaven map is not sent again.
        bool wasAlive = account.HP > 0f;
        account.HP = cleaned;

        // Just reached 0 outside heaven: send the player to the heaven map.
        if (wasAlive && account.HP <= 0f && !string.Equals(account.roomName, Engine.HEAVEN_MAP_NAME, StringComparison.Ordinal))
        {
            try
            {
                // Analytics errors are swallowed so they cannot stop the death handling.
                GameAnalytics.Record("player_death",
                    "map", account.roomName, "level", account.Level);
            }
            catch {}
            // The player respawns at (0, 0) in the heaven map through the normal room change.
            Engine.Main.GoToRoom(Engine.HEAVEN_MAP_NAME, 0, 0);
        }

        try
        {
            // Bar update errors are swallowed, so the HP is stored even without a working
            // interface.
            if (CanvasInterface.Instance != null && maxHp > 0.01f)
            {
                CanvasInterface.Instance.SetLifeBar(account.HP / maxHp);
            }
        }
        catch {}
    }
    
    // -------------------------------------------------------------------
    // SOFT RECONNECT
    //
    // Goal: when the socket dies mid-game (Wi‑Fi blip, server restart, etc.)
    // we do NOT nuke the world. Instead, while the same scene stays loaded, we:
    //   1. Show a "Reconnecting..." overlay after a grace delay.
    //   2. Try to reconnect (same loop as the first boot: primary → backup).
    //   3. On STCSessionResumed, only HP/Energy are refreshed and the world is kept.
    //   4. On timeout or login failure, fall back to a full reload.
    // -------------------------------------------------------------------
    private bool CanEnterSoftReconnect()
    {
        // A soft reconnect already running stays eligible, so a new drop extends it. Otherwise
        // eligibility needs a non-guest account with a spawned character, a JWT from memory or
        // prefs, and the remember flag set by a successful token login.
        if (Engine.IsSoftReconnecting)
            return true;
        if (account == null)
            return false;
        if (account.role == EnumUserRole.GUEST)
            return false;
        if (CharacterContainer.Mine == null)
            return false;
        string token = jwt;
        if (string.IsNullOrEmpty(token))
            token = PlayerPrefs.GetString(Account.PLAYERPREFS_TOKEN_KEY, null);
        bool wasLoggedIn = PlayerPrefs.GetInt(Account.PLAYERPREFS_WAS_LOGGED_IN_WITH_JWT_KEY, 0) == 1;
        return wasLoggedIn && !string.IsNullOrEmpty(token);
    }

    private void BeginSoftReconnect(string reason)
    {
        // The first call sets the 25 s realtime deadline, records the start and launches the
        // overlay. Later calls during the same reconnect only push the deadline to 25 s from now.
        if (!Engine.IsSoftReconnecting)
        {
            Engine.IsSoftReconnecting = true;
            softReconnectDeadlineRealtime = Time.realtimeSinceStartup + SoftReconnectClientTimeoutSeconds;
            GameAnalytics.Record("soft_reconnect_start", "reason", reason ?? "unknown");
            Debug.Log("Soft reconnect started reason=" + reason);
            if (softReconnectOverlayCoroutine != null)
                StopCoroutine(softReconnectOverlayCoroutine);
            softReconnectOverlayCoroutine = StartCoroutine(IESoftReconnectOverlay());
        }
        else
        {
            softReconnectDeadlineRealtime = Time.realtimeSinceStartup + SoftReconnectClientTimeoutSeconds;
        }
    }

    private IEnumerator IESoftReconnectOverlay()
    {
        // After the 1.5 s grace period, the overlay is re-shown every 0.5 s and the reload
        // triggers once the deadline passes; ending the soft reconnect stops the loop.
        yield return new WaitForSecondsRealtime(SoftReconnectOverlayDelaySeconds);
        while (Engine.IsSoftReconnecting)
        {
            if (Time.realtimeSinceStartup >= softReconnectDeadlineRealtime)
            {
                FailSoftReconnect("timeout");
                yield break;
            }
            if (CanvasLoading.Instance != null)
                CanvasLoading.Instance.Show("Reconnecting... (R)", true);
            yield return new WaitForSecondsRealtime(0.5f);
        }
    }

    private void EndSoftReconnectSuccess()
    {
        // Does nothing unless a soft reconnect is running.
        if (!Engine.IsSoftReconnecting)
            return;
        Engine.IsSoftReconnecting = false;
        if (softReconnectOverlayCoroutine != null)
        {
            StopCoroutine(softReconnectOverlayCoroutine);
            softReconnectOverlayCoroutine = null;
        }
        // The loading screen is hidden and the success recorded.
        if (CanvasLoading.Instance != null)
            CanvasLoading.Instance.Hide();
        GameAnalytics.Record("soft_reconnect_ok");
        Debug.Log("Soft reconnect OK — world kept");
    }

    private void FailSoftReconnect(string reason)
    {
        // The flag is cleared first so nothing else treats the session as resumable, then #Reload
        // is loaded.
        Engine.IsSoftReconnecting = false;
        if (softReconnectOverlayCoroutine != null)
        {
            StopCoroutine(softReconnectOverlayCoroutine);
            softReconnectOverlayCoroutine = null;
        }
        GameAnalytics.Record("soft_reconnect_fail", "reason", reason ?? "unknown");
        Debug.LogWarning("Soft reconnect failed: " + reason + " → #Reload");
        SceneManager.LoadScene("#Reload");
    }
    
    public float GetHP()
    {
        return account.HP;
    }

    private void RestartConnectionWebSocketSharp()
    {
        BootLog.Info("RestartConnectionWebSocketSharp");
        // Re-arms the one-time JWT auto-login for the new connection before starting the connect
        // coroutine.
        Engine.mustNotTryAutoLoginAnymore = false;
        StartCoroutine(ISocketClientWebSocketSharp());
    }

    internal void GoToLeftMap()
    {
        // Neighbour maps follow the Map_x_y naming by tile. Leaving Map_2_5 to the left enters
        // Map_1_5 near its right edge, at max X minus the margin, keeping the current height.
        MapManager mapManager = FindAnyObjectByType<MapManager>();
        int newX = mapManager.TileX - 1;
        int newY = mapManager.TileY;
        Engine.Main.GoToRoom("Map_" + newX + "_" + newY,
            Engine.Main.GetMaxMapLimitX() - CommonSettings.MARGIN_WHEN_CHARACTER_APPEARS_ON_MAP,
            CharacterContainer.Mine.transform.position.y);
    }

    internal void GoToRightMap()
    {
        // Moving right enters x+1 near the left edge, at min X plus the margin.
        MapManager mapManager = FindAnyObjectByType<MapManager>();
        int newX = mapManager.TileX + 1;
        int newY = mapManager.TileY;
        Engine.Main.GoToRoom("Map_" + newX + "_" + newY,
            Engine.Main.GetMinMapLimitX() + CommonSettings.MARGIN_WHEN_CHARACTER_APPEARS_ON_MAP,
            CharacterContainer.Mine.transform.position.y);
    }

    internal void GoToDownMap()
    {
        // Down lowers y by 1 and enters near the top edge; up raises y by 1 and enters near the
        // bottom edge. Both keep the current x.
        MapManager mapManager = FindAnyObjectByType<MapManager>();
        int newX = mapManager.TileX;
        int newY = mapManager.TileY - 1;
        Engine.Main.GoToRoom("Map_" + newX + "_" + newY,
            CharacterContainer.Mine.transform.position.x,
            Engine.Main.GetMaxMapLimitY() - CommonSettings.MARGIN_WHEN_CHARACTER_APPEARS_ON_MAP);
    }

    internal void GoToUpMap()
    {
        MapManager mapManager = FindAnyObjectByType<MapManager>();
        int newX = mapManager.TileX;
        int newY = mapManager.TileY + 1;
        Engine.Main.GoToRoom("Map_" + newX + "_" + newY,
            CharacterContainer.Mine.transform.position.x,
            Engine.Main.GetMinMapLimitY() + CommonSettings.MARGIN_WHEN_CHARACTER_APPEARS_ON_MAP);
    }

    /// <summary>
    /// Maps are centred on the origin, so each limit is half the map size; a width of 40 would give
    /// −20 to 20.
    /// </summary>
    internal float GetMinMapLimitX()
    {
        return 0 - CommonSettings.MAP_X_SIZE_FLOAT / 2;
    }

    internal float GetMaxMapLimitX()
    {
        return (CommonSettings.MAP_X_SIZE_FLOAT / 2);
    }

    internal float GetMinMapLimitY()
    {
        return 0 - CommonSettings.MAP_Y_SIZE_FLOAT / 2;
    }

    internal float GetMaxMapLimitY()
    {
        return (CommonSettings.MAP_Y_SIZE_FLOAT / 2);
    }

    public Action<object> CheckTypeAction(Type TypeToTest)
    {
        // Unknown types return null, and the caller's try turns the resulting call into a logged
        // exception.
        if (typeTests.Keys.Contains(TypeToTest))
        {
            return typeTests[TypeToTest];
        }

        return null;
    }

    /// <summary>
    /// Joins the fields with "|+|" and sends them as raw UTF-8, without the counter, type name or
    /// Base64 wrapping that SendClass uses.
    /// </summary>
    public static void SendSocket00(EnumSocketRequestType socketRequestType, String[] data)
    {
        if (websocketSharpClient == null)
        {
            Debug.LogWarning("Cannot send socket: websocket client is not connected");
            return;
        }

        String allMessageSplitted = String.Join("|+|", data);
        Debug.Log("SENT: " + allMessageSplitted);
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(allMessageSplitted);
        websocketSharpClient.Send(bytes);
    }
    
    /// <summary>
    /// Serializes the object with JsonUtility and frames it as counter|||TypeName|||json,
    /// incrementing the counter first. The UTF-8 bytes are Base64-encoded and that text is sent as
    /// UTF-8. Returns false without touching the counter when no client exists.
    /// </summary>
    public bool SendClass(object InstanceClass)
    {
        if (websocketSharpClient == null)
        {
            Debug.LogWarning("Cannot send class: websocket client is not connected");
            return false;
        }

        string json = JsonUtility.ToJson(InstanceClass);
        socketKey++;
        string oMessageNews = socketKey + "|||" + InstanceClass.GetType().Name + "|||" + json;
        // Classes listed in LOG_FILTER_OUT_SOCKET_CLASSES and the JWT login are never logged, so
        // the token does not appear in the log.
        if (!CommonSettings.LOG_FILTER_OUT_SOCKET_CLASSES.Contains(InstanceClass.GetType().Name) && !(InstanceClass is CTSLoginFromJWT))
        {
            Log.show("SENT: " + oMessageNews, EnumLogLevel.DATA_SENT);
        }

        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(oMessageNews);
        bytes = System.Text.Encoding.UTF8.GetBytes(System.Convert.ToBase64String(bytes));
        websocketSharpClient.Send(bytes);
        return true;
    }

    /// <summary>
    /// Stops an unfinished room change before starting the new one, so only the latest destination
    /// is loaded.
    /// </summary>
    public void GoToRoom(string name, float defaultPositionX, float defaultPositionY, string spawnMarkerName = null)
    {
        if (CGoToRoom != null)
            StopCoroutine(CGoToRoom);

        CGoToRoom = StartCoroutine(IGoToRoom(name, defaultPositionX, defaultPositionY, spawnMarkerName));
    }

    private IEnumerator IGoToRoom(string roomKeyName, float defaultPositionX, float defaultPositionY, string spawnMarkerName = null)
    {
        
        // Full room change: stop and hide when the map cannot be loaded, flush the last position,
        // clear the old view, then load the new map additively and make it active. Finally it
        // announces the room to the server and spawns this player with the velocity it had.
        RoomNameInfoData roomInfoData = new RoomNameInfoData(roomKeyName);
        CharacterContainer characterContainerMine = CharacterContainer.Mine;
        string mapKey = roomInfoData.GetRoomKeyName();

        // A missing map leaves the player in the current room, with velocity zeroed and the
        // loading screen hidden.
        if (!MapSceneLoader.CanLoad(mapKey))
        {
            Debug.LogWarning("No Map available next: " + mapKey);
            AnalyticsTracker.NotifyMapMissing(mapKey);
            if (characterContainerMine != null)
            {
                characterContainerMine.GetComponent<Rigidbody2D>().linearVelocity = Vector3.zero;
            }
            CanvasLoading.Instance?.Hide();
            yield return null;
            yield break;
        }

        Debug.Log("DebugStep2 ");
        Vector3 lastVelocity = Vector3.zero;
        // The last position is queued and sent before the character is destroyed, and its velocity
        // is kept for the new character.
        if (characterContainerMine != null) {
            Debug.Log("Send the last position known ");
            characterContainerMine.AddSnapshotSequencePositionToQueue();
            characterContainerMine.SendSequencePositionsQueue();
            lastVelocity = characterContainerMine.GetComponent<Rigidbody2D>().linearVelocity;
        }

        // The loading screen is shown before the old view is torn down.
        CanvasLoading.Instance.Show(Translate.Get("Loading..."), true);
        // Teardown of the old room and its scene unload finish before the new map starts loading.
        yield return StartCoroutine(CleanRoomView());

        Log.show("LoadScene() " + mapKey, EnumLogLevel.MAIN_FUNCTION);
        yield return MapSceneLoader.LoadAdditive(mapKey);

        Scene loadedMap = SceneManager.GetSceneByName(mapKey);
        // A load that did not produce a valid, loaded scene stops here with the loader hidden;
        // roomName then stays null after CleanRoomView.
        if (!loadedMap.IsValid() || !loadedMap.isLoaded)
        {
            Debug.LogWarning("Map load failed: " + mapKey);
            AnalyticsTracker.NotifyMapMissing(mapKey);
            CanvasLoading.Instance.Hide();
            yield break;
        }

        // Making the map active places later instantiations, such as the character below, in that
        // scene.
        SceneManager.SetActiveScene(loadedMap);

        // With a spawn marker, the given coordinates become offsets from the marker's position; if
        // the marker is missing they stay absolute.
        if (!string.IsNullOrEmpty(spawnMarkerName))
        {
            var spawnMarker = GameObject.Find(spawnMarkerName);
            if (spawnMarker != null)
            {
                defaultPositionX = spawnMarker.transform.position.x + defaultPositionX;
                defaultPositionY = spawnMarker.transform.position.y + defaultPositionY;
            }
        }
        // roomName is set before CTSJoinRoom is sent, because the join, room info and decoration
        // handlers drop packets whose room differs from it. Between CleanRoomView and here it is
        // null, so only packets without a room name are accepted.
        account.roomName = roomInfoData.GetRoomKeyName();
        SendClass(new CTSJoinRoom()
        {
            Username = account.playername,
            Room = roomInfoData.GetRoomKeyName(),
            InitialX = defaultPositionX,
            InitialY = defaultPositionY,
            AverageFPSSinceGameStart = Engine.GetAverageFPSSinceGameStart()
        });
        // The quest UI refreshes as soon as the new room name is set.
        QuestsManager.RefreshQuestUi();

        // This player's character is spawned locally, then given the stored effects and team
        // colour, followed by the owned pet visuals.
        CharacterContainer characterContainer = UnityEngine.Object
            .Instantiate(RessourcesManager.Main.CharacterContainerPrefab).GetComponent<CharacterContainer>();
        characterContainer.Setup(true, false, account.money, account.gender, (int)account.role,
            account.Level, account.playername, account.SkinConfig,
            new Vector2(defaultPositionX, defaultPositionY), lastVelocity,
            true, account.PremiumType, GetSpokenLanguageString(), account.CountryCode);
        characterContainer.SetEffects(account.Effects.ToArray());
        characterContainer.SetTeamColor(account.ColorEventTeam);
        EnsureOwnedPetsManager().RefreshLocalTeamVisuals();
        PanelPlayersList.Instance?.Refresh();
        // NPCs are spawned last, after this player's character.
        SetupRoom(roomInfoData);

        // Waits one frame before hiding the loader, refreshing the interface and starting the
        // preload of neighbouring maps.
        yield return new WaitForEndOfFrame();
        CanvasLoading.Instance.Hide();
        CanvasInterface.Instance.Refresh();
        
        AnalyticsTracker.NotifyMapEnter(roomInfoData.GetRoomKeyName());
        // Preloading of neighbouring maps is started through MapSceneLoader.
        MapSceneLoader.StartPreloadAdjacentMaps(this, mapKey);

        yield return null;
    }

    private void SetupRoom(RoomNameInfoData roomInfoData)
    {
        Debug.LogWarning("DebugStep2 npcs");
        Debug.LogWarning(roomInfoData);
        IEGenerateNPCS(roomInfoData);
        Debug.LogWarning("DebugStep22 npcs");
    }

    private void IEGenerateNPCS(RoomNameInfoData roomInfoData)
    {
        // Named interiors get no NPCs. Outdoor tiles spawn each NPC from GameManager's list with
        // the guest role, no money and no premium.
        if (roomInfoData == null || roomInfoData.IsNamedInterior)
        {
            return;
        }

        List<RaNPCS> npcs = GameManager.GetNPCSForRoom(roomInfoData.tileX, roomInfoData.tileY);
        Debug.LogWarning("DebugStep1 ");
        Debug.LogWarning(npcs);
        Debug.LogWarning(roomInfoData.tileX);
        Debug.LogWarning(roomInfoData.tileY);
        foreach (RaNPCS raNPCS in npcs)
        {
            CharacterContainer characterContainer = UnityEngine.Object
                .Instantiate(RessourcesManager.Main.CharacterContainerPrefab).GetComponent<CharacterContainer>();
            int role = (int)EnumUserRole.GUEST;
            characterContainer.Setup(false, true, 0, raNPCS.gender, role, raNPCS.level, raNPCS.name,
                SkSkinConfig.Parse(raNPCS.character_settings), new Vector2(raNPCS.pos_x, raNPCS.pos_y), Vector3.zero,
                raNPCS.is_right_side, EnumPremiumType.NONE, null, null);
        }
    }

    IEnumerator CleanRoomView()
    {
        // Clears roomName first so room-filtered handlers ignore packets for the old room during
        // teardown. Pets, death markers, all characters including this player's, gain icons and
        // action buttons are destroyed, and the old map scene is unloaded. When roomName was
        // already null there is no scene to unload.
        string oldScene = account.roomName;
        account.roomName = null;
        Log.show("CleanRoomView()", EnumLogLevel.MAIN_FUNCTION);
        // The camera stops following before this player's character is destroyed.
        Camera.main.GetComponent<Camera2DFollowCustom>().target = null;
        PetContainer.DestroyAllActive();
        PetContainer.ClearDeathPositions();
        foreach (CharacterContainer characterLast in GameObject.FindObjectsByType<CharacterContainer>())
        {
            GameObject.Destroy(characterLast.gameObject);
        }
        
        foreach (UICanvasGainItem uiCanvasGainitem in GameObject.FindObjectsByType<UICanvasGainItem>())
        {
            GameObject.Destroy(uiCanvasGainitem.gameObject);
        }

        foreach (UIMapElementActionButton uiMapElementActionButton in GameObject.FindObjectsByType<UIMapElementActionButton>())
        {
            GameObject.Destroy(uiMapElementActionButton.gameObject);
        }
        
        if (oldScene != null)
        {
            yield return MapSceneLoader.Unload(oldScene);
        }
                
        yield return true;
    }

    /// <summary>
    /// Closes and forgets the static client. Afterwards both send methods refuse, and the receive
    /// loop ends at its next null check.
    /// </summary>
    public void DisconnectSocket()
    {
        BootLog.Checkpoint("DisconnectSocket client=" + (websocketSharpClient != null));
        if (websocketSharpClient != null)
        {
            Debug.Log("DisconnectSocket from Client");
            websocketSharpClient.Close();
            websocketSharpClient = null;
            BootLog.Checkpoint("DisconnectSocket closed");
        }
    }

    /// <summary>
    /// Tells the server we are leaving on purpose (CTSEndSession) so the close is not treated
    /// as an unintentional drop. Call before <see cref="DisconnectSocket"/>
    /// for Restart / quit / Apple ID exit.
    /// </summary>
    public void NotifyIntentionalDisconnect()
    {
        // Must come before DisconnectSocket, because SendClass needs the open client; send errors
        // are only logged.
        try
        {
            if (websocketSharpClient != null)
            {
                SendClass(new CTSEndSession());
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("NotifyIntentionalDisconnect: " + e.Message);
        }
    }

    private void OnApplicationQuit()
    {
        // The end-session message goes out before the socket is closed.
        NotifyIntentionalDisconnect();
        DisconnectSocket();
        Debug.Log("OnApplicationQuit");
    }

    /// <summary>
    /// Shows or updates the target's action button when this player is within range and the
    /// condition holds. Otherwise it hides and deletes any existing button and refreshes the mobile
    /// touch HUD, a refresh the show path does not do.
    /// </summary>
    internal static void DisplayActionButtonIfNearby(GameObject goTarget, Transform transform, float distanceMax, bool condition, Func<bool> funcAction, Sprite RessourcesManager_SPRITE_ = null, bool fullColorInventoryIcon = false, Func<bool> funcActionSecondary = null, Sprite secondarySprite = null, bool secondaryFullColor = false)
    {
        if ((UtilsUnity.IsMyCharacterNearByChest(transform.position, distanceMax))
            && (condition))
        {
            UIMapElementActionButton.FindOrCreate(goTarget, true).SetActionsAndShow(funcAction, transform,
                RessourcesManager_SPRITE_, fullColorInventoryIcon,
                funcActionSecondary, secondarySprite, secondaryFullColor);
            return;
        }

        UIMapElementActionButton.FindOrCreate(goTarget, false)?.HideDelete();

        UIMapElementActionButton.RefreshMobileTouchHud();
    }

    public bool IsMyPlayerGuestAndTriggerRestrictedFlowIfTrue()
    {
        return GuestGate.Block("restricted");
    }
    
    /// <summary>
    /// Guards the login-button bounce so overlapping calls do nothing.
    /// </summary>
    private bool _isAnimatingLoginButton = false;
    private IEnumerator IEHighLightButtonLogin(GameObject go)
    {
        if (!_isAnimatingLoginButton)
        {
            _isAnimatingLoginButton = true;
            GameObject goBtnLogin = CanvasInterface.Instance.goButtonLogin;
            Vector3 initialScale = goBtnLogin.transform.localScale;
            Vector3 initialLocalPosition = goBtnLogin.transform.localPosition;
            float duration = 0.2f;
            float distanceY = 50f;
            // Two bounces, each moving 50 units down and scaling to 1.2 over 0.2 s, then returning
            // over 0.2 s: 0.8 s in all, ending on the initial position and scale.
            LeanTween.moveLocalY(goBtnLogin, initialLocalPosition.y - distanceY, duration);
            LeanTween.scale(goBtnLogin, new Vector2(1.2f, 1.2f), duration);
            yield return new WaitForSeconds(duration);
            LeanTween.moveLocalY(goBtnLogin, initialLocalPosition.y, duration);
            LeanTween.scale(goBtnLogin, initialScale, duration);
            yield return new WaitForSeconds(duration);
            LeanTween.moveLocalY(goBtnLogin, initialLocalPosition.y - distanceY, duration);
            LeanTween.scale(goBtnLogin, new Vector2(1.2f, 1.2f), duration);
            yield return new WaitForSeconds(duration);
            LeanTween.moveLocalY(goBtnLogin, initialLocalPosition.y, duration);
            LeanTween.scale(goBtnLogin, initialScale, duration);
            yield return new WaitForSeconds(duration);
            _isAnimatingLoginButton = false;
        }
    }
}
