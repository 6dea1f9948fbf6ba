// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour): live objects with Unity's null semantics, active state, the component
// lifecycle and the GetComponent/Find family, run by the frame loop in PlayerLoop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public struct EntityId : IEquatable<EntityId>
    {
        internal int id;
        public bool Equals(EntityId o) => id == o.id;
        public override bool Equals(object o) => o is EntityId e && e.id == id;
        public override int GetHashCode() => id;
        public override string ToString() => id.ToString();
    }

    public class Object
    {
        private static int s_NextId;
        internal int m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId);
        internal bool m_Destroyed;
        private string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_InstanceID;
        internal Object ShallowCopy()
        {
            var o = (Object)MemberwiseClone();
            o.m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId);
            return o;
        }
        public EntityId GetEntityId() => new EntityId { id = m_InstanceID };

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && m_Destroyed);
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub. Unity refuses to destroy an asset unless
        /// it is true; here every object, assets included, goes straight to PlayerLoop.DestroyNow.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            PlayerLoop.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // This stub moves the whole root of a child object into the don't-destroy scene.
            // Unity's DontDestroyOnLoad works only on a root GameObject, or a component on one,
            // and only warns for a child.
            go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);

        public static T[] FindObjectsByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        /// <summary>
        /// sortMode is ignored in this stub, so results come in PlayerLoop.FindAll's order even for
        /// FindObjectsSortMode.InstanceID. Unity sorts by instance ID in that case.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
            => PlayerLoop.FindAll(typeof(T), inactive == FindObjectsInactive.Include).Cast<T>().ToArray();
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => PlayerLoop.FindAll(type, false).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => (T)PlayerLoop.FindAll(typeof(T), inactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindFirstObjectByType<T>(inactive);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_Live;               // active in hierarchy and in a scene: its behaviours run
        internal int m_SceneHandle;         // for roots; 0 for assets (prefabs, placeholders' templates)
        internal bool m_IsPlaceholder;      // answers GetComponent<T>() with a blank T

        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub. Unity throws when a tag is set or compared
        /// that is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components != null && components.Contains(typeof(RectTransform)))
        {
            foreach (var t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect, bool asAsset = false)
        {
            this.name = name;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!asAsset) PlayerLoop.RegisterNewRoot(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);
        public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject.m_SceneHandle);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            PlayerLoop.RefreshLive(this);
        }

        internal void MoveToScene(int handle)
        {
            PlayerLoop.RemoveRoot(this);
            m_SceneHandle = handle;
            PlayerLoop.AddRoot(this);
            PlayerLoop.RefreshLive(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_Transform;
            if (type == typeof(RectTransform))
            {
                if (m_Transform is RectTransform rt) return rt;
                var nrt = new RectTransform();
                nrt.CopyFrom(m_Transform);
                m_Components[0] = nrt;
                m_Transform = nrt;
                return nrt;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && !req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (m_IsPlaceholder && c is MonoBehaviour mb) ScenePlaceholders.Fill(mb);
            PlayerLoop.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        /// <summary>
        /// Unity returns null when no component of the type is present. Here a placeholder object
        /// that AnswersBlank accepts instead adds a new component of that type and returns it.
        /// </summary>
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!IsNull(c) && type.IsInstanceOfType(c)) return c;
            if (AnswersBlank(type))
                return AddComponent(type);
            return null;
        }
        // A placeholder is taken to carry any component asked of it, but not a game base class
        // (PanelBase, ...): a lookup of one up the parents would otherwise make every placeholder
        // on the way a blank panel of its own; nor a second kind of control (a button is no input
        // field).
        private static readonly Dictionary<Type, bool> s_GameBaseTypes = new Dictionary<Type, bool>();
        private bool AnswersBlank(Type type)
        {
            if (!m_IsPlaceholder || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || NeverHolds(type)) return false;
            if (typeof(UI.Selectable).IsAssignableFrom(type) && m_Components.Any(c => c is UI.Selectable)) return false;
            if (type.Assembly == typeof(GameObject).Assembly) return true;
            if (!s_GameBaseTypes.TryGetValue(type, out bool isBase))
                s_GameBaseTypes[type] = isBase = type.Assembly.GetTypes().Any(t => t.BaseType == type);
            return !isBase;
        }
        internal static readonly Dictionary<Type, HashSet<Type>> s_NeverTogether = new Dictionary<Type, HashSet<Type>>();
        private bool NeverHolds(Type type) => m_Components.Any(c => !IsNull(c) && s_NeverTogether.TryGetValue(c.GetType(), out var never) && never.Contains(type));
        public T[] GetComponents<T>() => m_Components.Where(c => !IsNull(c) && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
            if (found == null && AnswersBlank(typeof(T)))
                return (T)(object)AddComponent(typeof(T));
            return found;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Walk(includeInactive).SelectMany(g => g.m_Components).Where(c => !IsNull(c) && c is T).Cast<T>().ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.m_Components) if (!IsNull(c) && c is T v) return v;
            }
            return default;
        }

        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in m_Transform.m_Children.ToArray())
                foreach (var g in ch.gameObject.Walk(includeInactive)) yield return g;
        }

        /// <summary>
        /// Unity's one-argument SendMessage defaults to RequireReceiver and logs an error when no
        /// method is found. This stub passes DontRequireReceiver.
        /// </summary>
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.DontRequireReceiver);
        /// <summary>
        /// options is ignored in this stub, so a missing receiver is never reported, even under
        /// RequireReceiver.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (var c in m_Components.OfType<MonoBehaviour>().ToArray())
                PlayerLoop.CallByName(c, methodName, value);
        }

        public static GameObject Find(string name) => PlayerLoop.FindGameObject(name);
        public static GameObject FindGameObjectWithTag(string tag) => PlayerLoop.LiveGameObjects().FirstOrDefault(g => g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => PlayerLoop.LiveGameObjects().Where(g => g.tag == tag).ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string t) => m_GameObject.tag == t;
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                PlayerLoop.OnEnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && !IsNull(this) && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_OnEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
        public Coroutine StartCoroutine(string methodName) // by name: a parameterless method of this component, which StopCoroutine(string) can stop
        {
            var method = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            var co = Coroutines.Start(this, (IEnumerator)method.Invoke(this, null));
            if (co != null) co.methodName = methodName;
            return co;
        }
        public void StopCoroutine(string methodName) => Coroutines.Stop(this, methodName);

        public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time, -1f);
        public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
    }

    // ---- attributes the files put on their classes and fields ----
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }
    /// <summary>
    /// This stub never checks the attribute. AddComponent here adds a second instance of such a
    /// type, where Unity does not allow a duplicate.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute { public int order { get; } public DefaultExecutionOrder(int order) { this.order = order; } }
}
