// Stand-in for the Unity engine's serialization of scene objects: which fields are serialized,
// Instantiate's clone of a hierarchy with its field values (references inside the clone remapped),
// and the blank placeholders that stand in for what a scene file would have filled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Cache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Of(Type t)
        {
            if (s_Cache.TryGetValue(t, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var k = t; k != null && k != typeof(Object) && k != typeof(Component) && k != typeof(Behaviour) && k != typeof(MonoBehaviour) && k != typeof(object); k = k.BaseType)
                foreach (var fi in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(fi)) list.Add(fi);
            return s_Cache[t] = list.ToArray();
        }

        internal static bool IsSerialized(FieldInfo fi)
        {
            if (fi.IsStatic || fi.IsInitOnly || fi.IsLiteral || fi.IsNotSerialized) return false;
            if (!fi.IsPublic && fi.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(fi.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            // Elements are checked recursively, so an array or List of arrays or Lists counts as
            // serialized here. Unity does not serialize nested containers.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
            if (t.IsInterface || t.IsAbstract && !typeof(Object).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            // Any value type outside the System namespaces passes here, even without
            // [Serializable]. Unity serializes a custom struct only when it is marked
            // [Serializable].
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            PlayerLoop.Suspend();
            GameObject root;
            try
            {
                root = CopyTree(srcGo, map);
                foreach (var kv in map.ToList())
                    if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);
                    else if (kv.Key is RectTransform srt) CopyFields(srt, (Component)kv.Value, map);
                root.name = srcGo.name + "(Clone)";
                var rt = root.transform;
                rt.m_LocalPosition = srcGo.transform.m_LocalPosition;
                rt.m_LocalRotation = srcGo.transform.m_LocalRotation;
                rt.m_LocalScale = srcGo.transform.m_LocalScale;
                if (!Object.IsNull(parent))
                {
                    rt.m_Parent = parent;
                    parent.m_Children.Add(rt);
                    if (worldPositionStays && position == null)
                    {
                        rt.position = srcGo.transform.position;
                        rt.rotation = srcGo.transform.rotation;
                    }
                }
                else
                {
                    root.m_SceneHandle = SceneManagement.SceneManager.NewObjectScene();
                    PlayerLoop.AddRoot(root);
                    rt.m_LocalPosition = srcGo.transform.position;
                    rt.m_LocalRotation = srcGo.transform.rotation;
                }
                if (position != null) rt.position = position.Value;
                if (rotation != null) rt.rotation = rotation.Value;
                PlayerLoop.RefreshLive(root);
            }
            finally { PlayerLoop.Resume(); }
            return original is GameObject ? root : (Object)map[original];
        }

        private static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, asAsset: true)
            {
                layer = src.layer, tag = src.tag, m_ActiveSelf = src.m_ActiveSelf, m_IsPlaceholder = src.m_IsPlaceholder
            };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.m_LocalPosition = src.transform.m_LocalPosition;
            go.transform.m_LocalRotation = src.transform.m_LocalRotation;
            go.transform.m_LocalScale = src.transform.m_LocalScale;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || Object.IsNull(c)) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (var ch in src.transform.m_Children)
            {
                var cg = CopyTree(ch.gameObject, map);
                cg.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cg.transform);
            }
            foreach (var nc in go.m_Components) PlayerLoop.OnComponentAdded(nc);
            return go;
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var fi in SerializedFields.Of(src.GetType()))
                fi.SetValue(dst, Copy(fi.GetValue(src), fi.FieldType, map, 0));
            if (src is ICloneHook hook) hook.AfterClone(dst);
        }

        internal static object Copy(object v, Type declared, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object uo) return map != null && map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            // A struct is returned whole, so Object references inside its fields keep pointing at
            // the originals. Unity's Instantiate remaps such nested references to the clone.
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (depth > 8) return null;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(Copy(arr.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(Copy(e, t.GetGenericArguments()[0], map, depth + 1));
                return nl;
            }
            // A UnityEvent field becomes a new, empty event, so the clone loses the original's
            // persistent listeners. Unity's Instantiate copies them.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(t);
            if (t.IsDefined(typeof(SerializableAttribute), false))
            {
                var n = Activator.CreateInstance(t, true);
                foreach (var fi in SerializedFields.Of(t)) fi.SetValue(n, Copy(fi.GetValue(v), fi.FieldType, map, depth + 1));
                return n;
            }
            return v;
        }
    }

    /// <summary>Lets a stand-in component copy runtime state that Unity would carry in its native part.</summary>
    internal interface ICloneHook { void AfterClone(object clone); }

    internal static class ScenePlaceholders
    {
        private static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>
        {
            { typeof(UI.Graphic), typeof(UI.Image) },
            { typeof(UI.MaskableGraphic), typeof(UI.Image) },
            { typeof(UI.Selectable), typeof(UI.Button) },
            { typeof(Collider2D), typeof(BoxCollider2D) },
            { typeof(Renderer), typeof(SpriteRenderer) },
            { typeof(TMPro.TMP_Text), typeof(TMPro.TextMeshProUGUI) },
            { typeof(Texture), typeof(Texture2D) },
        };

        /// <summary>Fills each serialized field still null with a blank placeholder, as a scene would.</summary>
        internal static void Fill(MonoBehaviour mb)
        {
            PlayerLoop.Suspend();
            try
            {
                foreach (var fi in SerializedFields.Of(mb.GetType()))
                {
                    // Unity's deserializer also gives empty strings, arrays and Lists instead of
                    // null, as Make does. It leaves an unassigned Object reference null, though,
                    // whereas here such a field gets a placeholder object or component.
                    var cur = fi.GetValue(mb);
                    if (cur != null && !(cur is Object o && Object.IsNull(o))) continue;
                    var v = Make(fi.FieldType, fi.Name, mb, 0);
                    if (v != null) fi.SetValue(mb, v);
                }
            }
            finally { PlayerLoop.Resume(); }
        }

        private static object Make(Type t, string fieldName, MonoBehaviour owner, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            var named = Named(fieldName, owner);
            if (named != null && (t == typeof(GameObject) || t == typeof(Transform) || t == typeof(RectTransform) || typeof(Component).IsAssignableFrom(t) && !t.IsAbstract))
                return t == typeof(GameObject) ? named.gameObject : t == typeof(Transform) ? named
                    : (object)(named.gameObject.GetComponent(t) ?? named.gameObject.AddComponent(t));
            if (t == typeof(GameObject)) return Child(fieldName, owner).gameObject;
            if (t == typeof(Transform)) return Child(fieldName, owner);
            if (t == typeof(RectTransform)) return Child(fieldName, owner, true);
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (s_Concrete.TryGetValue(t, out var c)) t = c;
                if (t.IsAbstract || t.IsInterface) return null;
                if (t.Assembly != typeof(Object).Assembly)
                {
                    var existing = PlayerLoop.FindAll(t, true).FirstOrDefault() ?? SceneManagement.SceneManager.FindInBuilding(t);
                    if (existing != null) return existing;
                }
                return Child(fieldName, owner, typeof(UI.Graphic).IsAssignableFrom(t) || owner.transform is RectTransform).gameObject.AddComponent(t);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (s_Concrete.TryGetValue(t, out var c)) t = c;
                if (t.IsAbstract) return null;
                var a = (Object)Activator.CreateInstance(t, true);
                a.name = fieldName;
                return a;
            }
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract) return Activator.CreateInstance(t);
            if (depth < 3 && !t.IsValueType && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var n = Activator.CreateInstance(t);
                foreach (var fi in SerializedFields.Of(t))
                    if (fi.GetValue(n) == null && !typeof(Object).IsAssignableFrom(fi.FieldType))
                    {
                        var v = Make(fi.FieldType, fi.Name, owner, depth + 1);
                        if (v != null) fi.SetValue(n, v);
                    }
                return n;
            }
            return null;
        }

        /// <summary>A descendant the scene names after the field is what the field refers to.</summary>
        private static Transform Named(string fieldName, MonoBehaviour owner)
        {
            var queue = new Queue<Transform>();
            queue.Enqueue(owner.transform);
            while (queue.Count > 0)
            {
                var t = queue.Dequeue();
                foreach (var c in t.m_Children)
                {
                    if (c.gameObject.name == fieldName && !c.gameObject.m_IsPlaceholder) return c;
                    queue.Enqueue(c);
                }
            }
            return SceneManagement.SceneManager.FindPrefab(fieldName)?.transform;
        }

        private static Transform Child(string fieldName, MonoBehaviour owner, bool rect = false)
        {
            bool asset = fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            var go = new GameObject(fieldName, rect || owner.transform is RectTransform, asAsset: true) { m_IsPlaceholder = true };
            if (!asset)
            {
                go.transform.m_Parent = owner.transform;
                owner.transform.m_Children.Add(go.transform);
                PlayerLoop.RefreshLive(go);
            }
            return go.transform;
        }
    }
}
