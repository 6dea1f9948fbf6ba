/*
 * Builds a private offscreen rig and uses it to load a pet's skin prefab through Addressables. The
 * rig is a stage child plus an orthographic camera under it that renders only layer 15 into a
 * square RenderTexture, which a RawImage displays. Bind builds the rig lazily, reapplies the
 * camera settings, stops any running load and tears down the previous skin before starting
 * LoadPortrait. Clear does the same teardown and then hides the preview. The camera and image stay
 * disabled until a load succeeds, so a failed or null bind shows nothing. On disable only the skin
 * and its Addressables handle are dropped; on destroy CleanupAll also removes the camera, stage
 * and texture and marks the rig for rebuilding.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

/// <summary>Renders MonsterSkin with an offscreen camera into a RenderTexture (UI preview).</summary>
public class UIPetSkinPortrait : MonoBehaviour
{
    /// <summary>
    /// Side in pixels of the square RenderTexture; it is read only when the rig is built, so later
    /// changes apply only after OnDestroy tears the rig down.
    /// </summary>
    public int renderSize = 128;
    [Tooltip("Orthographic camera size — higher = more dezoomed (pet smaller). Try 1.0–2.5")]
    public float cameraOrthoSize = 1.35f;
    public Vector3 skinLocalScale = Vector3.one;
    /// <summary>Nudge MonsterVisual inside the preview stage.</summary>
    public Vector3 skinLocalPosition = Vector3.zero;

    [Tooltip("RawImage that displays the rendered pet (raycast off)")]
    public RawImage previewImage;

    /// <summary>
    /// The camera's culling mask is 1 &lt;&lt; 15, so only objects on this layer reach the texture;
    /// every skin object is moved onto it.
    /// </summary>
    const int PreviewLayer = 15;

    Transform _stage;
    Camera _previewCamera;
    RenderTexture _renderTexture;
    GameObject _skinInstance;
    AsyncOperationHandle<GameObject> _skinHandle;
    /// <summary>
    /// Marks that _skinHandle holds a handle not yet released, so CleanupSkin releases it at most
    /// once.
    /// </summary>
    bool _hasHandle;
    Coroutine _loadRoutine;
    /// <summary>
    /// Stays false when no RawImage is found, so each later Bind retries building the rig.
    /// </summary>
    bool _rigReady;

    void OnDisable()
    {
        // Only the skin is dropped here; camera, stage and texture are kept for when the object is
        // enabled again.
        CleanupSkin();
    }

    void OnDestroy()
    {
        CleanupAll();
    }

    void EnsurePreviewRig()
    {
        if (_rigReady)
            return;

        if (previewImage == null)
            previewImage = GetComponentInChildren<RawImage>(true);

        // With no image nothing is built; _stage stays null and Bind just hides the preview.
        if (previewImage == null)
            return;

        previewImage.raycastTarget = false;

        // ARGB32 keeps the alpha of the transparent clear colour, so the pet shows over the row
        // background.
        _renderTexture = new RenderTexture(renderSize, renderSize, 16, RenderTextureFormat.ARGB32)
        {
            antiAliasing = 1
        };
        _renderTexture.filterMode = FilterMode.Bilinear;
        _renderTexture.Create();
        previewImage.texture = _renderTexture;

        GameObject stageObj = new GameObject("PreviewStage");
        stageObj.layer = PreviewLayer;
        stageObj.transform.SetParent(transform, false);
        stageObj.transform.localPosition = new Vector3(0f, 0f, 0f);
        _stage = stageObj.transform;

        GameObject camObj = new GameObject("PreviewCamera");
        camObj.transform.SetParent(_stage, false);
        // Ten units behind the stage origin, which puts the stage between the 0.1 near and 20 far
        // clip planes set below.
        camObj.transform.localPosition = new Vector3(0f, 0f, -10f);
        _previewCamera = camObj.AddComponent<Camera>();
        ApplyCameraSettings();

        _rigReady = true;
    }

    void ApplyCameraSettings()
    {
        if (_previewCamera == null)
            return;

        _previewCamera.orthographic = true;
        _previewCamera.orthographicSize = cameraOrthoSize;
        _previewCamera.nearClipPlane = 0.1f;
        _previewCamera.farClipPlane = 20f;
        _previewCamera.targetTexture = _renderTexture;
        _previewCamera.clearFlags = CameraClearFlags.SolidColor;
        _previewCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
        _previewCamera.cullingMask = 1 << PreviewLayer;
        _previewCamera.depth = -100;
        // Kept off until a skin has loaded; SetPreviewVisible turns it on together with the image.
        _previewCamera.enabled = false;
    }

    /// <summary>Call every time the row becomes active (ToggleList clears the list and recreates rows).</summary>
    public void Bind(GdbCharacterPet pet)
    {
        EnsurePreviewRig();
        // Reapplied on every bind so inspector edits to the ortho size take effect; it does
        // nothing while no camera exists.
        ApplyCameraSettings();

        if (_loadRoutine != null)
        {
            StopCoroutine(_loadRoutine);
        }

        // Removes the previous pet's instance and handle so a reused row never holds two skins.
        CleanupSkin();

        if (pet == null || _stage == null)
        {
            SetPreviewVisible(false);
            return;
        }

        _loadRoutine = StartCoroutine(LoadPortrait(pet));
    }

    public void Clear()
    {
        if (_loadRoutine != null)
        {
            StopCoroutine(_loadRoutine);
            _loadRoutine = null;
        }

        CleanupSkin();
        SetPreviewVisible(false);
    }

    IEnumerator LoadPortrait(GdbCharacterPet pet)
    {
        string address = PetSkinLoader.GetAddressForRace(pet.race);
        AsyncOperationHandle<GameObject> handle = Addressables.LoadAssetAsync<GameObject>(address);
        _skinHandle = handle;
        _hasHandle = true;
        // Yielding the handle suspends the coroutine until the Addressables load finishes.
        yield return handle;

        if (handle.Status != AsyncOperationStatus.Succeeded || handle.Result == null)
        {
            if (handle.IsValid())
                Addressables.Release(handle);
            _hasHandle = false;
            _loadRoutine = null;
            yield break;
        }

        // The handle is kept on success, so CleanupSkin releases exactly what was
        // instantiated from.
        _skinHandle = handle;
        _hasHandle = true;
        // Parenting to the stage places the skin in front of the preview camera.
        _skinInstance = Object.Instantiate(handle.Result, _stage);
        _skinInstance.transform.localPosition = skinLocalPosition;
        _skinInstance.transform.localScale = skinLocalScale;
        _skinInstance.transform.localRotation = Quaternion.identity;
        // Layer is set per GameObject, so every descendant must be changed; any child left on
        // another layer would not be rendered.
        SetLayerRecursively(_skinInstance, PreviewLayer);

        SkinManager skin = _skinInstance.GetComponentInChildren<SkinManager>();
        if (skin != null)
        {
            // An empty config keeps the prefab's own colours; eyes are applied in either case.
            if (!string.IsNullOrEmpty(pet.skin_config))
                skin.SetColorsFromString(pet.skin_config, true);
            skin.ApplyEyes(pet.eye_style, pet.eye_hue);
        }

        DisableColliders(_skinInstance);
        SetPreviewVisible(true);
        _loadRoutine = null;
    }

    void SetPreviewVisible(bool visible)
    {
        if (_previewCamera != null)
            _previewCamera.enabled = visible;
        if (previewImage != null)
            previewImage.enabled = visible;
    }

    /// <summary>
    /// Depth-first walk over the whole hierarchy below root.
    /// </summary>
    static void SetLayerRecursively(GameObject root, int layer)
    {
        root.layer = layer;
        Transform t = root.transform;
        for (int i = 0; i < t.childCount; i++)
            SetLayerRecursively(t.GetChild(i).gameObject, layer);
    }

    static void DisableColliders(GameObject skinRoot)
    {
        // While the map WorldPet also exists, keep physics off.
        Collider2D[] cols = skinRoot.GetComponentsInChildren<Collider2D>(true);
        for (int i = 0; i < cols.Length; i++)
        {
            if (cols[i] != null)
                cols[i].enabled = false;
        }
    }

    void CleanupSkin()
    {
        SetPreviewVisible(false);

        if (_skinInstance != null)
        {
            Destroy(_skinInstance);
            _skinInstance = null;
        }

        // Skips a handle that is no longer valid instead of releasing it.
        if (_hasHandle && _skinHandle.IsValid())
        {
            Addressables.Release(_skinHandle);
            _hasHandle = false;
        }
    }

    void CleanupAll()
    {
        CleanupSkin();

        if (_previewCamera != null)
        {
            Destroy(_previewCamera.gameObject);
            _previewCamera = null;
        }

        if (_stage != null)
        {
            Destroy(_stage.gameObject);
            _stage = null;
        }

        if (_renderTexture != null)
        {
            // Release frees the GPU surface; Destroy then removes the texture object itself.
            _renderTexture.Release();
            Destroy(_renderTexture);
            _renderTexture = null;
        }

        if (previewImage != null)
            previewImage.texture = null;

        // Lets the next Bind build a fresh rig.
        _rigReady = false;
    }
}
