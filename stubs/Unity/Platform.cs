// Stand-in for the Unity engine's platform services: Time (following the paced frame loop), Debug
// (standard output), Application, Screen, SystemInfo, QualitySettings, Cursor, PlayerPrefs (a file
// under persistentDataPath), Resources (blank art, shipped text files) and JsonUtility (Unity's
// field rules, handed on to Newtonsoft.Json).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        private static Stopwatch s_Clock = Stopwatch.StartNew();
        private static double s_LastFrameReal;
        private static bool s_InFixed;
        private static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime, s_FixedUnscaledTime;
        private static int s_FrameCount;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime * timeScale : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_InFixed ? fixedDeltaTime : s_UnscaledDeltaTime;
        public static float fixedTime => s_FixedTime;
        public static int frameCount => s_FrameCount;
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;

        internal static void BeginFrame()
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            float real = s_FrameCount == 0 ? 1f / 60f : (float)(now - s_LastFrameReal);
            s_LastFrameReal = now;
            s_UnscaledDeltaTime = real;
            s_UnscaledTime += real;
            s_DeltaTime = Math.Min(real, maximumDeltaTime) * timeScale;
            s_Time += s_DeltaTime;
        }
        internal static void EndFrame() { s_FrameCount++; }
        internal static void BeginFixed() { s_FixedTime += fixedDeltaTime; s_FixedUnscaledTime += fixedDeltaTime; s_InFixed = true; }
        internal static void EndFixed() { s_InFixed = false; }
        internal static void Reset()
        {
            s_Clock = Stopwatch.StartNew();
            s_LastFrameReal = 0; s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = s_FixedUnscaledTime = 0;
            s_FrameCount = 0; timeScale = 1f; s_InFixed = false;
        }
    }

    public static class Debug
    {
        private static readonly object s_Lock = new object();
        /// <summary>Every line the log printed, for the start's readers (tests) to look back on.</summary>
        public static event Action<string, LogType> logged;
        private static void Write(LogType type, object message)
        {
            string prefix = type == LogType.Warning ? "[Warning] " : type == LogType.Error || type == LogType.Exception ? "[Error] " : "";
            string line = prefix + (message ?? "Null");
            lock (s_Lock) Console.Out.WriteLine(line);
            logged?.Invoke(line, type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e?.GetType().Name + ": " + e?.Message + "\n" + e?.StackTrace);
    }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
        English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hugarian = 18, Hungarian = 18,
        Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27,
        Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Hindi = 42, Unknown = 43
    }

    public static class Application
    {
        internal static string s_PersistentDataPath;
        public static SystemLanguage systemLanguage { get; set; } = FromCulture(CultureInfo.CurrentUICulture);
        /// <summary>
        /// This is always LinuxPlayer and never mobile here, whatever machine runs the program,
        /// while Unity reports the platform it is actually running on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => false;
        public static bool isPlaying => true;
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// This reads the player loop's rate and ignores assignments, whereas setting it in Unity
        /// changes the frame rate the player aims for.
        /// </summary>
        public static int targetFrameRate { get => UnityPlayer.TargetFrameRate; set { } }
        public static string persistentDataPath
        {
            get
            {
                // This defaults to a folder in the system temp directory and can be reassigned,
                // while Unity's is read-only and set per application.
                if (s_PersistentDataPath == null) s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "game-player-data");
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set => s_PersistentDataPath = value;
        }
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static event Action quitting;
        /// <summary>
        /// This only logs the address; Unity opens it with the system's handler, such as a browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("[OpenURL] " + url);
        public static void Quit() { quitting?.Invoke(); PlayerLoop.Quit(); PlayerPrefs.Save(); }
        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManagement.SceneManager.IsInTable(levelName);
        internal static SystemLanguage FromCulture(CultureInfo c)
        {
            string n = c.TwoLetterISOLanguageName;
            switch (n)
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
                case "zh": return c.Name.Contains("TW") || c.Name.Contains("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                // Languages not listed, such as Japanese or Korean, come out as English here,
                // where Unity reports them by their own value.
                default: return SystemLanguage.English;
            }
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static class Screen
    {
        /// <summary>
        /// Width, height and dpi are fixed defaults that any code can overwrite, where Unity's
        /// reflect the real display and width and height are read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public static class Cursor
    {
        /// <summary>
        /// This does nothing, so the cursor never changes here, unlike in Unity.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;
        private static string s_LoadedFrom;
        /// <summary>
        /// Values are kept as JSON in a file under persistentDataPath, where Unity uses a store of
        /// its own on each platform, such as the registry on Windows.
        /// </summary>
        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null || s_LoadedFrom != FilePath)
                {
                    s_LoadedFrom = FilePath;
                    s_Values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        var jo = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(FilePath));
                        foreach (var p in jo.Properties())
                            s_Values[p.Name] = p.Value.Type == Newtonsoft.Json.Linq.JTokenType.Integer ? (object)p.Value.ToObject<int>()
                                : p.Value.Type == Newtonsoft.Json.Linq.JTokenType.Float ? p.Value.ToObject<float>() : p.Value.ToObject<string>();
                    }
                }
                return s_Values;
            }
        }
        internal static void Forget() { s_Values = null; }
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void Save()
        {
            var jo = new Newtonsoft.Json.Linq.JObject();
            foreach (var kv in Values) jo[kv.Key] = Newtonsoft.Json.Linq.JToken.FromObject(kv.Value);
            File.WriteAllText(FilePath, jo.ToString());
        }
    }

    public class TextAsset : Object
    {
        private readonly string m_Text;
        public TextAsset() { m_Text = ""; }
        public TextAsset(string text) { m_Text = text ?? ""; }
        public override string ToString() => m_Text;
    }

    public static class Resources
    {
        /// <summary>Folder of the text files the game ships (Resources/ beside the program).</summary>
        public static string ShippedFolder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                foreach (var ext in new[] { "", ".txt", ".json", ".csv", ".bytes", ".xml" })
                {
                    var f = Path.Combine(ShippedFolder, path + ext);
                    if (File.Exists(f)) return new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(path) };
                }
                if (type == typeof(TextAsset)) return null;
                type = typeof(GameObject);
            }
            // A path with no shipped file still gives a blank placeholder for art and prefab
            // types, while Unity's Resources.Load returns null when nothing is at the path.
            return Placeholders.Asset(type, Path.GetFileName(path));
        }
        /// <summary>
        /// This gives at most the one asset at the exact path, while Unity loads every asset in the
        /// folder at that path.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object => new[] { Load<T>(path) }.Where(x => x != null).ToArray();
    }

    /// <summary>Blank art and prefabs: what a missing asset is here.</summary>
    internal static class Placeholders
    {
        internal static Object Asset(Type type, string name)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name, false, asAsset: true) { m_IsPlaceholder = true };
                return type == typeof(GameObject) ? (Object)go : go.GetComponent(type);
            }
            if (type == typeof(Sprite)) return Sprite.Blank(name);
            if (type.IsAbstract) type = typeof(Texture2D).IsAssignableFrom(type) || type == typeof(Texture) ? typeof(Texture2D) : type;
            if (type.IsAbstract) return null;
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, prettyPrint ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None, UnityJson.Settings);
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = Activator.CreateInstance(type, true);
            Newtonsoft.Json.JsonConvert.PopulateObject(json, obj, UnityJson.Settings);
            return obj;
        }
    }

    /// <summary>Unity's JSON rules on Newtonsoft.Json: serialized fields only; null strings, arrays,
    /// lists and serializable objects written as "", [] and default objects.</summary>
    internal class UnityJson : Newtonsoft.Json.Serialization.DefaultContractResolver
    {
        internal static readonly Newtonsoft.Json.JsonSerializerSettings Settings = new Newtonsoft.Json.JsonSerializerSettings
        {
            ContractResolver = new UnityJson(),
            Culture = CultureInfo.InvariantCulture,
            FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Double,
            ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace,
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Include,
            Error = (s, e) => { e.ErrorContext.Handled = true; },
        };

        protected override List<System.Reflection.MemberInfo> GetSerializableMembers(Type objectType)
            => SerializedFields.Of(objectType).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).Cast<System.Reflection.MemberInfo>().ToList();

        protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            var props = base.CreateProperties(type, Newtonsoft.Json.MemberSerialization.Fields);
            var keep = new HashSet<string>(SerializedFields.Of(type).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).Select(f => f.Name));
            var result = props.Where(p => keep.Contains(p.UnderlyingName)).ToList();
            foreach (var p in result)
            {
                p.Readable = p.Writable = true;
                p.ValueProvider = new Defaulting(p.ValueProvider, p.PropertyType);
            }
            return result;
        }

        protected override Newtonsoft.Json.Serialization.JsonObjectContract CreateObjectContract(Type objectType)
        {
            var c = base.CreateObjectContract(objectType);
            if (objectType.GetConstructor(Type.EmptyTypes) == null && !objectType.IsValueType)
                c.DefaultCreator = () => Activator.CreateInstance(objectType, true);
            return c;
        }

        private class Defaulting : Newtonsoft.Json.Serialization.IValueProvider
        {
            private readonly Newtonsoft.Json.Serialization.IValueProvider m_Inner;
            private readonly Type m_Type;
            public Defaulting(Newtonsoft.Json.Serialization.IValueProvider inner, Type t) { m_Inner = inner; m_Type = t; }
            public void SetValue(object target, object value) => m_Inner.SetValue(target, value);
            public object GetValue(object target)
            {
                var v = m_Inner.GetValue(target);
                if (v != null) return v;
                if (m_Type == typeof(string)) return "";
                if (m_Type.IsArray) return Array.CreateInstance(m_Type.GetElementType(), 0);
                if (m_Type.IsGenericType && m_Type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(m_Type);
                if (m_Type.IsClass && m_Type.IsDefined(typeof(SerializableAttribute), false) && m_Type.GetConstructor(Type.EmptyTypes) != null)
                    return Activator.CreateInstance(m_Type);
                return null;
            }
        }
    }
}
