/*
 * Settings panel that ties each button GameObject to a GameSettings change and writes the
 * resulting value into a paired label. Awake only registers Instance. Start runs WireAll to put
 * one action on each button and wires the close button. OnShow loads the settings, sets which
 * optional rows are visible and redraws every label. Each click handler changes one setting and
 * then calls RefreshLabels; some also play a sound, refresh nameplates or notify push
 * notifications. Update toggles the panel with O unless an input field has focus, and any
 * unassigned button or label is skipped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Persisted UI / display / audio / input settings.
/// Scene: CanvasInterface → child PanelSettings. Assign buttons + labels in Inspector.
/// Toggle panel with <b>O</b> (unless typing in an input field).
/// </summary>
[AddComponentMenu("Dranono/Panel Settings")]
public class PanelSettings : PanelBase
{
    /// <summary>
    /// Set in Awake, or found later by EnsureExists.
    /// </summary>
    public static PanelSettings Instance;

    /// <summary>
    /// Every button field has a matching label field: the button's child Button gets the click
    /// action, and the label's child text shows the current value.
    /// </summary>
    [Header("Audio - Ambient")]
    public GameObject goButtonAmbientVolume;
    public GameObject goLabelAmbientVolume;

    [Header("Audio - SFX")]
    public GameObject goButtonSfxVolume;
    public GameObject goLabelSfxVolume;

    [Header("Audio - Chat")]
    public GameObject goButtonChatVolume;
    public GameObject goLabelChatVolume;

    [Header("Audio - Music")]
    public GameObject goButtonMusicVolume;
    public GameObject goLabelMusicVolume;

    [Header("Audio - Master")]
    public GameObject goButtonMasterVolume;
    public GameObject goLabelMasterVolume;

    [Header("Display")]
    public GameObject goButtonFullscreen;
    public GameObject goLabelFullscreen;
    public GameObject goButtonVSync;
    public GameObject goLabelVSync;
    public GameObject goButtonFps;
    public GameObject goLabelFps;
    public GameObject goButtonUiScale;
    public GameObject goLabelUiScale;

    [Header("Input / Language")]
    public GameObject goButtonLanguage;
    public GameObject goLabelLanguage;
    public GameObject goButtonKeyboard;
    public GameObject goLabelKeyboard;

    [Header("Gameplay UX")]
    public GameObject goButtonDamageNumbers;
    public GameObject goLabelDamageNumbers;
    public GameObject goButtonScreenShake;
    public GameObject goLabelScreenShake;
    public GameObject goButtonOtherPlayerNames;
    public GameObject goLabelOtherPlayerNames;
    public GameObject goButtonChatTimestamps;
    public GameObject goLabelChatTimestamps;
    public GameObject goButtonReduceCombatJuice;
    public GameObject goLabelReduceCombatJuice;
    public GameObject goButtonEdgePeek;
    public GameObject goLabelEdgePeek;

    [Header("Notifications (Android) - assign GO button+label pairs")]
    public GameObject goButtonPushReminders;
    public GameObject goLabelPushReminders;
    public GameObject goButtonQuietHours;
    public GameObject goLabelQuietHours;
    [Header("Actions")]
    public GameObject goButtonResetDefaults;
    public GameObject goLabelResetDefaults;

    public Button closeButton;

    protected override void Awake()
    {
        BootLog.Info("PanelSettings.Awake begin");
        Instance = this;
        base.Awake();
        BootLog.Info("PanelSettings.Awake done (WireAll deferred to Start)");
    }

    private void Start()
    {
        BootLog.Info("PanelSettings.Start → WireAll begin");
        // Unity runs every Awake before any Start, so the buttons are wired after all objects in
        // the scene have woken.
        WireAll();
        if (closeButton != null)
        {
            // Listeners added at runtime are cleared first, so Hide is attached only once.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(Hide);
            TooltipSourceHandler.Bind(closeButton, "Close settings", KeyCode.None, TooltipPlacement.AboveCursor);
        }
        BootLog.Info("PanelSettings.Start → WireAll end");
    }

    public static void EnsureExists()
    {
        if (Instance != null) return;
        // Inactive objects are included, so a panel that starts disabled is still found.
        Instance = FindAnyObjectByType<PanelSettings>(FindObjectsInactive.Include);
        if (Instance == null)
            Debug.LogWarning("PanelSettings missing in scene — add under CanvasInterface.");
    }

    public override void OnShow()
    {
        base.OnShow();
        // Settings are loaded before the visibility checks and labels read them.
        GameSettings.EnsureLoaded();
        ApplyKeyboardOptionVisibility();
        ApplyPushOptionsVisibility();
        RefreshLabels();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.O) && !IsTypingInInput())
        {
            Toggle();
        }
    }

    // ------------------------------------------------------------------
    // Wiring
    // ------------------------------------------------------------------

    private void WireAll()
    {
        WireCycle(goButtonAmbientVolume, () =>
        {
            // CycleVolumeIndex returns the step after the current one, and the label is redrawn
            // right after it is stored.
            GameSettings.SetAmbientVolumeIndex(GameSettings.CycleVolumeIndex(GameSettings.AmbientVolumeIndex));
            RefreshLabels();
            AudioManager.Instance?.PlaySfx(EnumSfx.BUTTON_ACTION_CLICK);
        });
        WireCycle(goButtonSfxVolume, () =>
        {
            GameSettings.SetSfxVolumeIndex(GameSettings.CycleVolumeIndex(GameSettings.SfxVolumeIndex));
            RefreshLabels();
            AudioManager.Instance?.PlaySfx(EnumSfx.BUTTON_ACTION_CLICK);
        });
        WireCycle(goButtonChatVolume, () =>
        {
            GameSettings.SetChatVolumeIndex(GameSettings.CycleVolumeIndex(GameSettings.ChatVolumeIndex));
            RefreshLabels();
            // Chat volume is previewed with the chat bubble sound instead of the button click.
            AudioManager.Instance?.PlaySfx(EnumSfx.MESSAGE_BUBBLE_ROOM, true);
        });
        WireCycle(goButtonMusicVolume, () =>
        {
            // Changing the music volume plays no sound.
            GameSettings.SetMusicVolumeIndex(GameSettings.CycleVolumeIndex(GameSettings.MusicVolumeIndex));
            RefreshLabels();
        });
        WireCycle(goButtonMasterVolume, () =>
        {
            GameSettings.SetMasterVolumeIndex(GameSettings.CycleVolumeIndex(GameSettings.MasterVolumeIndex));
            RefreshLabels();
            AudioManager.Instance?.PlaySfx(EnumSfx.BUTTON_ACTION_CLICK);
        });
        WireCycle(goButtonFullscreen, () => { GameSettings.SetFullscreen(!GameSettings.Fullscreen); RefreshLabels(); });
        WireCycle(goButtonVSync, () => { GameSettings.SetVSync(!GameSettings.VSync); RefreshLabels(); });
        WireCycle(goButtonFps, () => { GameSettings.CycleFps(); RefreshLabels(); });
        WireCycle(goButtonUiScale, () => { GameSettings.CycleUiScale(); RefreshLabels(); AudioManager.Instance?.PlaySfx(EnumSfx.BUTTON_ACTION_CLICK); });
        // The language pair is always hidden and gets no click action.
        if (goButtonLanguage != null) goButtonLanguage.SetActive(false);
        if (goLabelLanguage != null) goLabelLanguage.SetActive(false);
        // Keyboard visibility is applied here when wiring as well as on each OnShow.
        ApplyKeyboardOptionVisibility();
        WireCycle(goButtonKeyboard, () => { GameSettings.SetKeyboardQwerty(!GameSettings.KeyboardQwerty); RefreshLabels(); });
        WireCycle(goButtonDamageNumbers, () => { GameSettings.SetShowDamageNumbers(!GameSettings.ShowDamageNumbers); RefreshLabels(); });
        WireCycle(goButtonScreenShake, () => { GameSettings.SetScreenShake(!GameSettings.ScreenShake); RefreshLabels(); });
        // Every CharacterContainer is refreshed, so the nameplate change is visible at once.
        WireCycle(goButtonOtherPlayerNames, () => { GameSettings.SetShowOtherPlayerNames(!GameSettings.ShowOtherPlayerNames); RefreshOtherPlayerNameplates(); RefreshLabels(); });
        WireCycle(goButtonChatTimestamps, () => { GameSettings.SetChatTimestamps(!GameSettings.ChatTimestamps); RefreshLabels(); });
        WireCycle(goButtonReduceCombatJuice, () => { GameSettings.SetReduceCombatJuice(!GameSettings.ReduceCombatJuice); RefreshLabels(); });
        WireCycle(goButtonEdgePeek, () => { GameSettings.SetAllowEdgePeek(!GameSettings.AllowEdgePeek); RefreshLabels(); });
        // Both notification options tell PlayerPushNotifications about the change after storing
        // it.
        WireCycle(goButtonPushReminders, () => { GameSettings.CyclePushReminders(); RefreshLabels(); PlayerPushNotifications.OnSettingsChanged(); });
        WireCycle(goButtonQuietHours, () => { GameSettings.CycleQuietHours(); RefreshLabels(); PlayerPushNotifications.OnSettingsChanged(); });
        WireCycle(goButtonResetDefaults, () =>
        {
            // After a reset, every label is redrawn and push notifications are told, since
            // reminders and quiet hours may have changed too.
            GameSettings.ResetToDefaults();
            RefreshLabels();
            PlayerPushNotifications.OnSettingsChanged();
            AudioManager.Instance?.PlaySfx(EnumSfx.BUTTON_ACTION_CLICK);
        });
    }

    /// <summary>
    /// Rebuilds every label from the current GameSettings values through Translate.Get. Pairs whose
    /// label is not assigned are skipped by SetLabel.
    /// </summary>
    public void RefreshLabels()
    {
        SetLabel(goLabelAmbientVolume, GameSettings.FormatVolumeLabel(Translate.Get("Ambient Volume"), GameSettings.AmbientVolumeIndex));
        SetLabel(goLabelSfxVolume, GameSettings.FormatVolumeLabel(Translate.Get("SFX Volume"), GameSettings.SfxVolumeIndex));
        SetLabel(goLabelChatVolume, GameSettings.FormatVolumeLabel(Translate.Get("Chat Volume"), GameSettings.ChatVolumeIndex));
        SetLabel(goLabelMusicVolume, GameSettings.FormatVolumeLabel(Translate.Get("Music Volume"), GameSettings.MusicVolumeIndex));
        SetLabel(goLabelMasterVolume, GameSettings.FormatVolumeLabel(Translate.Get("Master Volume"), GameSettings.MasterVolumeIndex));
        SetLabel(goLabelFullscreen, Translate.Get("Fullscreen") + ": " + OnOff(GameSettings.Fullscreen));
        SetLabel(goLabelVSync, Translate.Get("VSync") + ": " + OnOff(GameSettings.VSync));
        SetLabel(goLabelFps, Translate.Get("Frame Rate") + ": " + Translate.Get(GameSettings.FpsDisplayLabel()));
        // At 100 the label reads "UI Scale: 100% (Default)" once translated; at 125 it reads "UI
        // Scale: 125%".
        SetLabel(goLabelUiScale, Translate.Get("UI Scale") + ": " + GameSettings.UiScalePercent + "%" + (GameSettings.UiScalePercent == 100 ? " " + Translate.Get("(Default)") : ""));
        // QWERTY shows WASD, otherwise ZQSD.
        SetLabel(goLabelKeyboard, Translate.Get("Move keys") + ": " + (GameSettings.KeyboardQwerty ? "WASD" : "ZQSD"));
        SetLabel(goLabelDamageNumbers, Translate.Get("Damage Numbers") + ": " + OnOff(GameSettings.ShowDamageNumbers));
        SetLabel(goLabelScreenShake, Translate.Get("Screen Shake") + ": " + OnOff(GameSettings.ScreenShake));
        SetLabel(goLabelOtherPlayerNames, Translate.Get("Other Player Names") + ": " + OnOff(GameSettings.ShowOtherPlayerNames));
        SetLabel(goLabelChatTimestamps, Translate.Get("Chat Timestamps") + ": " + OnOff(GameSettings.ChatTimestamps));
        SetLabel(goLabelReduceCombatJuice, Translate.Get("Reduce Combat Juice") + ": " + OnOff(GameSettings.ReduceCombatJuice));
        SetLabel(goLabelEdgePeek, Translate.Get("Edge Peek") + ": " + OnOff(GameSettings.AllowEdgePeek));
        // The whole push text comes from GameSettings and is then translated.
        SetLabel(goLabelPushReminders, Translate.Get(GameSettings.PushRemindersDisplayLabel()));
        SetLabel(goLabelQuietHours, Translate.Get(GameSettings.QuietHoursDisplayLabel()));
        SetLabel(goLabelResetDefaults, Translate.Get("Reset to Defaults"));
    }

    private static string OnOff(bool value)
    {
        return Translate.Get(value ? "ON" : "OFF");
    }

    private void ApplyKeyboardOptionVisibility()
    {
        // HasHardwareKeyboard returns true, so the keyboard pair is always shown.
        bool hasKey = HasHardwareKeyboard();
        if (goButtonKeyboard != null) goButtonKeyboard.SetActive(hasKey);
        if (goLabelKeyboard != null) goLabelKeyboard.SetActive(hasKey);
    }

    private void ApplyPushOptionsVisibility()
    {
        // IsPushSettingsVisible returns false, so both notification pairs are hidden on every
        // show.
        bool show = IsPushSettingsVisible();
        SetGoActive(goButtonPushReminders, show);
        SetGoActive(goLabelPushReminders, show);
        SetGoActive(goButtonQuietHours, show);
        SetGoActive(goLabelQuietHours, show);
    }

    private static bool IsPushSettingsVisible()
    {
        // Keep push settings in code, but do not expose a dead/advertising UI path in
        // the shared shell.
        return false;
    }

    private static void SetGoActive(GameObject go, bool active)
    {
        if (go != null) go.SetActive(active);
    }

    private static bool HasHardwareKeyboard()
    {
        return true;
    }

    private static void RefreshOtherPlayerNameplates()
    {
        // Inactive characters are not found by this search and are not refreshed here.
        foreach (var cc in FindObjectsByType<CharacterContainer>(FindObjectsSortMode.None))
            cc.RefreshPlayernameVisibilityFromSettings();
    }

    /// <summary>
    /// Does nothing if the button field is null or has no Button in its children. Inactive children
    /// are searched too, so hidden buttons are still wired. Runtime listeners are replaced, which
    /// leaves exactly this action.
    /// </summary>
    private static void WireCycle(GameObject goButton, UnityEngine.Events.UnityAction action)
    {
        if (goButton == null) return;
        Button b = goButton.GetComponentInChildren<Button>(true);
        if (b == null) return;
        b.onClick.RemoveAllListeners();
        b.onClick.AddListener(action);
    }

    private static void SetLabel(GameObject goLabel, string text)
    {
        if (goLabel == null) return;
        // A TextMeshPro text is used when one exists; otherwise the legacy Text is used. If
        // neither is found, nothing happens.
        TextMeshProUGUI tmp = goLabel.GetComponentInChildren<TextMeshProUGUI>(true);
        if (tmp != null)
        {
            tmp.text = text;
            return;
        }
        Text t = goLabel.GetComponentInChildren<Text>(true);
        if (t != null) t.text = text;
    }

    private static bool IsTypingInInput()
    {
        // No event system or no selected object means the player is not typing. Only the selected
        // object itself is checked for an input field.
        if (EventSystem.current == null) return false;
        GameObject go = EventSystem.current.currentSelectedGameObject;
        if (go == null) return false;
        return go.GetComponent<TMP_InputField>() != null
            || go.GetComponent<InputField>() != null;
    }
}
