// Stand-in for the Unity engine: ParticleSystem. No particles are simulated or drawn: a system keeps its settings
// and its playing state; a system that does not loop is done when its duration and its particles' lifetime have
// passed (in game time). Modules are views that read and write the system's values, as Unity's module structs do.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public float startLifetimeMultiplier { get { return m_System.m_Lifetime; } set { m_System.m_Lifetime = value; } }
            public float simulationSpeed { get { return m_System.m_SimulationSpeed; } set { m_System.m_SimulationSpeed = value; } }
            public int maxParticles { get { return m_System.m_MaxParticles; } set { m_System.m_MaxParticles = value; } }
        }

        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Loop = true;
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private float m_Lifetime = 5f;
        [SerializeField] private float m_SimulationSpeed = 1f;
        [SerializeField] private int m_MaxParticles = 1000;

        private bool m_Emitting;
        private bool m_Paused;
        private float m_Started;     // game time the system was played
        private float m_StoppedAt = float.NegativeInfinity;     // game time emission stopped

        public MainModule main { get { return new MainModule(this); } }

        public bool isPlaying { get { return !m_Paused && (Emitting || Alive); } }

        public bool isStopped { get { return !m_Paused && !Emitting && !Alive; } }

        public bool isPaused { get { return m_Paused; } }

        public bool isEmitting { get { return !m_Paused && Emitting; } }

        /// <summary>One stands for the particles while any are alive.</summary>
        public int particleCount { get { return (Emitting || Alive) ? 1 : 0; } }

        /// <summary>Emitting until stopped, or until the duration ends for a system that does not loop.</summary>
        private bool Emitting
        {
            get
            {
                if (!m_Emitting)
                    return false;
                if (!m_Loop && Elapsed(m_Started) >= m_Duration)
                {
                    m_Emitting = false;
                    m_StoppedAt = m_Started + m_Duration / Mathf.Max(m_SimulationSpeed, 1e-4f);
                    return false;
                }
                return true;
            }
        }

        /// <summary>Particles emitted before a stop live on for their lifetime.</summary>
        private bool Alive
        {
            get { return !m_Emitting && Elapsed(m_StoppedAt) < m_Lifetime; }
        }

        private float Elapsed(float since)
        {
            return (Time.time - since) * m_SimulationSpeed;
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.m_Paused)
                {
                    ps.m_Paused = false;
                    continue;
                }
                if (!ps.Emitting)
                {
                    ps.m_Emitting = true;
                    ps.m_Started = Time.time;
                }
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.m_Paused = true;
        }

        public void Stop()
        {
            Stop(true);
        }

        /// <summary>Stops emitting; the particles already out live on.</summary>
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.Emitting)
                    ps.m_StoppedAt = Time.time;
                ps.m_Emitting = false;
                ps.m_Paused = false;
            }
        }

        /// <summary>Removes the particles that are out.</summary>
        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.m_StoppedAt = float.NegativeInfinity;
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.m_Paused || ps.Emitting || ps.Alive)
                    return true;
            }
            return false;
        }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
        }

        /// <summary>playOnAwake starts the system when its object first becomes active.</summary>
        private void Awake()
        {
            if (m_PlayOnAwake)
                Play(false);
        }
    }
}
