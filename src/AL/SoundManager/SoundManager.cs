/*
 * Plays named sound effects from a pool of reusable audio sources, and also drives playlist
 * sources, mixer snapshot transitions and exposed mixer volumes. A play request goes through
 * PlaySoundEffectInner, which throttles by group delay and group limit, takes a source from
 * GetFreeAudioSource, configures it and records it in _ActiveSources. Loopable effects start
 * silent and are faded in by Update through _FadeInSounds. StopSoundEffect queues a fade-out
 * through _FadeOutSounds. UpdateActiveSources recounts each group's playing clips and recycles
 * finished sources, at most once per frame. AwakeSingleton must set up playlists, pools and
 * effects before Start or Update run, because both read what those steps create.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;

namespace AL.SoundManager
{
    /// <summary>
    /// Singleton found through the "SoundManager" tag. All state lives in this one component and is
    /// touched only from Unity's main-thread callbacks and public calls.
    /// </summary>
    public class SoundManager : SingletonMonoBehaviour<SoundManager>
    {
        public const string SINGLETON_GAME_OBJECT_TAG = "SoundManager";

        /// <summary>
        /// Volumes are in decibels. MIN_VOLUME is the level written on mute and the value returned
        /// for a linear volume of 0.
        /// </summary>
        public static readonly float MIN_VOLUME = -80.0f;
        public static readonly float MAX_VOLUME = 20.0f;

        [SerializeField]
        private AudioMixer _Mixer;

        [SerializeField]
        private float _defaultSnapshotTransitionTime = 2.0f;

        private Playlists _Playlists;

        /// <summary>
        /// Number of sources created up front in InitializePools. More are created on demand while
        /// the active count stays under _maxSoundCount.
        /// </summary>
        [SerializeField]
        private uint _audioEffectsPoolSize = 10;

        /// <summary>
        /// Free sources, taken from and added to the end of the list, so reuse is last-in
        /// first-out.
        /// </summary>
        private List<AudioSource> _AudioSourcePool;

        /// <summary>
        /// Sources that have been handed out. FadeSound keeps the list node itself, so a node
        /// removed here shows up there as a node whose List is null.
        /// </summary>
        private LinkedList<AudioSourceWrapper> _ActiveSources;

        private Transform _AudioSourcePoolFolder;

        [Tooltip("Default fade in time for loopable sound effects.")]
        [SerializeField]
        private float _fadeInTime = 1f;

        [Tooltip("Default fade out time for sound effects.")]
        [SerializeField]
        private float _fadeOutTime = 1f;

        /// <summary>
        /// Keyed by clip name. Overload duplicates get their own keys that point to the same
        /// SoundEffectsClip as the original.
        /// </summary>
        private Dictionary<string, SoundEffectsClip> _SoundEffects;

        private List<GroupSettings> _GroupSettings;

        private LinkedList<FadeSound> _FadeInSounds;
        private LinkedList<FadeSound> _FadeOutSounds;

        /// <summary>
        /// Upper bound on _ActiveSources before GetFreeAudioSource stops creating new sources. The
        /// default is replaced in Start.
        /// </summary>
        private int _maxSoundCount = 100;

        /// <summary>
        /// Decibel level each muted parameter had before muting, so unmuting can restore it.
        /// </summary>
        private Dictionary<string, float> _MutedVolumes = new Dictionary<string, float>();
        private string _currentSnapshot;
        /// <summary>
        /// Snapshot to return to. While _IHedOpened is set, it also holds the latest snapshot
        /// requested during that time.
        /// </summary>
        private string _previousSnapshot;

        /// <summary>
        /// Countdown for a two-step snapshot change. When it reaches
        /// _intermediateSnapshotTransitionTime, Update starts the move to the final snapshot.
        /// </summary>
        private float _intermediateSnapshotTimer;
        private float _intermediateSnapshotTransitionTime;
        private bool _isIntermediateSnapshot;

        /// <summary>
        /// Cleared at the start of every Update, so UpdateActiveSources does its full pass at most
        /// once per frame.
        /// </summary>
        private bool _activeSourcesUpdated;

        private bool _isPaused;

        /// <summary>
        /// Time accumulated from Time.deltaTime. It stops advancing when the time scale is 0, and
        /// groups that obey listener pause measure their delay against it.
        /// </summary>
        private double scaledTime;
        /// <summary>
        /// Time accumulated from Time.unscaledDeltaTime. Groups that ignore listener pause measure
        /// their delay against it.
        /// </summary>
        private double _unscaledTime;

        /// <summary>
        /// While set, TransitionToSnapshot only remembers the requested snapshot instead of
        /// switching.
        /// </summary>
        private bool _IHedOpened;

        public static SoundManager instance
        {
            get { return Instance(SINGLETON_GAME_OBJECT_TAG); }
        }
        
        public static SoundManager tryInstance
        {
            get { return TryInstance(SINGLETON_GAME_OBJECT_TAG); }
        }
        
        public static bool instanceExists
        {
            get { return InstanceExists(SINGLETON_GAME_OBJECT_TAG); }
        }

        /// <summary>
        /// Order matters: pools create the folder that new sources are parented under, and
        /// InitializeSoundEffects creates the fade lists that Update walks every frame.
        /// </summary>
        protected override void AwakeSingleton()
        {
            if (_Mixer == null)
            {
                Log.LogError("AudioMixerGroup is not assigned!");
            }

            InitializePlaylists();

            InitializePools();

            InitializeSoundEffects();
        }

        private void Start()
        {
            // Reserves one voice per playlist plus a margin of 10. For example, 512 virtual voices
            // and 3 playlists give a cap of 499 active effect sources. This reads _Playlists.List,
            // so it relies on a Playlists component being present.
            _maxSoundCount = AudioSettings.GetConfiguration().numVirtualVoices - _Playlists.List.Length - 10;
        }

        private void Update()
        {
            // Both clocks advance every frame, even while the application is paused, so group
            // delays keep expiring.
            scaledTime += Time.deltaTime;
            _unscaledTime += Time.unscaledDeltaTime;

            _activeSourcesUpdated = false;

            if (_isIntermediateSnapshot)
            {
                // The countdown uses unscaled time, so a zero time scale does not hold a snapshot
                // change.
                _intermediateSnapshotTimer -= Time.unscaledDeltaTime;

                // Starting the final transition when the remaining time equals its duration makes
                // it finish at the requested total. For example, a total of 5 s gives a 2.3 s
                // intermediate step; the final 2.3 s step starts after 2.7 s and ends at 5 s.
                if (_intermediateSnapshotTimer <= _intermediateSnapshotTransitionTime)
                {
                    _isIntermediateSnapshot = false;

                    AudioMixerSnapshot snapshot = _Mixer.FindSnapshot(_currentSnapshot);
                    snapshot.TransitionTo(_intermediateSnapshotTransitionTime);
                }
            }

            // While the application is paused, playlists are not updated and no fade advances. The
            // fades resume where they stopped.
            if (!_isPaused)
            {
                if (_Playlists != null)
                {
                    _Playlists.InternalUpdate(_Mixer);
                }

                LinkedListNode<FadeSound> node = _FadeOutSounds.First;
                LinkedListNode<FadeSound> nodeNext;

                while (node != null)
                {
                    // The next node is saved first because the current node may be removed in this
                    // iteration.
                    nodeNext = node.Next;

                    // A null List means Reset or UpdateActiveSources has already removed the
                    // source from _ActiveSources, so this fade has nothing left to drive.
                    if (node.Value.node.List == null)
                    {
                        _FadeOutSounds.Remove(node);
                    }
                    else if (node.Value.node.Value.Source == null)
                    {
                        _FadeOutSounds.Remove(node);
                    }
                    else
                    {
                        // Sources that obey listener pause keep their fade frozen while
                        // AudioListener.pause is set.
                        if (AudioListener.pause && !node.Value.node.Value.Source.ignoreListenerPause)
                        {
                            node = nodeNext;
                            continue;
                        }

                        if (!node.Value.node.Value.Source.isPlaying)
                        {
                            node.Value.node.Value.Source.Stop();
                            _FadeOutSounds.Remove(node);
                        }
                        else if (node.Value.FadeOut())
                        {
                            // After the fade ends the source stays in _ActiveSources with
                            // returnToPool set. It is moved back under the pool folder here, so a
                            // source attached to a Transform is detached before
                            // UpdateActiveSources recycles it.
                            _FadeOutSounds.Remove(node);
                            node.Value.node.Value.Source.Stop();
                            node.Value.node.Value.Source.transform.parent = _AudioSourcePoolFolder;
                        }
                    }

                    node = nodeNext;
                }

                node = _FadeInSounds.First;

                while (node != null)
                {
                    nodeNext = node.Next;

                    if (node.Value.node.List == null)
                    {
                        _FadeInSounds.Remove(node);
                    }
                    else if (node.Value.node.Value.Source == null)
                    {
                        _FadeInSounds.Remove(node);
                    }
                    else
                    {
                        if (AudioListener.pause && !node.Value.node.Value.Source.ignoreListenerPause)
                        {
                            node = nodeNext;
                            continue;
                        }

                        // A fade-in entry ends early if its source has stopped, and it ends when
                        // FadeIn reports that the target volume has been reached.
                        if (!node.Value.node.Value.Source.isPlaying)
                        {
                            _FadeInSounds.Remove(node);
                        }
                        else if (node.Value.FadeIn())
                        {
                            _FadeInSounds.Remove(node);
                        }
                    }

                    node = nodeNext;
                }
            }
        }

        /// <summary>
        /// Unity callback. It only gates the fade and playlist work in Update, not the time
        /// accumulators.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            _isPaused = pauseStatus;
        }

        public Playlist GetPlaylist(string playlistName)
        {
            return _Playlists.GetPlaylist(playlistName);
        }

        /// <summary>
        /// Each playlist gets a child object with its own source that starts its first clip right
        /// away. Every playlist therefore needs at least one clip. Those sources ignore listener
        /// pause, so PauseGameSFX does not silence them.
        /// </summary>
        private void InitializePlaylists()
        {
            _Playlists = GetComponent<Playlists>();

            if (_Playlists != null)
            {
                _Playlists.Initialize(_Mixer);

                GameObject gameObject = new GameObject("Playlists");
                gameObject.transform.parent = base.gameObject.transform;

                for (int i = 0; i < _Playlists.List.Length; ++i)
                {
                    Playlist playlist = _Playlists.List[i];

                    GameObject playlistGameObject = new GameObject(playlist.playlistName);
                    AudioSource playlistAudioSource = playlistGameObject.AddComponent<AudioSource>();
                    playlistAudioSource.clip = playlist.AudioClips[0];
                    playlistAudioSource.outputAudioMixerGroup = playlist.MixerGroup;
                    playlistAudioSource.ignoreListenerPause = true;
                    playlistAudioSource.Play();

                    playlist.AudioSource = playlistAudioSource;

                    playlistGameObject.transform.parent = gameObject.transform;
                }
            }
        }

        /// <summary>
        /// Stops every active source and returns it to the pool, whatever its returnToPool flag.
        /// Callers holding a reference from PlaySoundEffectReference lose ownership. Fade entries
        /// for these sources are dropped on the next Update through their detached nodes.
        /// </summary>
        public void Reset()
        {
            LinkedListNode<AudioSourceWrapper> node = _ActiveSources.First;
            LinkedListNode<AudioSourceWrapper> nodeNext;

            while (node != null)
            {
                nodeNext = node.Next;

                if (node.Value == null || node.Value.Source == null)
                {
                    _ActiveSources.Remove(node);
                    node = nodeNext;

                    continue;
                }

                node.Value.Source.Stop();
                _ActiveSources.Remove(node);

                // Remove detaches the node but keeps its Value, so the source can still be read
                // after removal.
                Transform sourceTransform = node.Value.Source.transform;

                if (!sourceTransform.parent.Equals(_AudioSourcePoolFolder))
                {
                    sourceTransform.parent = _AudioSourcePoolFolder;
                }

                _AudioSourcePool.Add(node.Value.Source);

                node = nodeNext;
            }
        }

        public void DelayedTransitionToSnapshot(string snapshotName)
        {
            DelayedTransitionToSnapshot(snapshotName, _defaultSnapshotTransitionTime);
        }
        
        public void DelayedTransitionToSnapshot(string snapshotName, float transitionTime)
        {
            StartCoroutine(DelayedTransition(snapshotName, transitionTime));
        }
        
        private IEnumerator DelayedTransition(string snapshotName, float transitionTime)
        {
            // Waiting zero seconds still suspends the coroutine, so the transition runs when the
            // coroutine resumes rather than during the current call.
            yield return new WaitForSeconds(0);
            
            TransitionToSnapshot(snapshotName, transitionTime);
        }
        
        public void TransitionToSnapshot(string snapshotName)
        {
            TransitionToSnapshot(snapshotName, _defaultSnapshotTransitionTime);
        }
        
        /// <summary>
        /// When a snapshot named "A_B" or "B_A" exists between the current snapshot A and the
        /// target B, it is reached first and the target is reached later from Update. Otherwise the
        /// target is reached directly. Requesting the current snapshot does nothing. An unknown
        /// name logs an error and leaves all state unchanged.
        /// </summary>
        public void TransitionToSnapshot(string snapshotName, float transitionTime)
        {
            if (snapshotName == _currentSnapshot)
            {
                return;
            }

            AudioMixerSnapshot snapshot = _Mixer.FindSnapshot(snapshotName);

            if (snapshot != null)
            {
                // The deferred name is what IHedClosed later transitions to.
                if (_IHedOpened)
                {
                    _previousSnapshot = snapshotName;
                    
                    return;
                }

                AudioMixerSnapshot intermediateSnapshot = _Mixer.FindSnapshot(_currentSnapshot + "_" + snapshotName) ?? _Mixer.FindSnapshot(snapshotName + "_" + _currentSnapshot);

                if (intermediateSnapshot != null)
                {
                    // For short totals the intermediate step takes 40% of the time. For example, 1
                    // s gives a 0.4 s step to the intermediate snapshot, and the final 0.4 s step
                    // starts after 0.6 s. For longer totals, 0.4 s is subtracted and the rest is
                    // split evenly, which leaves a 0.4 s hold between the two steps.
                    if (transitionTime * 0.2f < 0.4f)
                    {
                        _intermediateSnapshotTransitionTime = transitionTime * 0.4f;
                        _intermediateSnapshotTimer = transitionTime;
                    }
                    else
                    {
                        _intermediateSnapshotTransitionTime = Mathf.Max((transitionTime - 0.4f) * 0.5f, 0.0f);
                        _intermediateSnapshotTimer = transitionTime;
                    }

                    intermediateSnapshot.TransitionTo(_intermediateSnapshotTransitionTime);

                    _isIntermediateSnapshot = true;
                }
                else
                {
                    snapshot.TransitionTo(transitionTime);

                    _isIntermediateSnapshot = false;
                }

                // Recording the old snapshot lets TransitionToPreviousSnapshot and IHedClosed step
                // back one level.
                _previousSnapshot = _currentSnapshot;
                _currentSnapshot = snapshotName;
            }
            else
            {
                Log.LogError("Snapshot named '" + snapshotName + "' doesn't exist!");
            }
        }
        
        public void TransitionToPreviousSnapshot()
        {
            TransitionToSnapshot(_previousSnapshot, _defaultSnapshotTransitionTime);
        }
        
        /// <summary>
        /// The transition runs before the flag is set; in the other order the request would only be
        /// deferred. Afterwards _previousSnapshot holds the snapshot that was active before, unless
        /// "InGameIHed" was already current.
        /// </summary>
        public void IHedOpened()
        {
            TransitionToSnapshot("InGameIHed");
            _IHedOpened = true;
        }
        
        /// <summary>
        /// The flag is cleared first so the return transition is actually performed rather than
        /// deferred again.
        /// </summary>
        public void IHedClosed()
        {
            _IHedOpened = false;
            TransitionToSnapshot(_previousSnapshot, _defaultSnapshotTransitionTime);
        }

        public void PlaySoundEffect(string soundEffectName)
        {
            PlaySoundEffect(soundEffectName, false);
        }

        /// <summary>
        /// Fire-and-forget variants pass returnToPool true, so the source goes back to the pool on
        /// its own once it stops playing. A spatialBlend of 0 plays the sound in 2D, unaffected by
        /// position.
        /// </summary>
        public void PlaySoundEffect(string soundEffectName, bool loopable)
        {
            AudioSource AudioSource = PlaySoundEffectInner(soundEffectName, loopable, true);

            if (AudioSource != null)
            {
                AudioSource.spatialBlend = 0.0f;
                AudioSource.Play();
            }
        }

        public void PlaySoundEffect(string soundEffectName, Vector3 position)
        {
            PlaySoundEffect(soundEffectName, position, false);
        }

        /// <summary>
        /// A spatialBlend of 1 makes the sound fully 3D at a fixed world position.
        /// </summary>
        public void PlaySoundEffect(string soundEffectName, Vector3 position, bool loopable)
        {
            AudioSource AudioSource = PlaySoundEffectInner(soundEffectName, loopable, true);

            if (AudioSource != null)
            {
                AudioSource.spatialBlend = 1.0f;
                AudioSource.transform.position = position;
                AudioSource.Play();
            }
        }

        public void PlaySoundEffect(string soundEffectName, Transform transform)
        {
            PlaySoundEffect(soundEffectName, transform, false);
        }

        /// <summary>
        /// The source becomes a child of the transform and follows it. It is parented back under
        /// the pool folder when a fade-out completes, when Reset runs, or when it is recycled.
        /// </summary>
        public void PlaySoundEffect(string soundEffectName, Transform transform, bool loopable)
        {
            AudioSource AudioSource = PlaySoundEffectInner(soundEffectName, loopable, true);

            if (AudioSource != null)
            {
                AudioSource.transform.parent = transform;
                AudioSource.transform.localPosition = Vector3.zero;
                AudioSource.spatialBlend = 1.0f;
                AudioSource.Play();
            }
        }

        public AudioSource PlaySoundEffectReference(string soundEffectName)
        {
            return PlaySoundEffectReference(soundEffectName, false);
        }

        /// <summary>
        /// Reference variants pass returnToPool false. The caller owns the returned source until
        /// StopSoundEffect or Reset, and a finished source stays out of the pool until then. They
        /// return null whenever playback was refused.
        /// </summary>
        public AudioSource PlaySoundEffectReference(string soundEffectName, bool loopable)
        {
            AudioSource AudioSource = PlaySoundEffectInner(soundEffectName, loopable, false);

            if (AudioSource != null)
            {
                AudioSource.spatialBlend = 0.0f;
                AudioSource.Play();

                return AudioSource;
            }

            return null;
        }

        public AudioSource PlaySoundEffectReference(string soundEffectName, Vector3 position)
        {
            return PlaySoundEffectReference(soundEffectName, position, false);
        }

        public AudioSource PlaySoundEffectReference(string soundEffectName, Vector3 position, bool loopable)
        {
            AudioSource AudioSource = PlaySoundEffectInner(soundEffectName, loopable, false);

            if (AudioSource != null)
            {
                AudioSource.spatialBlend = 1.0f;
                AudioSource.transform.position = position;
                AudioSource.Play();

                return AudioSource;
            }

            return null;
        }

        public AudioSource PlaySoundEffectReference(string soundEffectName, Transform transform)
        {
            return PlaySoundEffectReference(soundEffectName, transform, false);
        }

        public AudioSource PlaySoundEffectReference(string soundEffectName, Transform transform, bool loopable)
        {
            AudioSource AudioSource = PlaySoundEffectInner(soundEffectName, loopable, false);

            if (AudioSource != null)
            {
                AudioSource.transform.parent = transform;
                AudioSource.transform.localPosition = Vector3.zero;
                AudioSource.spatialBlend = 1.0f;
                AudioSource.Play();

                return AudioSource;
            }

            return null;
        }

        public void StopSoundEffect(AudioSource AudioSource)
        {
            StopSoundEffect(AudioSource, _fadeOutTime);
        }

        /// <summary>
        /// Finds the source with a linear search of _ActiveSources and queues a fade-out. Marking
        /// it returnToPool lets UpdateActiveSources recycle it after the fade stops it. A source
        /// not found here is left untouched and nothing is logged. Entries whose source was
        /// destroyed are pruned during the search.
        /// </summary>
        public void StopSoundEffect(AudioSource AudioSource, float fadeTime)
        {
            if (AudioSource == null)
            {
                Log.LogWarning("StopSoundEffect method called with null parameter!");

                return;
            }

            LinkedListNode<AudioSourceWrapper> node = _ActiveSources.First;
            LinkedListNode<AudioSourceWrapper> nodeNext;

            while (node != null)
            {
                nodeNext = node.Next;

                if (node.Value.Source == null)
                {
                    _ActiveSources.Remove(node);
                    node = nodeNext;

                    continue;
                }

                if (node.Value.Source.Equals(AudioSource))
                {
                    _FadeOutSounds.AddLast(new FadeSound(fadeTime, node));
                    node.Value.returnToPool = true;

                    return;
                }

                node = nodeNext;
            }
        }

        /// <summary>
        /// Creates the pool folder first, then exactly _audioEffectsPoolSize sources. A size of 0
        /// leaves the pool empty and every source is created on demand.
        /// </summary>
        private void InitializePools()
        {
            _AudioSourcePool = new List<AudioSource>();

            _ActiveSources = new LinkedList<AudioSourceWrapper>();

            GameObject gameObject = new GameObject("SoundSourcePool");
            gameObject.transform.parent = base.gameObject.transform;
            _AudioSourcePoolFolder = gameObject.transform;

            for (uint i = 1; i <= _audioEffectsPoolSize; ++i)
            {
                AudioSource AudioSource = CreateAudioSource();
                _AudioSourcePool.Add(AudioSource);
            }
        }

        /// <summary>
        /// Registers every non-null clip of every group under its clip name, with the group's
        /// shared GroupSettings. For a duplicate name the first registration is kept and a warning
        /// is logged. Then each overload's duplicate clips are added as extra keys for the original
        /// entry.
        /// </summary>
        private void InitializeSoundEffects()
        {
            SoundEffectsGroups SoundEffectsGroups = GetComponent<SoundEffectsGroups>();
            _SoundEffects = new Dictionary<string, SoundEffectsClip>();
            _GroupSettings = new List<GroupSettings>();

            if (SoundEffectsGroups != null)
            {
                SoundEffectsGroups.Initialize();

                for (int i = 0; i < SoundEffectsGroups.Groups.Length; ++i)
                {
                    SoundEffectsGroup SoundEffectsGroup = SoundEffectsGroups.Groups[i];

                    GroupSettings groupSettings = new GroupSettings(SoundEffectsGroup.groupName, SoundEffectsGroup.MixerGroup, SoundEffectsGroup.priority, SoundEffectsGroup.ignoreListenerPause, SoundEffectsGroup.maxSoundDistance, SoundEffectsGroup.GroupSoundLimit, SoundEffectsGroup.DelayTime);
                    _GroupSettings.Add(groupSettings);

                    for (int j = 0; j < SoundEffectsGroup.ClipArray.Length; ++j)
                    {
                        if (SoundEffectsGroup.ClipArray[j].Clip == null)
                        {
                            continue;
                        }

                        SoundEffectsGroup.ClipArray[j].GroupSettings = groupSettings;

                        try
                        {
                            _SoundEffects.Add(SoundEffectsGroup.ClipArray[j].Clip.name, SoundEffectsGroup.ClipArray[j]);
                        }
                        catch (System.ArgumentException)
                        {
                            Log.LogWarning("Sound effect '" + SoundEffectsGroup.ClipArray[j].Clip.name + "' already exists in the dictionary.");
                        }
                    }
                }
            }

            OverloadSoundEffects OverloadSoundEffects = GetComponent<OverloadSoundEffects>();
            if (OverloadSoundEffects != null)
            {
                OverloadSoundEffects.Initialize();
            }

            for (int i = 0; OverloadSoundEffects != null && i < OverloadSoundEffects.Overloads.Length; ++i)
            {
                OverloadSoundEffect OverloadSoundEffect = OverloadSoundEffects.Overloads[i];
                SoundEffectsClip SoundEffectsClip;

                if (_SoundEffects.TryGetValue(OverloadSoundEffect.OverloadedAudioClip.name, out SoundEffectsClip))
                {
                    // The original clip goes at index 0 and the duplicates follow. For example, an
                    // original "Hit" with duplicates "Hit2" and "Hit3" yields [Hit, Hit2, Hit3].
                    // Both "Hit2" and "Hit3" then map to the "Hit" entry, and all three share its
                    // group settings and volume.
                    AudioClip[] audioClipsCombined = new AudioClip[OverloadSoundEffect.DuplicateAudioClips.Length + 1];

                    System.Array.Copy(OverloadSoundEffect.DuplicateAudioClips, 0, audioClipsCombined, 1, OverloadSoundEffect.DuplicateAudioClips.Length);
                    audioClipsCombined[0] = OverloadSoundEffect.OverloadedAudioClip;

                    for (int j = 1; j < audioClipsCombined.Length; ++j)
                    {                        
                        if (_SoundEffects.ContainsKey(audioClipsCombined[j].name))
                        {
                            Log.LogWarning("Sound effect '" + audioClipsCombined[j].name + "' already exists in the dictionary.");
                        }
                        else
                        {
                            _SoundEffects.Add(audioClipsCombined[j].name, SoundEffectsClip);
                        }
                    }

                    SoundEffectsClip.OverloadedClips = audioClipsCombined;
                }
                else
                {
                    Log.LogWarning("Sound effect named '" + OverloadSoundEffect.OverloadedAudioClip.name + "' does not exist so it can't be overloaded.");
                }
            }

            // These lists are created here, after effects are registered, so Update must not run
            // before AwakeSingleton.
            _FadeInSounds = new LinkedList<FadeSound>();
            _FadeOutSounds = new LinkedList<FadeSound>();
        }

        /// <summary>
        /// Takes from the end of the pool. If the pool is empty, it runs one recycling pass and
        /// tries again. After that it creates a new source only while fewer than _maxSoundCount
        /// sources are active, and otherwise returns null, so the sound is dropped.
        /// </summary>
        private AudioSource GetFreeAudioSource(string soundEffectName)
        {
            AudioSource AudioSource = null;

            int poolCount = _AudioSourcePool.Count;

            if (poolCount != 0)
            {
                AudioSource = _AudioSourcePool[poolCount - 1];
                _AudioSourcePool.RemoveAt(poolCount - 1);
            }
            else
            {
                UpdateActiveSources();

                poolCount = _AudioSourcePool.Count;

                if (poolCount != 0)
                {
                    AudioSource = _AudioSourcePool[poolCount - 1];
                    _AudioSourcePool.RemoveAt(poolCount - 1);
                }
            }

            if (AudioSource == null)
            {
                if (_ActiveSources.Count < _maxSoundCount)
                {
                    AudioSource = CreateAudioSource();
                }
            }

            return AudioSource;
        }

        /// <summary>
        /// Rebuilds each group's clipsPlayingCount from scratch by counting sources that are still
        /// playing. In the same pass it returns finished fire-and-forget sources to the pool, while
        /// finished reference sources stay listed for their owner.
        /// </summary>
        private void UpdateActiveSources()
        {
            if (_activeSourcesUpdated)
            {
                return;
            }

            for (int i = 0; i < _GroupSettings.Count; ++i)
            {
                _GroupSettings[i].clipsPlayingCount = 0;
            }

            LinkedListNode<AudioSourceWrapper> node = _ActiveSources.First;
            LinkedListNode<AudioSourceWrapper> nodeNext;

            SoundEffectsClip soundEffectClip;

            while (node != null)
            {
                nodeNext = node.Next;

                if (node.Value.Source == null)
                {
                    _ActiveSources.Remove(node);
                    node = nodeNext;

                    continue;
                }

                // A source counts as finished when it is not playing. While the listener is
                // paused, only sources that ignore the pause can be judged finished; the rest are
                // kept and counted as if still playing.
                if ((AudioListener.pause && node.Value.Source.ignoreListenerPause && !node.Value.Source.isPlaying) || (!AudioListener.pause && !node.Value.Source.isPlaying))
                {
                    if (node.Value.returnToPool)
                    {
                        _ActiveSources.Remove(node);

                        Transform sourceTransform = node.Value.Source.transform;

                        if (!sourceTransform.parent.Equals(_AudioSourcePoolFolder))
                        {
                            sourceTransform.parent = _AudioSourcePoolFolder;
                        }

                        _AudioSourcePool.Add(node.Value.Source);
                    }

                    node = nodeNext;
                }
                else
                {
                    // Counting goes through the clip name, so a source playing an overload
                    // duplicate is counted for the original's group.
                    if (_SoundEffects.TryGetValue(node.Value.Source.clip.name, out soundEffectClip))
                    {
                        ++soundEffectClip.GroupSettings.clipsPlayingCount;
                    }

                    node = nodeNext;
                }
            }

            _activeSourcesUpdated = true;
        }

        /// <summary>
        /// Doppler is turned off and a custom rolloff is set for every pooled source. The caller
        /// decides whether the new source goes into the pool or is used at once.
        /// </summary>
        private AudioSource CreateAudioSource()
        {
            GameObject gameObject = new GameObject("SoundSource");
            AudioSource AudioSource = gameObject.AddComponent<AudioSource>();
            AudioSource.dopplerLevel = 0.0f;
            AudioSource.rolloffMode = AudioRolloffMode.Custom;
            gameObject.transform.parent = _AudioSourcePoolFolder;

            return AudioSource;
        }

        /// <summary>
        /// Returns a configured but not yet playing source, or null when the name is empty or
        /// unknown, the group's delay has not passed, the group limit is still reached after a
        /// recount, or no source is free. For example, with a delay of 0.5 and a last play at 10.0
        /// on the group's clock, every request before 10.5 is refused.
        /// </summary>
        private AudioSource PlaySoundEffectInner(string soundEffectName, bool loopable, bool returnToPool)
        {
            if (string.IsNullOrEmpty(soundEffectName))
            {
                Log.LogWarning("PlaySoundEffect called with null or empty sound effect name");

                return null;
            }

            SoundEffectsClip SoundEffectsClip;

            if (this._SoundEffects.TryGetValue(soundEffectName, out SoundEffectsClip))
            {
                if (SoundEffectsClip.GroupSettings.ignoreListenerPause)
                {
                    if (_unscaledTime < SoundEffectsClip.GroupSettings.delayTime + SoundEffectsClip.GroupSettings.lastPlayTime)
                    {
                        return null;
                    }
                }
                else
                {
                    if (scaledTime < SoundEffectsClip.GroupSettings.delayTime + SoundEffectsClip.GroupSettings.lastPlayTime)
                    {
                        return null;
                    }
                }

                // limitReached may be stale from earlier this frame, so one recount is done before
                // the request is refused.
                if (SoundEffectsClip.GroupSettings.limitReached)
                {
                    UpdateActiveSources();

                    if (SoundEffectsClip.GroupSettings.limitReached)
                    {
                        return null;
                    }
                }

                AudioSource AudioSource = GetFreeAudioSource(soundEffectName);

                if (AudioSource == null)
                {
                    return null;
                }

                AudioSource.clip = SoundEffectsClip.GetPlayClip;
                AudioSource.priority = (int)SoundEffectsClip.GroupSettings.priority;
                AudioSource.outputAudioMixerGroup = SoundEffectsClip.GroupSettings.MixerGroup;
                AudioSource.loop = loopable;
                AudioSource.ignoreListenerPause = SoundEffectsClip.GroupSettings.ignoreListenerPause;
                AudioSource.maxDistance = SoundEffectsClip.GroupSettings.maxSoundDistance;

                LinkedListNode<AudioSourceWrapper> node = _ActiveSources.AddLast(new AudioSourceWrapper(AudioSource, returnToPool));
                
                // Loopable sounds start silent and rise to the clip volume over _fadeInTime.
                // One-shots start at the clip volume.
                if (loopable)
                {
                    AudioSource.volume = 0.0f;
                    _FadeInSounds.AddLast(new FadeSound(_fadeInTime, node, SoundEffectsClip.Volume));
                }
                else
                {
                    AudioSource.volume = SoundEffectsClip.Volume;
                }

                // The count is raised immediately because the recount runs at most once per frame,
                // and later requests in the same frame must see this sound.
                SoundEffectsClip.GroupSettings.clipsPlayingCount += 1;
                SoundEffectsClip.GroupSettings.lastPlayTime = SoundEffectsClip.GroupSettings.ignoreListenerPause ? _unscaledTime : scaledTime;

                return AudioSource;
            }

            Log.LogWarning("Sound effect named '" + soundEffectName + "' does not exist.");

            return null;
        }

        /// <summary>
        /// Stores the parameter's current decibel value and sets it to MIN_VOLUME. A second mute
        /// only warns, so the first stored value is kept. An unknown parameter is left alone.
        /// </summary>
        public void MuteMixerGroup(string exposedParameterName)
        {
            float currentVolume;

            if (_Mixer.GetFloat(exposedParameterName, out currentVolume))
            {
                if (_MutedVolumes.ContainsKey(exposedParameterName))
                {
                    Log.LogWarning("Exposed parameter '" + exposedParameterName + "' is already muted.");
                    return;
                }
                
                _MutedVolumes.Add(exposedParameterName, currentVolume);
                _Mixer.SetFloat(exposedParameterName, MIN_VOLUME);
            }
            else
            {
                Log.LogWarning("Exposed parameter '" + exposedParameterName + "' doesn't exist.");
            }
        }

        /// <summary>
        /// Restores the stored level and forgets it. An unmute without a prior mute only logs a
        /// warning.
        /// </summary>
        public void UnmuteMixerGroup(string exposedParameterName)
        {
            if (_MutedVolumes.ContainsKey(exposedParameterName))
            {
                _Mixer.SetFloat(exposedParameterName, _MutedVolumes[exposedParameterName]);
                _MutedVolumes.Remove(exposedParameterName);
            }
            else
            {
                Log.LogWarning("Exposed parameter '" + exposedParameterName + "' isn't currently muted.");
                return;
            }
        }

        /// <summary>
        /// Takes a linear percentage from 0 to 100. For example, 50 becomes about -6.02 dB, 100
        /// becomes 0 dB, and 0 becomes -80 dB. While the parameter is muted, only the stored value
        /// changes, so unmuting applies the new level.
        /// </summary>
        public void SetMixerGroupVolume(string exposedParameterName, float volume)
        {
            volume = LinearToDecibel(volume);

            float currentVolume;

            if (_Mixer.GetFloat(exposedParameterName, out currentVolume))
            {
                if (_MutedVolumes.ContainsKey(exposedParameterName))
                {
                    _MutedVolumes[exposedParameterName] = volume;
                }
                else
                {
                    _Mixer.SetFloat(exposedParameterName, volume);
                }
            }
            else
            {
                Log.LogWarning("Exposed parameter '" + exposedParameterName + "' doesn't exist.");
            }
        }

        /// <summary>
        /// Pauses only sources that obey listener pause. Playlist sources and groups set to ignore
        /// the pause keep playing.
        /// </summary>
        public void PauseGameSFX(bool pause)
        {
            AudioListener.pause = pause;
        }

        /// <summary>
        /// Values outside 0 to 100 are clamped first. Zero is handled separately because Log10(0)
        /// is not finite. For example, 10 gives 20 * log10(0.1) = -20 dB.
        /// </summary>
        float LinearToDecibel(float linear)
        {
            linear = Mathf.Clamp(linear, 0f, 100f);

            float dB;

            if (linear != 0f)
            {
                dB = 20.0f * Mathf.Log10(linear / 100.0f);
            }
            else
            {
                dB = MIN_VOLUME;
            }

            return dB;
        }

        /// <summary>
        /// The inverse of LinearToDecibel, as a 0 to 100 percentage. Any factor below 0.01 (quieter
        /// than -40 dB) returns 0. For example, -40 dB gives exactly 1, while -60 dB gives 0.
        /// </summary>
        float DecibelToLinear(float dB)
        {
            float linear = Mathf.Pow(10.0f, dB / 20.0f);

            if (linear < 0.01f)
            {
                return 0.0f;
            }

            return linear * 100.0f;
        }

        /// <summary>
        /// Pairs an active source with its recycling flag. The flag is false for sources handed to
        /// callers until StopSoundEffect sets it.
        /// </summary>
        private class AudioSourceWrapper
        {
            public AudioSource Source;
            public bool returnToPool;

            public AudioSourceWrapper(AudioSource Source, bool returnToPool)
            {
                this.Source = Source;
                this.returnToPool = returnToPool;
            }
        }

        /// <summary>
        /// Holds the _ActiveSources node rather than the source itself, so Update can tell from the
        /// node's List whether the source was removed meanwhile. The target volume defaults to 1,
        /// which fade-outs ignore.
        /// </summary>
        private class FadeSound
        {
            public float fadeTime;
            public float volume;
            public LinkedListNode<AudioSourceWrapper> node;

            public FadeSound(float fadeTime, LinkedListNode<AudioSourceWrapper> node, float volume = 1.0f)
            {
                this.fadeTime = fadeTime;
                this.node = node;
                this.volume = volume;
            }

            /// <summary>
            /// Each frame removes the fraction deltaTime / fadeTime of the current volume, which
            /// gives a straight-line decline. For example, volume 1 over 1 s with 0.1 s frames
            /// gives 0.9, then 0.8. It returns true on the frame the remaining time fits in one
            /// step, without writing 0; the caller then stops the source.
            /// </summary>
            public bool FadeOut()
            {
                float deltaTime = node.Value.Source.ignoreListenerPause ? Time.unscaledDeltaTime : Time.deltaTime;

                if (deltaTime >= fadeTime)
                {
                    return true;
                }

                node.Value.Source.volume -= node.Value.Source.volume * (deltaTime / fadeTime);
                fadeTime -= deltaTime;

                return false;
            }

            /// <summary>
            /// Each frame closes the fraction deltaTime / fadeTime of the remaining gap, which is
            /// also linear. For example, from 0 to 0.8 over 1 s with 0.1 s frames gives 0.08, then
            /// 0.16. The last step snaps to the exact target. Sources that ignore listener pause
            /// fade on unscaled time.
            /// </summary>
            public bool FadeIn()
            {
                float deltaTime = node.Value.Source.ignoreListenerPause ? Time.unscaledDeltaTime : Time.deltaTime;

                if (deltaTime >= fadeTime)
                {
                    node.Value.Source.volume = volume;
                    return true;
                }

                node.Value.Source.volume += (volume - node.Value.Source.volume) * (deltaTime / fadeTime);
                fadeTime -= deltaTime;

                return false;
            }
        }
    }
}
