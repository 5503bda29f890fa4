// Stand-in for Unity's 2D physics, plain: bodies move by velocity and gravity each fixed step, a solid
// collider stops a falling body on its top, trigger overlaps call OnTrigger*2D, and queries test bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezeAll = 7 }

    public class Collider2D : Behaviour {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        protected virtual Vector2 Size => Vector2.one;
        public Bounds bounds {
            get {
                Vector3 s = transform.lossyScale;
                Vector2 size = Size;
                // The size ignores rotation and scales a circle per axis, while Unity's bounds
                // enclose the rotated shape and scale a circle's radius by the larger of its x and
                // y scale.
                return new Bounds(transform.TransformPoint(offset), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0));
            }
        }
    }
    public class BoxCollider2D : Collider2D {
        public Vector2 size { get; set; } = Vector2.one;
        protected override Vector2 Size => size;
    }
    public class CircleCollider2D : Collider2D {
        public float radius { get; set; } = 0.5f;
        protected override Vector2 Size => new Vector2(radius * 2, radius * 2);
    }

    public class Rigidbody2D : Component {
        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public bool simulated { get; set; } = true;
        /// <summary>
        /// Step never reads constraints, so a frozen axis still moves here, unlike Unity.
        /// </summary>
        public RigidbodyConstraints2D constraints { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public Vector2 position { get => transform.position; set => transform.position = value; }
        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode) =>
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
    }

    public struct RaycastHit2D {
        public Collider2D collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D {
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);
        public const int AllLayers = -1;
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        internal static bool Contains(Bounds b, Vector2 p) => p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
        static bool Overlap(Bounds a, Bounds b) => a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;

        /// <summary>The first collider along the ray (a zero direction tests the point itself).</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = AllLayers) {
            if (direction == Vector2.zero) {
                Collider2D c = Colliders(layerMask).LastOrDefault(col => Contains(col.bounds, origin));
                return new RaycastHit2D { collider = c };
            }
            // The ray is cut at 10000 units, where Unity's infinite distance has no limit.
            return Linecast(origin, origin + direction.normalized * Math.Min(distance, 1e4f), layerMask);
        }
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = AllLayers) {
            RaycastHit2D best = default;
            float bestT = float.MaxValue;
            foreach (Collider2D c in Colliders(layerMask)) {
                float t = Segment(c.bounds, start, end);
                if (t < bestT) {
                    bestT = t;
                    best = new RaycastHit2D { collider = c };
                }
            }
            return best;
        }
        // Slab test: the fraction along start-end where the segment enters the box, or MaxValue.
        static float Segment(Bounds b, Vector2 s, Vector2 e) {
            float t0 = 0, t1 = 1;
            for (int axis = 0; axis < 2; axis++) {
                float o = axis == 0 ? s.x : s.y, d = (axis == 0 ? e.x : e.y) - o;
                float min = axis == 0 ? b.min.x : b.min.y, max = axis == 0 ? b.max.x : b.max.y;
                if (Math.Abs(d) < 1e-7f) {
                    if (o < min || o > max) return float.MaxValue;
                    continue;
                }
                float a = (min - o) / d, c = (max - o) / d;
                t0 = Math.Max(t0, Math.Min(a, c));
                t1 = Math.Min(t1, Math.Max(a, c));
                if (t0 > t1) return float.MaxValue;
            }
            return t0;
        }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = AllLayers) =>
            Colliders(layerMask).Where(c => {
                Bounds b = c.bounds;
                // Each collider is tested by its bounds box, so the corners of a circle collider's
                // box count as hits, unlike Unity, which tests the real shape.
                float dx = point.x - Math.Clamp(point.x, b.min.x, b.max.x), dy = point.y - Math.Clamp(point.y, b.min.y, b.max.y);
                return dx * dx + dy * dy <= radius * radius;
            }).ToArray();
        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = AllLayers) {
            var area = new Bounds((pointA + pointB) / 2, new Vector3(Math.Abs(pointA.x - pointB.x), Math.Abs(pointA.y - pointB.y), 0));
            return Colliders(layerMask).Where(c => Overlap(area, c.bounds)).ToArray();
        }

        /// <summary>One fixed step: gravity, motion, landing on solid tops, then trigger messages.</summary>
        internal static void Step(float dt) {
            List<Collider2D> all = Colliders(AllLayers).ToList();
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>()) {
                if (!body.simulated || body.bodyType == RigidbodyType2D.Static) continue;
                if (body.bodyType == RigidbodyType2D.Dynamic) body.velocity += gravity * body.gravityScale * dt;
                var own = all.Where(c => c.attachedRigidbody == body && !c.isTrigger).ToList();
                float bottom = own.Count > 0 ? own.Min(c => c.bounds.min.y) : 0;
                body.transform.position += (Vector3)(body.velocity * dt);
                // Only falling dynamic bodies are stopped, and only on a solid's top: sideways and
                // upward contacts pass through, and no OnCollision*2D message is sent, unlike
                // Unity.
                if (body.bodyType != RigidbodyType2D.Dynamic || body.velocity.y > 0) continue;
                foreach (Collider2D solid in all.Where(c => !c.isTrigger && c.attachedRigidbody != body)) {
                    Bounds sb = solid.bounds;
                    Collider2D hit = own.FirstOrDefault(c => Overlap(c.bounds, sb));
                    if (hit == null || bottom < sb.max.y - 0.01f) continue;
                    body.transform.position += new Vector3(0, sb.max.y - hit.bounds.min.y, 0);
                    body.velocity = new Vector2(body.velocity.x, 0);
                }
            }
            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D a in all.Where(c => c.attachedRigidbody != null))
                foreach (Collider2D b in all)
                    if (a != b && (a.isTrigger || b.isTrigger) && b.attachedRigidbody != a.attachedRigidbody && Overlap(a.bounds, b.bounds)
                        && !now.Contains((b, a)))
                        now.Add((a, b));
            foreach (var pair in now) Send(pair, touching.Contains(pair) || touching.Contains((pair.Item2, pair.Item1)) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            foreach (var pair in touching.Where(p => !now.Contains(p) && !now.Contains((p.Item2, p.Item1))).ToList())
                if (pair.Item1 && pair.Item2) Send(pair, "OnTriggerExit2D");
            touching.Clear();
            touching.UnionWith(now);
        }
        static void Send((Collider2D a, Collider2D b) pair, string message) {
            if (pair.a && pair.b) pair.a.gameObject.SendMessage(message, pair.b, SendMessageOptions.DontRequireReceiver);
            if (pair.a && pair.b) pair.b.gameObject.SendMessage(message, pair.a, SendMessageOptions.DontRequireReceiver);
        }
        internal static void Reset() => touching.Clear();
    }
}

namespace UnityEngine {
    /// <summary>3D colliders, as the map's level buttons carry them; queried by Physics.Raycast.</summary>
    public class Collider : Component {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds {
            get {
                Vector3 s = Vector3.Scale(transform.lossyScale, size);
                return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }
    public struct RaycastHit {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }
    public static class Physics {
        /// <summary>The nearest enabled 3D collider along the ray (slab test on its bounds).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity) {
            hitInfo = default;
            float best = float.MaxValue;
            foreach (Collider c in Object.FindObjectsOfType<Collider>().Where(c => c.enabled)) {
                Bounds b = c.bounds;
                // A ray that starts inside a box hits it at distance zero, while Unity's 3D
                // raycast does not detect colliders that contain its origin.
                float t0 = 0, t1 = maxDistance;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++) {
                    float o = axis == 0 ? ray.origin.x : axis == 1 ? ray.origin.y : ray.origin.z;
                    float d = axis == 0 ? ray.direction.x : axis == 1 ? ray.direction.y : ray.direction.z;
                    float min = axis == 0 ? b.min.x : axis == 1 ? b.min.y : b.min.z, max = axis == 0 ? b.max.x : axis == 1 ? b.max.y : b.max.z;
                    if (Math.Abs(d) < 1e-7f) { miss = o < min || o > max; continue; }
                    float a = (min - o) / d, e = (max - o) / d;
                    t0 = Math.Max(t0, Math.Min(a, e));
                    t1 = Math.Min(t1, Math.Max(a, e));
                    miss = t0 > t1;
                }
                if (!miss && t0 < best) {
                    best = t0;
                    hitInfo = new RaycastHit { collider = c, distance = t0, point = ray.origin + ray.direction * t0 };
                }
            }
            return hitInfo.collider != null;
        }
    }
}
