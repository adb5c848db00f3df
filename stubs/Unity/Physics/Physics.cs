// Stand-in for Unity's physics (UnityEngine): Rigidbody integration with gravity, forces and
// torques; box colliders with world bounds; bodies pushed out of static colliders along the
// shallowest axis with OnCollisionEnter and OnCollisionStay; raycasts by layer mask; layers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's modes exist here. Unity also has Impulse and VelocityChange.
    /// </summary>
    public enum ForceMode { Force = 0, Acceleration = 5 }

    public static class Physics
    {
        internal static readonly List<Collider> Colliders = new List<Collider>();
        internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        private const float Skin = 0.02f;
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Transforms and bodies are always in step here, so there is nothing to flush.
        public static void SyncTransforms() { }

        /// <summary>
        /// The default mask of -1 includes the Ignore Raycast layer, which Unity's default mask
        /// leaves out. Triggers are always skipped, and each collider is tested by its
        /// world-aligned bounds box rather than its real shape. A ray that starts inside a box hits
        /// it at distance 0, while Unity ignores colliders that contain the origin.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            Vector3 dir = direction.normalized;
            foreach (Collider collider in Colliders.ToArray())
            {
                if (!collider.IsSolid || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                if (!RayBox(origin, dir, collider.bounds, out float distance) || distance > best) continue;
                best = distance;
                found = true;
                hitInfo = new RaycastHit { point = origin + dir * distance, collider = collider };
            }
            return found;
        }

        private static bool RayBox(Vector3 origin, Vector3 dir, Bounds box, out float distance)
        {
            float near = 0f, far = float.PositiveInfinity;
            distance = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = dir[axis], min = box.min[axis], max = box.max[axis];
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < min || o > max) return false;
                    continue;
                }
                float t1 = (min - o) / d, t2 = (max - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                near = Mathf.Max(near, t1);
                far = Mathf.Min(far, t2);
                if (near > far) return false;
            }
            distance = near;
            return true;
        }

        /// <summary>
        /// Unlike Unity, bodies never collide with each other here, only with colliders that have
        /// no Rigidbody. Overlaps are settled by their world-aligned boxes along the shallowest
        /// axis. Messages go only to the moving body's own MonoBehaviours, and OnCollisionExit is
        /// never sent, while Unity sends collision messages to both objects.
        /// </summary>
        internal static void Simulate(float dt)
        {
            var touching = new HashSet<(Collider, Collider)>();
            var contacts = new List<(Rigidbody, Collision, bool)>();
            foreach (Rigidbody body in Bodies.ToArray())
            {
                if (body.m_destroyed || !body.gameObject.activeInHierarchy) continue;
                body.Step(dt);
                if (body.isKinematic) continue;
                Collider[] own = Array.FindAll(body.GetComponentsInChildren<Collider>(), c => c.IsSolid && c.attachedRigidbody == body);
                foreach (Collider part in own)
                    foreach (Collider other in Colliders.ToArray())
                    {
                        if (!other.IsSolid || other.attachedRigidbody != null) continue;
                        Bounds a = part.bounds, b = other.bounds;
                        // resting contact counts within a skin of 2 cm
                        if (a.min.x > b.max.x + Skin || b.min.x > a.max.x + Skin || a.min.y > b.max.y + Skin ||
                            b.min.y > a.max.y + Skin || a.min.z > b.max.z + Skin || b.min.z > a.max.z + Skin) continue;
                        int axis = 0;
                        float depth = float.MaxValue, sign = 1f;
                        for (int i = 0; i < 3; i++)
                        {
                            float up = b.max[i] - a.min[i], down = a.max[i] - b.min[i];
                            float d = Mathf.Min(up, down);
                            if (d >= depth) continue;
                            depth = d;
                            axis = i;
                            sign = up < down ? 1f : -1f;
                        }
                        Vector3 normal = Vector3.zero;
                        normal[axis] = sign;
                        Vector3 velocity = body.linearVelocity;
                        if (depth > 0f) body.position += normal * depth;
                        float into = Vector3.Dot(velocity, normal);
                        if (into < 0f) body.linearVelocity = velocity - normal * into;
                        // Unity has no damping like this. Here, standing on an upward face scales
                        // horizontal velocity by max(0, 1 - 8 * dt) each step; for example, dt =
                        // 0.02 keeps 0.84 of it.
                        if (axis == 1 && sign > 0f)
                        {
                            // ground friction
                            Vector3 v = body.linearVelocity;
                            float keep = Mathf.Max(0f, 1f - 8f * dt);
                            body.linearVelocity = new Vector3(v.x * keep, v.y, v.z * keep);
                        }
                        Vector3 point = Vector3.zero;
                        for (int i = 0; i < 3; i++) point[i] = (Mathf.Max(a.min[i], b.min[i]) + Mathf.Min(a.max[i], b.max[i])) * 0.5f;
                        var collision = new Collision(velocity, new ContactPoint(point, normal), other);
                        bool first = !_touching.Contains((part, other)) && !touching.Contains((part, other));
                        touching.Add((part, other));
                        contacts.Add((body, collision, first));
                    }
            }
            _touching = touching;
            foreach (var (body, collision, first) in contacts)
                foreach (Component c in body.gameObject.GetComponents<MonoBehaviour>())
                    PlayerLoop.Send(c, first ? "OnCollisionEnter" : "OnCollisionStay", collision);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public struct ContactPoint
    {
        public ContactPoint(Vector3 point, Vector3 normal)
        {
            this.point = point;
            this.normal = normal;
        }

        public Vector3 point { get; }
        public Vector3 normal { get; }
    }

    public class Collision
    {
        private readonly ContactPoint[] _contacts;

        public Collision(Vector3 relativeVelocity, ContactPoint contact, Collider collider)
        {
            this.relativeVelocity = relativeVelocity;
            this.collider = collider;
            _contacts = new[] { contact };
        }

        public Vector3 relativeVelocity { get; }
        public Collider collider { get; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public int contactCount => _contacts.Length;
        public ContactPoint GetContact(int index) => _contacts[index];
    }

    public class Rigidbody : Component
    {
        private Vector3 _acceleration, _angularAcceleration;
        public float mass = 1f;
        public bool isKinematic;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        public Vector3 centerOfMass;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            _acceleration += mode == ForceMode.Acceleration ? force : force / mass;

        /// <summary>
        /// In Force mode the torque is divided by mass here, where Unity uses the body's inertia
        /// tensor.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) =>
            _angularAcceleration += mode == ForceMode.Acceleration ? torque : torque / mass;

        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                linearVelocity += (Physics.gravity + _acceleration) * dt;
                angularVelocity += _angularAcceleration * dt;
                transform.position += linearVelocity * dt;
                float turn = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (turn > 1e-6f) transform.rotation = (Quaternion.AngleAxis(turn, angularVelocity.normalized) * transform.rotation).normalized;
            }
            _acceleration = _angularAcceleration = Vector3.zero;
        }
    }

    public class Collider : Component
    {
        private bool m_enabled = true;
        public bool isTrigger;
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal bool IsSolid => m_enabled && !isTrigger && !m_destroyed && gameObject.activeInHierarchy;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // The world box around the eight turned corners.
        public override Bounds bounds
        {
            get
            {
                Matrix4x4 world = transform.localToWorldMatrix;
                var box = new Bounds(world.MultiplyPoint3x4(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    box.Encapsulate(world.MultiplyPoint3x4(center + Vector3.Scale(corner, size)));
                }
                return box;
            }
        }
    }

    public struct LayerMask
    {
        // The game's layers by index.
        private static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect", "character", "piece",
            "terrain", "item", "ghost", "character_trigger", "static_solid", "piece_nonsolid", "character_ghost",
            "hitbox", "skybox", "Default_small", "WaterVolume", "weapon", "blocker", "pathblocker", "viewblock",
            "character_net", "character_noenv", "vehicle", "smoke", "", ""
        };

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }

    }
}
