// Stand-in for UnityEngine.Component and Behaviour: a part of a GameObject, with the GameObject's lookups.
namespace UnityEngine
{
    using System;

    /// <summary>A component that answers its object becoming active or inactive in a live scene.</summary>
    internal interface IActivation
    {
        void ActiveChanged(bool _active);
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.m_transform; }
        }

        public string tag
        {
            get { return m_gameObject.tag; }
            // Any string is stored here, while Unity throws when the tag is not defined in its tag
            // list.
            set { m_gameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool _includeInactive = false)
        {
            return m_gameObject.GetComponentInChildren<T>(_includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool _includeInactive = false)
        {
            return m_gameObject.GetComponentsInChildren<T>(_includeInactive);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                (this as MonoBehaviour)?.EnabledChanged();
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_enabled && m_gameObject.activeInHierarchy; }
        }
    }
}
