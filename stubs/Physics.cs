// Stand-in for the engine's physics: falling bodies that land on boxes, trigger entry and raycasts against axis-aligned boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Impulse,
        VelocityChange
    }

    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = 112
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 min
        {
            get { return center - size * 0.5f; }
        }

        public Vector3 max
        {
            get { return center + size * 0.5f; }
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool useGravity = true;
        public bool isKinematic;
        public RigidbodyConstraints constraints;

        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        }

        // Impulse and velocity change alike, at a mass of 1.
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!isKinematic)
                velocity += force;
        }

        public void AddTorque(float x, float y, float z)
        {
            if (!isKinematic)
                angularVelocity += new Vector3(x, y, z) * Time.fixedDeltaTime;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        internal Rigidbody attachedBody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            // Rotation is left out here: the box is only scaled and offset along the world axes.
            // Unity's bounds enclose the rotated box.
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 c = transform.position + Vector3.Scale(s, center);
                Vector3 sz = Vector3.Scale(s, size);
                return new Bounds(c, new Vector3(Mathf.Abs(sz.x), Mathf.Abs(sz.y), Mathf.Abs(sz.z)));
            }
        }
    }

    public class Rigidbody2D : Component
    {
        public float gravityScale = 1f;
        public bool isKinematic;
        public Vector2 velocity;
        public float angularVelocity;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            // Both modes add the whole force to velocity, and isKinematic is not checked. In
            // Unity, Force mode scales the force by the time step and the mass, and Impulse
            // divides it by the mass.
            velocity += force;
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            angularVelocity += torque;
        }
    }

    public class Collider2D : Component
    {
        public bool enabled = true;
    }

    public static class Physics
    {
        const float Gravity = -9.81f;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> overlapping = new HashSet<(Collider, Collider)>();
        const float Skin = 0.001f;

        static bool Usable(Collider c)
        {
            return c != null && c.enabled && c.gameObject.activeInHierarchy;
        }

        static List<Collider> Colliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (GameObject go in Engine.Live())
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components)
                {
                    if (c is Collider col && col.enabled && !col.destroyed)
                        list.Add(col);
                }
            }
            return list;
        }

        static bool Overlap(Bounds a, Bounds b, float shrink)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x < bmax.x - shrink && bmin.x < amax.x - shrink
                && amin.y < bmax.y - shrink && bmin.y < amax.y - shrink
                && amin.z < bmax.z - shrink && bmin.z < amax.z - shrink;
        }

        static bool OverlapXZ(Bounds a, Bounds b)
        {
            return a.min.x < b.max.x - Skin && b.min.x < a.max.x - Skin && a.min.z < b.max.z - Skin && b.min.z < a.max.z - Skin;
        }

        /// <summary>
        /// Unlike Unity's solver, this only lets a moving body land on the top face of another box.
        /// Nothing blocks sideways or upward motion, and there is no bounce or friction.
        /// </summary>
        internal static void Step(float dt)
        {
            List<Collider> colliders = Colliders();
            HashSet<(Collider, Collider)> nowTouching = new HashSet<(Collider, Collider)>();
            foreach (GameObject go in Engine.Live())
            {
                Rigidbody rb = go.GetComponent<Rigidbody>();
                if (rb == null || rb.isKinematic || !go.activeInHierarchy)
                    continue;
                if (rb.useGravity)
                    rb.velocity += new Vector3(0f, Gravity * dt, 0f);
                Collider own = go.GetComponent<Collider>();
                Bounds before = Usable(own) ? own.bounds : default(Bounds);
                go.transform.position += rb.velocity * dt;
                if (rb.angularVelocity != Vector3.zero && !rb.freezeRotation)
                    go.transform.rotation = Quaternion.Euler(rb.angularVelocity * (dt * Mathf.Rad2Deg)) * go.transform.rotation;
                if (!Usable(own) || own.isTrigger || rb.velocity.y > 0f)
                    continue;
                Bounds after = own.bounds;
                foreach (Collider other in colliders)
                {
                    if (other.isTrigger || other.transform.root == go.transform.root)
                        continue;
                    Bounds ob = other.bounds;
                    float top = ob.max.y;
                    if (!OverlapXZ(after, ob) || after.min.y > top + Skin || before.min.y < top - 0.05f)
                        continue;
                    go.transform.position += new Vector3(0f, top - after.min.y, 0f);
                    rb.velocity = new Vector3(rb.velocity.x, 0f, rb.velocity.z);
                    after = own.bounds;
                    nowTouching.Add((own, other));
                }
            }
            foreach ((Collider own, Collider other) in nowTouching)
            {
                if (!touching.Contains((own, other)))
                    SendCollision(own, other);
            }
            touching = nowTouching;

            HashSet<(Collider, Collider)> nowOverlapping = new HashSet<(Collider, Collider)>();
            List<(Collider, Bounds, Rigidbody)> boxes = colliders.Select(c => (c, c.bounds, c.attachedBody)).ToList();
            for (int i = 0; i < boxes.Count; i++)
            {
                (Collider a, Bounds ab, Rigidbody ar) = boxes[i];
                if (!a.isTrigger)
                    continue;
                for (int j = 0; j < boxes.Count; j++)
                {
                    (Collider b, Bounds bb, Rigidbody br) = boxes[j];
                    if (j == i || (b.isTrigger && j < i) || (ar == null && br == null) || (ar != null && ar == br))
                        continue;
                    if (Overlap(ab, bb, 0f))
                        nowOverlapping.Add((a, b));
                }
            }
            // Only OnTriggerEnter is ever sent. Unity also sends OnTriggerStay and OnTriggerExit.
            foreach ((Collider a, Collider b) in nowOverlapping)
            {
                if (overlapping.Contains((a, b)))
                    continue;
                SendTrigger(a, b);
                SendTrigger(b, a);
            }
            overlapping = nowOverlapping;
        }

        /// <summary>
        /// Only the landing body's object gets the message, and OnCollisionStay and OnCollisionExit
        /// are never sent. Unity sends collision messages to both objects in the contact.
        /// </summary>
        static void SendCollision(Collider own, Collider other)
        {
            Collision collision = new Collision { collider = other, gameObject = other.gameObject };
            foreach (Component c in own.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                    Messages.Send(mb, "OnCollisionEnter", collision);
            }
        }

        static void SendTrigger(Collider to, Collider other)
        {
            if (!Object.Alive(to) || !to.gameObject.activeInHierarchy)
                return;
            List<GameObject> targets = new List<GameObject> { to.gameObject };
            Rigidbody body = to.attachedBody;
            if (body != null && body.gameObject != to.gameObject)
                targets.Add(body.gameObject);
            foreach (GameObject go in targets)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed)
                        Messages.Send(mb, "OnTriggerEnter", other);
                }
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                Bounds b = c.bounds;
                if (RayBox(origin, dir, b, out float distance) && distance <= best)
                {
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit { collider = c, distance = distance, point = origin + dir * distance };
                }
            }
            return found;
        }

        static bool RayBox(Vector3 origin, Vector3 dir, Bounds b, out float distance)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { dir.x, dir.y, dir.z };
            float[] lo = { b.min.x, b.min.y, b.min.z };
            float[] hi = { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i];
                float t2 = (hi[i] - o[i]) / d[i];
                tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
                tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
            }
            distance = tmin;
            return tmax >= tmin && tmin >= 0f;
        }
    }
}
