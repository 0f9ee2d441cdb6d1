// Stand-in for the Unity engine: UnityEngine.Audio (AudioMixer, AudioMixerGroup, AudioMixerSnapshot). A mixer keeps
// its exposed float parameters by name and remembers the snapshot last transitioned to; nothing is mixed. The start
// builds a mixer as Unity's mixer asset would be: AddGroup, AddSnapshot (the first is current), ExposeParameter.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Exposed = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
        private readonly List<AudioMixerSnapshot> m_Snapshots = new List<AudioMixerSnapshot>();
        private AudioMixerSnapshot m_Current;

        /// <summary>The snapshot last transitioned to (stand-in: for the start and tests).</summary>
        public AudioMixerSnapshot currentSnapshot { get { return m_Current; } }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public AudioMixerGroup AddGroup(string name)
        {
            AudioMixerGroup group = new AudioMixerGroup();
            group.name = name;
            group.audioMixer = this;
            m_Groups.Add(group);
            return group;
        }

        public AudioMixerSnapshot AddSnapshot(string name)
        {
            AudioMixerSnapshot snapshot = new AudioMixerSnapshot();
            snapshot.name = name;
            snapshot.audioMixer = this;
            m_Snapshots.Add(snapshot);
            if (m_Current == null)
                m_Current = snapshot;
            return snapshot;
        }

        public void ExposeParameter(string name, float value)
        {
            m_Exposed[name] = value;
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            foreach (AudioMixerSnapshot s in m_Snapshots)
            {
                if (s.name == name)
                    return s;
            }
            return null;
        }

        /// <summary>The groups whose name contains subPath (all groups for an empty one).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return m_Groups.FindAll(g => string.IsNullOrEmpty(subPath) || g.name.Contains(subPath)).ToArray();
        }

        /// <summary>False, changing nothing, when no parameter of that name is exposed.</summary>
        public bool SetFloat(string name, float value)
        {
            if (!m_Exposed.ContainsKey(name))
                return false;
            m_Exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Exposed.TryGetValue(name, out value);
        }

        /// <summary>The snapshot with the greatest weight becomes current.</summary>
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            int best = -1;
            for (int i = 0; i < snapshots.Length && i < weights.Length; i++)
            {
                if (best < 0 || weights[i] > weights[best])
                    best = i;
            }
            if (best >= 0)
                snapshots[best].TransitionTo(timeToReach);
        }

        internal void SetCurrent(AudioMixerSnapshot snapshot)
        {
            m_Current = snapshot;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }

        /// <summary>Becomes the mixer's current snapshot at once (nothing is heard, so nothing fades).</summary>
        public void TransitionTo(float timeToReach)
        {
            if (audioMixer != null)
                audioMixer.SetCurrent(this);
        }
    }
}
