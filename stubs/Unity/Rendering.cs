// Stand-in for the Unity engine's rendering, animation and audio components (Camera, renderers,
// Sprite, textures, materials, Animator, ParticleSystem, AudioSource...): they hold the state the
// game sets and reads; nothing is drawn and nothing is heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGB565 = 4, ARGBFloat = 11 }
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Camera : Behaviour
    {
        private static Camera s_Main;
        public static Camera main
        {
            get
            {
                if (s_Main != null && s_Main.isActiveAndEnabled) return s_Main;
                s_Main = PlayerLoop.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera") && c.enabled)
                    ?? PlayerLoop.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.targetTexture == null);
                return s_Main;
            }
        }
        public static Camera current => main;
        public static Camera[] allCameras => PlayerLoop.FindAll(typeof(Camera), false).Cast<Camera>().ToArray();
        [SerializeField] private bool m_Orthographic = true;
        [SerializeField] private float m_OrthographicSize = 5f;
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public float aspect => pixelWidth / (float)Math.Max(1, pixelHeight);
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.SolidColor;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public Rect pixelRect => new Rect(0, 0, pixelWidth, pixelHeight);
        public void Render() { }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position; float units = orthographicSize * 2f;
            float ppu = pixelHeight / Math.Max(0.0001f, units);
            return new Vector3((p.x - c.x) * ppu + pixelWidth / 2f, (p.y - c.y) * ppu + pixelHeight / 2f, p.z - c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var c = transform.position; float units = orthographicSize * 2f;
            float ppu = pixelHeight / Math.Max(0.0001f, units);
            return new Vector3((s.x - pixelWidth / 2f) / ppu + c.x, (s.y - pixelHeight / 2f) / ppu + c.y, c.z + s.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
        public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z));
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(s), Vector3.forward);
    }

    public class Renderer : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isVisible => m_Enabled && gameObject.activeInHierarchy;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public Material material { get => m_Material ?? (m_Material = new Material((Shader)null)); set => m_Material = value; }
        public Material sharedMaterial { get => material; set => m_Material = value; }
        public Material[] materials { get => new[] { material }; set => m_Material = value?.FirstOrDefault(); }
        public Material[] sharedMaterials { get => materials; set => materials = value; }
        [SerializeField] private Material m_Material;
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
        private MaterialPropertyBlock m_Block;
        public void GetPropertyBlock(MaterialPropertyBlock block) { if (m_Block != null) block.CopyFrom(m_Block); else block.Clear(); }
        public void SetPropertyBlock(MaterialPropertyBlock block) { m_Block = new MaterialPropertyBlock(); if (block != null) m_Block.CopyFrom(block); }
        public bool HasPropertyBlock() => m_Block != null;
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteMaskInteraction maskInteraction { get; set; }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class LineRenderer : Renderer
    {
        public int positionCount { get; set; }
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public bool useWorldSpace { get; set; } = true;
        private readonly Dictionary<int, Vector3> m_Points = new Dictionary<int, Vector3>();
        public void SetPosition(int i, Vector3 p) => m_Points[i] = p;
        public Vector3 GetPosition(int i) => m_Points.TryGetValue(i, out var p) ? p : Vector3.zero;
    }
    public class TrailRenderer : Renderer { public float time { get; set; } public bool emitting { get; set; } public void Clear() { } }
    public class SpriteMask : Renderer { public Sprite sprite { get; set; } }
    public class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get => mesh; set => mesh = value; } }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Bounds bounds { get; set; }
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; }
        public void RecalculateNormals() { }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetTriangles(int[] t, int submesh) => triangles = t;
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => uv = uvs.ToArray();
        public void SetColors(List<Color> c) => colors = c.ToArray();
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] m_Pixels;
        public TextureFormat format { get; }
        public Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = Math.Max(1, width); this.height = Math.Max(1, height); this.format = format;
            m_Pixels = new Color[this.width * this.height];
        }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }
        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); t.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray()); return t; } }
        public static Texture2D blackTexture => new Texture2D(4, 4);
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = c; }
        public Color GetPixel(int x, int y) => x >= 0 && y >= 0 && x < width && y < height ? m_Pixels[y * width + x] : Color.clear;
        public void SetPixels(Color[] colors) { if (colors != null) Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }
        public void SetPixels32(Color32[] colors) => SetPixels(colors.Select(c => (Color)c).ToArray());
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        public Color32[] GetPixels32() => m_Pixels.Select(c => (Color32)c).ToArray();
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Reinitialize(int w, int h) { width = w; height = h; m_Pixels = new Color[w * h]; return true; }
        public byte[] EncodeToPNG() => new byte[0];
        public bool LoadImage(byte[] data) => false;
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public int antiAliasing { get; set; } = 1;
        public int depth { get; set; }
        public bool useMipMap { get; set; }
        public bool IsCreated() => m_Created;
        private bool m_Created;
        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; }
        public void DiscardContents() { }
        public static RenderTexture active { get; set; }
        public static RenderTexture GetTemporary(int w, int h, int d = 0) => new RenderTexture(w, h, d);
        public static void ReleaseTemporary(RenderTexture t) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public Vector2[] vertices => new Vector2[0];
        public ushort[] triangles => new ushort[0];
        public Vector2[] uv => new Vector2[0];
        internal Sprite() { texture = new Texture2D(1, 1); rect = new Rect(0, 0, 1, 1); pivot = new Vector2(0.5f, 0.5f); }
        internal static Sprite Blank(string name) => new Sprite { name = name };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
            => Create(texture, rect, pivot, pixelsPerUnit);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            var s = Create(texture, rect, pivot, pixelsPerUnit); s.border = border; return s;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) { lock (s_Ids) { if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1; return id; } }
        public static void SetGlobalFloat(string name, float v) { }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> m_Props = new Dictionary<int, object>();
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source?.shader; if (source != null) foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value; }
        internal Material() { }
        public bool HasProperty(string name) => true;
        public bool HasProperty(int id) => true;
        public void SetFloat(string name, float v) => m_Props[Shader.PropertyToID(name)] = v;
        public void SetFloat(int id, float v) => m_Props[id] = v;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => m_Props.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void SetColor(string name, Color c) => m_Props[Shader.PropertyToID(name)] = c;
        public void SetColor(int id, Color c) => m_Props[id] = c;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => m_Props.TryGetValue(id, out var v) && v is Color c ? c : Color.white;
        public void SetVector(string name, Vector4 v) => m_Props[Shader.PropertyToID(name)] = v;
        public void SetVector(int id, Vector4 v) => m_Props[id] = v;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => m_Props.TryGetValue(id, out var v) && v is Vector4 c ? c : Vector4.zero;
        public void SetInt(string name, int v) => SetFloat(name, v);
        public void SetTexture(string name, Texture t) { }
        public void EnableKeyword(string k) { }
        public void DisableKeyword(string k) { }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> m_Props = new Dictionary<int, object>();
        internal void CopyFrom(MaterialPropertyBlock o) { m_Props.Clear(); foreach (var kv in o.m_Props) m_Props[kv.Key] = kv.Value; }
        public bool isEmpty => m_Props.Count == 0;
        public void Clear() => m_Props.Clear();
        public void SetFloat(string name, float v) => m_Props[Shader.PropertyToID(name)] = v;
        public void SetFloat(int id, float v) => m_Props[id] = v;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => m_Props.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void SetColor(string name, Color c) => m_Props[Shader.PropertyToID(name)] = c;
        public void SetColor(int id, Color c) => m_Props[id] = c;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => m_Props.TryGetValue(id, out var v) && v is Color c ? c : Color.clear;
        public void SetVector(string name, Vector4 v) => m_Props[Shader.PropertyToID(name)] = v;
        public void SetVector(int id, Vector4 v) => m_Props[id] = v;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => m_Props.TryGetValue(id, out var v) && v is Vector4 c ? c : Vector4.zero;
        public void SetTexture(string name, Texture t) { }
        public void SetTexture(int id, Texture t) { }
    }

    public class Font : Object { public Font() { } public Font(string name) { this.name = name; } }

    // ---- animation ----
    public class RuntimeAnimatorController : Object { }
    public class AnimatorOverrideController : RuntimeAnimatorController { }
    public class AnimationClip : Object { public float length { get; set; } }
    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        public int fullPathHash => m_Hash;
        public int shortNameHash => m_Hash;
        public float normalizedTime { get; internal set; }
        public float length => 1f;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Hash || name.EndsWith(m_Name ?? "\0");
        internal string m_Name;
    }
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        private string m_State = "";
        private float m_StateStart;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool isInitialized => true;
        public static int StringToHash(string name) { unchecked { int h = 17; foreach (char c in name ?? "") h = h * 31 + c; return h; } }
        public void SetBool(string n, bool v) => m_Params[StringToHash(n)] = v;
        public void SetBool(int id, bool v) => m_Params[id] = v;
        public bool GetBool(string n) => GetBool(StringToHash(n));
        public bool GetBool(int id) => m_Params.TryGetValue(id, out var v) && v is bool b && b;
        public void SetFloat(string n, float v) => m_Params[StringToHash(n)] = v;
        public void SetFloat(int id, float v) => m_Params[id] = v;
        public void SetFloat(string n, float v, float dampTime, float deltaTime) => SetFloat(n, v);
        public float GetFloat(string n) => GetFloat(StringToHash(n));
        public float GetFloat(int id) => m_Params.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void SetInteger(string n, int v) => m_Params[StringToHash(n)] = v;
        public void SetInteger(int id, int v) => m_Params[id] = v;
        public int GetInteger(string n) => m_Params.TryGetValue(StringToHash(n), out var v) && v is int i ? i : 0;
        public void SetTrigger(string n) => m_Params[StringToHash(n)] = true;
        public void SetTrigger(int id) => m_Params[id] = true;
        public void ResetTrigger(string n) => m_Params.Remove(StringToHash(n));
        public void Play(string state) => Play(state, -1, 0f);
        public void Play(string state, int layer) => Play(state, layer, 0f);
        public void Play(string state, int layer, float normalizedTime) { m_State = state ?? ""; m_StateStart = Time.time; }
        public void Play(int stateHash, int layer = -1, float normalizedTime = 0f) { m_State = stateHash.ToString(); m_StateStart = Time.time; }
        public void CrossFade(string state, float duration) => Play(state);
        public void Rebind() { m_Params.Clear(); m_State = ""; }
        public void Update(float deltaTime) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
            => new AnimatorStateInfo { m_Hash = StringToHash(m_State), m_Name = m_State, normalizedTime = Time.time - m_StateStart };
        public bool HasState(int layer, int stateId) => true;
    }
    public class Animation : Behaviour { public bool Play() => true; public bool Play(string name) => true; public void Stop() { } public bool isPlaying => false; }

    public class ParticleSystem : Component
    {
        private bool m_Playing;
        public bool isPlaying => m_Playing;
        public bool isStopped => !m_Playing;
        public bool isEmitting => m_Playing;
        public int particleCount => 0;
        public void Play() => m_Playing = true;
        public void Play(bool withChildren) => m_Playing = true;
        public void Stop() => m_Playing = false;
        public void Stop(bool withChildren) => m_Playing = false;
        public void Stop(bool withChildren, ParticleSystemStopBehavior b) => m_Playing = false;
        public void Pause() => m_Playing = false;
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule();
        public struct MainModule
        {
            private readonly ParticleSystem m_Ps;
            internal MainModule(ParticleSystem ps) { m_Ps = ps; }
            public MinMaxGradient startColor { get => m_Ps.m_StartColor; set => m_Ps.m_StartColor = value; }
            public MinMaxCurve startSize { get => m_Ps.m_StartSize; set => m_Ps.m_StartSize = value; }
            public MinMaxCurve startLifetime { get => m_Ps.m_StartLifetime; set => m_Ps.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => m_Ps.m_StartSpeed; set => m_Ps.m_StartSpeed = value; }
            public float duration { get => m_Ps.m_Duration; set => m_Ps.m_Duration = value; }
            public bool loop { get => m_Ps.m_Loop; set => m_Ps.m_Loop = value; }
            public float simulationSpeed { get; set; }
        }
        public struct EmissionModule { public bool enabled { get; set; } public MinMaxCurve rateOverTime { get; set; } }
        public struct MinMaxCurve
        {
            public float constant, constantMin, constantMax;
            public MinMaxCurve(float c) { constant = constantMin = constantMax = c; }
            public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float c) => new MinMaxCurve(c);
        }
        public struct MinMaxGradient
        {
            public Color color, colorMin, colorMax;
            public MinMaxGradient(Color c) { color = colorMin = colorMax = c; }
            public MinMaxGradient(Color a, Color b) { color = b; colorMin = a; colorMax = b; }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
        }
        internal MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        internal MinMaxCurve m_StartSize = 1f, m_StartLifetime = 1f, m_StartSpeed = 1f;
        internal float m_Duration = 1f;
        internal bool m_Loop = true;
    }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class Light : Behaviour { public Color color { get; set; } = Color.white; public float intensity { get; set; } = 1f; public float range { get; set; } = 10f; }

    // ---- audio ----
    public class AudioClip : Object
    {
        public float length { get; set; }
        public int samples => 0;
        public int channels => 1;
        public int frequency => 44100;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, length = lengthSamples / (float)Math.Max(1, frequency) };
    }
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
    public class AudioSource : Behaviour
    {
        private bool m_Playing;
        private float m_PlayStart;
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => m_Playing && (m_Loop || m_Clip == null || m_Clip.length <= 0 || Time.time - m_PlayStart < m_Clip.length);
        public float time { get => m_Playing ? Time.time - m_PlayStart : 0f; set => m_PlayStart = Time.time - value; }
        public void Play() { m_Playing = true; m_PlayStart = Time.time; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { m_Playing = false; }
        public void Pause() { m_Playing = false; }
        public void UnPause() { m_Playing = true; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new AudioMixerGroup[0];
        public bool SetFloat(string name, float value) { m_Floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Floats.TryGetValue(name, out value);
        public bool ClearFloat(string name) => m_Floats.Remove(name);
    }
    public class AudioMixerGroup : Object { public AudioMixer audioMixer { get; set; } }
}
