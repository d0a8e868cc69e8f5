// Stand-in for Unity's 3D physics: Rigidbody motion, box and sphere colliders, enter messages and OverlapSphere.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;

    public enum ForceMode
    {
        /// <summary>
        /// Only Force exists in this stub; Unity's ForceMode also has Acceleration, Impulse and
        /// VelocityChange.
        /// </summary>
        Force = 0
    }

    /// <summary>
    /// Each fixed step moves the awake bodies (forces and gravity change the velocity, then the
    /// velocity moves the body) and sends, for each new overlap of a body's collider with another collider,
    /// OnTriggerEnter (either one a trigger) or OnCollisionEnter to both objects, once until they part.
    /// There is no contact response: bodies pass through what they touch.
    /// </summary>
    public static class Physics
    {
        private static readonly HashSet<(Collider, Collider)> s_contacts = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>The enabled colliders of active objects on the layers of the mask that touch the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 _position, float _radius, int _layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Colliders())
            {
                if ((_layerMask & (1 << c.m_gameObject.layer)) != 0 && c.TouchesSphere(_position, _radius))
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        internal static void Clear()
        {
            s_contacts.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        internal static void Simulate(float _step)
        {
            List<Collider> colliders = Colliders();
            List<Rigidbody> bodies = new List<Rigidbody>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                Rigidbody body = go.GetComponent<Rigidbody>();
                if (body != null && go.activeInHierarchy)
                {
                    bodies.Add(body);
                    body.Integrate(_step);
                }
            }
            s_contacts.RemoveWhere(pair => !colliders.Contains(pair.Item1) || !colliders.Contains(pair.Item2) || !(pair.Item1.attachedRigidbody?.detectCollisions ?? false));
            List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
            foreach (Rigidbody body in bodies)
            {
                if (body.IsSleeping() || !body.detectCollisions)
                {
                    continue;
                }
                foreach (Collider own in colliders)
                {
                    if (own.attachedRigidbody != body)
                    {
                        continue;
                    }
                    foreach (Collider other in colliders)
                    {
                        Rigidbody otherBody = other.attachedRigidbody;
                        if (otherBody == body || (otherBody != null && !otherBody.detectCollisions) || s_contacts.Contains((other, own)))
                        {
                            continue;
                        }
                        bool touching = own.Overlaps(other);
                        if (touching && s_contacts.Add((own, other)))
                        {
                            entered.Add((own, other));
                        }
                        else if (!touching)
                        {
                            s_contacts.Remove((own, other));
                        }
                    }
                }
            }
            foreach ((Collider own, Collider other) in entered)
            {
                if (own.isTrigger || other.isTrigger)
                {
                    Send(own, "OnTriggerEnter", other);
                    Send(other, "OnTriggerEnter", own);
                }
                else
                {
                    Send(own, "OnCollisionEnter", new Collision(other));
                    Send(other, "OnCollisionEnter", new Collision(own));
                }
            }
        }

        /// <summary>To the behaviours of the collider's object and, if it is another one, of its rigidbody's object.</summary>
        private static void Send(Collider _receiver, string _message, object _arg)
        {
            SendTo(_receiver.m_gameObject, _message, _arg);
            Rigidbody body = _receiver.attachedRigidbody;
            if (body != null && body.m_gameObject != _receiver.m_gameObject)
            {
                SendTo(body.m_gameObject, _message, _arg);
            }
        }

        /// <summary>As in Unity, also to disabled behaviours, so they can enable themselves.</summary>
        private static void SendTo(GameObject _go, string _message, object _arg)
        {
            if (_go.m_destroyed || !_go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in _go.m_components.ToArray())
            {
                if (c is MonoBehaviour b && b.m_awoken && !b.m_destroyed)
                {
                    Messages.Send(b, _message, _arg);
                }
            }
        }

        private static List<Collider> Colliders()
        {
            List<Collider> colliders = new List<Collider>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.m_components)
                    {
                        if (c is Collider collider && collider.enabled && !collider.m_destroyed)
                        {
                            colliders.Add(collider);
                        }
                    }
                }
            }
            return colliders;
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool useGravity = true;
        public bool detectCollisions = true;
        [NonSerialized] private Vector3 m_velocity;
        [NonSerialized] private Vector3 m_force;
        /// <summary>
        /// Set only by Sleep and cleared by velocity, AddForce and WakeUp; unlike Unity, a body
        /// never falls asleep by itself once it slows down.
        /// </summary>
        [NonSerialized] private bool m_sleeping;

        public Vector3 velocity
        {
            get { return m_velocity; }
            set
            {
                m_velocity = value;
                m_sleeping = false;
            }
        }

        /// <summary>Applied at the next physics step as force / mass x step (ForceMode.Force); wakes the body.</summary>
        public void AddForce(Vector3 _force, ForceMode _mode = ForceMode.Force)
        {
            // The mode is ignored and the force is just summed until the next step; in Unity the
            // mode decides whether mass and the step scale it.
            m_force += _force;
            m_sleeping = false;
        }

        /// <summary>Puts the body to sleep: it stops and stays still until woken.</summary>
        public void Sleep()
        {
            m_sleeping = true;
            m_velocity = Vector3.zero;
            m_force = Vector3.zero;
        }

        public void WakeUp()
        {
            m_sleeping = false;
        }

        public bool IsSleeping()
        {
            return m_sleeping;
        }

        internal void Integrate(float _step)
        {
            if (m_sleeping)
            {
                m_force = Vector3.zero;
                return;
            }
            // Unity also slows the body by its drag here; this stub has no drag, which matches
            // Unity only at its default drag of zero.
            m_velocity += m_force / mass * _step;
            if (useGravity)
            {
                m_velocity += Physics.gravity * _step;
            }
            m_force = Vector3.zero;
            transform.position += m_velocity * _step;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>The rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_parent)
                {
                    Rigidbody body = t.m_gameObject.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        /// <summary>The world-space box around the collider.</summary>
        public abstract Bounds bounds { get; }

        internal abstract bool TouchesSphere(Vector3 _center, float _radius);

        internal bool Overlaps(Collider _other)
        {
            if (_other is SphereCollider sphere)
            {
                return TouchesSphere(sphere.WorldCenter, sphere.WorldRadius);
            }
            if (this is SphereCollider mine)
            {
                return _other.TouchesSphere(mine.WorldCenter, mine.WorldRadius);
            }
            // Two boxes are tested by their world-aligned bounds, so a rotated box counts as
            // touching sooner than in Unity, which tests the boxes' true shapes; tests that
            // involve a sphere use the exact shape.
            return bounds.Intersects(_other.bounds);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Quaternion r = transform.rotation;
                Vector3 half = HalfExtents;
                Vector3 ax = r * new Vector3(half.x, 0f, 0f);
                Vector3 ay = r * new Vector3(0f, half.y, 0f);
                Vector3 az = r * new Vector3(0f, 0f, half.z);
                Vector3 extents = new Vector3(
                    Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                    Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                    Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(transform.TransformPoint(center), extents * 2f);
            }
        }

        private Vector3 HalfExtents
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }

        /// <summary>The sphere's centre taken into the box's frame, against the box's scaled half sizes.</summary>
        internal override bool TouchesSphere(Vector3 _center, float _radius)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (_center - transform.TransformPoint(center));
            Vector3 half = HalfExtents;
            Vector3 closest = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return (local - closest).sqrMagnitude <= _radius * _radius;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        public override Bounds bounds
        {
            get
            {
                float r = WorldRadius;
                return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f);
            }
        }

        internal Vector3 WorldCenter
        {
            get { return transform.TransformPoint(center); }
        }

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        internal override bool TouchesSphere(Vector3 _center, float _radius)
        {
            float reach = WorldRadius + _radius;
            return (WorldCenter - _center).sqrMagnitude <= reach * reach;
        }
    }

    /// <summary>What OnCollisionEnter receives: the other collider.</summary>
    public class Collision
    {
        /// <summary>
        /// Unity's Collision also carries contact points, the other rigidbody and the relative
        /// velocity; this one holds only the other collider.
        /// </summary>
        public readonly Collider collider;

        internal Collision(Collider _collider)
        {
            collider = _collider;
        }
    }
}
