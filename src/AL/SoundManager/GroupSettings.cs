/*
 * Holds the runtime playback state of one sound group. The constructor copies the group's settings
 * and places lastPlayTime two delay lengths before time zero. clipsPlayingCount and limitReached
 * then track how many sounds are playing against groupSoundLimit. A limit of zero or less turns
 * the counting off.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace AL.SoundManager
{
    public class GroupSettings
    {
       

        private int _clipsPlayingCount;

        


        public GroupSettings(string groupName, AudioMixerGroup MixerGroup, byte priority, bool ignoreListenerPause, float maxSoundDistance, int groupSoundLimit, float delayTime)
        {
            this.groupName = groupName;
            this.MixerGroup = MixerGroup;
            this.priority = priority;
            this.ignoreListenerPause = ignoreListenerPause;
            this.maxSoundDistance = maxSoundDistance;
            this.groupSoundLimit = groupSoundLimit;
            this.delayTime = delayTime;

            // Example: delayTime 0.5 gives lastPlayTime -1.0, so at time 0 the last play already
            // lies 1.0 back, twice the delay.
            lastPlayTime = -delayTime * 2;
        }



        public string groupName { get; set; }

        public AudioMixerGroup MixerGroup { get; set; }

        public byte priority { get; set; }

        public bool ignoreListenerPause { get; set; }

        public float maxSoundDistance { get; set; }

        public int clipsPlayingCount
        {
            get { return _clipsPlayingCount; }
            set
            {
                // With no limit (0 or less) the value is never stored and the count stays 0, so
                // setting it has no effect.
                if(groupSoundLimit > 0)
                {
                    _clipsPlayingCount = value;
                }
            }
        }

        private int groupSoundLimit { get; set; }

        public bool limitReached
        {
            get
            {
                // Example: with a limit of 3 and 3 clips playing this returns true, while a limit
                // of 0 returns false whatever the count.
                if (groupSoundLimit <= 0)
                    return false;

                return clipsPlayingCount >= groupSoundLimit;
            }
        }

        public float delayTime { get; set; }

        public double lastPlayTime { get; set; }
    }
}
