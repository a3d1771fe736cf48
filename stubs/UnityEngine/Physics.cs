// Stand-in for the engine's physics (UnityEngine): a rigidbody integrates its velocity, with no
// gravity and no collision response; colliders have axis-aligned bounds; rays and sphere casts hit
// the nearest collider in the layer mask. Engine.RunFrame steps it and sends the contact messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum ForceMode {
        Acceleration = 5
    }

    public enum RigidbodyConstraints {
        FreezeAll = 126
    }

    public class Rigidbody : Component {
        private Vector3 _acceleration;

        public Vector3 velocity;
        /// <summary>
        /// angularVelocity is never applied in Step, so a rigidbody does not turn here, unlike
        /// Unity.
        /// </summary>
        public Vector3 angularVelocity;
        public float drag;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public Vector3 centerOfMass;
        public float maxAngularVelocity = 7f;

        public void AddForce(Vector3 force, ForceMode mode) {
            _acceleration += force;
        }

        internal void Step(float deltaTime) {
            Vector3 acceleration = _acceleration;
            _acceleration = Vector3.zero;
            if (isKinematic || constraints == RigidbodyConstraints.FreezeAll) {
                return;
            }
            velocity = (velocity + acceleration * deltaTime) * Math.Max(0f, 1f - drag * deltaTime);
            transform.position += velocity * deltaTime;
        }
    }

    public abstract class Collider : Component {
        public bool isTrigger;

        public abstract Bounds bounds { get; }

        internal Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }

    public class BoxCollider : Collider {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds {
            get {
                // This uses the object's own localScale only, while Unity's bounds use the world
                // scale, which includes the parents' scales.
                Vector3 half = Vector3.Scale(size, transform.localScale) * 0.5f;
                Quaternion rotation = transform.rotation;
                Vector3 extents = Vector3.zero;
                foreach (Vector3 axis in new[] { Vector3.right * half.x, Vector3.up * half.y, Vector3.forward * half.z }) {
                    Vector3 turned = rotation * axis;
                    extents += new Vector3(Math.Abs(turned.x), Math.Abs(turned.y), Math.Abs(turned.z));
                }
                return new Bounds(transform.position + rotation * Vector3.Scale(center, transform.localScale), extents * 2f);
            }
        }
    }

    public class SphereCollider : Collider {
        public float radius = 0.5f;

        public override Bounds bounds {
            get {
                Vector3 scale = transform.localScale;
                float r = radius * Math.Max(scale.x, Math.Max(scale.y, scale.z));
                return new Bounds(transform.position, Vector3.one * r * 2f);
            }
        }
    }

    public struct Bounds {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size) {
            this.center = center;
            this.size = size;
        }

        internal Vector3 min { get { return center - size * 0.5f; } }
        internal Vector3 max { get { return center + size * 0.5f; } }

        internal bool Overlaps(Bounds other) {
            Vector3 a = min, b = max, c = other.min, d = other.max;
            return a.x < d.x && c.x < b.x && a.y < d.y && c.y < b.y && a.z < d.z && c.z < b.z;
        }
    }

    public struct Ray {
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction) {
            this.origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
    }

    public struct RaycastHit {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public class Collision {
        public GameObject gameObject;
        public Vector3 relativeVelocity;
    }

    public struct LayerMask {
        private static readonly string[] _builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        /// <summary>Only the engine's built-in layers have names here; other names add nothing.</summary>
        public static int GetMask(params string[] layerNames) {
            return layerNames.Select(n => Array.IndexOf(_builtInLayers, n)).Where(i => i >= 0).Sum(i => 1 << i);
        }
    }

    public static class Physics {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) {
            RaycastHit hit;
            return Cast(new Ray(origin, direction), 0f, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, float maxDistance, int layerMask) {
            RaycastHit hit;
            return Cast(ray, 0f, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            return Cast(ray, 0f, out hitInfo, maxDistance, layerMask);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            return Cast(ray, radius, out hitInfo, maxDistance, layerMask);
        }

        /// <summary>Slab test against each collider's bounds grown by the radius; a collider that
        /// already holds the origin is passed over.</summary>
        private static bool Cast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            foreach (Collider collider in Object.FindObjectsOfType<Collider>()) {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0) {
                    continue;
                }
                Bounds bounds = collider.bounds;
                Vector3 min = bounds.min - Vector3.one * radius, max = bounds.max + Vector3.one * radius;
                float enter = 0f, exit = maxDistance;
                bool inside = true;
                for (int axis = 0; axis < 3; axis++) {
                    float origin = Axis(ray.origin, axis), direction = Axis(ray.direction, axis);
                    float low = Axis(min, axis), high = Axis(max, axis);
                    inside &= origin > low && origin < high;
                    if (Math.Abs(direction) < 1e-8f) {
                        if (origin < low || origin > high) {
                            exit = -1f;
                        }
                        continue;
                    }
                    float t1 = (low - origin) / direction, t2 = (high - origin) / direction;
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (inside || enter > exit || enter >= hitInfo.distance) {
                    continue;
                }
                Vector3 point = ray.origin + ray.direction * enter;
                Vector3 low3 = bounds.min, high3 = bounds.max;
                point = new Vector3(Mathf.Clamp(point.x, low3.x, high3.x), Mathf.Clamp(point.y, low3.y, high3.y), Mathf.Clamp(point.z, low3.z, high3.z));
                hitInfo = new RaycastHit { point = point, distance = enter, collider = collider };
            }
            return hitInfo.collider != null;
        }

        private static float Axis(Vector3 v, int axis) {
            return axis == 0 ? v.x : (axis == 1 ? v.y : v.z);
        }

        /// <summary>Sends OnTriggerEnter or OnCollisionEnter to both objects of each pair whose
        /// bounds start to overlap this step, where one of them has a rigidbody.</summary>
        internal static void SendContacts(HashSet<(Collider, Collider)> touching) {
            Collider[] colliders = Object.FindObjectsOfType<Collider>();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++) {
                for (int j = i + 1; j < colliders.Length; j++) {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                    // A kinematic rigidbody counts here, while in Unity a collision message needs
                    // at least one non-kinematic rigidbody in the pair.
                    if ((bodyA == null && bodyB == null) || (bodyA != null && bodyA == bodyB) || !a.bounds.Overlaps(b.bounds)) {
                        continue;
                    }
                    now.Add((a, b));
                    if (touching.Contains((a, b))) {
                        continue;
                    }
                    // Only Enter messages are sent from here, while Unity also sends Stay and Exit
                    // messages as contacts go on and end.
                    if (a.isTrigger || b.isTrigger) {
                        Engine.SendMessage(a.gameObject, "OnTriggerEnter", b);
                        Engine.SendMessage(b.gameObject, "OnTriggerEnter", a);
                    } else {
                        Vector3 velocityA = bodyA != null ? bodyA.velocity : Vector3.zero;
                        Vector3 velocityB = bodyB != null ? bodyB.velocity : Vector3.zero;
                        Engine.SendMessage(a.gameObject, "OnCollisionEnter", new Collision { gameObject = b.gameObject, relativeVelocity = velocityB - velocityA });
                        Engine.SendMessage(b.gameObject, "OnCollisionEnter", new Collision { gameObject = a.gameObject, relativeVelocity = velocityA - velocityB });
                    }
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }
    }
}
