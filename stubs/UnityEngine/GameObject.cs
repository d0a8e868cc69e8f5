// Stand-in for UnityEngine.GameObject: components, active state with OnEnable/OnDisable down the tree, tag and layer.
namespace UnityEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_template;
        internal Transform m_transform;

        /// <summary>
        /// This is a plain field, so any string is kept, while Unity throws when a tag that is not
        /// defined is set.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string _name)
        {
            name = _name;
            m_transform = new Transform();
            Attach(m_transform);
            Engine.Register(this);
        }

        public GameObject(string _name, params Type[] _components) : this(_name)
        {
            foreach (Type type in _components)
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                {
                    if (!t.m_gameObject.m_activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>Whether the object is a live scene object that receives messages (not a template, scene loaded).</summary>
        internal bool Live
        {
            get { return !m_template && !m_destroyed && Engine.s_loaded; }
        }

        public void SetActive(bool _value)
        {
            if (m_activeSelf == _value)
            {
                return;
            }
            bool before = activeInHierarchy;
            m_activeSelf = _value;
            if (before != activeInHierarchy)
            {
                m_transform.HierarchyActiveChanged(!before);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type _type)
        {
            foreach (RequireComponent require in _type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            if (_type == typeof(RectTransform))
            {
                return m_transform as RectTransform ?? ReplaceTransform(new RectTransform());
            }
            Component component = (Component)Activator.CreateInstance(_type, true);
            Attach(component);
            // Before Engine.LoadScene no Awake is sent. Unity wakes a behaviour as soon as it is
            // added to an active object.
            if (Live && activeInHierarchy && component is MonoBehaviour behaviour)
            {
                behaviour.Wake();
            }
            return component;
        }

        internal void Attach(Component _component)
        {
            _component.m_gameObject = this;
            m_components.Add(_component);
        }

        private RectTransform ReplaceTransform(RectTransform _rect)
        {
            Transform old = m_transform;
            _rect.m_gameObject = this;
            _rect.m_localPosition = old.m_localPosition;
            _rect.m_localRotation = old.m_localRotation;
            _rect.m_localScale = old.m_localScale;
            _rect.m_parent = old.m_parent;
            if (old.m_parent != null)
            {
                old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = _rect;
            }
            foreach (Transform child in old.m_children)
            {
                child.m_parent = _rect;
                _rect.m_children.Add(child);
            }
            m_components[m_components.IndexOf(old)] = _rect;
            m_transform = _rect;
            return _rect;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type _type)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && _type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        internal void CollectComponents(Type _type, IList _into)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && _type.IsInstanceOfType(c))
                {
                    _into.Add(c);
                }
            }
        }

        /// <summary>Self first, then the children depth-first in order; inactive objects only if asked.</summary>
        public T GetComponentInChildren<T>(bool _includeInactive = false)
        {
            foreach (GameObject go in m_transform.Tree(_includeInactive))
            {
                Component c = go.GetComponent(typeof(T));
                if (c != null)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool _includeInactive = false)
        {
            List<T> found = new List<T>();
            foreach (GameObject go in m_transform.Tree(_includeInactive))
            {
                go.CollectComponents(typeof(T), found);
            }
            return found.ToArray();
        }
    }
}
