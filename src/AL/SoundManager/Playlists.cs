/*
 * Owns the scene's Playlist array. Initialize validates each playlist against the mixer and
 * compacts out the failures. InternalUpdate passes the mixer poll on to every remaining playlist,
 * and GetPlaylist finds a playlist by name. Both of these loop over List without null checks, so
 * Initialize must run first.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace AL.SoundManager
{
    public class Playlists : MonoBehaviour
    {
        public Playlist[] List = null;

        public void Initialize( AudioMixer Mixer )
        {
            int validPlaylistsCount = 0;
            for(int i = 0; i < List.Length; i++)
            {
                if(List[i].Initialize( Mixer ))
                {
                    validPlaylistsCount++;
                }
                else
                {
                    // Rejected playlists are nulled and then filtered out below, and the rest keep
                    // their order.
                    List[i] = null;
                }
            }

            if (validPlaylistsCount == List.Length)
                return;

            Playlist[] validPlayLists = new Playlist[validPlaylistsCount];

            for(int k = 0, f = 0; k < List.Length; k++)
            {
                if(List[k] != null)
                {
                    validPlayLists[f++] = List[k];
                }
            }

            List = validPlayLists;
            
        }

        public void InternalUpdate(AudioMixer Mixer)
        {
            for(int i = 0; i < List.Length; i++)
            {
                List[i].InternalUpdate( Mixer );
            }
        }

        public Playlist GetPlaylist(string playlistName)
        {
            for(int i = 0; i < List.Length; i++)
            {
                // Linear search in which the first playlist whose name matches wins; returns null
                // when none matches. A playlist's name is its mixer group's name.
                if (List[i].playlistName == playlistName)
                    return List[i];
            }

            return null;
        }

        void OnValidate()
        {
            // Sets the same names Initialize sets, at editor time, so they show before play mode.
            if(List != null)
            {
                for (int i = 0; i < List.Length; i++)
                {
                    if (List[i].MixerGroup != null)
                    {
                        List[i].playlistName = List[i].MixerGroup.name;
                    }
                    else
                    {
                        List[i].playlistName = string.Empty;
                    }
                }
            }
        }
    }
}
