// Stand-in for UnityEngine.Events: UnityEvent and UnityAction, the listeners a UI control calls.
namespace UnityEngine.Events
{
    using System;
    using System.Collections.Generic;

    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 _arg0);

    /// <summary>Listeners in the order they were added; the scene's wiring and run-time listeners alike.</summary>
    [Serializable]
    public class UnityEvent
    {
        private List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction _call)
        {
            m_listeners.Add(_call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in m_listeners.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        private List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> _call)
        {
            m_listeners.Add(_call);
        }

        public void Invoke(T0 _arg0)
        {
            foreach (UnityAction<T0> call in m_listeners.ToArray())
            {
                call(_arg0);
            }
        }
    }
}
