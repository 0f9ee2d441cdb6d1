/*
 * A group of sound effect clips set up in the inspector, all sharing one mixer output and one set
 * of playback rules. The rules are priority, listener-pause behaviour, maximum distance, a limit
 * on concurrent sounds and a minimum delay between plays. Initialize requires a name and a mixer
 * group, then removes clip entries that have no AudioClip. It logs a warning and returns false
 * when the group can't be used. The serialized values are exposed through getters that are
 * read-only or have private setters.
 */
using UnityEngine;
using UnityEngine.Audio;


namespace AL.SoundManager
{
    [System.Serializable]
    public class SoundEffectsGroup
    {        
        [SerializeField]
        [Space(10)]
        private string _groupName;
        public string groupName
        {
            get { return _groupName; }
            private set { _groupName = value; }
        }


        [SerializeField]
        private AudioMixerGroup _MixerGroup;
        public AudioMixerGroup MixerGroup
        {
            get { return _MixerGroup; }
            private set { _MixerGroup = value; }
        }


        /// <summary>
        /// The default of 128 is the midpoint of the byte range.
        /// </summary>
        [SerializeField]
        private byte _priority = 128;
        public byte priority
        {
            get { return _priority; }
        }

        [SerializeField]
        private bool _ignoreListenerPause = false;
        public bool ignoreListenerPause
        {
            get { return _ignoreListenerPause; }
            private set { _ignoreListenerPause = value; }
        }

        [SerializeField]
        private float _maxSoundDistance = 500;
        public float maxSoundDistance
        {
            get { return _maxSoundDistance; }
        }


        [SerializeField]
        [Tooltip("Number of sounds in this group than can play at the same time. Set to 0 or less if there shouldn't be a limit.")]
        private int _groupSoundLimit = 0;
        public int GroupSoundLimit
        {
            get { return _groupSoundLimit; }
        }

        [SerializeField]
        [Tooltip("How much time in seconds it has to pass from the last played sound, before a new sound will be allowed to be played.")]
        private float _delayTime = 0;
        public float DelayTime
        {
            get { return _delayTime; }
        }

        


        [SerializeField]
        [Space(10)]
        private SoundEffectsClip[] _ClipArray;
        public SoundEffectsClip[] ClipArray
        {
            get { return _ClipArray; }
            private set { _ClipArray = value; }
        }



        public bool Initialize()
        {
            if(string.IsNullOrEmpty( groupName ))
            {
                Log.LogWarning("SoundEffectsGroup must be named!");
                return false;
            }
            if (MixerGroup == null)
            {
                Log.LogWarning("SoundEffectsGroup '" + groupName + "' doesn't have an assigned output AudioMixerGroup!");
                return false;
            }

            // Count the number of valid sound effect
            int validSoundEffectCount = 0;
            // ClipArray and each of its elements must be non-null. Only the Clip field is checked,
            // so an entry with a volume but no clip counts as empty.
            for(int i = 0; i < ClipArray.Length; i++)
            {
                if(ClipArray[i].Clip != null)
                {
                    validSoundEffectCount++;
                }
            }

            // Every slot is empty, so the array is emptied and the group is rejected.
            if(validSoundEffectCount == 0)
            {
                ClipArray = new SoundEffectsClip[0];
                Log.LogWarning("SoundEffectsGroup '" + groupName + "' doesn't contain any AudioClips!");
                return false;
            }

            // There are no empty slots, so the original array and its objects are kept.
            if (validSoundEffectCount == ClipArray.Length)
                return true;

            SoundEffectsClip[] validSoundEffect = new SoundEffectsClip[validSoundEffectCount];

            for(int i = 0, k = 0; i < ClipArray.Length; i++)
            {
                if(ClipArray[i].Clip != null)
                {
                    // Kept entries are rebuilt as new SoundEffectsClip objects that copy Volume
                    // and Clip. The compacted array therefore holds fresh objects, not the
                    // originals.
                    validSoundEffect[k] = new SoundEffectsClip();
                    validSoundEffect[k].Volume = ClipArray[i].Volume;
                    validSoundEffect[k++].Clip = ClipArray[i].Clip;
                }
                else
                {
                    // The logged index is 1-based, matching the inspector list order.
                    Log.LogWarning((i + 1) + ". AudioClip in SoundEffectsList '" + groupName + "' is not defined.");
                }
            }

            ClipArray = validSoundEffect;

            return true;            
        }

    }
}
