// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy and local/world position, rotation and scale.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;

    public class Transform : Component
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { m_localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>The world scale, as the product of the local scales (no skew).</summary>
        public Vector3 lossyScale
        {
            get
            {
                // The parent scales are multiplied along the child's own axes even when the child
                // is rotated, whereas Unity's value takes the rotation into account. For example,
                // a child turned 90° about z under a parent scaled (2,1,1) gets (2,1,1) here,
                // where Unity gives about (1,2,1).
                Vector3 s = m_localScale;
                for (Transform t = m_parent; t != null; t = t.m_parent)
                {
                    s = Vector3.Scale(s, t.m_localScale);
                }
                return s;
            }
        }

        public Vector3 TransformPoint(Vector3 _point)
        {
            Vector3 p = m_localPosition + m_localRotation * Vector3.Scale(_point, m_localScale);
            return m_parent == null ? p : m_parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 _point)
        {
            Vector3 p = m_parent == null ? _point : m_parent.InverseTransformPoint(_point);
            Vector3 r = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
            return new Vector3(Div(r.x, m_localScale.x), Div(r.y, m_localScale.y), Div(r.z, m_localScale.z));
        }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform _parent)
        {
            SetParent(_parent, true);
        }

        /// <summary>Moves the transform under the parent; with worldPositionStays the world pose is kept.</summary>
        public void SetParent(Transform _parent, bool _worldPositionStays)
        {
            // Nothing stops a transform from being parented under itself or one of its
            // descendants, which Unity refuses. Such a cycle would make position, lossyScale and
            // the tree walks loop.
            if (_parent == (object)m_parent)
            {
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = m_gameObject.activeInHierarchy;
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = _parent;
            if (_parent != null)
            {
                _parent.m_children.Add(this);
            }
            if (_worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = _parent == null ? Vector3.one : _parent.lossyScale;
                m_localScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
            }
            if (wasActive != m_gameObject.activeInHierarchy)
            {
                HierarchyActiveChanged(!wasActive);
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int _index)
        {
            return m_children[_index];
        }

        /// <summary>A direct child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string _name)
        {
            Transform current = this;
            foreach (string part in _name.Split('/'))
            {
                current = current.m_children.Find(c => c.m_gameObject.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public Transform FindChild(string _name)
        {
            return Find(_name);
        }

        /// <summary>This object and its descendants depth-first; inactive subtrees only if asked.</summary>
        internal IEnumerable<GameObject> Tree(bool _includeInactive)
        {
            if (!_includeInactive && !m_gameObject.activeInHierarchy)
            {
                return Array.Empty<GameObject>();
            }
            return Descend(!_includeInactive);
        }

        private IEnumerable<GameObject> Descend(bool _activeSelfOnly)
        {
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t.m_gameObject;
                for (int i = t.m_children.Count - 1; i >= 0; i--)
                {
                    if (!_activeSelfOnly || t.m_children[i].m_gameObject.m_activeSelf)
                    {
                        stack.Push(t.m_children[i]);
                    }
                }
            }
        }

        /// <summary>This object's subtree became active or inactive in the hierarchy: tells every component below.</summary>
        internal void HierarchyActiveChanged(bool _active)
        {
            foreach (GameObject go in new List<GameObject>(Descend(true)))
            {
                if (!go.Live)
                {
                    continue;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c is IActivation listener && !c.m_destroyed && go.activeInHierarchy == _active)
                    {
                        listener.ActiveChanged(_active);
                    }
                }
            }
        }

        private static float Div(float _a, float _b)
        {
            return _b == 0f ? 0f : _a / _b;
        }
    }

    /// <summary>A UI transform: its size is kept as set (no layout pass).</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        internal RectTransform()
        {
        }
    }
}
