/*
 * Holds the scene's sound effect groups. Initialize validates each group, nulls the failures and
 * compacts the array, so only valid groups remain and they keep their original order. Groups must
 * be assigned and hold no null entries before Initialize runs.
 */
using UnityEngine;

namespace AL.SoundManager
{
    public class SoundEffectsGroups : MonoBehaviour
    {
        public SoundEffectsGroup[] Groups;
        

        public void Initialize()
        {
            int validSoundEffectGroupCount = 0;
            for(int i = 0; i < Groups.Length; i++)
            {
                if(Groups[i].Initialize())
                {
                    validSoundEffectGroupCount++;
                }
                else
                {
                    Groups[i] = null;
                }
            }

            // Every group is valid, so the existing array is kept.
            if (validSoundEffectGroupCount == Groups.Length)
                return;

            SoundEffectsGroup[] validGroups = new SoundEffectsGroup[validSoundEffectGroupCount];

            for(int i = 0, k = 0; i < Groups.Length; i++)
            {
                if(Groups[i] != null)
                {
                    validGroups[k++] = Groups[i];
                }
            }

            Groups = validGroups;
        }
    }
}
