// Stand-in for UnityEngine.MonoBehaviour: messages found by name (any access), the Awake/OnEnable/Start order, coroutines.
namespace UnityEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    public class MonoBehaviour : Behaviour, IActivation
    {
        [NonSerialized] internal bool m_awoken;
        [NonSerialized] internal bool m_started;
        [NonSerialized] private bool m_live;

        /// <summary>Runs the routine up to its first yield; the loop resumes it after Update. Not on an inactive object (as in Unity, an error is logged).</summary>
        public Coroutine StartCoroutine(IEnumerator _routine)
        {
            if (!m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, _routine);
            Engine.s_coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        /// <summary>Starts the coroutine method of that name, whatever its access.</summary>
        public Coroutine StartCoroutine(string _methodName)
        {
            return StartCoroutine((IEnumerator)Messages.Find(GetType(), _methodName).Invoke(this, null));
        }

        /// <summary>Stops the coroutine started with this very enumerator.</summary>
        public void StopCoroutine(IEnumerator _routine)
        {
            Engine.s_coroutines.ForEach(c => c.StopIf(this, c.m_routine == _routine));
        }

        public void StopAllCoroutines()
        {
            Engine.s_coroutines.ForEach(c => c.StopIf(this, true));
        }

        void IActivation.ActiveChanged(bool _active)
        {
            if (_active)
            {
                Wake();
            }
            else
            {
                Sleep();
            }
        }

        /// <summary>The behaviour's object became active in a live scene: Awake the first time, then OnEnable.</summary>
        internal void Wake()
        {
            if (!m_awoken)
            {
                m_awoken = true;
                Engine.s_behaviours.Add(this);
                Messages.Send(this, "Awake");
                if (m_destroyed || !m_gameObject.activeInHierarchy)
                {
                    return;
                }
            }
            SetLive(m_enabled);
        }

        /// <summary>The behaviour's object became inactive: OnDisable, and its coroutines end.</summary>
        internal void Sleep()
        {
            if (m_awoken)
            {
                SetLive(false);
                StopAllCoroutines();
            }
        }

        internal void EnabledChanged()
        {
            if (m_awoken && m_gameObject.activeInHierarchy && m_gameObject.Live)
            {
                SetLive(m_enabled);
            }
        }

        internal void OnDestroyed()
        {
            if (m_awoken)
            {
                Sleep();
                Messages.Send(this, "OnDestroy");
            }
        }

        /// <summary>OnEnable or OnDisable when the behaviour goes live or stops being live, each once.</summary>
        private void SetLive(bool _live)
        {
            if (m_live != _live)
            {
                m_live = _live;
                Messages.Send(this, _live ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>Runs Start if it is due (enabled, active, not yet started); a coroutine Start is started as one.</summary>
        internal void StartIfDue()
        {
            if (m_started || m_destroyed || !m_enabled || !m_gameObject.activeInHierarchy)
            {
                return;
            }
            m_started = true;
            if (Messages.Send(this, "Start") is IEnumerator routine)
            {
                StartCoroutine(routine);
            }
        }
    }

    /// <summary>
    /// Finds and sends Unity's messages by name, private or public, with or without their argument.
    /// As in Unity, an exception in a message is logged and the loop goes on.
    /// </summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type _type, string _name)
        {
            if (s_cache.TryGetValue((_type, _name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = _type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == _name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_cache[(_type, _name)] = found;
            return found;
        }

        /// <summary>Calls the named method on the object if it has one; returns what it returned.</summary>
        internal static object Send(object _target, string _name, object _arg = null)
        {
            MethodInfo method = Find(_target.GetType(), _name);
            if (method == null)
            {
                return null;
            }
            object[] args = method.GetParameters().Length == 0 ? null : new[] { _arg };
            try
            {
                return method.Invoke(_target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
