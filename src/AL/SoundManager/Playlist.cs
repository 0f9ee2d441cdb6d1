/*
 * Plays one background music list through an AudioMixerGroup. Initialize takes the playlist name
 * from the group's name and derives a mixer volume parameter name from it. It also drops empty
 * clip slots and shuffles the remaining clips. It must succeed before InternalUpdate is polled,
 * and the caller must assign AudioSource. While the mixer volume is above SoundManager.MIN_VOLUME,
 * InternalUpdate resumes playback or moves to the next clip; otherwise it pauses.
 */
using UnityEngine;
using UnityEngine.Audio;


namespace AL.SoundManager
{    
    [System.Serializable]
    public class Playlist
    {
        [HideInInspector]
        public string playlistName;

        [Space(10)]
        public AudioMixerGroup MixerGroup = null;

        [Space(10)]
        public AudioClip[] AudioClips = null;

        




        /// <summary>
        /// Index of the current clip. It is incremented before the first play, so with two or more
        /// clips the first clip played is index 1.
        /// </summary>
        private int _clipIndex = 0;
        /// <summary>
        /// Group name plus "Volume", so a group named "Music" reads the parameter "MusicVolume".
        /// </summary>
        private string _volumeParameter = null;




        public AudioSource AudioSource { get; set; }




        public bool Initialize(AudioMixer Mixer)
        {
            if (MixerGroup == null)
            {
                Log.LogError("One of the playlists doesn't have an assigned output AudioMixerGroup!");
                return false;
            }
            playlistName = MixerGroup.name;
            _volumeParameter = MixerGroup.name + "Volume";
            float vol = 0;
            // GetFloat returns false when the mixer exposes no parameter with that name.
            // InternalUpdate later reads this parameter without checking.
            if (Mixer.GetFloat(_volumeParameter, out vol) == false)
            {
                Log.LogError("Playlist '" + playlistName + "' doesn't have an exposed volume parameter named '" + _volumeParameter + "'.");
                return false;
            }

            // Count the number of valid audio clips
            int validAudioClips = 0;
            for(int i = 0; i < AudioClips.Length; i++)
            {
                if(AudioClips[i] != null)
                {
                    validAudioClips++;
                }
            }

            // An all-empty list is replaced with an empty array and the playlist is rejected.
            if(validAudioClips == 0)
            {
                AudioClips = new AudioClip[0];
                Log.LogError("Playlist '" + playlistName + "' doesn't contain any AudioClips!");
                return false;
            }

            // There are no gaps to remove, so the clips are shuffled in place and the playlist
            // succeeds.
            if (validAudioClips == AudioClips.Length)
            {
                ShuffleArray( ref AudioClips );
                return true;
            }

            AudioClip[] validClips = new AudioClip[validAudioClips];

            for(int i = 0, k = 0; i < AudioClips.Length; i++)
            {
                if(AudioClips[i] != null)
                {
                    validClips[k++] = AudioClips[i];
                }
                else
                {
                    // The logged position is 1-based, so the first inspector slot reports as 1.
                    Log.LogError((i + 1) + ". AudioClip in Playlist '" + playlistName + "' is not defined.");
                }
            }

            AudioClips = validClips;
            ShuffleArray( ref AudioClips );
            return true;
        }

        public void Play()
        {
            AudioSource.Play();
        }

        public void Pause()
        {
            AudioSource.Pause();
        }

        public void UnPause()
        {
            AudioSource.UnPause();
        }

        public void InternalUpdate(AudioMixer Mixer)
        {
            float volume;
            // The return value is ignored because Initialize already confirmed that the parameter
            // exists.
            Mixer.GetFloat(_volumeParameter, out volume);

            if (volume > SoundManager.MIN_VOLUME)
            {
                if (AudioSource.isPlaying == false)
                {
                    // A paused clip is resumed first. If the source still isn't playing, either
                    // its clip finished or nothing has been started yet.
                    AudioSource.UnPause();

                    if (AudioSource.isPlaying == false)
                    {
                        // First time playing or we're done playing the current clip; On to the next!
                        _clipIndex = (++_clipIndex >= AudioClips.Length) ? 0 : _clipIndex;

                        AudioSource.clip = AudioClips[_clipIndex];
                        AudioSource.Play();
                    }
                }
            }
            else
            {
                if (AudioSource.isPlaying)
                {
                    AudioSource.Pause();
                }
            }
        }

        private void ShuffleArray<T>(ref T[] Array)
        {
            // Each position is swapped with a random position anywhere in the array. The int
            // overload of Random.Range excludes its upper bound, so iMix always stays a valid
            // index.
            for (int i = 0; i < Array.Length; i++)
            {
                int iMix = Random.Range(0, Array.Length);
                T AtmpI = Array[iMix];
                Array[iMix] = Array[i];
                Array[i] = AtmpI;
            }
        }
    }
}
