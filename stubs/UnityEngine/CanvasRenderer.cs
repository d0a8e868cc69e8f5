// Stand-in for UnityEngine.CanvasRenderer: the alpha a UI graphic is drawn with, faded over time.
namespace UnityEngine
{
    using System;

    public class CanvasRenderer : Component
    {
        [NonSerialized] private float m_from = 1f;
        [NonSerialized] private float m_to = 1f;
        [NonSerialized] private double m_start;
        [NonSerialized] private float m_duration;
        [NonSerialized] private bool m_unscaled;

        /// <summary>The alpha now: a running fade goes linearly from its start value to its target.</summary>
        public float GetAlpha()
        {
            if (m_duration <= 0f)
            {
                return m_to;
            }
            double now = m_unscaled ? Engine.s_unscaledTime : Engine.s_time;
            return Mathf.Lerp(m_from, m_to, Mathf.Clamp01((float)((now - m_start) / m_duration)));
        }

        internal void Fade(float _alpha, float _duration, bool _unscaled)
        {
            m_from = GetAlpha();
            m_to = _alpha;
            m_duration = _duration;
            m_unscaled = _unscaled;
            m_start = _unscaled ? Engine.s_unscaledTime : Engine.s_time;
        }
    }
}
