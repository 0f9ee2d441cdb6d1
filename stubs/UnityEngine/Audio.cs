// Stand-in for the Unity engine: AudioSource, AudioClip, AudioListener, AudioSettings. Nothing is heard: a source
// keeps its settings and its playing state, which runs in real time (times pitch) and ends with the clip unless it
// loops; AudioListener.pause holds the sources that do not ignore it.
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public struct AudioConfiguration
    {
        public int numVirtualVoices;
        public int numRealVoices;
        public int sampleRate;
        public int dspBufferSize;
    }

    public sealed class AudioSettings
    {
        public static AudioConfiguration GetConfiguration()
        {
            // Always the same numbers in this stub; Unity returns the audio configuration that is
            // in effect.
            return new AudioConfiguration { numVirtualVoices = 512, numRealVoices = 32, sampleRate = 48000, dspBufferSize = 1024 };
        }
    }

    /// <summary>A clip without samples: the start makes one with Create for the length it needs (a blank clip is 0 s).</summary>
    public sealed class AudioClip : Object
    {
        private int m_Samples;
        private int m_Channels = 1;
        private int m_Frequency = 44100;

        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }

        public int samples { get { return m_Samples; } }

        public int channels { get { return m_Channels; } }

        public int frequency { get { return m_Frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            return clip;
        }
    }

    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioListener : AudioBehaviour
    {
        private static bool s_Pause;
        private static float s_Volume = 1f;

        static AudioListener()
        {
            Engine.OnReset += () =>
            {
                s_Pause = false;
                s_Volume = 1f;
            };
        }

        public static bool pause { get { return s_Pause; } set { s_Pause = value; } }

        public static float volume { get { return s_Volume; } set { s_Volume = value; } }
    }

    public sealed class AudioSource : AudioBehaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private AudioMixerGroup m_Output;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private bool m_IgnoreListenerPause;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private float m_DopplerLevel = 1f;
        [SerializeField] private float m_MinDistance = 1f;
        [SerializeField] private float m_MaxDistance = 500f;
        [SerializeField] private int m_Priority = 128;
        [SerializeField] private AudioRolloffMode m_RolloffMode;

        private bool m_Playing;
        private bool m_Paused;
        private float m_Time;
        private float m_Delay;
        private float m_OneShot;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public AudioMixerGroup outputAudioMixerGroup { get { return m_Output; } set { m_Output = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool ignoreListenerPause { get { return m_IgnoreListenerPause; } set { m_IgnoreListenerPause = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        public float dopplerLevel { get { return m_DopplerLevel; } set { m_DopplerLevel = value; } }
        public float minDistance { get { return m_MinDistance; } set { m_MinDistance = value; } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }
        public int priority { get { return m_Priority; } set { m_Priority = value; } }
        public AudioRolloffMode rolloffMode { get { return m_RolloffMode; } set { m_RolloffMode = value; } }

        /// <summary>True while the clip (or a one-shot) plays; false when stopped, paused or done.</summary>
        public bool isPlaying { get { return (m_Playing && !m_Paused) || m_OneShot > 0f; } }

        /// <summary>Seconds into the clip.</summary>
        public float time
        {
            get { return m_Time; }
            set { m_Time = m_Clip != null ? Mathf.Clamp(value, 0f, m_Clip.length) : 0f; }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            if (m_Clip == null || !isActiveAndEnabled)
                return;
            m_Playing = true;
            m_Paused = false;
            m_Time = 0f;
            m_Delay = Mathf.Max(0f, delay);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            // volumeScale is ignored in this stub: a one-shot only keeps isPlaying true for the
            // clip's length divided by the pitch. For example, a 2 s clip at pitch 2 gives 1 s.
            // Unity mixes the one-shot at volume times volumeScale.
            if (clip != null && isActiveAndEnabled)
                m_OneShot = Mathf.Max(m_OneShot, clip.length / Mathf.Max(Mathf.Abs(m_Pitch), 1e-3f));
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
            m_OneShot = 0f;
        }

        public void Pause()
        {
            if (m_Playing)
                m_Paused = true;
        }

        public void UnPause()
        {
            m_Paused = false;
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake)
                Play();
        }

        private void OnDisable()
        {
            Stop();
        }

        /// <summary>Audio runs in real time, whatever the time scale.</summary>
        private void Update()
        {
            if (AudioListener.pause && !m_IgnoreListenerPause)
                return;
            float dt = Time.unscaledDeltaTime;
            m_OneShot = Mathf.Max(0f, m_OneShot - dt);
            if (!m_Playing || m_Paused)
                return;
            if (m_Delay > 0f)
            {
                m_Delay -= dt;
                return;
            }
            float length = m_Clip != null ? m_Clip.length : 0f;
            // Time always runs forward at the size of the pitch, so a negative pitch plays forward
            // in this stub; in Unity a negative pitch plays the clip in reverse.
            m_Time += dt * Mathf.Abs(m_Pitch);
            if (m_Time < length)
                return;
            if (m_Loop && length > 0f)
                m_Time %= length;
            else
                Stop();
        }
    }
}
