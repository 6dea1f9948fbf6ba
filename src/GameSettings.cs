/*
 * Keeps the player's preferences as static properties, reads them from PlayerPrefs under one key
 * prefix, and pushes them into audio, display, the canvas and localization. Load reads every key
 * with a fallback and clamps stored indexes into the step tables. Save writes every setting except
 * language and flushes. Apply loads first if needed, then pushes audio, display, UI scale and
 * keyboard layout. Setters change one value and by default save and reapply only the matching
 * group, while the gameplay toggles only save. Language is never persisted, so each Load derives
 * it from the system language.
 */
using UnityEngine;

/// <summary>
/// Player preferences persisted with PlayerPrefs.
/// Call Apply() after Load() so audio, display, UI scale and keyboard layout match.
/// </summary>
public static class GameSettings
{
    /// <summary>
    /// Stored as its int value. PushPlantsEnabled and PushMarketplaceEnabled compare with &gt;=,
    /// CyclePushReminders wraps with % 3, and ClampPushReminders caps at All. A new mode therefore
    /// changes all four unless it is placed with care.
    /// </summary>
    public enum PushRemindersMode
    {
        Off = 0,
        Plants = 1,
        All = 2
    }

    /// <summary>
    /// Stored as its int value. CycleQuietHours wraps with % 3 and ClampQuietHours caps at Late, so
    /// a new mode added after Late needs both updated, plus a case in GetQuietHoursLocalRange and
    /// the label.
    /// </summary>
    public enum QuietHoursMode
    {
        /// <summary>No suppression.</summary>
        Always = 0,
        /// <summary>09:00–21:00 local (default).</summary>
        Day = 1,
        /// <summary>10:00–22:00 local.</summary>
        Late = 2
    }

    /// <summary>
    /// Every key below is built from this prefix, so changing it makes existing saves unreachable
    /// and every setting falls back to its default.
    /// </summary>
    const string PrefPrefix = "dranono.settings.";
    const string KeyAmbient = PrefPrefix + "ambient";
    const string KeySfx = PrefPrefix + "sfx";
    const string KeyChat = PrefPrefix + "chat";
    const string KeyMusic = PrefPrefix + "music";
    const string KeyMaster = PrefPrefix + "master";
    const string KeyFullscreen = PrefPrefix + "fullscreen";
    /// <summary>
    /// Only read by Load, which deletes it. Save never writes it.
    /// </summary>
    const string KeyLanguage = PrefPrefix + "language";
    const string KeyKeyboardQwerty = PrefPrefix + "keyboard_qwerty";
    const string KeyVSync = PrefPrefix + "vsync";
    const string KeyFps = PrefPrefix + "fps";
    const string KeyUiScale = PrefPrefix + "ui_scale";
    const string KeyUiScaleAndroidBaselineV2 = PrefPrefix + "ui_scale_android_baseline_v2";
    /// <summary>
    /// Equals UiScaleSteps[5]. It is the fallback for a missing key, the target for saves that are
    /// too small and for ResetToDefaults, and the value that UiScaleDisplayLabel marks "(Default)".
    /// </summary>
    public const int DefaultUiScalePercent = 100;
    const string KeyDamageNumbers = PrefPrefix + "damage_numbers";
    const string KeyScreenShake = PrefPrefix + "screen_shake";
    const string KeyOtherPlayerNames = PrefPrefix + "other_player_names";
    const string KeyChatTimestamps = PrefPrefix + "chat_timestamps";
    const string KeyReduceCombatJuice = PrefPrefix + "reduce_combat_juice";
    const string KeyEdgePeek = PrefPrefix + "edge_peek";
    const string KeyPushReminders = PrefPrefix + "push_reminders";
    const string KeyQuietHours = PrefPrefix + "quiet_hours";

    /// <summary>
    /// VolumeSteps and VolumeLabels are parallel arrays. The volume properties hold an index into
    /// both, so index 5 means 1f and "100%". The two arrays must keep the same length.
    /// </summary>
    public static readonly float[] VolumeSteps = { 0f, 0.03f, 0.25f, 0.5f, 0.75f, 1f };
    public static readonly string[] VolumeLabels = { "OFF", "3%", "25%", "50%", "75%", "100%" };
    /// <summary>
    /// Parallel arrays: CycleLanguage walks the codes, and LanguageDisplayLabel returns the label
    /// at the same index as the matching code.
    /// </summary>
    public static readonly string[] LanguageCodes = LocaleCatalog.Codes;
    public static readonly string[] LanguageLabels = LocaleCatalog.NativeNames;
    /// <summary>
    /// A step of 0 means no cap. ApplyDisplay turns it into -1 for Application.targetFrameRate, and
    /// FpsLabels shows it as "Unlimited". The default FpsIndex of 1 is 60.
    /// </summary>
    public static readonly int[] FpsSteps = { 30, 60, 120, 0 };
    public static readonly string[] FpsLabels = { "30", "60", "120", "Unlimited" };
    /// <summary>
    /// Ten-percent steps from 50 to 150. Save stores the percent rather than the index, and Load
    /// maps it back to the nearest step.
    /// </summary>
    public static readonly int[] UiScaleSteps = { 50, 60, 70, 80, 90, 100, 110, 120, 130, 140, 150 };

    /// <summary>
    /// These initializers hold until Load runs. After that the PlayerPrefs value, or the fallback
    /// passed to GetInt, wins.
    /// </summary>
    public static int AmbientVolumeIndex { get; private set; } = 5;
    public static int SfxVolumeIndex { get; private set; } = 5;
    public static int ChatVolumeIndex { get; private set; } = 5;
    public static int MusicVolumeIndex { get; private set; } = 5;
    public static int MasterVolumeIndex { get; private set; } = 5;
    public static bool Fullscreen { get; private set; } = true;
    public static string LanguageCode { get; private set; } = "en";
    public static bool KeyboardQwerty { get; private set; } = true;
    public static bool VSync { get; private set; } = true;
    public static int FpsIndex { get; private set; } = 1;
    public static int UiScaleIndex { get; private set; } = 5;
    public static bool ShowDamageNumbers { get; private set; } = true;
    public static bool ScreenShake { get; private set; } = true;
    public static bool ShowOtherPlayerNames { get; private set; } = true;
    public static bool ChatTimestamps { get; private set; } = false;
    public static bool ReduceCombatJuice { get; private set; } = false;
    public static bool AllowEdgePeek { get; private set; } = true;
    public static PushRemindersMode PushReminders { get; private set; } = PushRemindersMode.All;
    public static QuietHoursMode QuietHours { get; private set; } = QuietHoursMode.Day;

    /// <summary>
    /// Set only at the end of Load and never cleared. EnsureLoaded uses it so that the first use of
    /// any reader triggers one Load.
    /// </summary>
    static bool _loaded;

    /// <summary>
    /// The getters clamp again, so an out-of-range index still picks a real step. For example,
    /// index 9 clamps to 5 and yields 1f.
    /// </summary>
    public static float AmbientVolume => VolumeSteps[ClampVolumeIndex(AmbientVolumeIndex)];
    public static float SfxVolume => VolumeSteps[ClampVolumeIndex(SfxVolumeIndex)];
    public static float ChatVolume => VolumeSteps[ClampVolumeIndex(ChatVolumeIndex)];
    public static float MusicVolume => VolumeSteps[ClampVolumeIndex(MusicVolumeIndex)];
    public static float MasterVolume => VolumeSteps[ClampVolumeIndex(MasterVolumeIndex)];
    /// <summary>
    /// Yields 0 for the Unlimited step, which ApplyDisplay handles.
    /// </summary>
    public static int TargetFrameRate => FpsSteps[ClampFpsIndex(FpsIndex)];
    public static int UiScalePercent => UiScaleSteps[ClampUiScaleIndex(UiScaleIndex)];
    /// <summary>
    /// For example, UiScaleIndex 3 gives 80 percent and a multiplier of 0.8f.
    /// </summary>
    public static float UiScaleMultiplier => UiScalePercent / 100f;

    /// <summary>
    /// Overwrites every in-memory value from PlayerPrefs, so unsaved changes made with save flags
    /// off are lost.
    /// </summary>
    public static void Load()
    {
        AmbientVolumeIndex = ClampVolumeIndex(PlayerPrefs.GetInt(KeyAmbient, 5));
        SfxVolumeIndex = ClampVolumeIndex(PlayerPrefs.GetInt(KeySfx, 5));
        ChatVolumeIndex = ClampVolumeIndex(PlayerPrefs.GetInt(KeyChat, 5));
        MusicVolumeIndex = ClampVolumeIndex(PlayerPrefs.GetInt(KeyMusic, 5));
        MasterVolumeIndex = ClampVolumeIndex(PlayerPrefs.GetInt(KeyMaster, 5));
        // With no saved key, the fallback is the window's current fullscreen state rather than the
        // true used by ResetToDefaults.
        Fullscreen = PlayerPrefs.GetInt(KeyFullscreen, Screen.fullScreen ? 1 : 0) == 1;
        // Any language left from an earlier save is removed and flushed immediately, so HasKey is
        // false on later loads.
        if (PlayerPrefs.HasKey(KeyLanguage))
        {
            // Never apply a saved language on load.
            PlayerPrefs.DeleteKey(KeyLanguage);
            PlayerPrefs.Save();
        }

        // Only the system language decides the code. For example, SystemLanguage.German gives
        // "de", and SystemLanguage.Japanese is not mapped by FromSystemLanguage and gives "en".
        LanguageCode = DetectDefaultLanguage();
        // HasKey decides the branch, so the fallback of 1 in GetInt is never used. A player with
        // no saved choice gets the French-based detection instead.
        KeyboardQwerty = PlayerPrefs.HasKey(KeyKeyboardQwerty)
            ? PlayerPrefs.GetInt(KeyKeyboardQwerty, 1) == 1
            : DetectDefaultKeyboardQwerty();
        VSync = PlayerPrefs.GetInt(KeyVSync, 1) == 1;
        FpsIndex = ClampFpsIndex(PlayerPrefs.GetInt(KeyFps, 1));
        // A saved 95 lies 5 from both 90 (index 4) and 100 (index 5). The strict comparison in
        // NearestUiScaleIndex keeps the first, so 90 is chosen. A saved 30 is below 50 and gives
        // index 5.
        UiScaleIndex = IndexFromSavedPercent(PlayerPrefs.GetInt(KeyUiScale, DefaultUiScalePercent));
        MaybeMigrateAndroidUiScaleAfterBaselineV2();
        ShowDamageNumbers = PlayerPrefs.GetInt(KeyDamageNumbers, 1) == 1;
        ScreenShake = PlayerPrefs.GetInt(KeyScreenShake, 1) == 1;
        ShowOtherPlayerNames = PlayerPrefs.GetInt(KeyOtherPlayerNames, 1) == 1;
        ChatTimestamps = PlayerPrefs.GetInt(KeyChatTimestamps, 1) == 1;
        ReduceCombatJuice = PlayerPrefs.GetInt(KeyReduceCombatJuice, 0) == 1;
        AllowEdgePeek = PlayerPrefs.GetInt(KeyEdgePeek, 1) == 1;
        // Out-of-range ints from old or edited saves are clamped, so 7 becomes All and -1 becomes
        // Off.
        PushReminders = ClampPushReminders(PlayerPrefs.GetInt(KeyPushReminders, (int)PushRemindersMode.All));
        QuietHours = ClampQuietHours(PlayerPrefs.GetInt(KeyQuietHours, (int)QuietHoursMode.Day));
        // Set last, so EnsureLoaded calls made during this method would still see false.
        _loaded = true;
    }

    /// <summary>
    /// Apply, ApplyLanguageFiles, ToSystemLanguage and several display labels call this, so they
    /// work even if no one called Load.
    /// </summary>
    public static void EnsureLoaded()
    {
        if (!_loaded)
            Load();
    }

    /// <summary>
    /// Rewrites every key each time, not just the changed one. Every setter with its save flag on
    /// pays for a full write and a flush with PlayerPrefs.Save.
    /// </summary>
    public static void Save()
    {
        PlayerPrefs.SetInt(KeyAmbient, AmbientVolumeIndex);
        PlayerPrefs.SetInt(KeySfx, SfxVolumeIndex);
        PlayerPrefs.SetInt(KeyChat, ChatVolumeIndex);
        PlayerPrefs.SetInt(KeyMusic, MusicVolumeIndex);
        PlayerPrefs.SetInt(KeyMaster, MasterVolumeIndex);
        PlayerPrefs.SetInt(KeyFullscreen, Fullscreen ? 1 : 0);
        PlayerPrefs.SetInt(KeyKeyboardQwerty, KeyboardQwerty ? 1 : 0);
        PlayerPrefs.SetInt(KeyVSync, VSync ? 1 : 0);
        PlayerPrefs.SetInt(KeyFps, FpsIndex);
        // Writes the percent, not UiScaleIndex, so a saved scale keeps its meaning if the step
        // table changes. Load maps it back through IndexFromSavedPercent.
        PlayerPrefs.SetInt(KeyUiScale, UiScalePercent);
        PlayerPrefs.SetInt(KeyDamageNumbers, ShowDamageNumbers ? 1 : 0);
        PlayerPrefs.SetInt(KeyScreenShake, ScreenShake ? 1 : 0);
        PlayerPrefs.SetInt(KeyOtherPlayerNames, ShowOtherPlayerNames ? 1 : 0);
        PlayerPrefs.SetInt(KeyChatTimestamps, ChatTimestamps ? 1 : 0);
        PlayerPrefs.SetInt(KeyReduceCombatJuice, ReduceCombatJuice ? 1 : 0);
        PlayerPrefs.SetInt(KeyEdgePeek, AllowEdgePeek ? 1 : 0);
        PlayerPrefs.SetInt(KeyPushReminders, (int)PushReminders);
        PlayerPrefs.SetInt(KeyQuietHours, (int)QuietHours);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Language files are not reloaded here; ApplyLanguageFiles is separate. If nothing has loaded
    /// yet, EnsureLoaded reads PlayerPrefs before anything is pushed.
    /// </summary>
    public static void Apply()
    {
        EnsureLoaded();
        ApplyAudio();
        ApplyDisplay();
        ApplyUiScale();
        ApplyKeyboardToCanvas();
    }

    /// <summary>
    /// Calls Load unconditionally, so it discards in-memory changes even when settings were already
    /// loaded. Apply's own EnsureLoaded is then a no-op.
    /// </summary>
    public static void LoadAndApply()
    {
        BootLog.Info("GameSettings.LoadAndApply begin");
        Load();
        BootLog.Info("GameSettings.LoadAndApply → Apply");
        Apply();
        BootLog.Info("GameSettings.LoadAndApply end");
    }

    /// <summary>
    /// Does nothing if no AudioManager exists yet, so it must be called again once one does. Each
    /// call pushes all five channel levels, not only the one that changed.
    /// </summary>
    public static void ApplyAudio()
    {
        if (AudioManager.Instance == null)
            return;
        AudioManager.Instance.SetMasterVolume(MasterVolume);
        AudioManager.Instance.SetAmbienceVolume(AmbientVolume);
        AudioManager.Instance.SetSfxVolume(SfxVolume);
        AudioManager.Instance.SetChatVolume(ChatVolume);
        AudioManager.Instance.SetMusicVolume(MusicVolume);
    }

    public static void ApplyDisplay()
    {
        QualitySettings.vSyncCount = VSync ? 1 : 0;
        // Unlimited (0) becomes -1, Unity's value for the platform default rate. On desktop, Unity
        // ignores targetFrameRate while vSyncCount is nonzero, so the fps choice only matters with
        // VSync off.
        Application.targetFrameRate = TargetFrameRate <= 0 ? -1 : TargetFrameRate;
        // Fullscreen uses the borderless FullScreenWindow mode, not exclusive mode.
        Screen.fullScreenMode = Fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
    }

    /// <summary>
    /// Does nothing without a CanvasInterface, so a canvas created later needs this called again to
    /// get the stored layout.
    /// </summary>
    public static void ApplyKeyboardToCanvas()
    {
        if (CanvasInterface.Instance == null)
            return;
        CanvasInterface.Instance.isKeyboardQwerty = KeyboardQwerty;
        CanvasInterface.Instance.isKeyboardTypeDetectedYet = true;
    }

    /// <summary>
    /// SetLanguageCode reaches this when its reload flag is on. The code is turned into a file name
    /// by LocaleCatalog and handed to LocalizationManager, and nothing happens if no
    /// LocalizationManager exists.
    /// </summary>
    public static void ApplyLanguageFiles()
    {
        EnsureLoaded();
        if (LocalizationManager.instance == null)
            return;
        string file = LocaleCatalog.GetLocFileName(LanguageCode);
        LocalizationManager.instance.LoadLocalizedText(file);
    }

    /// <summary>
    /// Round-trips the current code. For example, "zh-tw" becomes ChineseTraditional and any
    /// unmatched code becomes English.
    /// </summary>
    public static SystemLanguage ToSystemLanguage()
    {
        EnsureLoaded();
        return CodeToSystemLanguage(LanguageCode);
    }

    /// <summary>
    /// Covers only the locales the game ships. Plain Chinese is treated as Simplified, and every
    /// other language, including English, gives "en".
    /// </summary>
    public static string FromSystemLanguage(SystemLanguage lang)
    {
        switch (lang)
        {
            case SystemLanguage.French: return "fr";
            case SystemLanguage.German: return "de";
            case SystemLanguage.Spanish: return "es";
            case SystemLanguage.Portuguese: return "pt";
            case SystemLanguage.Italian: return "it";
            case SystemLanguage.Polish: return "pl";
            case SystemLanguage.Russian: return "ru";
            case SystemLanguage.Turkish: return "tr";
            case SystemLanguage.Indonesian: return "id";
            case SystemLanguage.Vietnamese: return "vi";
            case SystemLanguage.Thai: return "th";
            case SystemLanguage.ChineseSimplified: return "zh-cn";
            case SystemLanguage.ChineseTraditional: return "zh-tw";
            case SystemLanguage.Chinese: return "zh-cn";
            default: return "en";
        }
    }

    /// <summary>
    /// Normalizes first, so callers may pass raw codes. Both "zh-tw" and "zh-hk" map to
    /// ChineseTraditional, but going back through FromSystemLanguage yields "zh-tw", so "zh-hk"
    /// does not round-trip.
    /// </summary>
    public static SystemLanguage CodeToSystemLanguage(string code)
    {
        switch (LocaleCatalog.Normalize(code))
        {
            case "fr": return SystemLanguage.French;
            case "de": return SystemLanguage.German;
            case "es": return SystemLanguage.Spanish;
            case "pt": return SystemLanguage.Portuguese;
            case "it": return SystemLanguage.Italian;
            case "pl": return SystemLanguage.Polish;
            case "ru": return SystemLanguage.Russian;
            case "tr": return SystemLanguage.Turkish;
            case "id": return SystemLanguage.Indonesian;
            case "vi": return SystemLanguage.Vietnamese;
            case "th": return SystemLanguage.Thai;
            case "zh-cn": return SystemLanguage.ChineseSimplified;
            case "zh-tw":
            case "zh-hk": return SystemLanguage.ChineseTraditional;
            default: return SystemLanguage.English;
        }
    }

    /// <summary>A saved loc code is never applied at startup.</summary>
    public static bool HasSavedLanguage()
    {
        // The constant result agrees with Load, which deletes any saved language key before
        // reading settings.
        return false;
    }

    /// <summary>
    /// Returns the next index without storing it. Indexes wrap from 5 to 0 (OFF), and an
    /// out-of-range 9 is clamped to 5 first, so it also gives 0.
    /// </summary>
    public static int CycleVolumeIndex(int current)
    {
        int idx = ClampVolumeIndex(current);
        return (idx + 1) % VolumeSteps.Length;
    }

    /// <summary>
    /// For example, ("Music", 2) gives "Music: 25%". Out-of-range indexes are clamped before
    /// lookup.
    /// </summary>
    public static string FormatVolumeLabel(string prefix, int index)
    {
        return prefix + ": " + VolumeLabels[ClampVolumeIndex(index)];
    }

    /// <summary>
    /// With saveAndApply false only memory changes. The caller must then Save and call ApplyAudio
    /// itself, which lets several channels be batched into one write. The other four volume setters
    /// follow the same pattern.
    /// </summary>
    public static void SetAmbientVolumeIndex(int index, bool saveAndApply = true)
    {
        AmbientVolumeIndex = ClampVolumeIndex(index);
        if (saveAndApply)
        {
            Save();
            ApplyAudio();
        }
    }

    public static void SetSfxVolumeIndex(int index, bool saveAndApply = true)
    {
        SfxVolumeIndex = ClampVolumeIndex(index);
        if (saveAndApply)
        {
            Save();
            ApplyAudio();
        }
    }

    public static void SetChatVolumeIndex(int index, bool saveAndApply = true)
    {
        ChatVolumeIndex = ClampVolumeIndex(index);
        if (saveAndApply)
        {
            Save();
            ApplyAudio();
        }
    }

    public static void SetMusicVolumeIndex(int index, bool saveAndApply = true)
    {
        MusicVolumeIndex = ClampVolumeIndex(index);
        if (saveAndApply)
        {
            Save();
            ApplyAudio();
        }
    }

    public static void SetMasterVolumeIndex(int index, bool saveAndApply = true)
    {
        MasterVolumeIndex = ClampVolumeIndex(index);
        if (saveAndApply)
        {
            Save();
            ApplyAudio();
        }
    }

    /// <summary>
    /// ApplyDisplay also reapplies VSync and the frame cap, not only the window mode.
    /// </summary>
    public static void SetFullscreen(bool value, bool saveAndApply = true)
    {
        Fullscreen = value;
        if (saveAndApply)
        {
            Save();
            ApplyDisplay();
        }
    }

    /// <summary>
    /// Only the in-memory code changes and, with the flag on, the localization file reloads. Save
    /// never writes language, so the choice lasts only until the next Load.
    /// </summary>
    public static void SetLanguageCode(string code, bool saveAndReload = true)
    {
        LanguageCode = NormalizeLanguage(code);
        if (saveAndReload)
            ApplyLanguageFiles();
    }

    /// <summary>
    /// Matches with ordinal ==. If the current code is not in LanguageCodes, idx stays 0 and the
    /// cycle jumps to the second entry. The last entry wraps to the first.
    /// </summary>
    public static void CycleLanguage(bool saveAndReload = true)
    {
        int idx = 0;
        for (int i = 0; i < LanguageCodes.Length; i++)
        {
            if (LanguageCodes[i] == LanguageCode)
            {
                idx = i;
                break;
            }
        }
        idx = (idx + 1) % LanguageCodes.Length;
        SetLanguageCode(LanguageCodes[idx], saveAndReload);
    }

    /// <summary>
    /// ApplyKeyboardToCanvas only reaches an existing canvas; otherwise the value waits in memory
    /// and PlayerPrefs.
    /// </summary>
    public static void SetKeyboardQwerty(bool qwerty, bool saveAndApply = true)
    {
        KeyboardQwerty = qwerty;
        if (saveAndApply)
        {
            Save();
            ApplyKeyboardToCanvas();
        }
    }

    public static void SetVSync(bool value, bool saveAndApply = true)
    {
        VSync = value;
        if (saveAndApply)
        {
            Save();
            ApplyDisplay();
        }
    }

    /// <summary>
    /// Out-of-range indexes are clamped, so 7 becomes 3, the Unlimited step.
    /// </summary>
    public static void SetFpsIndex(int index, bool saveAndApply = true)
    {
        FpsIndex = ClampFpsIndex(index);
        if (saveAndApply)
        {
            Save();
            ApplyDisplay();
        }
    }

    /// <summary>
    /// Steps 30 → 60 → 120 → Unlimited, then back to 30.
    /// </summary>
    public static void CycleFps(bool saveAndApply = true)
    {
        SetFpsIndex((ClampFpsIndex(FpsIndex) + 1) % FpsSteps.Length, saveAndApply);
    }

    public static void SetUiScaleIndex(int index, bool saveAndApply = true)
    {
        UiScaleIndex = ClampUiScaleIndex(index);
        if (saveAndApply)
        {
            Save();
            ApplyUiScale();
        }
    }

    /// <summary>
    /// Wraps from 150 back to 50, since the modulo uses the step count of 11.
    /// </summary>
    public static void CycleUiScale(bool saveAndApply = true)
    {
        SetUiScaleIndex((ClampUiScaleIndex(UiScaleIndex) + 1) % UiScaleSteps.Length, saveAndApply);
    }

    /// <summary>
    /// Reports the effective percent, so an out-of-range index is already clamped here.
    /// </summary>
    public static string UiScaleDisplayLabel()
    {
        if (UiScalePercent == DefaultUiScalePercent)
            return "UI Scale: " + UiScalePercent + "% (Default)";
        return "UI Scale: " + UiScalePercent + "%";
    }

    static void MaybeMigrateAndroidUiScaleAfterBaselineV2()
    {
        // Disabled — keep player's saved UI scale as-is.
    }

    /// <summary>
    /// Sets nothing itself; Engine.onResizeWindow does the scaling. If Engine.Main or
    /// CanvasInterface.Instance is missing, the new scale only shows once onResizeWindow next runs.
    /// </summary>
    public static void ApplyUiScale()
    {
        EnsureLoaded();
        // Canvas scaleFactor updates in Engine.onResizeWindow.
        if (Engine.Main != null && CanvasInterface.Instance != null)
            Engine.Main.onResizeWindow();
    }

    /// <summary>
    /// These display toggles are saved but not pushed anywhere, so their effect depends on other
    /// code reading the property again.
    /// </summary>
    public static void SetShowDamageNumbers(bool value, bool save = true)
    {
        ShowDamageNumbers = value;
        if (save) Save();
    }

    public static void SetScreenShake(bool value, bool save = true)
    {
        ScreenShake = value;
        if (save) Save();
    }

    public static void SetShowOtherPlayerNames(bool value, bool save = true)
    {
        ShowOtherPlayerNames = value;
        if (save) Save();
    }

    public static void SetChatTimestamps(bool value, bool save = true)
    {
        ChatTimestamps = value;
        if (save) Save();
    }

    public static void SetReduceCombatJuice(bool value, bool save = true)
    {
        ReduceCombatJuice = value;
        if (save) Save();
    }

    public static void SetAllowEdgePeek(bool value, bool save = true)
    {
        AllowEdgePeek = value;
        if (save) Save();
    }

    public static void SetPushReminders(PushRemindersMode mode, bool save = true)
    {
        PushReminders = ClampPushReminders((int)mode);
        if (save) Save();
    }

    /// <summary>
    /// Hard-coded % 3 wraps All back to Off, giving Off → Plants → All → Off.
    /// </summary>
    public static void CyclePushReminders(bool save = true)
    {
        int next = ((int)PushReminders + 1) % 3;
        SetPushReminders((PushRemindersMode)next, save);
    }

    public static void SetQuietHours(QuietHoursMode mode, bool save = true)
    {
        QuietHours = ClampQuietHours((int)mode);
        if (save) Save();
    }

    /// <summary>
    /// Wraps Late back to Always, giving Always → Day → Late → Always.
    /// </summary>
    public static void CycleQuietHours(bool save = true)
    {
        int next = ((int)QuietHours + 1) % 3;
        SetQuietHours((QuietHoursMode)next, save);
    }

    /// <summary>
    /// Relies on the enum's numeric order: Plants and All enable plant reminders, and only All
    /// enables marketplace reminders.
    /// </summary>
    public static bool PushPlantsEnabled => PushReminders >= PushRemindersMode.Plants;
    public static bool PushMarketplaceEnabled => PushReminders >= PushRemindersMode.All;

    /// <summary>
    /// The default branch covers All and any other value.
    /// </summary>
    public static string PushRemindersDisplayLabel()
    {
        EnsureLoaded();
        switch (PushReminders)
        {
            case PushRemindersMode.Off: return "Reminders: OFF";
            case PushRemindersMode.Plants: return "Reminders: Plants";
            default: return "Reminders: Plants + Sales";
        }
    }

    /// <summary>
    /// Always means no suppression, hence the "OFF" label.
    /// </summary>
    public static string QuietHoursDisplayLabel()
    {
        EnsureLoaded();
        switch (QuietHours)
        {
            case QuietHoursMode.Always: return "Quiet hours: OFF";
            case QuietHoursMode.Day: return "Quiet hours: 9-21";
            default: return "Quiet hours: 10-22";
        }
    }

    /// <summary>
    /// Hour range [start, end) in the player's local clock for the current quiet hours mode.
    /// Always yields the whole day (0–24).
    /// </summary>
    public static void GetQuietHoursLocalRange(out int startHourInclusive, out int endHourExclusive)
    {
        EnsureLoaded();
        switch (QuietHours)
        {
            case QuietHoursMode.Always:
                startHourInclusive = 0;
                endHourExclusive = 24;
                return;
            case QuietHoursMode.Late:
                startHourInclusive = 10;
                endHourExclusive = 22;
                return;
            // Covers Day, giving 9 to 21, so hour 21 is already outside the range.
            default:
                startHourInclusive = 9;
                endHourExclusive = 21;
                return;
        }
    }

    /// <summary>
    /// The language and keyboard layout are detected again from the system. Apply runs after Save,
    /// so if nothing had loaded yet, its Load reads back these same defaults. Language files are
    /// not reloaded here.
    /// </summary>
    public static void ResetToDefaults()
    {
        AmbientVolumeIndex = 5;
        SfxVolumeIndex = 5;
        ChatVolumeIndex = 5;
        MusicVolumeIndex = 5;
        MasterVolumeIndex = 5;
        Fullscreen = true;
        LanguageCode = DetectDefaultLanguage();
        KeyboardQwerty = DetectDefaultKeyboardQwerty();
        VSync = true;
        FpsIndex = 1;
        // An exact match, so this yields index 5.
        UiScaleIndex = IndexOfPercent(DefaultUiScalePercent);
        ShowDamageNumbers = true;
        ScreenShake = true;
        ShowOtherPlayerNames = true;
        ChatTimestamps = true;
        ReduceCombatJuice = false;
        AllowEdgePeek = true;
        PushReminders = PushRemindersMode.All;
        QuietHours = QuietHoursMode.Day;
        Save();
        Apply();
    }

    /// <summary>
    /// Clamping before the cast keeps the result a defined enum value.
    /// </summary>
    static PushRemindersMode ClampPushReminders(int value)
    {
        return (PushRemindersMode)Mathf.Clamp(value, 0, (int)PushRemindersMode.All);
    }

    static QuietHoursMode ClampQuietHours(int value)
    {
        return (QuietHoursMode)Mathf.Clamp(value, 0, (int)QuietHoursMode.Late);
    }

    static int ClampVolumeIndex(int index)
    {
        return Mathf.Clamp(index, 0, VolumeSteps.Length - 1);
    }

    static int ClampFpsIndex(int index)
    {
        return Mathf.Clamp(index, 0, FpsSteps.Length - 1);
    }

    static int ClampUiScaleIndex(int index)
    {
        return Mathf.Clamp(index, 0, UiScaleSteps.Length - 1);
    }

    /// <summary>
    /// Tries an exact step first and otherwise falls back to the nearest step.
    /// </summary>
    static int IndexOfPercent(int percent)
    {
        for (int i = 0; i < UiScaleSteps.Length; i++)
        {
            if (UiScaleSteps[i] == percent)
                return i;
        }
        return NearestUiScaleIndex(percent);
    }

    /// <summary>
    /// Linear scan with a strict &lt; so ties go to the lower step. For example, 95 gives 90, 200
    /// gives 150 and 0 gives 50.
    /// </summary>
    static int NearestUiScaleIndex(int percent)
    {
        int best = 0;
        int bestDist = int.MaxValue;
        for (int i = 0; i < UiScaleSteps.Length; i++)
        {
            int d = Mathf.Abs(UiScaleSteps[i] - percent);
            if (d < bestDist)
            {
                bestDist = d;
                best = i;
            }
        }
        return best;
    }

    /// <summary>
    /// Saves above the top step are not special-cased and map to 150 through the nearest search.
    /// </summary>
    static int IndexFromSavedPercent(int saved)
    {
        // Saves below the smallest step fall back to the default.
        if (saved < UiScaleSteps[0])
            return IndexOfPercent(DefaultUiScalePercent);
        return NearestUiScaleIndex(saved);
    }

    static string NormalizeLanguage(string code)
    {
        return LocaleCatalog.Normalize(code);
    }

    /// <summary>
    /// Used by Load and ResetToDefaults. The result is always one of the codes returned by
    /// FromSystemLanguage.
    /// </summary>
    static string DetectDefaultLanguage()
    {
        return FromSystemLanguage(Application.systemLanguage);
    }

    /// <summary>
    /// Best spoken-language code for the current device / UI culture (e.g. "fr", "en").
    /// Prefers the hint, then the current UI culture and current culture, and finally
    /// <see cref="Application.systemLanguage"/>.
    /// </summary>
    public static string DetectBestSpokenLanguage(string preferredHint = null)
    {
        if (TryParseSpokenCode(preferredHint, out var fromHint))
            return fromHint;

        if (TryCultureSpokenCode(System.Globalization.CultureInfo.CurrentUICulture, out var fromUi))
            return fromUi;

        if (TryCultureSpokenCode(System.Globalization.CultureInfo.CurrentCulture, out var fromCur))
            return fromCur;

        return MapSystemLanguageToSpoken(Application.systemLanguage);
    }

    static bool TryCultureSpokenCode(System.Globalization.CultureInfo culture, out string code)
    {
        code = null;
        // The invariant culture reports the two-letter name "iv", which would otherwise pass as a
        // valid code, so it is rejected here.
        if (culture == null || culture.Equals(System.Globalization.CultureInfo.InvariantCulture))
            return false;
        string iso = culture.TwoLetterISOLanguageName;
        return TryParseSpokenCode(iso, out code);
    }

    /// <summary>Normalize language tags (e.g. en-US, fr_FR, pt-BR) to two-letter codes.</summary>
    public static bool TryParseSpokenCode(string raw, out string code)
    {
        code = null;
        if (string.IsNullOrWhiteSpace(raw))
            return false;
        // For example, " pt_BR " becomes "pt-br" and then "pt", and "nb-NO" becomes "no". "eng"
        // fails the length check, and "-fr" keeps its leading hyphen and also fails.
        string t = raw.Trim().ToLowerInvariant().Replace('_', '-');
        int hyphen = t.IndexOf('-');
        if (hyphen > 0)
            t = t.Substring(0, hyphen);
        if (t.Length != 2)
            return false;
        // Only ASCII letters are accepted, so tags in other scripts or with digits are rejected.
        if (t[0] < 'a' || t[0] > 'z' || t[1] < 'a' || t[1] > 'z')
            return false;
        if (t == "nb" || t == "nn")
            t = "no";
        code = t;
        return true;
    }

    /// <summary>
    /// Some languages map to a related one, such as Basque to "es" and Belarusian to "ru". Anything
    /// unlisted gives "en".
    /// </summary>
    static string MapSystemLanguageToSpoken(SystemLanguage lang)
    {
        switch (lang)
        {
            case SystemLanguage.Afrikaans: return "en";
            case SystemLanguage.Arabic: return "ar";
            case SystemLanguage.Basque: return "es";
            case SystemLanguage.Belarusian: return "ru";
            case SystemLanguage.Bulgarian: return "bg";
            case SystemLanguage.Catalan: return "ca";
            case SystemLanguage.Chinese: return "zh";
            case SystemLanguage.ChineseSimplified: return "zh";
            case SystemLanguage.ChineseTraditional: return "zh";
            case SystemLanguage.Czech: return "cs";
            case SystemLanguage.Danish: return "da";
            case SystemLanguage.Dutch: return "nl";
            case SystemLanguage.English: return "en";
            case SystemLanguage.Estonian: return "et";
            case SystemLanguage.Faroese: return "fo";
            case SystemLanguage.Finnish: return "fi";
            case SystemLanguage.French: return "fr";
            case SystemLanguage.German: return "de";
            case SystemLanguage.Greek: return "el";
            case SystemLanguage.Hebrew: return "he";
            case SystemLanguage.Hungarian: return "hu";
            case SystemLanguage.Icelandic: return "is";
            case SystemLanguage.Indonesian: return "id";
            case SystemLanguage.Italian: return "it";
            case SystemLanguage.Japanese: return "ja";
            case SystemLanguage.Korean: return "ko";
            case SystemLanguage.Latvian: return "lv";
            case SystemLanguage.Lithuanian: return "lt";
            case SystemLanguage.Norwegian: return "no";
            case SystemLanguage.Polish: return "pl";
            case SystemLanguage.Portuguese: return "pt";
            case SystemLanguage.Romanian: return "ro";
            case SystemLanguage.Russian: return "ru";
            case SystemLanguage.SerboCroatian: return "sr";
            case SystemLanguage.Slovak: return "sk";
            case SystemLanguage.Slovenian: return "sl";
            case SystemLanguage.Spanish: return "es";
            case SystemLanguage.Swedish: return "sv";
            case SystemLanguage.Thai: return "th";
            case SystemLanguage.Turkish: return "tr";
            case SystemLanguage.Ukrainian: return "uk";
            case SystemLanguage.Vietnamese: return "vi";
            case SystemLanguage.Hindi: return "en";
            default: return "en";
        }
    }

    /// <summary>
    /// Only used when no keyboard choice is saved and by ResetToDefaults.
    /// </summary>
    public static bool DetectDefaultKeyboardQwerty()
    {
        // French typically AZERTY → ZQSD default; others QWERTY → WASD
        return Application.systemLanguage != SystemLanguage.French;
    }

    /// <summary>
    /// Does not call EnsureLoaded. Before Load it uses the "en" initializer, and an unmatched code
    /// shows the first label.
    /// </summary>
    public static string LanguageDisplayLabel()
    {
        for (int i = 0; i < LanguageCodes.Length; i++)
        {
            if (LanguageCodes[i] == LanguageCode)
                return LanguageLabels[i];
        }
        return LanguageLabels[0];
    }

    public static string KeyboardMoveKeysDisplayLabel()
    {
        EnsureLoaded();
        // Shows the movement keys for each layout: WASD for QWERTY and ZQSD otherwise.
        return "Move keys: " + (KeyboardQwerty ? "WASD" : "ZQSD");
    }

    /// <summary>
    /// For example, FpsIndex 3 gives "Unlimited". It does not call EnsureLoaded, so before Load it
    /// shows the default of 60.
    /// </summary>
    public static string FpsDisplayLabel()
    {
        return FpsLabels[ClampFpsIndex(FpsIndex)];
    }
}
