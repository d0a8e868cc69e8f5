// Stand-in for UnityEngine.ParticleSystem: plays, stops and clears; its particles live for the start lifetime (scaled time).
namespace UnityEngine
{
    /// <summary>
    /// No particles are simulated. Play emits a burst whose particles live startLifetime seconds: the system
    /// is alive until then and playing until then or Stop. With playOnAwake it plays when its object becomes
    /// active; deactivating the object stops and clears it. Children's systems follow when asked.
    /// </summary>
    public class ParticleSystem : Component, IActivation
    {
        public Color startColor = Color.white;
        public float startLifetime = 5f;
        public bool playOnAwake = true;
        [System.NonSerialized] private bool m_playing;
        [System.NonSerialized] private double m_aliveUntil;

        public bool isPlaying
        {
            get { return m_playing && Engine.s_time < m_aliveUntil; }
        }

        public void Play(bool _withChildren = true)
        {
            foreach (ParticleSystem system in Systems(_withChildren))
            {
                system.m_playing = true;
                system.m_aliveUntil = Engine.s_time + system.startLifetime;
            }
        }

        /// <summary>Stops emitting; the particles out there live on.</summary>
        public void Stop(bool _withChildren = true)
        {
            foreach (ParticleSystem system in Systems(_withChildren))
            {
                system.m_playing = false;
            }
        }

        /// <summary>Removes the particles out there.</summary>
        public void Clear(bool _withChildren = true)
        {
            foreach (ParticleSystem system in Systems(_withChildren))
            {
                system.m_aliveUntil = Engine.s_time;
            }
        }

        public bool IsAlive(bool _withChildren = true)
        {
            foreach (ParticleSystem system in Systems(_withChildren))
            {
                if (Engine.s_time < system.m_aliveUntil)
                {
                    return true;
                }
            }
            return false;
        }

        void IActivation.ActiveChanged(bool _active)
        {
            if (!_active)
            {
                m_playing = false;
                m_aliveUntil = Engine.s_time;
            }
            else if (playOnAwake)
            {
                Play(false);
            }
        }

        private ParticleSystem[] Systems(bool _withChildren)
        {
            return _withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }
}
