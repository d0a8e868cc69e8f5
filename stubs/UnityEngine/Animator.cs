// Stand-in for UnityEngine.Animator and StateMachineBehaviour: triggers play named states of a fixed length.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A trigger names the state it plays. As in Unity, the animator takes it up on its next update (after the
    /// behaviours' Update): the state playing is left, then the new one plays for StateLength seconds of scaled
    /// time and is left. Leaving a state sends OnStateExit to the animator's behaviours. Deactivating the
    /// object puts the animator back to its entry (no state).
    /// </summary>
    public class Animator : Behaviour, IActivation
    {
        /// <summary>How long each state plays, in seconds.</summary>
        public const float StateLength = 0.5f;

        internal List<StateMachineBehaviour> m_behaviours = new List<StateMachineBehaviour>();
        [NonSerialized] private string m_trigger;
        [NonSerialized] private string m_state = string.Empty;
        [NonSerialized] private float m_stateTime;

        /// <summary>Host side: gives the animator's controller a state machine behaviour of that type.</summary>
        public T AddBehaviour<T>() where T : StateMachineBehaviour, new()
        {
            T behaviour = new T();
            m_behaviours.Add(behaviour);
            return behaviour;
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            return (T)m_behaviours.Find(b => b is T);
        }

        public void SetTrigger(string _name)
        {
            m_trigger = _name;
            if (!Engine.s_animators.Contains(this))
            {
                Engine.s_animators.Add(this);
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int _layerIndex)
        {
            return new AnimatorStateInfo(m_state);
        }

        internal void Tick()
        {
            if (m_destroyed)
            {
                Engine.s_animators.Remove(this);
                return;
            }
            if (!isActiveAndEnabled || !m_gameObject.Live)
            {
                return;
            }
            m_stateTime += Time.deltaTime;
            if (m_trigger != null)
            {
                string next = m_trigger;
                m_trigger = null;
                ExitState();
                m_state = next;
                m_stateTime = 0f;
            }
            else if (m_state.Length > 0 && m_stateTime >= StateLength - Engine.TimeEpsilon)
            {
                ExitState();
            }
        }

        private void ExitState()
        {
            if (m_state.Length == 0)
            {
                return;
            }
            AnimatorStateInfo exited = new AnimatorStateInfo(m_state);
            m_state = string.Empty;
            foreach (StateMachineBehaviour behaviour in m_behaviours.ToArray())
            {
                behaviour.OnStateExit(this, exited, 0);
            }
        }

        void IActivation.ActiveChanged(bool _active)
        {
            if (!_active)
            {
                m_trigger = null;
                m_state = string.Empty;
            }
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string m_name;

        internal AnimatorStateInfo(string _name)
        {
            m_name = _name;
        }

        public bool IsName(string _name)
        {
            return m_name == _name;
        }
    }

    public class ScriptableObject : Object
    {
    }

    /// <summary>A script on an animator state; its OnStateExit override is called when the state is left.</summary>
    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
