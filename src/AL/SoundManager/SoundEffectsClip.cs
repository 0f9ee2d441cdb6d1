using UnityEngine;

namespace AL.SoundManager
{
    /// <summary>
    /// One clip of a SoundEffectsGroup with its volume. SoundManager registers it under the clip's
    /// name and gives it the group's runtime settings; an overload adds duplicate clips, and each
    /// play then picks one of them at random.
    /// </summary>
    [System.Serializable]
    public class SoundEffectsClip
    {
        [SerializeField]
        private AudioClip _Clip;
        public AudioClip Clip
        {
            get { return _Clip; }
            set { _Clip = value; }
        }

        [SerializeField]
        [Range(0f, 1f)]
        private float _volume = 1f;
        public float Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        /// <summary>
        /// Runtime settings of the group this clip belongs to; set by SoundManager, not saved.
        /// </summary>
        [System.NonSerialized]
        private GroupSettings _GroupSettings;
        public GroupSettings GroupSettings
        {
            get { return _GroupSettings; }
            set { _GroupSettings = value; }
        }

        /// <summary>
        /// The overloaded clip at index 0 followed by its duplicates; null when not overloaded.
        /// </summary>
        [System.NonSerialized]
        private AudioClip[] _OverloadedClips;
        public AudioClip[] OverloadedClips
        {
            get { return _OverloadedClips; }
            set { _OverloadedClips = value; }
        }

        /// <summary>
        /// The clip to play now: Clip, or one of the overloaded clips chosen at random.
        /// </summary>
        public AudioClip GetPlayClip
        {
            get
            {
                if (_OverloadedClips == null || _OverloadedClips.Length == 0)
                    return _Clip;

                return _OverloadedClips[Random.Range(0, _OverloadedClips.Length)];
            }
        }
    }
}
