/*
 * Checks a remote JSON manifest against the local game version and downloads the newer installer
 * to a temp folder. It checks the installer against the manifest's SHA-256 and records the
 * verified version and hash in PlayerPrefs. It then runs the installer silently and quits, or
 * remembers the version for a later run. An update is mandatory when the local version is below
 * the minimum. In that case IsBlocking is raised, a full-screen progress panel is shown, and a
 * failure enters a retry loop with no way to dismiss it. The coroutines and OnGUI talk through
 * instance fields: OnGUI draws _phase, _statusLine and _detailLine and sets the _userChose flags,
 * which the coroutines poll every frame. Awake marks the check complete and disables the
 * component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

/// <summary>
/// Windows auto update：背景靜默下載 → 擱置安裝 /或立刻更新 → Inno DranonoUpdate.exe。
/// 流程：①背景下載驗證 ② UI 詢問馬上/下次 ③ 馬上:退出遊戲+啟動 DranonoUpdate。
/// </summary>
public class WindowsAutoUpdater : MonoBehaviour
{
    /// <summary>
    /// Name of the system-wide mutex this process holds; it is released just before the installer
    /// process starts and taken again if that start throws.
    /// </summary>
    public const string AppMutexName = "DranonoAppMutex";

    private const string HostObjectName = "WindowsAutoUpdaterHost";
    private const string ManifestUrl = "https://www.game-downloads.example/download/windows/update.json";
    /// <summary>
    /// Holds the version the user chose to install later. UpdateFlow applies it on a later run when
    /// it still matches the manifest and the cached installer is valid.
    /// </summary>
    private const string PrefsApplyOnQuitVersion = "dranono.update.applyOnLaunchVersion";
    /// <summary>
    /// This key and the hash key below are written only after a download passes the hash check.
    /// IsCachedInstallerValid compares both of them to the manifest.
    /// </summary>
    private const string PrefsReadyVersion = "dranono.update.readyVersion";
    private const string PrefsReadySha256 = "dranono.update.readySha256";
    private const string InstallerFileName = "DranonoUpdate.exe";

    private static Mutex s_appMutex;
    /// <summary>
    /// Set as soon as the Mutex object is constructed, whatever createdNew reports; it stops
    /// TryAcquireAppMutex from creating a second handle.
    /// </summary>
    private static bool s_mutexHeld;

    [Serializable]
    private class UpdateManifest
    {
        public string version;
        /// <summary>DranonoUpdate.exe（Inno Setup）直連。</summary>
        public string url;
        public string sha256;
        /// <summary>低於此版強制更新。</summary>
        public string minVersion;
    }

    /// <summary>
    /// Chooses what OnGUI draws: None draws nothing, ReadyPrompt shows two buttons, Applying shows
    /// text only, and Failed shows Retry, Website and, when the update is not mandatory, Dismiss.
    /// </summary>
    private enum UiPhase
    {
        None,
        ReadyPrompt,
        Applying,
        Failed
    }

    /// <summary>
    /// With RelaunchNow the installer gets the relaunch switch and the game quits. With
    /// OnQuitNoRelaunch the installer starts without that switch and ApplyInstaller does not quit.
    /// </summary>
    private enum InstallMode
    {
        RelaunchNow,
        OnQuitNoRelaunch,
    }

    private string _statusLine = "";
    private string _detailLine = "";
    private UiPhase _phase;
    private bool _mandatory;
    /// <summary>
    /// The four _userChose flags are set only by OnGUI buttons. Each waiting coroutine resets the
    /// flags it polls before it waits, so a click from an earlier prompt is not acted on.
    /// </summary>
    private bool _userChoseUpdateNow;
    private bool _userChoseNextLaunch;
    private bool _userChoseRetry;
    private bool _userChoseOpenDownload;
    private UpdateManifest _readyManifest;
    private string _installerPath;
    /// <summary>
    /// Carries the result of DownloadAndVerify back to its caller, since a coroutine cannot return
    /// a value; it is reset to false at the start of every download.
    /// </summary>
    private bool _lastDownloadOk;
    /// <summary>
    /// Once set, TryStartInno returns true at once, so the installer is started at most once per
    /// session.
    /// </summary>
    private bool _installerProcessStarted;
    private bool _applyOnQuitArmed;

    /// <summary>強制更新下載中封鎖登入、DynamicManager、子系統啟動。</summary>
    public static bool IsBlocking { get; private set; }

    /// <summary>
    /// Every assignment in this class sets it to true, so it starts true and stays true.
    /// </summary>
    public static bool IsCheckComplete { get; private set; } = true;

    private void Awake()
    {
        IsCheckComplete = true;
        enabled = false;
    }

    private void Start()
    {
        // 遊戲內熱更新暫時關閉：不在啟動時彈窗、背景下載或寫入更新檔。
    }

    private void OnApplicationQuit()
    {
    }

    private static void TryAcquireAppMutex()
    {
        if (s_mutexHeld)
        {
            return;
        }
        try
        {
            bool createdNew;
            // With initiallyOwned true, ownership is granted only when the mutex is new;
            // createdNew is not checked here.
            s_appMutex = new Mutex(true, AppMutexName, out createdNew);
            s_mutexHeld = true;
        }
        catch (Exception e)
        {
            Debug.LogWarning("App mutex failed: " + e.Message);
        }
    }

    private static void ReleaseAppMutex()
    {
        if (!s_mutexHeld || s_appMutex == null)
        {
            return;
        }
        // ReleaseMutex throws ApplicationException when this thread does not own the mutex, for
        // example when the constructor found an existing one. That case is ignored so that Dispose
        // and the flag reset still run.
        try
        {
            s_appMutex.ReleaseMutex();
        }
        catch (ApplicationException)
        {
        }
        try
        {
            s_appMutex.Dispose();
        }
        catch (Exception)
        {
        }
        s_appMutex = null;
        s_mutexHeld = false;
    }

    /// <summary>
    /// Runs the check in this order: fetch and validate the manifest, compare versions, decide
    /// whether the update is mandatory, apply an update deferred from an earlier session, then take
    /// the mandatory path or the optional one. Every exit before a download or install calls
    /// MarkCheckComplete, so code waiting on IsCheckComplete is never held by a failed check.
    /// </summary>
    private IEnumerator UpdateFlow()
    {
        UpdateManifest manifest = null;
        using (UnityWebRequest req = UnityWebRequest.Get(ManifestUrl))
        {
            // The timeout is in seconds; a timeout fails the request and takes the branch below.
            req.timeout = 15;
            yield return req.SendWebRequest();
            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("Update check failed: " + req.error);
                MarkCheckComplete();
                yield break;
            }
            try
            {
                manifest = JsonUtility.FromJson<UpdateManifest>(req.downloadHandler.text);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Invalid update.json: " + e.Message);
                MarkCheckComplete();
                yield break;
            }
        }

        // The remote version is compared with the local float formatted to four decimals, so the
        // manifest must use the same format. For example, "1.2600" against a local "1.2500"
        // compares minor 2600 with 2500, but "1.3" parses as minor 3. The download URL must also
        // be absolute HTTPS, and a hash must be present.
        if (manifest == null || !TryParseGameVersion(manifest.version, out var remote)
            || !TryParseGameVersion(FormatGameVersion(CommonSettings.VERSION), out var local)
            || !Uri.TryCreate(manifest.url, UriKind.Absolute, out var downloadUri)
            || downloadUri.Scheme != Uri.UriSchemeHttps
            || string.IsNullOrEmpty(manifest.sha256))
        {
            Debug.LogWarning("Invalid update information.");
            ClearPendingPrefs();
            MarkCheckComplete();
            yield break;
        }

        // When there is nothing newer, the prefs and the cached installer are removed so a stale
        // download is never applied later.
        if (remote <= local)
        {
            ClearPendingPrefs();
            TryDeleteInstallerCache();
            MarkCheckComplete();
            yield break;
        }

        string minVersion = !string.IsNullOrEmpty(manifest.minVersion)
            ? manifest.minVersion
            : FormatGameVersion(CommonSettings.SERVER_MINIMUM_CLIENT_REQUIRED_VERSION);
        if (!TryParseGameVersion(minVersion, out var minRequired))
        {
            // An unreadable minimum falls back to the local version, so local < minRequired is
            // false and the update stays optional.
            minRequired = local;
        }
        // For example, local 1.2500 with a minimum of 1.2600 makes the update mandatory.
        _mandatory = local < minRequired;
        _installerPath = GetInstallerPath();
        _readyManifest = manifest;

        string pendingVersion = PlayerPrefs.GetString(PrefsApplyOnQuitVersion, "");
        bool cachedReady = IsCachedInstallerValid(manifest);
        // The user deferred this exact version last time and the verified installer is still on
        // disk, so it is installed now and the game relaunches.
        if (!_mandatory && pendingVersion == manifest.version && cachedReady)
        {
            IsBlocking = true;
            MarkCheckComplete();
            yield return ApplyInstaller(manifest, InstallMode.RelaunchNow, "Applying update from last session...");
            yield break;
        }

        // A deferral for a different version no longer applies and is dropped, while the cached
        // files stay for the hash check.
        if (!string.IsNullOrEmpty(pendingVersion) && pendingVersion != manifest.version)
        {
            PlayerPrefs.DeleteKey(PrefsApplyOnQuitVersion);
            PlayerPrefs.Save();
        }

        GameAnalytics.Record("windows_update_available",
            "version", manifest.version,
            "mandatory", _mandatory ? "1" : "0",
            "current", FormatGameVersion(CommonSettings.VERSION));

        if (_mandatory)
        {
            IsBlocking = true;
            MarkCheckComplete();
            // A cached installer that is still valid skips the download and goes straight to
            // installing.
            if (!cachedReady)
            {
                _phase = UiPhase.Applying;
                _statusLine = "Downloading required update...";
                _detailLine = "Dranono " + manifest.version;
                yield return DownloadAndVerify(manifest, showProgressInStatus: true);
                if (!_lastDownloadOk)
                {
                    yield return ShowFailed("Required update download failed.", "", manifest);
                    yield break;
                }
            }
            yield return ApplyInstaller(manifest, InstallMode.RelaunchNow, "Dranono will restart automatically.");
            yield break;
        }

        MarkCheckComplete();
        // The optional path downloads with no UI at all; a failure simply ends the flow, and the
        // next check starts the download again.
        if (!cachedReady)
        {
            yield return DownloadAndVerify(manifest, showProgressInStatus: false);
            if (!_lastDownloadOk)
            {
                yield break;
            }
        }
        // The prompt is held back while the local player has a combat target, checked once per
        // frame.
        while (IsLocalPlayerInCombat())
        {
            yield return null;
        }

        _phase = UiPhase.ReadyPrompt;
        _statusLine = "Update ready";
        _detailLine = "Dranono " + manifest.version + " is downloaded. Update now, or install when you quit.";
        _userChoseUpdateNow = false;
        _userChoseNextLaunch = false;

        GameAnalytics.Record("windows_update_ready", "version", manifest.version);

        while (!_userChoseUpdateNow && !_userChoseNextLaunch)
        {
            yield return null;
        }
        // Choosing Next launch keeps the installer and stores the version, which both the next
        // UpdateFlow run and TryStartInstallerOnQuit read.
        if (_userChoseNextLaunch)
        {
            _applyOnQuitArmed = true;
            PlayerPrefs.SetString(PrefsApplyOnQuitVersion, manifest.version);
            PlayerPrefs.Save();
            GameAnalytics.Record("windows_update_skipped",
                "version", manifest.version,
                "reason", "apply_on_quit");
            ClearUi();
            yield break;
        }

        IsBlocking = true;
        yield return ApplyInstaller(manifest, InstallMode.RelaunchNow, "Dranono will restart automatically.");
    }

    /// <summary>
    /// Any existing installer is removed first, so a leftover file can never pass the hash check.
    /// On every failure the partial file is deleted and _lastDownloadOk stays false.
    /// </summary>
    private IEnumerator DownloadAndVerify(UpdateManifest manifest, bool showProgressInStatus)
    {
        _lastDownloadOk = false;
        string dir = GetUpdateDirectory();
        string path = GetInstallerPath();
        _installerPath = path;

        string createError = null;
        try
        {
            Directory.CreateDirectory(dir);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception e)
        {
            createError = e.Message;
        }
        if (createError != null)
        {
            Debug.LogWarning("Update prepare failed: " + createError);
            yield break;
        }

        using (UnityWebRequest download = new UnityWebRequest(manifest.url, UnityWebRequest.kHttpVerbGET))
        {
            // DownloadHandlerFile writes the response straight to the installer path instead of
            // holding it in memory.
            download.downloadHandler = new DownloadHandlerFile(path);
            var op = download.SendWebRequest();
            while (!op.isDone)
            {
                if (showProgressInStatus)
                {
                    // The progress value is clamped to 0..1 before rounding; 0.437 shows as 44%.
                    float p = Mathf.Clamp01(download.downloadProgress);
                    _detailLine = "Dranono " + manifest.version + " - " + Mathf.RoundToInt(p * 100f) + "%";
                }
                yield return null;
            }

            if (download.result != UnityWebRequest.Result.Success)
            {
                TryDeleteFile(path);
                Debug.LogWarning("Update download failed: " + download.error);
                yield break;
            }
        }

        string actualHash = null;
        Exception hashException = null;
        try
        {
            actualHash = ComputeSha256Hex(path);
        }
        catch (Exception e)
        {
            hashException = e;
        }
        // The manifest hash is trimmed and compared case-insensitively with the lower-case hex
        // digest; a hashing exception counts as a mismatch.
        if (hashException != null || !string.Equals(actualHash, manifest.sha256.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            TryDeleteFile(path);
            Debug.LogWarning("Update verify failed: " + (hashException != null ? hashException.Message : "checksum mismatch"));
            yield break;
        }

        // The ready markers are written only after verification, and the hash is stored trimmed
        // and lower-cased.
        PlayerPrefs.SetString(PrefsReadyVersion, manifest.version);
        PlayerPrefs.SetString(PrefsReadySha256, manifest.sha256.Trim().ToLowerInvariant());
        PlayerPrefs.Save();
        _lastDownloadOk = true;
    }

    private IEnumerator ApplyInstaller(UpdateManifest manifest, InstallMode mode, string detailLine)
    {
        _phase = UiPhase.Applying;
        IsBlocking = true;
        _statusLine = "Installing update...";
        _detailLine = detailLine ?? "Dranono will restart automatically.";
        // Two frames pass so that OnGUI can draw the Installing text before the process start and
        // the quit.
        yield return null;
        yield return null;

        // Falls back to the fixed temp path when no download has set _installerPath during this
        // session.
        string installerPath = string.IsNullOrEmpty(_installerPath) ? GetInstallerPath() : _installerPath;
        if (!File.Exists(installerPath))
        {
            yield return ShowFailed("Update file is missing.", "Try again or download from the website.", manifest);
            yield break;
        }

        if (!TryStartInno(installerPath, mode == InstallMode.RelaunchNow, manifest.version))
        {
            yield return ShowFailed("Cannot launch the updater.", "", manifest);
            yield break;
        }

        if (mode == InstallMode.RelaunchNow)
        {
            // The game quits only after the installer process has started, since a failed launch
            // already left through ShowFailed.
            Application.Quit();
        }
    }

    /// <summary>
    /// Starts the installer with no relaunch when either Next launch was chosen this session or the
    /// stored deferred version matches the verified ready version. For example, "1.2600" stored in
    /// both keys qualifies, while a deferred "1.2600" with a ready "1.2500" does not. A missing
    /// installer file ends it quietly.
    /// </summary>
    private void TryStartInstallerOnQuit()
    {
        if (_installerProcessStarted)
        {
            return;
        }
        string versionRequested = PlayerPrefs.GetString(PrefsApplyOnQuitVersion, "");
        string versionReady = PlayerPrefs.GetString(PrefsReadyVersion, "");
        if (!_applyOnQuitArmed && (string.IsNullOrEmpty(versionRequested) || versionRequested != versionReady))
        {
            return;
        }
        if (string.IsNullOrEmpty(versionRequested))
        {
            versionRequested = versionReady;
        }
        string path = GetInstallerPath();
        if (!File.Exists(path))
        {
            return;
        }
        TryStartInno(path, false, versionRequested);
    }

    private bool TryStartInno(string installerPath, bool relaunchAfter, string versionLabel)
    {
        if (_installerProcessStarted)
        {
            return true;
        }
        // The install directory is a fixed folder under the user's local application data.
        string installRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Dranono");
        // The silent-install switches always apply, and the relaunch switch is added only for
        // RelaunchNow. The DIR argument is quoted as a whole so a path with spaces stays one
        // argument.
        string innoArgs =
            "/SP- /VERYSILENT /SUPPRESSMSGBOXES /NORESTART /CLOSEAPPLICATIONS " +
            (relaunchAfter ? "/LAUNCHAFTERUPDATE " : "") +
            "\"/DIR=" + installRoot + "\"";

        try
        {
            // The mutex is let go before the installer starts. If the start throws, the catch
            // takes it again so the running game still holds it.
            ReleaseAppMutex();
            var startInfo = new ProcessStartInfo
            {
                FileName = installerPath,
                Arguments = innoArgs,
                UseShellExecute = true
            };
            Process.Start(startInfo);
            _installerProcessStarted = true;
            GameAnalytics.Record("windows_update_applied",
                "version", versionLabel ?? "",
                "reason", relaunchAfter ? "relaunch_now" : "apply_on_quit");
            // After a successful start the deferral and ready markers are cleared, so a later run
            // does not apply the same installer again.
            ClearPendingPrefs();
            _applyOnQuitArmed = false;
            return true;
        }
        catch (Exception e)
        {
            TryAcquireAppMutex();
            Debug.LogWarning("Cannot launch updater: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Loops once per frame until the user leaves. Retry downloads again and, if the download
    /// succeeds, installs with a relaunch. Website opens the installer URL and can be used more
    /// than once. Dismiss ends the loop only when the update is not mandatory. For a mandatory
    /// update, a successful retry is the only way out.
    /// </summary>
    private IEnumerator ShowFailed(string title, string reason, UpdateManifest manifest)
    {
        _phase = UiPhase.Failed;
        // Only a mandatory failure keeps login and the other systems blocked.
        IsBlocking = _mandatory;
        _statusLine = title;
        string safeReason = reason ?? "";
        _detailLine = string.IsNullOrEmpty(safeReason)
            ? "You can retry or download from the website."
            : safeReason;
        _userChoseRetry = false;
        _userChoseNextLaunch = false;
        _userChoseOpenDownload = false;

        GameAnalytics.Record("windows_update_failed",
            "version", manifest != null ? manifest.version : "",
            "reason", Truncate(title + " " + safeReason, 80));

        while (true)
        {
            // When a retry fails, the Failed panel comes back with a new message and the retry
            // flag is cleared so the loop waits for another click.
            if (_userChoseRetry && manifest != null)
            {
                _phase = UiPhase.Applying;
                _statusLine = "Downloading required update...";
                yield return DownloadAndVerify(manifest, showProgressInStatus: true);
                if (_lastDownloadOk)
                {
                    yield return ApplyInstaller(manifest, InstallMode.RelaunchNow, "Dranono will restart automatically.");
                    yield break;
                }
                _phase = UiPhase.Failed;
                _statusLine = title;
                _detailLine = "Download failed again.";
                _userChoseRetry = false;
            }

            if (_userChoseOpenDownload && manifest != null && !string.IsNullOrEmpty(manifest.url))
            {
                Application.OpenURL(manifest.url);
                _userChoseOpenDownload = false;
            }
            if (_userChoseNextLaunch && !_mandatory)
            {
                ClearUi();
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Returns to the idle state: OnGUI stops drawing and IsBlocking is lowered.
    /// </summary>
    private void ClearUi()
    {
        _phase = UiPhase.None;
        IsBlocking = false;
        _statusLine = "";
        _detailLine = "";
    }

    private static void MarkCheckComplete()
    {
        IsCheckComplete = true;
    }

    /// <summary>
    /// Every phase except a non-mandatory ReadyPrompt dims the whole screen and centres the panel.
    /// The optional ready prompt is a smaller panel in the top-right corner that does not cover the
    /// game.
    /// </summary>
    private void OnGUI()
    {
        if (_phase == UiPhase.None)
        {
            return;
        }

        bool ready = _phase == UiPhase.ReadyPrompt && !_mandatory;
        if (!ready)
        {
            GUI.Box(new Rect(0, 0, Screen.width, Screen.height), GUIContent.none);
        }

        // The panel keeps a 20-pixel margin on each side on narrow screens; on a 400-pixel-wide
        // screen, min(520, 360) gives 360.
        float boxW = Mathf.Min(ready ? 440f : 520f, Screen.width - 40f);
        // Phases with buttons get 200 pixels of height, and the text-only Applying phase gets 140.
        float boxH = (_phase == UiPhase.ReadyPrompt || _phase == UiPhase.Failed) ? 200f : 140f;
        float boxX = ready ? Screen.width - boxW - 24f : (Screen.width - boxW) * 0.5f;
        float boxY = ready ? 24f : (Screen.height - boxH) * 0.5f;
        Rect box = new Rect(boxX, boxY, boxW, boxH);
        GUI.Box(box, GUIContent.none);

        GUIStyle titleStyle = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleCenter,
            fontSize = 18,
            fontStyle = FontStyle.Bold
        };
        GUIStyle detailStyle = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleCenter,
            fontSize = 14,
            wordWrap = true
        };

        GUI.Label(new Rect(box.x + 16, box.y + 16, box.width - 32, 28), _statusLine, titleStyle);
        GUI.Label(new Rect(box.x + 16, box.y + 48, box.width - 32, 48), _detailLine, detailStyle);

        // No buttons are drawn while installing, so the user cannot interrupt the flow.
        if (_phase == UiPhase.Applying)
        {
            return;
        }

        float buttonY = box.y + box.height - 52;
        float buttonW = 150f;
        float buttonH = 32f;

        if (_phase == UiPhase.ReadyPrompt)
        {
            float gap = 16f;
            float groupW = buttonW * 2 + gap;
            float groupX = box.x + (box.width - groupW) * 0.5f;
            // Button rows sit 52 pixels above the panel bottom and are centred as a group; with a
            // 440-pixel panel, (440 - 316) / 2 puts the group 62 pixels in.
            if (GUI.Button(new Rect(groupX, buttonY, buttonW, buttonH), "Next launch"))
            {
                _userChoseNextLaunch = true;
            }
            float updateX = groupX + buttonW + gap;
            if (GUI.Button(new Rect(updateX, buttonY, buttonW, buttonH), "Update now"))
            {
                _userChoseUpdateNow = true;
            }
        }
        else if (_phase == UiPhase.Failed)
        {
            float gap = 12f;
            float buttonW2 = 120f;
            // A mandatory failure has no Dismiss button. Three buttons need 3 × 120 + 2 × 12 = 384
            // pixels, and two need 252.
            int buttonCount = _mandatory ? 2 : 3;
            float groupW = buttonW2 * buttonCount + gap * (buttonCount - 1);
            float groupX = box.x + (box.width - groupW) * 0.5f;
            if (GUI.Button(new Rect(groupX, buttonY, buttonW2, buttonH), "Retry"))
            {
                _userChoseRetry = true;
            }
            groupX += buttonW2 + gap;
            if (GUI.Button(new Rect(groupX, buttonY, buttonW2, buttonH), "Website"))
            {
                _userChoseOpenDownload = true;
            }
            groupX += buttonW2 + gap;
            if (!_mandatory && GUI.Button(new Rect(groupX, buttonY, buttonW2, buttonH), "Dismiss"))
            {
                _userChoseNextLaunch = true;
            }
        }
    }

    /// <summary>
    /// Any exception while reading the combat target counts as not in combat, so the update prompt
    /// cannot get stuck.
    /// </summary>
    private static bool IsLocalPlayerInCombat()
    {
        try
        {
            return CombatTargetManager.Instance != null && CombatTargetManager.Instance.CurrentTarget != null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Trusts the stored markers instead of hashing the file again: the file must exist, and the
    /// stored version and hash must match the manifest.
    /// </summary>
    private static bool IsCachedInstallerValid(UpdateManifest manifest)
    {
        if (!File.Exists(GetInstallerPath()))
        {
            return false;
        }
        string ready = PlayerPrefs.GetString(PrefsReadyVersion, "");
        string hash = PlayerPrefs.GetString(PrefsReadySha256, "");
        return ready == manifest.version &&
               string.Equals(hash, manifest.sha256.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    private static string GetUpdateDirectory()
    {
        return Path.Combine(Path.GetTempPath(), "DranonoUpdates");
    }

    private static string GetInstallerPath()
    {
        return Path.Combine(GetUpdateDirectory(), InstallerFileName);
    }

    /// <summary>
    /// Removes the deferral, the ready version and the ready hash, along with one more leftover
    /// key.
    /// </summary>
    private static void ClearPendingPrefs()
    {
        PlayerPrefs.DeleteKey(PrefsApplyOnQuitVersion);
        PlayerPrefs.DeleteKey(PrefsReadyVersion);
        PlayerPrefs.DeleteKey(PrefsReadySha256);
        // 持久化 PlayerPrefs，避免重啟後跳過該版本提示仍殘留
        PlayerPrefs.DeleteKey("dranono.update.skippedVersion");
        PlayerPrefs.Save();
    }

    private static void TryDeleteInstallerCache()
    {
        TryDeleteFile(GetInstallerPath());
    }

    /// <summary>
    /// Formats with four decimals and invariant culture, so 1.25f becomes "1.2500" whatever the
    /// system locale.
    /// </summary>
    private static string FormatGameVersion(float version)
    {
        return version.ToString("0.0000", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Commas become dots before parsing, so "1,2500" reads the same as "1.2500"; null or blank
    /// input returns false.
    /// </summary>
    private static bool TryParseGameVersion(string raw, out Version version)
    {
        version = null;
        if (string.IsNullOrWhiteSpace(raw))
        {
            return false;
        }
        return Version.TryParse(raw.Trim().Replace(',', '.'), out version);
    }

    /// <summary>
    /// Returns 64 lower-case hex characters, two per byte of the 32-byte digest.
    /// </summary>
    private static string ComputeSha256Hex(string filePath)
    {
        using (FileStream stream = File.OpenRead(filePath))
        using (System.Security.Cryptography.SHA256 sha256 = System.Security.Cryptography.SHA256.Create())
        {
            byte[] hash = sha256.ComputeHash(stream);
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
    }

    private static void TryDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Cannot delete file: " + e.Message);
        }
    }

    /// <summary>
    /// Null becomes an empty string, and longer text keeps its first max characters; for example, a
    /// 95-character reason keeps 80.
    /// </summary>
    private static string Truncate(string value, int max)
    {
        if (string.IsNullOrEmpty(value) || value.Length <= max)
        {
            return value ?? "";
        }
        return value.Substring(0, max);
    }
}
