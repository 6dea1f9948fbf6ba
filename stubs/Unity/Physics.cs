// Stand-in for the Unity engine's physics (Physics2D, Rigidbody2D, colliders, 3D raycasts): no
// simulation; a Rigidbody2D moves by its velocity each fixed step (no collisions, no gravity) and
// queries answer plainly that nothing was hit, except point tests against a collider's own bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode2D { None = 0, Discrete = 0, Continuous = 1 }
    public enum RigidbodySleepMode2D { NeverSleep = 0, StartAwake = 1, StartAsleep = 2 }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int v) => new LayerMask { m_Mask = v };
        private static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string name) { int i = Array.IndexOf(s_Names, name); return i >= 0 ? i : -1; }
        public static string LayerToName(int layer) => layer >= 0 && layer < s_Names.Length ? s_Names[layer] : "";
        public static int GetMask(params string[] names) { int m = 0; foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness { get; set; }
        public float friction { get; set; } = 0.4f;
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
    }

    public class Rigidbody2D : Component
    {
        [SerializeField] private RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        [SerializeField] private float m_GravityScale = 1f;
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private bool m_Simulated = true;
        public Vector2 linearVelocity { get; set; }
        public Vector2 velocity { get => linearVelocity; set => linearVelocity = value; }
        public float linearVelocityX { get => linearVelocity.x; set => linearVelocity = new Vector2(value, linearVelocity.y); }
        public float linearVelocityY { get => linearVelocity.y; set => linearVelocity = new Vector2(linearVelocity.x, value); }
        public float angularVelocity { get; set; }
        public RigidbodyType2D bodyType { get => m_BodyType; set => m_BodyType = value; }
        public bool isKinematic { get => m_BodyType == RigidbodyType2D.Kinematic; set => m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public bool simulated { get => m_Simulated; set => m_Simulated = value; }
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
        public float mass { get => m_Mass; set => m_Mass = value; }
        public float linearDamping { get; set; }
        public float drag { get => linearDamping; set => linearDamping = value; }
        public float angularDamping { get; set; }
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public RigidbodySleepMode2D sleepMode { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0, 0, value); }
        public void MovePosition(Vector2 p) => position = p;
        public void MoveRotation(float angle) => rotation = angle;
        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            linearVelocity += mode == ForceMode2D.Impulse ? force / Math.Max(0.0001f, m_Mass) : force * Time.fixedDeltaTime / Math.Max(0.0001f, m_Mass);
        }
        public void AddTorque(float torque) { }
        public void Sleep() { }
        public void WakeUp() { }
        public bool IsSleeping() => false;
        public bool IsAwake() => true;
        public bool IsTouching(Collider2D c) => false;
        public bool IsTouchingLayers(int mask = -1) => false;

        static Rigidbody2D() { PlayerLoop.s_FixedHooks.Add(Step); PlayerLoop.s_FixedHooks.Add(Physics2D.RaiseTriggers); }
        private static void Step()
        {
            foreach (Rigidbody2D rb in PlayerLoop.FindAll(typeof(Rigidbody2D), false))
            {
                if (!rb.m_Simulated || rb.m_BodyType == RigidbodyType2D.Static) continue;
                var v = rb.linearVelocity;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0;
                if (v == Vector2.zero) continue;
                var p = rb.transform.position;
                rb.transform.position = new Vector3(p.x + v.x * Time.fixedDeltaTime, p.y + v.y * Time.fixedDeltaTime, p.z);
            }
        }
    }

    public class Collider2D : Behaviour
    {
        // Serialized, as Unity keeps them, so a clone of a prefab keeps them too.
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector2 m_Offset;
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public float bounciness => sharedMaterial?.bounciness ?? 0f;
        public float friction => sharedMaterial?.friction ?? 0.4f;
        public bool usedByEffector { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        protected virtual Vector2 Size => Vector2.one;
        public Bounds bounds
        {
            get
            {
                var s = Vector2.Scale(Size, (Vector2)transform.lossyScale);
                return new Bounds(transform.position + (Vector3)Vector2.Scale(offset, (Vector2)transform.lossyScale), new Vector3(Math.Abs(s.x), Math.Abs(s.y), 0));
            }
        }
        public bool OverlapPoint(Vector2 p) { var b = bounds; return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y; }
        public Vector2 ClosestPoint(Vector2 p) => bounds.ClosestPoint(p);
        public bool IsTouching(Collider2D other) => other != null && !IsNull(other) && enabled && other.enabled && Physics2D.BoxHits(other, bounds.min, bounds.max);
        public bool IsTouchingLayers() => false;
        public bool IsTouchingLayers(int mask) => false;
        public int OverlapCollider(ContactFilter2D filter, Collider2D[] results) => 0;
        public int OverlapCollider(ContactFilter2D filter, List<Collider2D> results) { results.Clear(); return 0; }
        public ColliderDistance2D Distance(Collider2D other) => new ColliderDistance2D { distance = Vector2.Distance(bounds.center, other.bounds.center), isValid = true };
    }
    public struct ColliderDistance2D { public float distance; public bool isValid; public bool isOverlapped => distance < 0; public Vector2 pointA, pointB, normal; }
    public class BoxCollider2D : Collider2D { [SerializeField] private Vector2 m_Size = Vector2.one; public Vector2 size { get => m_Size; set => m_Size = value; } public float edgeRadius { get; set; } protected override Vector2 Size => size; }
    public class CircleCollider2D : Collider2D { [SerializeField] private float m_Radius = 0.5f; public float radius { get => m_Radius; set => m_Radius = value; } protected override Vector2 Size => new Vector2(radius * 2, radius * 2); }
    public class CapsuleCollider2D : Collider2D { [SerializeField] private Vector2 m_Size = Vector2.one; public Vector2 size { get => m_Size; set => m_Size = value; } protected override Vector2 Size => size; }
    public class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> m_Paths = new List<Vector2[]> { new Vector2[0] };
        public Vector2[] points { get => m_Paths[0]; set => m_Paths[0] = value ?? new Vector2[0]; }
        public int pathCount { get => m_Paths.Count; set { while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]); while (m_Paths.Count > value && m_Paths.Count > 1) m_Paths.RemoveAt(m_Paths.Count - 1); } }
        public Vector2[] GetPath(int index) => m_Paths[index];
        public void SetPath(int index, Vector2[] pts) { pathCount = Math.Max(pathCount, index + 1); m_Paths[index] = pts; }
        public void SetPath(int index, List<Vector2> pts) => SetPath(index, pts.ToArray());
        public int GetTotalPointCount() => m_Paths.Sum(p => p.Length);
        protected override Vector2 Size
        {
            get
            {
                var all = m_Paths.SelectMany(p => p).ToList();
                if (all.Count == 0) return Vector2.zero;
                return new Vector2(all.Max(p => p.x) - all.Min(p => p.x), all.Max(p => p.y) - all.Min(p => p.y));
            }
        }
    }
    public class EdgeCollider2D : Collider2D { public Vector2[] points { get; set; } = new Vector2[0]; public float edgeRadius { get; set; } }
    public class CompositeCollider2D : Collider2D { }
    public class PlatformEffector2D : Behaviour { public bool useOneWay { get; set; } public float surfaceArc { get; set; } public float rotationalOffset { get; set; } }

    public struct ContactFilter2D
    {
        public bool useTriggers, useLayerMask;
        public LayerMask layerMask;
        public ContactFilter2D NoFilter() => this;
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
    }
    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
    }
    public class Collision2D
    {
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
        public Rigidbody2D rigidbody => collider?.attachedRigidbody;
        public GameObject gameObject => collider?.gameObject;
        public Transform transform => collider?.transform;
        public Vector2 relativeVelocity { get; set; }
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
        public int contactCount => contacts.Length;
        public ContactPoint2D GetContact(int i) => contacts[i];
    }
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Transform transform => collider?.transform;
        public Rigidbody2D rigidbody => collider?.attachedRigidbody;
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;
        public static bool autoSyncTransforms { get; set; }
        public static void SyncTransforms() { }
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true) { }
        public static bool GetIgnoreLayerCollision(int a, int b) => false;
        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true) { }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => default;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => default;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth) => default;
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D filter, RaycastHit2D[] results, float distance = Mathf.Infinity) => 0;
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => new RaycastHit2D[0];
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results) => 0;
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance) => 0;
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask) => 0;
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) => default;
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => default;
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => default;
        // Overlap queries test the colliders' axis-aligned bounds; casts hit nothing.
        private static IEnumerable<Collider2D> Live(int layerMask)
            => PlayerLoop.FindAll(typeof(Collider2D), false).Cast<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger));
        private static bool CircleHits(Collider2D c, Vector2 p, float r) { var b = c.bounds; return ((Vector2)b.ClosestPoint(p) - p).sqrMagnitude <= r * r; }
        internal static bool BoxHits(Collider2D c, Vector2 min, Vector2 max) { var b = c.bounds; return b.min.x <= max.x && b.max.x >= min.x && b.min.y <= max.y && b.max.y >= min.y; }
        public static Collider2D OverlapCircle(Vector2 point, float radius) => OverlapCircle(point, radius, DefaultRaycastLayers);
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => OverlapCircleAll(point, radius, DefaultRaycastLayers);
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) => Live(layerMask).Where(c => CircleHits(c, point, radius)).ToArray();
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers) => Fill(OverlapCircleAll(point, radius, layerMask), results);
        public static Collider2D OverlapPoint(Vector2 point) => OverlapPoint(point, DefaultRaycastLayers);
        public static Collider2D OverlapPoint(Vector2 point, int layerMask) => OverlapPointAll(point, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) => Live(layerMask).Where(c => c.OverlapPoint(point)).ToArray();
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) => OverlapBoxAll(point, size, angle, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) => Live(layerMask).Where(c => BoxHits(c, point - size / 2f, point + size / 2f)).ToArray();
        public static Collider2D OverlapArea(Vector2 a, Vector2 b, int layerMask = DefaultRaycastLayers) => Live(layerMask).FirstOrDefault(c => BoxHits(c, Vector2.Min(a, b), Vector2.Max(a, b)));
        private static int Fill(Collider2D[] found, Collider2D[] results) { int n = Math.Min(found.Length, results.Length); Array.Copy(found, results, n); return n; }

        private static readonly HashSet<(Collider2D, Collider2D)> s_Touching = new HashSet<(Collider2D, Collider2D)>();
        static Physics2D() { PlayerLoop.s_ResetHooks.Add(() => s_Touching.Clear()); }

        /// <summary>After each fixed step: OnTriggerEnter2D/Exit2D for trigger colliders whose bounds begin or stop overlapping another's (one of the two having a Rigidbody2D, as in Unity).</summary>
        internal static void RaiseTriggers()
        {
            var all = PlayerLoop.FindAll(typeof(Collider2D), false).Cast<Collider2D>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    if (!(a.isTrigger || b.isTrigger) || a.attachedRigidbody == null && b.attachedRigidbody == null) continue;
                    if (a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody) continue;
                    if (BoxHits(a, a.bounds.min, a.bounds.max) && BoxHits(b, a.bounds.min, a.bounds.max))
                        now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            foreach (var pair in now) if (!s_Touching.Contains(pair)) { Send(pair.Item1, pair.Item2, "OnTriggerEnter2D"); Send(pair.Item2, pair.Item1, "OnTriggerEnter2D"); }
            foreach (var pair in s_Touching.ToList()) if (!now.Contains(pair)) { Send(pair.Item1, pair.Item2, "OnTriggerExit2D"); Send(pair.Item2, pair.Item1, "OnTriggerExit2D"); }
            s_Touching.Clear();
            s_Touching.UnionWith(now);
        }
        private static void Send(Collider2D self, Collider2D other, string message)
        {
            if (Object.IsNull(self) || Object.IsNull(other)) return;
            var targets = self.gameObject.GetComponents<MonoBehaviour>().ToList();
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.AddRange(rb.gameObject.GetComponents<MonoBehaviour>());
            foreach (var mb in targets) if (mb.isActiveAndEnabled) PlayerLoop.CallByName(mb, message, other);
        }
    }

    // ---- the 3D part the files touch ----
    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float d) => origin + direction * d;
    }
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider?.transform;
    }
    public class Collider : Component { public bool enabled { get; set; } = true; public bool isTrigger { get; set; } public Bounds bounds => new Bounds(transform.position, Vector3.one); }
    public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; public Vector3 center { get; set; } }
    public class Collision
    {
        public Collider collider { get; set; }
        public GameObject gameObject => collider?.gameObject;
        public Transform transform => collider?.transform;
        public Vector3 relativeVelocity { get; set; }
    }
    public class Rigidbody : Component { public Vector3 velocity { get; set; } public bool isKinematic { get; set; } public bool useGravity { get; set; } = true; }
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool Raycast(Ray ray, out RaycastHit hit) { hit = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { hit = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) { hit = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { hit = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity) => false;
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity) => new RaycastHit[0];
    }
}
