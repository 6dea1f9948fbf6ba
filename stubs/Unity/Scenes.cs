// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement): scenes are built
// by name from the start's scene table (root objects and their components; no layout, no art),
// loaded singly or additively at the next frame, with AsyncOperation progress.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        internal float m_Progress;
        public bool isDone => m_Done;
        public float progress => m_Progress;
        public event Action<AsyncOperation> completed;
        internal void Complete() { m_Done = true; m_Progress = 1f; completed?.Invoke(this); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        public int handle => m_Handle;
        private SceneManager.SceneData D => SceneManager.Data(m_Handle);
        public bool IsValid() => D != null;
        public bool isLoaded => D != null && D.loaded;
        public string name => D?.name;
        /// <summary>
        /// For a scene that is not valid or not loaded this stub returns an empty array, while
        /// Unity throws an ArgumentException.
        /// </summary>
        public GameObject[] GetRootGameObjects() => D?.roots.Where(r => !r.m_Destroyed).ToArray() ?? new GameObject[0];
        public bool Equals(Scene o) => o.m_Handle == m_Handle;
        public override bool Equals(object o) => o is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal class SceneData
        {
            public int handle;
            public string name;
            public int buildIndex = -1;
            public bool loaded;
            public readonly List<GameObject> roots = new List<GameObject>();
        }

        private static readonly List<(string name, SceneRoot[] roots)> s_Table = new List<(string, SceneRoot[])>();
        private static readonly List<SceneData> s_Scenes = new List<SceneData>();
        private static readonly List<Action> s_Ops = new List<Action>();
        private static int s_NextHandle = 1;
        private static int s_Active;
        private static int s_DontDestroy;
        private static SceneData s_Building;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() { ResetAll(); }

        internal static void Register(string name, SceneRoot[] roots)
        {
            s_Table.RemoveAll(e => e.name == name);
            s_Table.Add((name, roots));
        }

        internal static void ResetAll()
        {
            s_Scenes.Clear(); s_Ops.Clear(); s_Table.Clear(); s_Building = null;
            var dd = new SceneData { handle = s_NextHandle++, name = "DontDestroyOnLoad", loaded = true };
            s_Scenes.Add(dd);
            s_DontDestroy = dd.handle;
            var untitled = new SceneData { handle = s_NextHandle++, name = "", loaded = true };
            s_Scenes.Add(untitled);
            s_Active = untitled.handle;
        }

        internal static int DontDestroyScene => s_DontDestroy;
        internal static SceneData Data(int handle) => handle == 0 ? null : s_Scenes.FirstOrDefault(s => s.handle == handle);
        internal static IEnumerable<SceneData> LoadedData() => s_Scenes.Where(s => s.loaded);
        internal static int NewObjectScene() => s_Building?.handle ?? s_Active;
        internal static Object FindInBuilding(Type t)
            => s_Building?.roots.SelectMany(r => r.Walk(true)).SelectMany(g => g.m_Components).FirstOrDefault(c => !Object.IsNull(c) && t.IsInstanceOfType(c));

        public static int sceneCount => s_Scenes.Count(s => s.loaded && s.handle != s_DontDestroy);
        public static Scene GetActiveScene() => new Scene(s_Active);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = new Scene(s_Active);
            s_Active = scene.handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(s_Scenes.Where(s => s.loaded && s.handle != s_DontDestroy).ElementAt(index).handle);
        public static Scene GetSceneByName(string name) => new Scene(s_Scenes.FirstOrDefault(s => s.loaded && s.name == name)?.handle ?? 0);
        internal static bool IsInTable(string name) => s_Table.Any(e => e.name == name);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int buildIndex) => LoadScene(NameOf(buildIndex), LoadSceneMode.Single);
        /// <summary>
        /// A name missing from the scene table still loads here, as an empty scene, with a plain
        /// log line. Unity logs an error and loads nothing, and its LoadSceneAsync returns null in
        /// that case.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, new AsyncOperation());
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { var op = new AsyncOperation(); Queue(sceneName, mode, op); return op; }

        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.handle);
        /// <summary>
        /// The int is taken as a scene handle, whereas Unity's UnloadSceneAsync(int) takes a build
        /// index. This stub also lets the last loaded scene be unloaded, which Unity refuses.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(int handleOrIndex)
        {
            var d = Data(handleOrIndex);
            if (d == null || !d.loaded || d.handle == s_DontDestroy) return null;
            var op = new AsyncOperation();
            s_Ops.Add(() => { Unload(d); op.Complete(); });
            return op;
        }

        private static string NameOf(int buildIndex) => buildIndex >= 0 && buildIndex < s_Table.Count ? s_Table[buildIndex].name : "#" + buildIndex;

        private static void Queue(string name, LoadSceneMode mode, AsyncOperation op)
        {
            // Progress stays at 0.1 until the operation completes and then jumps to 1. Unity
            // advances it while the scene loads.
            op.m_Progress = 0.1f;
            s_Ops.Add(() => { var s = Load(name, mode); op.Complete(); sceneLoaded?.Invoke(s, mode); });
        }

        internal static void ProcessOperations()
        {
            var ops = s_Ops.ToList();
            s_Ops.Clear();
            foreach (var op in ops)
            {
                try { op(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static void Unload(SceneData d)
        {
            foreach (var r in d.roots.ToArray()) PlayerLoop.DestroyNow(r);
            d.roots.Clear();
            d.loaded = false;
            s_Scenes.Remove(d);
            if (s_Active == d.handle) s_Active = s_Scenes.FirstOrDefault(s => s.loaded && s.handle != s_DontDestroy)?.handle ?? 0;
            sceneUnloaded?.Invoke(new Scene(d.handle));
        }

        /// <summary>Builds a scene from the table now: its root objects, their placeholders, then wakes them.</summary>
        internal static Scene Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in s_Scenes.Where(s => s.loaded && s.handle != s_DontDestroy).ToList()) Unload(s);
            int index = s_Table.FindIndex(e => e.name == name);
            var data = new SceneData { handle = s_NextHandle++, name = name, buildIndex = index, loaded = true };
            s_Scenes.Add(data);
            if (mode == LoadSceneMode.Single || s_Active == 0) s_Active = data.handle;
            if (index < 0) Debug.Log($"[Scene] '{name}' is not in the scene table: loaded empty.");
            var prev = s_Building;
            s_Building = data;
            PlayerLoop.Suspend();
            var behaviours = new List<MonoBehaviour>();
            try
            {
                if (index >= 0)
                    foreach (var root in s_Table[index].roots) Build(root, null, behaviours);
                foreach (var mb in behaviours) ScenePlaceholders.Fill(mb);
            }
            finally
            {
                s_Building = prev;
                PlayerLoop.Resume();
            }
            return new Scene(data.handle);
        }

        private static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        /// <summary>A prefab the scene table describes under the name of the field that refers to it.</summary>
        internal static GameObject FindPrefab(string name) => s_Building != null && s_Prefabs.TryGetValue(name, out var go) ? go : null;

        private static void Build(SceneRoot root, Transform parent, List<MonoBehaviour> behaviours)
        {
            bool rect = root.Components.Any(t => typeof(RectTransform) == t || typeof(UI.Graphic).IsAssignableFrom(t) || typeof(Canvas) == t);
            // A child named "...Prefab" is an asset: not in the scene, cloned by Instantiate.
            bool prefab = parent != null && root.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            var go = new GameObject(root.Name, rect, asAsset: parent != null) { m_IsPlaceholder = prefab };
            if (prefab) s_Prefabs[root.Name] = go;
            else if (parent != null) { go.transform.m_Parent = parent; parent.m_Children.Add(go.transform); }
            foreach (var t in root.Components)
            {
                if (t == typeof(RectTransform) || t == typeof(Transform)) continue;
                go.AddComponent(t);
            }
            if (!prefab) behaviours.AddRange(go.m_Components.OfType<MonoBehaviour>().Where(mb => !behaviours.Contains(mb)));
            if (prefab && root.OnlyListed) go.m_IsPlaceholder = false;
            root.Setup?.Invoke(go);
            foreach (var ch in root.Children) Build(ch, go.transform, behaviours);
            PlayerLoop.RefreshLive(go);
        }
    }
}
