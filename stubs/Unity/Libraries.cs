// Stand-ins for the Unity-only libraries the game calls, each doing its called members' work here:
// the joystick pack's VariableJoystick, the pixel-perfect camera component (PixelPerfectCamera and
// its Vector3.xy() helper), Unity.VectorGraphics.SVGImage, IMGUI (GUI, GUIStyle), UnityWebRequest
// (over HttpClient), and Addressables with ResourceManagement (scenes by key from the start's scene
// table, asset keys answered with blank placeholder prefabs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>Stand-in for the joystick pack's on-screen joystick: no touch here, so it rests at zero until dragged.</summary>
public class VariableJoystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    [SerializeField] private RectTransform background;
    [SerializeField] private RectTransform handle;
    private Vector2 m_Input = Vector2.zero;
    private bool m_Held;
    private int m_Mode;
    public float Horizontal => m_Input.x;
    public float Vertical => m_Input.y;
    public Vector2 Direction => m_Input;
    public float HandleRange { get; set; } = 1f;
    public float DeadZone { get; set; }
    public RectTransform BackgroundRect => background;
    public RectTransform HandleRect => handle;
    public bool HasActiveInput => m_Held || m_Input.sqrMagnitude > 0f;
    /// <summary>Takes the pack's JoystickType (Fixed, Floating, Dynamic) as its number.</summary>
    public void SetMode(Enum joystickType) { m_Mode = Convert.ToInt32(joystickType); }
    public virtual void OnPointerDown(PointerEventData eventData) { m_Held = true; OnDrag(eventData); }
    public void OnDrag(PointerEventData eventData)
    {
        if (background == null || eventData == null) return;
        Vector2 radius = background.sizeDelta / 2f;
        Vector2 local = (eventData.position - (Vector2)background.position) / new Vector2(Math.Max(1f, radius.x), Math.Max(1f, radius.y));
        m_Input = local.magnitude > 1f ? local.normalized : local;
        if (m_Input.magnitude < DeadZone) m_Input = Vector2.zero;
        if (handle != null) handle.anchoredPosition = m_Input * radius * HandleRange;
    }
    public virtual void OnPointerUp(PointerEventData eventData) { m_Held = false; m_Input = Vector2.zero; if (handle != null) handle.anchoredPosition = Vector2.zero; }
}

/// <summary>Stand-in for the pixel-perfect camera component: keeps the zoom and sizes the camera from it.</summary>
public class PixelPerfectCamera : MonoBehaviour
{
    public float assetsPixelsPerUnit = 100f;
    public Vector2 nativeAssetResolution = new Vector2(0, 0);
    public bool retroSnap;
    public float cameraZoom { get; private set; } = 1f;
    public void adjustCameraFOV()
    {
        var cam = GetComponent<Camera>();
        if (cam == null || assetsPixelsPerUnit <= 0) return;
        cam.orthographicSize = Screen.height / (2f * assetsPixelsPerUnit);
        nativeAssetResolution = new Vector2(Screen.width / Math.Max(1f, cameraZoom), Screen.height / Math.Max(1f, cameraZoom));
    }
    private void Start() => adjustCameraFOV();
}

public static class VectorExtensions
{
    public static Vector2 xy(this Vector3 v) => new Vector2(v.x, v.y);
}

namespace Unity.VectorGraphics
{
    /// <summary>Stand-in for the vector-graphics package's UI image.</summary>
    public class SVGImage : UnityEngine.UI.MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }
}

namespace UnityEngine
{
    public class GUIContent
    {
        public string text;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public static GUIContent none => new GUIContent("");
    }
    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { if (other != null) { alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; richText = other.richText; } }
    }
    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }
    /// <summary>Immediate-mode GUI: nothing is drawn and no button is ever pressed.</summary>
    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static void Box(Rect position, GUIContent content) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, string text) => false;
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(m_Data ?? new byte[0]);
        public bool isDone { get; internal set; }
        internal virtual void Receive(byte[] bytes) { m_Data = bytes; }
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }
    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string m_Path;
        public DownloadHandlerFile(string path) { m_Path = path; }
        internal override void Receive(byte[] bytes) { System.IO.File.WriteAllBytes(m_Path, bytes); }
    }
    public class UploadHandler : IDisposable { public void Dispose() { } }
    public class UnityWebRequestAsyncOperation : AsyncOperation { public UnityWebRequest webRequest { get; internal set; } }

    /// <summary>Stand-in for UnityWebRequest: a real HTTP request through HttpClient.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }
        public const string kHttpVerbGET = "GET";
        private static readonly HttpClient s_Http = new HttpClient();
        private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        private volatile bool m_Done;
        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public float downloadProgress { get; private set; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler d, UploadHandler u) : this(url, method) { downloadHandler = d; uploadHandler = u; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            // The uploadHandler is never read, so no request body is sent, whereas UnityWebRequest
            // sends the upload handler's data with the request.
            var req = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
            foreach (var h in m_Headers) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
            var cts = timeout > 0 ? new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new System.Threading.CancellationTokenSource();
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    var resp = await s_Http.SendAsync(req, cts.Token);
                    responseCode = (long)resp.StatusCode;
                    var bytes = await resp.Content.ReadAsByteArrayAsync();
                    downloadHandler?.Receive(bytes);
                    result = resp.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    if (!resp.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                }
                catch (Exception e) { result = Result.ConnectionError; error = e.Message; }
                // UnityWebRequest raises downloadProgress as the body arrives. Here it stays 0
                // until the whole response has been read or the request has failed, then jumps
                // straight to 1.
                downloadProgress = 1f;
                if (downloadHandler != null) downloadHandler.isDone = true;
                m_Done = true;
            });
            PlayerLoop.s_UpdateHooks.Add(Poll);
            void Poll() { if (!m_Done) return; PlayerLoop.s_UpdateHooks.Remove(Poll); op.Complete(); }
            return op;
        }
        public void Dispose() { }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

    internal class HandleOp
    {
        internal bool done, valid = true;
        internal float percent;
        internal AsyncOperationStatus status = AsyncOperationStatus.None;
        internal object result;
        internal Exception exception;
        internal event Action completed;
        internal void Finish(object r, Exception e = null)
        {
            result = r; exception = e; status = e == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            percent = 1f; done = true; completed?.Invoke();
        }
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal HandleOp m_Op;
        internal AsyncOperationHandle(HandleOp op) { m_Op = op; }
        public bool IsValid() => m_Op != null && m_Op.valid;
        public bool IsDone => m_Op != null && m_Op.done;
        public AsyncOperationStatus Status => m_Op?.status ?? AsyncOperationStatus.None;
        public float PercentComplete => m_Op?.percent ?? 0f;
        public Exception OperationException => m_Op?.exception;
        public object Current => null;
        public bool MoveNext() => !IsDone;
        public void Reset() { }
    }

    public struct AsyncOperationHandle<T> : IEnumerator
    {
        internal HandleOp m_Op;
        internal AsyncOperationHandle(HandleOp op) { m_Op = op; }
        public bool IsValid() => m_Op != null && m_Op.valid;
        public bool IsDone => m_Op != null && m_Op.done;
        public AsyncOperationStatus Status => m_Op?.status ?? AsyncOperationStatus.None;
        public T Result => m_Op?.result is T t ? t : default;
        public Exception OperationException => m_Op?.exception;
        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<T> h) => new AsyncOperationHandle(h.m_Op);
        public object Current => null;
        public bool MoveNext() => !IsDone;
        public void Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
    }
    internal class KeyLocation : IResourceLocation
    {
        public string InternalId { get; set; }
        public string PrimaryKey { get; set; }
        public Type ResourceType { get; set; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public enum SceneReleaseMode { ReleaseSceneWhenSceneUnloaded = 0, OnlyReleaseSceneOnHandleRelease = 1 }
    public struct SceneInstance
    {
        public Scene Scene { get; internal set; }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        bool Locate(object key, Type type, out IList<ResourceManagement.ResourceLocations.IResourceLocation> locations);
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.AddressableAssets.ResourceLocators;
    using UnityEngine.ResourceManagement.AsyncOperations;
    using UnityEngine.ResourceManagement.ResourceLocations;
    using UnityEngine.ResourceManagement.ResourceProviders;

    /// <summary>Stand-in for Addressables: scene keys load from the start's scene table; any other key is a blank placeholder asset.</summary>
    public static class Addressables
    {
        private class Locator : IResourceLocator
        {
            public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
            {
                string k = key as string;
                bool scene = k != null && SceneManager.IsInTable(k);
                bool asset = k != null && !k.StartsWith("Map_") && type != typeof(SceneInstance);
                locations = scene || asset ? new List<IResourceLocation> { new KeyLocation { PrimaryKey = k, InternalId = k, ResourceType = scene ? typeof(SceneInstance) : type } } : null;
                return locations != null;
            }
        }
        private static readonly IResourceLocator s_Locator = new Locator();
        public static IEnumerable<IResourceLocator> ResourceLocators => new[] { s_Locator };

        private static HandleOp Done(object result) { var op = new HandleOp(); op.Finish(result); return op; }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync(bool autoReleaseHandle) => new AsyncOperationHandle<IResourceLocator>(Done(s_Locator));
        /// <summary>
        /// Addressables fails the handle with an InvalidKeyException when no location matches the
        /// key. This stub finishes the handle before returning, with a placeholder for every
        /// non-empty key, even a Map_ key that its own Locate rejects. Only a null or empty key
        /// fails.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            var op = new HandleOp();
            string k = key?.ToString() ?? "";
            if (k.Length == 0) op.Finish(null, new InvalidKeyException(key));
            else op.Finish(Placeholders.Asset(typeof(T), k));
            return new AsyncOperationHandle<T>(op);
        }
        /// <summary>
        /// Addressables fails this handle with an InvalidKeyException for a key that matches no
        /// location. Here every key, including an unknown or null one, succeeds at once with a null
        /// result and nothing downloaded.
        /// </summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false) => new AsyncOperationHandle(Done(null));

        /// <summary>
        /// activateOnLoad, priority and releaseMode are ignored, so the scene always activates when
        /// it finishes loading. In Addressables, activateOnLoad false would hold the scene until
        /// SceneInstance.ActivateAsync is called.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100, SceneReleaseMode releaseMode = SceneReleaseMode.ReleaseSceneWhenSceneUnloaded)
        {
            var op = new HandleOp();
            string name = key?.ToString();
            if (name == null || !SceneManager.IsInTable(name)) { op.Finish(null, new InvalidKeyException(key)); return new AsyncOperationHandle<SceneInstance>(op); }
            var load = SceneManager.LoadSceneAsync(name, loadMode);
            load.completed += _ => op.Finish(new SceneInstance { Scene = SceneManager.GetSceneByName(name) });
            return new AsyncOperationHandle<SceneInstance>(op);
        }
        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle, UnloadSceneOptions options, bool autoReleaseHandle = true)
            => UnloadSceneAsync(handle.Result, options, autoReleaseHandle, handle);
        private static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance scene, UnloadSceneOptions options, bool autoRelease, AsyncOperationHandle<SceneInstance> source)
        {
            var op = new HandleOp();
            var unload = scene.Scene.IsValid() ? SceneManager.UnloadSceneAsync(scene.Scene) : null;
            if (unload == null) op.Finish(scene, new Exception("Scene is not loaded."));
            else unload.completed += _ => { op.Finish(scene); if (autoRelease && source.m_Op != null) source.m_Op.valid = false; };
            return new AsyncOperationHandle<SceneInstance>(op);
        }
        /// <summary>
        /// Addressables also drops its reference count on the loaded object and frees the object at
        /// zero. Here release only marks the handle invalid, so IsDone, Status and Result still
        /// read the finished operation.
        /// </summary>
        public static void Release(AsyncOperationHandle handle) { if (handle.m_Op != null) handle.m_Op.valid = false; }
        public static void Release<T>(AsyncOperationHandle<T> handle) { if (handle.m_Op != null) handle.m_Op.valid = false; }
    }

    public class InvalidKeyException : Exception
    {
        public object Key { get; }
        public InvalidKeyException(object key) : base("No Location found for Key=" + key) { Key = key; }
    }
}
