// Stand-in for Unity's coroutines: Coroutine, YieldInstruction and WaitForSeconds, resumed by the player loop after Update.
namespace UnityEngine
{
    using System;
    using System.Collections;

    public class YieldInstruction
    {
    }

    /// <summary>Waits the given seconds of scaled game time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float _seconds)
        {
            m_seconds = _seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal bool m_done;
        private object m_wait;
        private int m_waitFrame;
        private double m_waitUntil;

        internal Coroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            m_owner = _owner;
            m_routine = _routine;
        }

        internal void StopIf(MonoBehaviour _owner, bool _match)
        {
            if (_match && m_owner == (object)_owner)
            {
                m_done = true;
            }
        }

        /// <summary>Whether what the routine waits for has come (never in the frame it yielded): the next frame, the time, or the end of another coroutine.</summary>
        internal bool Ready
        {
            get
            {
                if (Time.frameCount <= m_waitFrame)
                {
                    return false;
                }
                switch (m_wait)
                {
                    case WaitForSeconds _:
                        return Engine.s_time >= m_waitUntil - Engine.TimeEpsilon;
                    case Coroutine other:
                        return other.m_done;
                    default:
                        return true;
                }
            }
        }

        /// <summary>Runs the routine up to its next yield.</summary>
        internal void Advance()
        {
            bool more;
            try
            {
                more = m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || m_done)
            {
                m_done = true;
                return;
            }
            m_wait = m_routine.Current;
            m_waitFrame = Time.frameCount;
            if (m_wait is WaitForSeconds wait)
            {
                m_waitUntil = Engine.s_time + wait.m_seconds;
            }
            else if (m_wait is IEnumerator nested)
            {
                m_wait = m_owner.StartCoroutine(nested);
            }
        }
    }
}
