using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

/// <summary>
/// Additive-loads a map by name while showing a localized "Loading...". Knows nothing about analytics or player state; callers
/// compute and show those on top of the load.
/// Supports two backends:
///   1. Addressables (production) - name matches Map_X_Y, maps are pulled from Addressables bundles.
///   2. SceneManager fallback      - any other name, must be registered in Build Profiles' Scene List.
/// </summary>
public static class MapSceneLoader
{
    private static AsyncOperationHandle<SceneInstance> _addressableHandle;
    private static string _addressableMapName;
    private static bool _hasAddressableHandle;

    /// <summary>Bundles we've successfully pinned via Addressables.DownloadDependenciesAsync.
    /// Pinned operation handles keep the bundle dependencies cached locally,
    /// so transitions to those maps stay fast.</summary>
    private static readonly Dictionary<string, AsyncOperationHandle> WarmBundles = new();

    /// <summary>Coroutine handle for the background neighbour preloader so we can stop
    /// it when the player moves on to a different map.</summary>
    private static Coroutine _adjacentPreloadRoutine;

    /// <summary>Pin handle the neighbour preloader is currently waiting on, if any.</summary>
    private static AsyncOperationHandle _adjacentPinInFlight;

    /// <summary>After this many seconds without isDone we start showing numbers (cached loads stay silent).</summary>
    private const float LoadingPercentRevealAfterSeconds = 0.45f;
    private const float LoadingPercentRefreshInterval = 0.4f;
    private const int LoadingPercentStep = 5;

    /// <summary>True if the given map name resolves through Addressables (the production path).</summary>
    public static bool IsAddressableMap(string mapName) =>
        !string.IsNullOrEmpty(mapName) && mapName.StartsWith("Map_", System.StringComparison.Ordinal);

    public static bool IsBundleWarm(string mapName) =>
        WarmBundles.TryGetValue(mapName, out AsyncOperationHandle h) && h.IsValid();

    /// <summary>
    /// Single source of truth for "is this map live for the player?".
    /// Non-Addressables names are checked against the Build Profiles scene list;
    /// Addressables names defer to the CommonSettings enabled-map list.
    /// Any caller reasoning about map availability should route through this method.
    /// </summary>
    public static bool CanLoad(string mapName)
    {
        // Null or empty names are never loadable, on either path.
        if (string.IsNullOrEmpty(mapName)) return false;
        if (!IsAddressableMap(mapName))
            return Application.CanStreamedLevelBeLoaded(mapName);

        // Addressables maps are gated only by the enabled list, not by whether the catalog
        // actually contains them.
        return CommonSettings.IsEnabledMapName(mapName);
    }

    /// <summary>
    /// Returns false when no Addressables resource locators are available; otherwise true, with
    /// <paramref name="found"/> set when a resource location for <paramref name="mapName"/> exists.
    /// The scene-instance tuple is the authoritative key; fall back to any type-agnostic match.
    /// </summary>
    private static bool TryLocateAddressableScene(string mapName, out bool found)
    {
        found = false;
        var locators = Addressables.ResourceLocators;
        if (locators == null) return false;

        bool anyLocator = false;
        foreach (var locator in locators)
        {
            anyLocator = true;
            if (locator.Locate(mapName, typeof(SceneInstance), out IList<IResourceLocation> locs)
                && locs != null && locs.Count > 0)
            {
                found = true;
                return true;
            }

            // The null type matches an entry under this key of any type, in case the scene is not
            // indexed as SceneInstance.
            if (locator.Locate(mapName, null, out locs) && locs != null && locs.Count > 0)
            {
                found = true;
                return true;
            }
        }

        // No locators at all (runtime catalog not merged) - defer to CommonSettings.
        if (!anyLocator) return false;

        // Reaching this point means at least one locator answered and none had the key. The caller
        // treats this as absent rather than unknown.
        found = false;
        return true; // definitively absent from this catalog snapshot
    }

    /// <summary>
    /// Loads the named scene additively. For Addressables-named maps (Map_X_Y) we load from
    /// Addressables; otherwise we fall back to the legacy SceneManager path.
    /// Shows "Loading...", then "Loading (NN%)..." once the load is slow (refreshed, stepped NN%).
    /// A failed Addressables load falls through to SceneManager only when the map is Build Profile-registered.
    /// </summary>
    public static IEnumerator LoadAdditive(string mapName)
    {
        // Initialize Addressables before the first catalog lookup.
        if (IsAddressableMap(mapName) && CommonSettings.IsEnabledMapName(mapName))
        {
            var init = Addressables.InitializeAsync(false);
            // A cached initialization can already be done. Skipping the yield avoids losing a
            // frame.
            if (!init.IsDone) yield return init;
            if (!(init.IsValid() && init.Status == AsyncOperationStatus.Succeeded))
            {
                Debug.LogError($"Addressables.InitializeAsync failed before loading map '{mapName}': " +
                    (init.IsValid() ? init.OperationException?.ToString() : "invalid handle"));
            }
            // Releasing the init handle is enough here. The initialized state persists and is not
            // tied to this handle.
            if (init.IsValid()) Addressables.Release(init);
        }

        // This runs for every name, including non-Addressables ones. Its result only matters
        // inside the Map_ branch below.
        bool hasCatalog = TryLocateAddressableScene(mapName, out bool foundInCatalog);

        // This loads through Addressables when the catalog has the map. It also does so when no
        // locator exists at all and the map is enabled. A catalog that answers "absent" sends the
        // name to the SceneManager path.
        if (IsAddressableMap(mapName) && (foundInCatalog || (!hasCatalog && CommonSettings.IsEnabledMapName(mapName))))
        {
            var handle = Addressables.LoadSceneAsync(mapName, LoadSceneMode.Additive, activateOnLoad: true,
                priority: 100, SceneReleaseMode.ReleaseSceneWhenSceneUnloaded);
            yield return UpdateLoadingPercentUntilDone(handle);

            if (!handle.IsValid() || handle.Status != AsyncOperationStatus.Succeeded)
            {
                Debug.LogError($"Addressables failed to load map '{mapName}': " +
                    (handle.IsValid() ? handle.OperationException?.ToString() : "invalid handle"));

                // Failed handles are released here because they are not stored anywhere for Unload
                // to release later.
                if (handle.IsValid()) Addressables.Release(handle);

                // The SceneManager fallback is tried only for names in the Build Profiles scene
                // list.
                if (Application.CanStreamedLevelBeLoaded(mapName))
                {
                    var fallbackOp = SceneManager.LoadSceneAsync(mapName, LoadSceneMode.Additive);
                    if (fallbackOp != null)
                    {
                        yield return UpdateLoadingPercentUntilDone(fallbackOp);
                        yield break;
                    }
                }
                yield break;
            }

            // Only one Addressables scene handle is tracked. A second successful load overwrites
            // the first, and Unload can then only release the latest one through this path.
            _addressableHandle = handle;
            _addressableMapName = mapName;
            _hasAddressableHandle = true;
            yield break;
        }

        if (!Application.CanStreamedLevelBeLoaded(mapName))
        {
            Debug.LogError($"Map '{mapName}' is not in Addressables catalog and not loadable via Build Profiles. " +
                $"Add it to the Addressables Maps group and rebuild Addressables content.");
            yield break;
        }

        var op = SceneManager.LoadSceneAsync(mapName, LoadSceneMode.Additive);
        if (op == null)
        {
            Debug.LogError($"SceneManager failed to start load for map '{mapName}'");
            yield break;
        }
        yield return UpdateLoadingPercentUntilDone(op);
    }

    /// <summary>
    /// Ensures the Addressables bundle dependencies for this map stay cached locally.
    /// The pin handle is kept in WarmBundles, so a later re-entry loads without waiting on the network.
    /// Idempotent, keyed on mapName; safe to call every time.
    /// </summary>
    private static IEnumerator PinBundleIfNeeded(string mapName)
    {
        if (IsBundleWarm(mapName)) yield break;

        // autoReleaseHandle false keeps the handle alive. Storing it in WarmBundles is what keeps
        // the dependencies pinned.
        AsyncOperationHandle pin = Addressables.DownloadDependenciesAsync(mapName, autoReleaseHandle: false);
        yield return pin;

        // A failed pin is released and not recorded, so the next Unload of this map tries again.
        if (pin.Status != AsyncOperationStatus.Succeeded)
        {
            Debug.LogWarning($"Addressables could not pin map bundle '{mapName}': {pin.OperationException}");
            if (pin.IsValid()) Addressables.Release(pin);
            yield break;
        }

        if (IsBundleWarm(mapName)) Addressables.Release(pin);
        else WarmBundles[mapName] = pin;
    }

    /// <summary>
    /// Kicks off a background coroutine that pre-warms the Addressables bundles of every
    /// grid neighbour of <paramref name="currentMapName"/>, so the next transition
    /// finds those bundles already cached locally. The preloader is guarded by
    /// <see cref="IsBundleWarm"/>; maps already pinned by PinBundleIfNeeded are skipped.
    /// </summary>
    public static void StartPreloadAdjacentMaps(MonoBehaviour host, string currentMapName)
    {
        if (host == null) return;
        if (!IsAddressableMap(currentMapName)) return;
        // Only one neighbour preloader runs at a time. A new map cancels the old queue, and pins
        // it already made stay in WarmBundles.
        if (_adjacentPreloadRoutine != null) host.StopCoroutine(_adjacentPreloadRoutine);
        if (_adjacentPinInFlight.IsValid()) Addressables.Release(_adjacentPinInFlight);
        _adjacentPinInFlight = default;
        _adjacentPreloadRoutine = host.StartCoroutine(PreloadAdjacentMapBundles(currentMapName));
    }

    private static IEnumerator PreloadAdjacentMapBundles(string currentMapName)
    {
        if (!TryParseMapCoords(currentMapName, out int x, out int y))
        {
            // A malformed name clears the routine reference, so the next StartPreloadAdjacentMaps
            // does not stop an already-finished coroutine.
            _adjacentPreloadRoutine = null;
            yield break;
        }

        // Preload the four cardinal neighbours.
        string[] neighbours = new[]
        {
            "Map_" + (x + 1) + "_" + y,
            "Map_" + (x - 1) + "_" + y,
            "Map_" + x + "_" + (y + 1),
            "Map_" + x + "_" + (y - 1),
        };

        foreach (string n in neighbours)
        {
            // Neighbours outside the grid or not enabled are skipped before any download starts.
            if (!CanLoad(n)) continue;
            // This is checked again on each neighbour because an earlier pass or an Unload may
            // have pinned it meanwhile.
            if (IsBundleWarm(n)) continue;

            // The pins are downloaded one after another. Each pin is stored only on success, so a
            // failed neighbour is retried on a later preload.
            AsyncOperationHandle pin = Addressables.DownloadDependenciesAsync(n, autoReleaseHandle: false);
            _adjacentPinInFlight = pin;
            yield return pin;
            _adjacentPinInFlight = default;

            if (pin.Status == AsyncOperationStatus.Succeeded)
            {
                if (IsBundleWarm(n)) Addressables.Release(pin);
                else WarmBundles[n] = pin;
            }
            else
            {
                Debug.LogWarning($"Addressables adjacent preload failed '{n}': {pin.OperationException}");
                if (pin.IsValid()) Addressables.Release(pin);
            }
        }

        // The reference is cleared on normal completion for the same reason.
        _adjacentPreloadRoutine = null;
    }

    /// <summary>Extract integer grid coords from "Map_X_Y". Returns false on malformed names.</summary>
    private static bool TryParseMapCoords(string mapName, out int x, out int y)
    {
        x = 0;
        y = 0;
        if (!IsAddressableMap(mapName)) return false;
        const string prefix = "Map_";
        // At least two characters must follow the prefix, e.g. "Map_1" is rejected.
        if (mapName.Length < prefix.Length + 2) return false;

        string tail = mapName.Substring(prefix.Length); // e.g. "-1_-1" or "0_1"
        // Splitting on the last underscore allows a negative or multi-digit X. Example:
        // "Map_-12_3" gives x=-12, y=3.
        int lastUnderscoreInTail = tail.LastIndexOf('_');
        // This rejects an empty X ("Map__3") or an empty Y ("Map_3_").
        if (lastUnderscoreInTail <= 0 || lastUnderscoreInTail >= tail.Length - 1) return false;

        string xs = tail.Substring(0, lastUnderscoreInTail);
        string ys = tail.Substring(lastUnderscoreInTail + 1);
        // An extra underscore in X, as in "Map_1_2_3", makes xs "1_2". TryParse then fails.
        return int.TryParse(xs, out x) && int.TryParse(ys, out y);
    }

    /// <summary>Waits until load completes; on Addressables, value follows handle.PercentComplete.</summary>
    private static IEnumerator UpdateLoadingPercentUntilDone(AsyncOperationHandle handle)
    {
        yield return UpdateLoadingPercentUntilDone(
            () => handle.IsDone,
            () => handle.PercentComplete);
    }

    /// <summary>Waits until load completes; on SceneManager, progress is the legacy 0–0.9 range, 0.9 = activation-ready.</summary>
    private static IEnumerator UpdateLoadingPercentUntilDone(AsyncOperation asyncOp)
    {
        yield return UpdateLoadingPercentUntilDone(
            () => asyncOp.isDone,
            () => Mathf.Clamp01(asyncOp.progress / 0.9f));
    }

    /// <summary>Shows Loading ... without percentages until the load is slow; then Loading (NN%) steps by LoadingPercentStep. Ends on 100%. Caller provides isDone and a 0–1 normalized progress reader.</summary>
    private static IEnumerator UpdateLoadingPercentUntilDone(
        System.Func<bool> isDone,
        System.Func<float> getNormalized01)
    {
        if (CanvasLoading.Instance != null)
            CanvasLoading.Instance.Show(Translate.Get("Loading..."), true);

        float started = Time.unscaledTime;
        // Percentages stay hidden during the first 0.45 s, so fast cached loads only ever show
        // "Loading...".
        float nextUiAt = started + LoadingPercentRevealAfterSeconds;
        int lastShownPct = -1;
        bool showingPercent = false;

        while (!isDone.Invoke())
        {
            float now = Time.unscaledTime;
            if (now >= nextUiAt)
            {
                showingPercent = true;
                int pct = SteppedPercent(getNormalized01.Invoke());
                // The text is redrawn only when the stepped value changes. The checks run at most
                // every 0.4 s.
                if (pct != lastShownPct)
                {
                    lastShownPct = pct;
                    CanvasLoading.Instance?.Show(Translate.Get("Loading ({0}%)...", pct.ToString()), true);
                }

                nextUiAt = now + LoadingPercentRefreshInterval;
            }

            // This polls once per frame. unscaledTime keeps the timing working while timeScale is
            // 0.
            yield return null;
        }

        // The final 100% is shown only if percentages were revealed. The caller is left to hide
        // the canvas.
        if (showingPercent && CanvasLoading.Instance != null)
        {
            // Shows 100% briefly; skipped when the load stayed under the reveal threshold.
            CanvasLoading.Instance.Show(Translate.Get("Loading ({0}%)...", "100"), true);
        }
    }

    private static int SteppedPercent(float normalized01)
    {
        // Rounds first, then floors to the step, so values never go past 100. Example: 0.873
        // rounds to 87 and shows as 85, while 0.996 rounds to 100 and is returned as 100.
        int p = Mathf.Clamp(Mathf.RoundToInt(normalized01 * 100f), 0, 100);
        if (p >= 100)
            return 100;
        return (p / LoadingPercentStep) * LoadingPercentStep;
    }

    /// <summary>Unloads the named scene. No-op if the scene isn't loaded.</summary>
    public static IEnumerator Unload(string mapName)
    {
        if (string.IsNullOrEmpty(mapName)) yield break;

        // Only the currently tracked Addressables map goes through Addressables. Any other name
        // falls to SceneManager, even if Addressables loaded it.
        if (_hasAddressableHandle && _addressableMapName == mapName)
        {
            // Keep bundle dependencies pinned before releasing the scene reference,
            // so the user's eventual revisit to this map stays on the fast path.
            yield return PinBundleIfNeeded(mapName);

            AsyncOperationHandle unloadOp = Addressables.UnloadSceneAsync(
                _addressableHandle,
                UnloadSceneOptions.UnloadAllEmbeddedSceneObjects,
                autoReleaseHandle: true);

            yield return unloadOp;
            // The handle state is cleared after the unload finishes. The handle auto-releases, so
            // it must not be released again.
            _hasAddressableHandle = false;
            _addressableMapName = null;
            yield break;
        }

        Scene scene = SceneManager.GetSceneByName(mapName);
        // Scenes that are missing or not loaded are ignored, which makes repeated Unload calls
        // harmless.
        if (!scene.IsValid() || !scene.isLoaded) yield break;

        AsyncOperation asyncUnload = SceneManager.UnloadSceneAsync(scene);
        if (asyncUnload != null)
            yield return new WaitUntil(() => asyncUnload.isDone);
    }
}
