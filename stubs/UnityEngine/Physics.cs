// Stand-in for Unity's physics, plainly: axis-aligned box colliders, Raycast and OverlapSphere with layer masks
// (a ray that starts inside a collider does not hit it), rigidbodies that fall and come to rest on colliders,
// and the OnTriggerEnter / OnTriggerExit / OnCollisionEnter messages, once per frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's ForceMode also has Acceleration, which this stub lacks.
    /// </summary>
    public enum ForceMode
    {
        Force,
        Impulse,
        VelocityChange
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal virtual Vector3 Min => transform.position;
        internal virtual Vector3 Max => transform.position;
        internal bool Live => enabled && !destroyed && gameObject.InScene && gameObject.activeInHierarchy;

        public Vector3 ClosestPoint(Vector3 p) =>
            new Vector3(Mathf.Clamp(p.x, Min.x, Max.x), Mathf.Clamp(p.y, Min.y, Max.y), Mathf.Clamp(p.z, Min.z, Max.z));

        internal bool Overlaps(Collider o) =>
            Min.x < o.Max.x && Max.x > o.Min.x && Min.y < o.Max.y && Max.y > o.Min.y && Min.z < o.Max.z && Max.z > o.Min.z;

        internal bool Contains(Vector3 p) =>
            p.x > Min.x && p.x < Max.x && p.y > Min.y && p.y < Max.y && p.z > Min.z && p.z < Max.z;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        Vector3 Extents => Vector3.Scale(size, transform.lossyScale) / 2f;
        /// <summary>
        /// Extents ignore the transform's rotation, so the box always stays aligned with the world
        /// axes, while Unity's BoxCollider turns with its object.
        /// </summary>
        internal override Vector3 Min => transform.TransformPoint(center) - Extents;
        internal override Vector3 Max => transform.TransformPoint(center) + Extents;
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject => collider.gameObject;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        /// <summary>
        /// Step never applies angularVelocity and ignores freezeRotation, whereas in Unity the body
        /// turns by its angular velocity unless rotation is frozen.
        /// </summary>
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public bool detectCollisions = true;
        public bool freezeRotation;
        [NonSerialized] internal HashSet<Collider> contacts = new HashSet<Collider>();

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        /// <summary>
        /// No mass is used: Force adds force times fixedDeltaTime and Impulse adds force as given,
        /// whereas Unity divides both by the body's mass; VelocityChange matches Unity.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    velocity += force;
                    break;
                default:
                    velocity += force;
                    break;
            }
        }

        /// <summary>
        /// Sets the rotation at once, whereas Unity applies MoveRotation during the next physics
        /// step.
        /// </summary>
        public void MoveRotation(Quaternion rot) => rotation = rot;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public const int DefaultRaycastLayers = ~(1 << 2);

        // The project's physics setting: queries pass through triggers.
        public static bool queriesHitTriggers = false;

        static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();

        internal static void Reset() => triggerPairs = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders() =>
            Engine.SceneObjects().SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Live).ToList();

        static bool InLayers(Collider c, int mask) => (mask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Colliders().Where(c => InLayers(c, layerMask) && !c.Contains(origin)))
            {
                if (RayBox(origin, dir, c.Min, c.Max, out float t) && t <= best)
                {
                    best = t;
                    found = true;
                    hitInfo = new RaycastHit { point = origin + dir * t, distance = t, collider = c };
                }
            }
            return found;
        }

        static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t)
        {
            float near = 0f, far = float.MaxValue;
            t = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                near = Math.Max(near, t1);
                far = Math.Min(far, t2);
                if (near > far) return false;
            }
            t = near;
            return true;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Colliders().Where(c => InLayers(c, ~0) && Vector3.Distance(c.ClosestPoint(position), position) <= radius).ToArray();

        // One fixed step: bodies move and rest on colliders, then trigger and collision messages are sent.
        internal static void Step()
        {
            List<Collider> colliders = Colliders();
            foreach (Rigidbody rb in Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToList())
            {
                if (rb.destroyed || rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * Time.fixedDeltaTime;
                rb.transform.position += rb.velocity * Time.fixedDeltaTime;
                if (rb.detectCollisions) Collide(rb, colliders);
            }
            var pairs = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (Collider other in colliders)
                {
                    if (other == trigger || other.gameObject == trigger.gameObject) continue;
                    if (other.isTrigger && pairs.Contains((other, trigger))) continue;
                    if (trigger.attachedRigidbody == null && other.attachedRigidbody == null) continue;
                    if (trigger.Overlaps(other)) pairs.Add((trigger, other));
                }
            }
            foreach (var pair in pairs.Where(p => !triggerPairs.Contains(p)).ToList())
            {
                SendPair(pair, "OnTriggerEnter");
            }
            foreach (var pair in triggerPairs.Where(p => !pairs.Contains(p)).ToList())
            {
                SendPair(pair, "OnTriggerExit");
            }
            triggerPairs = pairs;
        }

        static void SendPair((Collider a, Collider b) pair, string message)
        {
            if (!pair.a.destroyed && !pair.b.destroyed)
            {
                Engine.SendToObject(pair.a.gameObject, message, pair.b);
                Engine.SendToObject(pair.b.gameObject, message, pair.a);
            }
        }

        static void Collide(Rigidbody rb, List<Collider> colliders)
        {
            var touching = new HashSet<Collider>();
            foreach (Collider own in rb.GetComponents<Collider>().Where(c => c.Live && !c.isTrigger))
            {
                foreach (Collider other in colliders)
                {
                    if (other.isTrigger || other.attachedRigidbody == rb || !own.Overlaps(other)) continue;
                    touching.Add(other);
                    int axis = 0;
                    float depth = float.MaxValue, sign = 1f;
                    for (int i = 0; i < 3; i++)
                    {
                        float up = other.Max[i] - own.Min[i], down = own.Max[i] - other.Min[i];
                        float d = Math.Min(up, down);
                        if (d < depth)
                        {
                            depth = d;
                            axis = i;
                            sign = up < down || (up == down && string.CompareOrdinal(rb.name, other.name) > 0) ? 1f : -1f;
                        }
                    }
                    Vector3 push = Vector3.zero;
                    push[axis] = depth * sign;
                    rb.transform.position += push;
                    Vector3 v = rb.velocity;
                    if (v[axis] * sign < 0f) v[axis] = 0f;
                    rb.velocity = v;
                }
            }
            // Only enter messages are sent: a contact that ends gives no OnCollisionExit and a
            // lasting one no OnCollisionStay, unlike Unity; triggers likewise never get
            // OnTriggerStay.
            foreach (Collider other in touching.Where(c => !rb.contacts.Contains(c)).ToList())
            {
                Engine.SendToObject(rb.gameObject, "OnCollisionEnter", new Collision { collider = other });
                Collider own = rb.GetComponent<Collider>();
                if (own != null) Engine.SendToObject(other.gameObject, "OnCollisionEnter", new Collision { collider = own });
            }
            rb.contacts = touching;
        }
    }
}
