/*
 * Guest panel holding the login and register buttons. It shows itself at Start and is kept
 * reachable through CanvasInterface. Login toggles the login panel; register records an analytics
 * event and opens the website's registration URL in the player's language. PulseGateButtons shows
 * the panel if it is hidden and plays a punch of position and scale on both buttons. Each button's
 * rest position and scale are captured once; every bounce starts from them, and disabling the
 * panel restores them so an interrupted tween leaves no offset.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Giriş yapmadan önceki Giriş / Kayıt butonları; kısa bir yukarı zıplama ile dikkat çekebilir.
/// </summary>
public class PanelButtonsGuest : PanelBase
{
    public GameObject goButtonLogin;
    public GameObject goButtonRegister;

    private Vector2 _loginBaseAnchored;
    private Vector2 _registerBaseAnchored;
    private Vector3 _loginBaseScale = Vector3.one;
    private Vector3 _registerBaseScale = Vector3.one;
    private bool _baseAnchoredCaptured;
    private bool _baseScaleCaptured;

    /// <summary>
    /// A bounce uses a position punch of (0,-36), a scale punch of +0.28 on each axis, and a
    /// duration of 0.55 seconds.
    /// </summary>
    private const float BouncePunchY = -36f;
    private const float BounceScalePunch = 0.28f;
    private const float BounceDuration = 0.55f;

    void Start()
    {
        CanvasInterface.Instance.panelButtonsGuest = this;
        Show();

        // A failure while labeling the login button is swallowed so the rest of Start still runs.
        try
        {
            goButtonLogin.GetComponentInChildren<Text>().text = Translate.Get("Login");
        }
        catch
        {
        }

        goButtonRegister.GetComponentInChildren<Text>().text = Translate.Get("Register");
        goButtonLogin.GetComponent<Button>().onClick.AddListener(delegate()
        {
            CanvasInterface.Instance.panelLogin.Toggle();
        });

        // The register Button is looked up among the children, while login's Button is expected on
        // the object itself.
        goButtonRegister.GetComponentInChildren<Button>().onClick.AddListener(delegate()
        {
            GameAnalytics.Record("register_click");
            // The language falls back to "en" when Engine.Main is null.
            Application.OpenURL(CommonSettings.BuildWebsiteRegisterUrl(Engine.Main != null ? Engine.Main.GetLanguageString() : "en"));
        });

        // OnEnable usually captures the rest pose first; the captured flags make these later calls
        // no-ops.
        CaptureBaseAnchored();
        CaptureBaseScale();
    }

    private void OnEnable()
    {
        CaptureBaseAnchored();
        CaptureBaseScale();
    }

    private void OnDisable()
    {
        // Killing the tweens and snapping back ensures that a bounce cut off part-way does not
        // leave the buttons displaced when the panel is enabled again.
        KillBounceTweens();
        ResetAnchored();
        ResetScale();
    }

    /// <summary>Giriş/Kayıt ekranda kalmalı; panel gizliyse göster ve hatırlatma animasyonunu oynat.</summary>
    public static void PulseGateButtons()
    {
        // This returns quietly if CanvasInterface is missing or this panel's Start has not
        // registered it yet.
        PanelButtonsGuest panel = CanvasInterface.Instance != null ? CanvasInterface.Instance.panelButtonsGuest : null;
        if (panel == null)
            return;
        if (panel.IsHidden())
            panel.Show();
        panel.PlayBounceUp();
    }

    /// <summary>
    /// Unlike other panels, this one plays no open sound when shown.
    /// </summary>
    protected override bool ShouldPlaySfxOnShow()
    {
        return false;
    }

    private void PlayBounceUp()
    {
        CaptureBaseAnchored();
        CaptureBaseScale();
        BounceOne(goButtonLogin, _loginBaseAnchored, _loginBaseScale);
        BounceOne(goButtonRegister, _registerBaseAnchored, _registerBaseScale);
    }

    private static void BounceOne(GameObject go, Vector2 baseAnchored, Vector3 baseScale)
    {
        if (go == null)
            return;
        RectTransform rt = go.GetComponent<RectTransform>();
        if (rt == null)
            return;

        // Killing running tweens and resetting to the rest pose makes rapid repeat pulses restart
        // cleanly instead of stacking offsets.
        rt.DOKill();
        rt.anchoredPosition = baseAnchored;
        rt.localScale = baseScale;

        rt
            .DOPunchAnchorPos(new Vector2(0f, BouncePunchY), BounceDuration, 8, 0.55f)
            .SetUpdate(true)
            .SetEase(Ease.OutQuad);

        rt
            .DOPunchScale(Vector3.one * BounceScalePunch, BounceDuration, 8, 0.55f)
            .SetUpdate(true)
            .SetEase(Ease.OutQuad);
    }

    private void KillBounceTweens()
    {
        if (goButtonLogin != null)
            goButtonLogin.transform.DOKill();
        if (goButtonRegister != null)
            goButtonRegister.transform.DOKill();
    }

    private void CaptureBaseAnchored()
    {
        if (_baseAnchoredCaptured)
            return;

        RectTransform loginRT = goButtonLogin != null ? goButtonLogin.GetComponent<RectTransform>() : null;
        RectTransform registerRT = goButtonRegister != null ? goButtonRegister.GetComponent<RectTransform>() : null;
        if (loginRT != null)
            _loginBaseAnchored = loginRT.anchoredPosition;
        if (registerRT != null)
            _registerBaseAnchored = registerRT.anchoredPosition;
        // If only one button exists at the first capture, the other keeps a default base of zero
        // position, and it is never captured later.
        _baseAnchoredCaptured = loginRT != null || registerRT != null;
    }

    private void ResetAnchored()
    {
        if (!_baseAnchoredCaptured)
            return;
        RectTransform loginRT = goButtonLogin != null ? goButtonLogin.GetComponent<RectTransform>() : null;
        RectTransform registerRT = goButtonRegister != null ? goButtonRegister.GetComponent<RectTransform>() : null;
        if (loginRT != null)
            loginRT.anchoredPosition = _loginBaseAnchored;
        if (registerRT != null)
            registerRT.anchoredPosition = _registerBaseAnchored;
    }

    private void CaptureBaseScale()
    {
        if (_baseScaleCaptured)
            return;
        if (goButtonLogin != null)
            _loginBaseScale = goButtonLogin.transform.localScale;
        if (goButtonRegister != null)
            _registerBaseScale = goButtonRegister.transform.localScale;
        // As with the position, a button missing at capture time keeps a base scale of one.
        _baseScaleCaptured = goButtonLogin != null || goButtonRegister != null;
    }

    private void ResetScale()
    {
        if (!_baseScaleCaptured)
            return;
        if (goButtonLogin != null)
            goButtonLogin.transform.localScale = _loginBaseScale;
        if (goButtonRegister != null)
            goButtonRegister.transform.localScale = _registerBaseScale;
    }

    public bool TryGetLoginButtonRect(out RectTransform rect)
    {
        return TryGetButtonRect(goButtonLogin, out rect);
    }

    public bool TryGetRegisterButtonRect(out RectTransform rect)
    {
        return TryGetButtonRect(goButtonRegister, out rect);
    }

    private static bool TryGetButtonRect(GameObject go, out RectTransform rect)
    {
        rect = null;
        // An inactive or missing object yields false with a null rect.
        if (go == null || !go.activeInHierarchy)
            return false;
        // The Button on the object is preferred, then the first Button among its children,
        // inactive ones included, and finally the object's own RectTransform.
        Button btn = go.GetComponent<Button>() ?? go.GetComponentInChildren<Button>(true);
        if (btn != null)
        {
            rect = btn.transform as RectTransform;
            return rect != null;
        }
        rect = go.GetComponent<RectTransform>();
        return rect != null;
    }
}
