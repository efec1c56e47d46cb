// Stand-in for Unity's engine (UnityEngine): 2D physics. It moves nothing (bodies keep the position
// the host gives them) but answers queries from collider bounds and, each fixed step, sends the contact
// messages of colliders that begin, keep or end overlapping. Joints, motors, materials and bodies hold
// their values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Answers raycasts and overlap checks from each collider's axis-aligned world box instead of
    /// its true shape, unlike Unity. Each Step rebuilds one shared set of touching pairs and sends
    /// contact messages by comparing it with the previous step's set.
    /// </summary>
    public class Rigidbody2D : Component {
        public Vector2 velocity;
        public float angularVelocity;
        public Vector2 centerOfMass;
        public float mass = 1f;
        public float gravityScale = 1f;
        public bool isKinematic;

        /// <summary>
        /// Changes velocity at once from force, mass and the fixed step, while Unity gathers forces
        /// and applies them in its next physics step.
        /// </summary>
        public void AddForce(Vector2 force) {
            if (!isKinematic && mass > 0) velocity += force / mass * Time.fixedDeltaTime;
        }
    }

    public class PhysicsMaterial2D : Object {
        public float bounciness;
        public float friction = 0.4f;
    }

    public struct JointMotor2D {
        public float motorSpeed;
        public float maxMotorTorque;
    }

    public struct JointSuspension2D {
        public float angle;
        public float dampingRatio;
        public float frequency;
    }

    public class Joint2D : Behaviour {
        public Rigidbody2D connectedBody;
        public bool enableCollision;
    }

    public class WheelJoint2D : Joint2D {
        public JointSuspension2D suspension;
        public JointMotor2D motor;
        public bool useMotor;
        public Vector2 anchor;

        public float jointSpeed {
            get { return connectedBody == null ? 0 : -connectedBody.angularVelocity; }
        }
    }

    public class Collider2D : Behaviour {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;

        public Rigidbody2D attachedRigidbody {
            get {
                for (Transform t = transform; t != null; t = t.parent) {
                    var rb = t.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        // The world box around the collider: its local shape through the transform.
        internal Rect Bounds() {
            Vector2[] corners = LocalCorners();
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (Vector2 c in corners) {
                Vector3 w = transform.TransformPoint(c + offset);
                minX = Mathf.Min(minX, w.x);
                minY = Mathf.Min(minY, w.y);
                maxX = Mathf.Max(maxX, w.x);
                maxY = Mathf.Max(maxY, w.y);
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        internal virtual Vector2[] LocalCorners() {
            return new[] { Vector2.zero };
        }

        public bool IsTouchingLayers() {
            return IsTouchingLayers(~0);
        }

        public bool IsTouchingLayers(int layerMask) {
            return Physics2D.Touching(this).Any(c => ((1 << c.gameObject.layer) & layerMask) != 0);
        }
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = Vector2.one;

        internal override Vector2[] LocalCorners() {
            Vector2 h = size / 2;
            return new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) };
        }
    }

    public class CircleCollider2D : Collider2D {
        public float radius = 0.5f;

        internal override Vector2[] LocalCorners() {
            return new[] { new Vector2(-radius, -radius), new Vector2(radius, -radius), new Vector2(radius, radius), new Vector2(-radius, radius) };
        }
    }

    public class PolygonCollider2D : Collider2D {
        public Vector2[] points = new Vector2[0];

        internal override Vector2[] LocalCorners() {
            return points.Length == 0 ? base.LocalCorners() : points;
        }
    }

    public struct RaycastHit2D {
        public Vector2 point;
        public float distance;
        public Collider2D collider;

        public Transform transform { get { return collider == null ? null : collider.transform; } }

        public static implicit operator bool(RaycastHit2D hit) {
            return hit.collider != null;
        }
    }

    public class Collision2D {
        public Collider2D collider;
        public Collider2D otherCollider;

        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public static class Physics2D {
        public static Vector2 gravity = new Vector2(0, -9.81f);

        static readonly HashSet<Tuple<Collider2D, Collider2D>> ignored = new HashSet<Tuple<Collider2D, Collider2D>>();
        static HashSet<Tuple<Collider2D, Collider2D>> contacts = new HashSet<Tuple<Collider2D, Collider2D>>();

        internal static void Reset() {
            ignored.Clear();
            contacts.Clear();
            gravity = new Vector2(0, -9.81f);
        }

        static IEnumerable<Collider2D> Colliders() {
            return EngineHost.SceneObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.GetComponents<Collider2D>()).Where(c => c.enabled).ToList();
        }

        static bool InMask(Collider2D c, int layerMask) {
            return ((1 << c.gameObject.layer) & layerMask) != 0;
        }

        public static void IgnoreCollision(Collider2D a, Collider2D b) {
            IgnoreCollision(a, b, true);
        }

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore) {
            if (a == null || b == null) return;
            if (ignore) {
                ignored.Add(Tuple.Create(a, b));
                ignored.Add(Tuple.Create(b, a));
            } else {
                ignored.Remove(Tuple.Create(a, b));
                ignored.Remove(Tuple.Create(b, a));
            }
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) {
            var best = new RaycastHit2D();
            Vector2 d = direction.normalized;
            foreach (Collider2D c in Colliders()) {
                if (!InMask(c, layerMask)) continue;
                Rect b = c.Bounds();
                float enter = 0, exit = distance;
                if (!Slab(origin.x, d.x, b.x, b.x + b.width, ref enter, ref exit)) continue;
                if (!Slab(origin.y, d.y, b.y, b.y + b.height, ref enter, ref exit)) continue;
                if (best.collider == null || enter < best.distance) {
                    best = new RaycastHit2D { point = origin + d * enter, distance = enter, collider = c };
                }
            }
            return best;
        }

        static bool Slab(float origin, float dir, float min, float max, ref float enter, ref float exit) {
            if (Mathf.Abs(dir) < 1e-6f) return origin >= min && origin <= max;
            float t1 = (min - origin) / dir, t2 = (max - origin) / dir;
            enter = Mathf.Max(enter, Mathf.Min(t1, t2));
            exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            return enter <= exit;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) {
            foreach (Collider2D c in Colliders()) {
                if (!InMask(c, layerMask)) continue;
                Rect b = c.Bounds();
                float nx = Mathf.Clamp(point.x, b.x, b.x + b.width), ny = Mathf.Clamp(point.y, b.y, b.y + b.height);
                if ((new Vector2(nx, ny) - point).magnitude <= radius) return c;
            }
            return null;
        }

        static bool Overlap(Rect a, Rect b) {
            return a.x <= b.x + b.width && b.x <= a.x + a.width && a.y <= b.y + b.height && b.y <= a.y + a.height;
        }

        // Pairs that can touch: one of them on a body, not the same body, not told to ignore each other.
        static bool CanTouch(Collider2D a, Collider2D b) {
            Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            if (ra == null && rb == null) return false;
            if (ra == rb) return false;
            return !ignored.Contains(Tuple.Create(a, b)) && !Joined(ra, rb) && !Joined(rb, ra);
        }

        // Bodies held together by a joint do not collide unless the joint says so.
        static bool Joined(Rigidbody2D a, Rigidbody2D b) {
            return a != null && b != null && a.GetComponents<Joint2D>().Any(j => j.connectedBody == b && !j.enableCollision);
        }

        internal static IEnumerable<Collider2D> Touching(Collider2D c) {
            return contacts.Where(p => p.Item1 == c).Select(p => p.Item2).Where(o => o).ToList();
        }

        internal static void Step() {
            List<Collider2D> all = Colliders().ToList();
            var now = new HashSet<Tuple<Collider2D, Collider2D>>();
            var bounds = all.ToDictionary(c => c, c => c.Bounds());
            for (int i = 0; i < all.Count; i++) {
                for (int j = i + 1; j < all.Count; j++) {
                    Collider2D a = all[i], b = all[j];
                    if (!CanTouch(a, b) || !Overlap(bounds[a], bounds[b])) continue;
                    now.Add(Tuple.Create(a, b));
                    now.Add(Tuple.Create(b, a));
                }
            }
            HashSet<Tuple<Collider2D, Collider2D>> before = contacts;
            contacts = now;
            foreach (var pair in now.Where(p => all.IndexOf(p.Item1) < all.IndexOf(p.Item2))) {
                bool trigger = pair.Item1.isTrigger || pair.Item2.isTrigger;
                bool began = !before.Contains(pair);
                // Triggers get only an enter message here, never OnTriggerStay2D, which Unity
                // sends each step while they keep overlapping.
                if (trigger) {
                    if (began) Send(pair.Item1, pair.Item2, "OnTriggerEnter2D", true);
                } else {
                    Send(pair.Item1, pair.Item2, began ? "OnCollisionEnter2D" : "OnCollisionStay2D", false);
                }
            }
            // Only trigger pairs get an exit message; a collision that ends sends no
            // OnCollisionExit2D, unlike Unity.
            foreach (var pair in before.Where(p => !now.Contains(p) && p.Item1 && p.Item2)) {
                if (pair.Item1.isTrigger || pair.Item2.isTrigger) Deliver(pair.Item1, pair.Item2, "OnTriggerExit2D", true);
            }
        }

        // To the scripts of each collider's object and of the body it is attached to.
        static void Send(Collider2D a, Collider2D b, string message, bool trigger) {
            Deliver(a, b, message, trigger);
            Deliver(b, a, message, trigger);
        }

        static void Deliver(Collider2D self, Collider2D other, string message, bool trigger) {
            if (!self || !other) return;
            object arg = trigger ? (object)other : new Collision2D { collider = other, otherCollider = self };
            var targets = new List<GameObject> { self.gameObject };
            Rigidbody2D rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (GameObject go in targets) {
                foreach (MonoBehaviour m in go.GetComponents<MonoBehaviour>()) EngineHost.Send(m, message, arg);
            }
        }
    }
}
