/*
 * Plays a sound effect through the shared SoundManager, which looks it up by the clip's name.
 */
using UnityEngine;



public class PlaySound : MonoBehaviour
{
    public void Play (AudioClip Clip) 
    {
		
		AL.SoundManager.SoundManager.instance.PlaySoundEffect( Clip.name );
	}
}
