// Stand-in for the Unity engine's physics (Physics2D, Rigidbody2D, colliders, 3D raycasts): a
// Rigidbody2D moves by its velocity each fixed step; a Dynamic one also falls (gravity 9.81 times its
// gravityScale) until it lands on the top of a non-trigger collider with no body of its own (the
// map's ground), where its downward speed stops; no other collisions. Overlap queries and
// Physics2D.Raycast test the colliders' bounds; other casts hit nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int v) => new LayerMask { m_Mask = v };
    }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness { get; set; }
        public PhysicsMaterial2D() { }
    }

    public class Rigidbody2D : Component
    {
        [SerializeField] private RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        [SerializeField] private float m_GravityScale = 1f;
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private bool m_Simulated = true;
        public Vector2 linearVelocity { get; set; }
        public RigidbodyType2D bodyType { get => m_BodyType; set => m_BodyType = value; }
        public bool simulated { get => m_Simulated; set => m_Simulated = value; }
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
        public float mass { get => m_Mass; set => m_Mass = value; }
        public RigidbodyConstraints2D constraints { get; set; }

        static Rigidbody2D() { PlayerLoop.s_FixedHooks.Add(Step); PlayerLoop.s_FixedHooks.Add(Physics2D.RaiseTriggers); }
        private static void Step()
        {
            var solid = PlayerLoop.FindAll(typeof(Collider2D), false).Cast<Collider2D>().Where(c => c.enabled && !c.isTrigger).ToList();
            foreach (Rigidbody2D rb in PlayerLoop.FindAll(typeof(Rigidbody2D), false))
            {
                if (!rb.m_Simulated || rb.m_BodyType == RigidbodyType2D.Static) continue;
                bool dynamic = rb.m_BodyType == RigidbodyType2D.Dynamic;
                if (dynamic) rb.linearVelocity += Vector2.down * (9.81f * rb.m_GravityScale * Time.fixedDeltaTime);
                var v = rb.linearVelocity;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0;
                if (v == Vector2.zero) continue;
                var p = rb.transform.position;
                float dy = v.y * Time.fixedDeltaTime;
                var own = dynamic && dy < 0 ? solid.Where(c => c.attachedRigidbody == rb).Select(c => c.bounds).ToList() : null;
                if (own?.Count > 0)
                {
                    // Lands on the highest top (of a collider with no body) that its lowest point reaches in this step.
                    float bottom = own.Min(b => b.min.y), left = own.Min(b => b.min.x), right = own.Max(b => b.max.x);
                    var tops = solid.Where(c => c.attachedRigidbody == null).Select(c => c.bounds)
                        .Where(b => b.min.x < right && b.max.x > left && b.max.y <= bottom + 0.01f && b.max.y > bottom + dy).Select(b => b.max.y).ToList();
                    if (tops.Count > 0) { dy = tops.Max() - bottom; rb.linearVelocity = new Vector2(rb.linearVelocity.x, 0); }
                }
                rb.transform.position = new Vector3(p.x + v.x * Time.fixedDeltaTime, p.y + dy, p.z);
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
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        protected virtual Vector2 Size => Vector2.one;
        public Bounds bounds
        {
            get
            {
                var s = Vector2.Scale(Size, (Vector2)transform.lossyScale);
                // The box ignores the transform's rotation and always uses the scaled size around
                // the position plus offset, while Unity's bounds enclose the rotated shape.
                return new Bounds(transform.position + (Vector3)Vector2.Scale(offset, (Vector2)transform.lossyScale), new Vector3(Math.Abs(s.x), Math.Abs(s.y), 0));
            }
        }
        /// <summary>
        /// This tests the axis-aligned bounds, so for a CircleCollider2D a point in a corner of the
        /// square counts as inside, unlike Unity, which tests the shape itself.
        /// </summary>
        public bool OverlapPoint(Vector2 p) { var b = bounds; return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y; }
        public Vector2 ClosestPoint(Vector2 p) => bounds.ClosestPoint(p);
        /// <summary>
        /// This checks the bounds at the moment of the call, whereas Unity answers from the
        /// contacts found in the last physics step.
        /// </summary>
        public bool IsTouching(Collider2D other) => other != null && !IsNull(other) && enabled && other.enabled && Physics2D.BoxHits(other, bounds.min, bounds.max);
    }
    public class BoxCollider2D : Collider2D { [SerializeField] private Vector2 m_Size = Vector2.one; public Vector2 size { get => m_Size; set => m_Size = value; } protected override Vector2 Size => size; }
    public class CircleCollider2D : Collider2D { [SerializeField] private float m_Radius = 0.5f; public float radius { get => m_Radius; set => m_Radius = value; } protected override Vector2 Size => new Vector2(radius * 2, radius * 2); }
    public class CapsuleCollider2D : Collider2D { [SerializeField] private Vector2 m_Size = Vector2.one; public Vector2 size { get => m_Size; set => m_Size = value; } protected override Vector2 Size => size; }
    public class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> m_Paths = new List<Vector2[]> { new Vector2[0] };
        public Vector2[] points { get => m_Paths[0]; set => m_Paths[0] = value ?? new Vector2[0]; }
        protected override Vector2 Size
        {
            get
            {
                var all = m_Paths.SelectMany(p => p).ToList();
                if (all.Count == 0) return Vector2.zero;
                // The bounds take only the points' extent, centred on the transform plus offset
                // wherever the points lie, while Unity's bounds follow the points themselves;
                // points (-1,0) and (3,2) give a 4 by 2 box around the transform, not one centred
                // at (1,1).
                return new Vector2(all.Max(p => p.x) - all.Min(p => p.x), all.Max(p => p.y) - all.Min(p => p.y));
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics2D
    {
        public static bool queriesHitTriggers { get; set; } = true;
        /// <summary>The nearest collider whose bounds the ray enters within the distance (one it starts in is not hit).</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var d = direction.normalized;
            RaycastHit2D best = default;
            float bestT = float.MaxValue;
            foreach (var c in Live(layerMask))
            {
                Bounds b = c.bounds;
                float t = 0, exit = distance;
                Vector2 normal = Vector2.zero;
                for (int i = 0; i < 2; i++)
                {
                    float o = i == 0 ? origin.x : origin.y, di = i == 0 ? d.x : d.y, min = i == 0 ? b.min.x : b.min.y, max = i == 0 ? b.max.x : b.max.y;
                    if (di == 0) { if (o < min || o > max) exit = -1; continue; }
                    float t0 = ((di > 0 ? min : max) - o) / di, t1 = ((di > 0 ? max : min) - o) / di;
                    if (t0 > t) { t = t0; normal = i == 0 ? new Vector2(-Math.Sign(di), 0) : new Vector2(0, -Math.Sign(di)); }
                    exit = Math.Min(exit, t1);
                }
                // An origin inside a collider's bounds leaves the normal at zero, so that collider
                // is skipped; in Unity, with queriesStartInColliders at its default, such a
                // collider is hit at the origin.
                if (normal != Vector2.zero && t <= exit && t < bestT) { bestT = t; best = new RaycastHit2D { collider = c, point = origin + d * t, normal = normal }; }
            }
            return best;
        }
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask) => 0;
        // Overlap queries and Raycast test the colliders' axis-aligned bounds; RaycastNonAlloc hits nothing.
        private static IEnumerable<Collider2D> Live(int layerMask)
            => PlayerLoop.FindAll(typeof(Collider2D), false).Cast<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger));
        private static bool CircleHits(Collider2D c, Vector2 p, float r) { var b = c.bounds; return ((Vector2)b.ClosestPoint(p) - p).sqrMagnitude <= r * r; }
        internal static bool BoxHits(Collider2D c, Vector2 min, Vector2 max) { var b = c.bounds; return b.min.x <= max.x && b.max.x >= min.x && b.min.y <= max.y && b.max.y >= min.y; }
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) => Live(layerMask).Where(c => CircleHits(c, point, radius)).ToArray();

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
            // Only enter and exit messages are sent; Unity also sends OnTriggerStay2D every step
            // while a pair keeps overlapping.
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
    public struct RaycastHit
    {
        public Vector3 normal { get; set; }
    }
    public class Collider : Component { }
    public class Collision
    {
    }
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { hit = default; return false; }
    }
}
