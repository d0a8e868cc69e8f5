// Stand-in for UnityEngine.AudioSource: no sound is output; the playback position runs with real (unscaled) time.
namespace UnityEngine
{
    using System;

    public class AudioSource : Behaviour
    {
        [NonSerialized] private bool m_playing;
        [NonSerialized] private double m_startedAt;
        [NonSerialized] private float m_position;

        /// <summary>Seconds into the clip; it runs on while playing, independent of the time scale. Stop rewinds it.</summary>
        public float time
        {
            get { return m_playing ? (float)(Engine.s_unscaledTime - m_startedAt) : m_position; }
            set
            {
                m_position = value;
                m_startedAt = Engine.s_unscaledTime - value;
            }
        }

        public void Play()
        {
            m_playing = true;
            m_startedAt = Engine.s_unscaledTime - m_position;
        }

        public void Stop()
        {
            m_playing = false;
            m_position = 0f;
        }
    }
}
