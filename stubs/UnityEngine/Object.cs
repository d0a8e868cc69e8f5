// Stand-in for UnityEngine.Object: Unity's null semantics, Instantiate (tree clone), Destroy, FindObjectOfType.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class Object
    {
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] internal string m_name = string.Empty;

        /// <summary>The object's name; a component's name is its GameObject's.</summary>
        public string name
        {
            get { return this is Component c && c.m_gameObject != null ? c.m_gameObject.m_name : m_name; }
            set
            {
                if (this is Component c && c.m_gameObject != null)
                {
                    c.m_gameObject.m_name = value;
                }
                else
                {
                    m_name = value;
                }
            }
        }

        public static implicit operator bool(Object _object)
        {
            return !IsNull(_object);
        }

        public static bool operator ==(Object _a, Object _b)
        {
            bool aNull = IsNull(_a);
            bool bNull = IsNull(_b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(_a, _b);
        }

        public static bool operator !=(Object _a, Object _b)
        {
            return !(_a == _b);
        }

        public override bool Equals(object _other)
        {
            if (_other == null)
            {
                return IsNull(this);
            }
            return _other is Object other && this == other;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal static bool IsNull(Object _object)
        {
            return ReferenceEquals(_object, null) || _object.m_destroyed;
        }

        /// <summary>A copy of the GameObject (or of the component's GameObject) with all below it.</summary>
        public static T Instantiate<T>(T _original) where T : Object
        {
            return (T)Cloner.Clone(_original, null, false);
        }

        /// <summary>The copy goes under the parent: at the original's world pose, or with its local values.</summary>
        public static T Instantiate<T>(T _original, Transform _parent, bool _instantiateInWorldSpace) where T : Object
        {
            return (T)Cloner.Clone(_original, _parent, _instantiateInWorldSpace);
        }

        /// <summary>Destroys the object at the end of the frame, or once the delay (scaled time) has passed.</summary>
        public static void Destroy(Object _object, float _delay = 0f)
        {
            if (IsNull(_object))
            {
                return;
            }
            Engine.ScheduleDestroy(_object, _delay);
        }

        public static void DestroyImmediate(Object _object)
        {
            if (IsNull(_object))
            {
                return;
            }
            Engine.DestroyNow(_object);
        }

        /// <summary>The first T on an active object of the scene, in the order the objects were made.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.activeInHierarchy && go.GetComponent(typeof(T)) is T found)
                {
                    return found;
                }
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.activeInHierarchy)
                {
                    go.CollectComponents(typeof(T), found);
                }
            }
            return found.ToArray();
        }
    }
}
