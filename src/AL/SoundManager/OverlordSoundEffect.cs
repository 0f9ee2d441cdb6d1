/*
 * Holds entries that each map one AudioClip to an array of duplicate clips, all set up in the
 * inspector. Initialize asks each entry to check its clips and sets the failures to null. It then
 * compacts the array, so only valid entries remain and they keep their original order. OnValidate
 * keeps each entry's hidden label equal to its clip's name, so the inspector list shows readable
 * element names.
 */
using UnityEngine;

namespace AL.SoundManager
{
    public class OverloadSoundEffects : MonoBehaviour
    {
        public OverloadSoundEffect[] Overloads = null;

        public void Initialize()
        {
            int validSoundEffectsCount = 0;
            // Overloads must be non-null here, and so must each element. A rejected entry is
            // nulled to mark it for the compaction pass below.
            for(int i = 0; i < Overloads.Length; i++)
            {
                if(Overloads[i].Initialize())
                {
                    validSoundEffectsCount++;
                }
                else
                {
                    Overloads[i] = null;
                }
            }

            // Nothing was rejected, so the existing array is kept without reallocating.
            if (validSoundEffectsCount == Overloads.Length)
                return;

            OverloadSoundEffect[] validOverloads = new OverloadSoundEffect[validSoundEffectsCount];

            // k advances only on kept entries, so [A, null, C] becomes [A, C].
            for(int i = 0, k = 0; i < Overloads.Length; i++)
            {
                if(Overloads[i] != null)
                {
                    validOverloads[k++] = Overloads[i];
                }
            }

            Overloads = validOverloads;
        }

        void OnValidate()
        {
            if(Overloads != null)
            {
                for (int i = 0; i < Overloads.Length; i++)
                {
                    // The label mirrors the clip name, or is empty when no clip is assigned.
                    if (Overloads[i].OverloadedAudioClip != null)
                    {
                        Overloads[i].elementLable = Overloads[i].OverloadedAudioClip.name;
                    }
                    else
                    {
                        Overloads[i].elementLable = string.Empty;
                    }
                }
            }
        }
    }

    [System.Serializable]
    public class OverloadSoundEffect
    {
        /// <summary>
        /// OnValidate fills this hidden field, and Unity uses the first string field of a
        /// serializable array element as that element's label in the inspector.
        /// </summary>
        [HideInInspector]
        public string elementLable;

        [SerializeField]
        private AudioClip _OverloadedAudioClip;
        [SerializeField]
        private AudioClip[] _DuplicateAudioClips;

        public AudioClip OverloadedAudioClip
        {
            get { return _OverloadedAudioClip; }
            private set { _OverloadedAudioClip = value; }
        }

        public AudioClip[] DuplicateAudioClips
        {
            get { return _DuplicateAudioClips; }
            private set { _DuplicateAudioClips = value; }
        }




        /// <summary>
        /// Logs a warning and returns false when the main clip is missing or any duplicate slot is
        /// empty. An empty duplicates array passes.
        /// </summary>
        public bool Initialize()
        {
            if (OverloadedAudioClip == null)
            {
                Log.LogWarning("Missing AudioClip that is to be overloaded!");
                return false;
            }

            for(int k = 0; k < DuplicateAudioClips.Length; k++)
            {
                if(DuplicateAudioClips[k] == null)
                {
                    Log.LogWarning("Missing overloaded AudioClip for '" + OverloadedAudioClip.name + "'.");
                    return false;
                }
            }

            return true;
        }
    }
}
