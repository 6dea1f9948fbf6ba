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
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGB565 = 4, ARGBFloat = 11 }

    public class Camera : Behaviour
    {
        private static Camera s_Main;
        public static Camera main
        {
            get
            {
                if (s_Main != null && s_Main.isActiveAndEnabled) return s_Main;
                // When no enabled camera carries the MainCamera tag, this falls back to the first
                // enabled camera with no target texture, where Unity returns null.
                s_Main = PlayerLoop.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera") && c.enabled)
                    ?? PlayerLoop.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.targetTexture == null);
                return s_Main;
            }
        }
        public static Camera current => main;
        /// <summary>
        /// Starts orthographic, while a Camera added in Unity starts in perspective.
        /// </summary>
        [SerializeField] private bool m_Orthographic = true;
        [SerializeField] private float m_OrthographicSize = 5f;
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public float aspect => pixelWidth / (float)Math.Max(1, pixelHeight);
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.SolidColor;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        /// <summary>
        /// Maps as an unrotated orthographic view whatever the projection: with size 5 on a
        /// 1080-pixel-high screen, a point one unit right of the camera lands 108 pixels right of
        /// centre.
        /// </summary>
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
    }

    public class Renderer : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        /// <summary>
        /// Both getters give one material, made on first use with no shader; Unity's material
        /// getter copies the shared material for this renderer, which sharedMaterial does not.
        /// </summary>
        public Material material { get => m_Material ?? (m_Material = new Material((Shader)null)); set => m_Material = value; }
        public Material sharedMaterial { get => material; set => m_Material = value; }
        [SerializeField] private Material m_Material;
        private MaterialPropertyBlock m_Block;
        public void GetPropertyBlock(MaterialPropertyBlock block) { if (m_Block != null) block.CopyFrom(m_Block); else block.Clear(); }
        public void SetPropertyBlock(MaterialPropertyBlock block) { m_Block = new MaterialPropertyBlock(); if (block != null) m_Block.CopyFrom(block); }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get; set; }
    }
    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component { public Mesh mesh { get; set; } }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
        public void RecalculateNormals() { }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
        public FilterMode filterMode { get; set; }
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
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = c; }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public int antiAliasing { get; set; } = 1;
        public bool Create() => true;
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        internal Sprite() { texture = new Texture2D(1, 1); rect = new Rect(0, 0, 1, 1); pivot = new Vector2(0.5f, 0.5f); }
        internal static Sprite Blank(string name) => new Sprite { name = name };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        public static int PropertyToID(string name) { lock (s_Ids) { if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1; return id; } }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        internal Material() { }
        /// <summary>
        /// Answers true for every id, with or without a shader, where Unity checks the material's
        /// shader.
        /// </summary>
        public bool HasProperty(int id) => true;
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> m_Props = new Dictionary<int, object>();
        internal void CopyFrom(MaterialPropertyBlock o) { m_Props.Clear(); foreach (var kv in o.m_Props) m_Props[kv.Key] = kv.Value; }
        public void Clear() => m_Props.Clear();
        public void SetVector(int id, Vector4 v) => m_Props[id] = v;
        public Vector4 GetVector(int id) => m_Props.TryGetValue(id, out var v) && v is Vector4 c ? c : Vector4.zero;
    }

    // ---- animation ----
    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        public int fullPathHash => m_Hash;
        public float normalizedTime { get; internal set; }
        internal string m_Name;
    }
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        private string m_State = "";
        private float m_StateStart;
        public static int StringToHash(string name) { unchecked { int h = 17; foreach (char c in name ?? "") h = h * 31 + c; return h; } }
        public void SetBool(string n, bool v) => m_Params[StringToHash(n)] = v;
        public bool GetBool(string n) => GetBool(StringToHash(n));
        public bool GetBool(int id) => m_Params.TryGetValue(id, out var v) && v is bool b && b;
        public void SetFloat(string n, float v) => m_Params[StringToHash(n)] = v;
        public float GetFloat(string n) => GetFloat(StringToHash(n));
        public float GetFloat(int id) => m_Params.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void Play(string state) => Play(state, -1, 0f);
        public void Play(string state, int layer, float normalizedTime) { m_State = state ?? ""; m_StateStart = Time.time; }
        public void Update(float deltaTime) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
            => new AnimatorStateInfo { m_Hash = StringToHash(m_State), m_Name = m_State, normalizedTime = Time.time - m_StateStart };
    }

    public class ParticleSystem : Component
    {
        public void Play() { }
        public void Stop() { }
    }

    // ---- audio ----
    public class AudioClip : Object
    {
        public float length { get; set; }
    }
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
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
        /// <summary>
        /// Pitch is ignored, so a clip counts as ended after its length in seconds however fast
        /// Unity would play it.
        /// </summary>
        public bool isPlaying => m_Playing && (m_Loop || m_Clip == null || m_Clip.length <= 0 || Time.time - m_PlayStart < m_Clip.length);
        public float time { get => m_Playing ? Time.time - m_PlayStart : 0f; set => m_PlayStart = Time.time - value; }
        public void Play() { m_Playing = true; m_PlayStart = Time.time; }
        /// <summary>
        /// Does nothing here, where Unity plays the clip once.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { m_Playing = false; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
