/*
 * Tracks which maintenance state each structure is in and turns that state into periodic damage.
 * Each registered structure gets a timed protection layer. A structure on the ground without air
 * influence also gets a shorter fog timer. Expired entries move into an unprotected set or an
 * unprotected-fog set, and Update moves one random member of each set to corroding whenever that
 * pool's countdown fills. Structure events (landing, influence changes, full repair, death) move
 * structures between collections, and a flag dictionary mirrors membership. Protection-layer
 * expiry only runs after StartMaintenanceEvent, while fog and corrosion always run; OnLoadFinished
 * must follow LoadGame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// This component is responsible for updating structure's maintenance protection layers timer.
/// </summary>
public class MaintenanceManager : MonoBehaviour, ISaveLoad
{
    /// <summary>
    /// Pairs a structure with the play time at which its timer expires. It is a struct, so list
    /// entries are copies and must be written back after editing, as StartMaintenanceEvent does.
    /// </summary>
    private struct ProtectionTime
    {
        public StructureController Structure;
        public float inGameProtectionTime;

        public ProtectionTime(StructureController Structure, float inGameProtectionTime)
        {
            this.Structure = Structure;
            this.inGameProtectionTime = inGameProtectionTime;
        }
    }

    /// <summary>
    /// Bit flags recording which collections a structure is in. A structure can be in several at
    /// once, e.g. ProtectionLayer | ProtectedFog after being placed in fog. All (31) covers the
    /// five bits, so RemoveFromCollections can clear everything.
    /// </summary>
    [System.Flags]
    private enum ECollection
    {
        None                = 0,
        ProtectionLayer     = 1 << 0,
        Unprotected         = 1 << 1,
        ProtectedFog        = 1 << 2,
        UnprotectedFog      = 1 << 3,
        Corroding           = 1 << 4,
        All                 = (1 << 5) - 1
    }


    [SerializeField, Header("Sounds")] private AudioClip _BuildingCorrodedSound;

    //30 min of corrosion with 1 damaged structure.
    [SerializeField, Tooltip("How long (in seconds) does it take for the fog to damage a structure if only 1 structure is unprotected.")]
    private int _protectionTimeOneStructure = 1800;
    /// <summary>
    /// Exponent on the unprotected count. The corrosion interval is _protectionTimeOneStructure *
    /// count^exponent * variance, so with 1.0 and variance 1.0 two unprotected structures give 1800
    /// * 2 = 3600 seconds before the next one starts corroding.
    /// </summary>
    [SerializeField, HideInInspector]
    private float _protectionExponent = 1.0f;
    //1 min of corrosion with 1 structure in the fog.
    [SerializeField, Space(5), Tooltip("How long does it take (in seconds) for the fog to damage a structure if only 1 structure is in the fog.")]
    private int _fogProtectionTimeOneStructure = 60;
    /// <summary>
    /// Same role as _protectionExponent for the fog pool: 3 structures in fog with variance 1.0
    /// give 60 * 3 = 180 seconds.
    /// </summary>
    [SerializeField, HideInInspector]
    private float _fogExponent = 1.0f;

    //Here we are randomizing corrosion time span so that players cannot
    //meassure it using counter.
    [Space(5), Tooltip("Protection time variance in percentage."), Range(0.0f, 0.99f)]
    [SerializeField]
    private float _variance = 0.1f;

    /// <summary>
    /// Read only in Init, which converts it into _damagePerInterval; a loaded save replaces that
    /// product.
    /// </summary>
    [Space(10), Tooltip("This is actual damage per second (not damage per interval)!")]
    [SerializeField]
    private float _dps = 0.5f;
    [Tooltip("How often do corroded structures get damaged (in seconds).")]
    [SerializeField]
    private float _damageInterval = 1.0f;
    [Tooltip("Protection layer time (in seconds) of a printed building")]
    [SerializeField]
    private int _printedProtectionTime  = 1800;
    [Tooltip("Protection layer time (in seconds) of a fully repaired buildng.")]
    [SerializeField]
    private int _repairedProtectionTime = 1200;
    [SerializeField, Tooltip("Protection layer time (in seconds) when the event starts.")]
    private int _eventStartedProtectionTime = 600;
    /// <summary>
    /// Every fog entry uses this same duration, so entries are appended in play-time order and the
    /// expiry loop in Update can stop at the first unexpired one.
    /// </summary>
    [Tooltip("Protection time (in seconds) when a building lands in the fog or loses air influence.")]
    [SerializeField]
    private int _fogProtectionTime      = 60;

    //This list contains StructureController that are corroding.
    private List<StructureController> _CorrodingList = new List<StructureController>();

    //This list contains all StructureController of printed buildings sorted by the end time of their
    //protection layer. When the time is due the StructureController gets transfered over into the _UnprotectedSet.
    private List<ProtectionTime> _ProtectionLayerList = new List<ProtectionTime>();

    //This set contains all StructureController that are unprotected ASAP.
    private HashSet<StructureController> _UnprotectedSet = new HashSet<StructureController>();

    //This list contains structures sorted by the end time of their protection layer when laying in fog area.
    //When the end time is due, the structure get transfered onto the _UnprotectedFogSet.
    private List<ProtectionTime> _ProtectionFogList = new List<ProtectionTime>();

    //This set contains all StructureController that were in the fog for more than _fogProtectionTime.
    private HashSet<StructureController> _UnprotectedFogSet = new HashSet<StructureController>();

    //This dictionary contains all StructureControllers that are in collections and marked in which ones.
    private Dictionary<StructureController, ECollection> _StructureCollectionDictionary = new Dictionary<StructureController, ECollection>();


    private GameLogic _GameLogic;

    /// <summary>
    /// Elapsed seconds toward the next unprotected structure starting to corrode; rescaled when the
    /// pool size changes.
    /// </summary>
    private double _unprotectedTimer;
    /// <summary>
    /// Target for _unprotectedTimer, derived from _unprotectedCount and _unprotectedVariance.
    /// </summary>
    private double _corrodeUnprotectedTime;
    /// <summary>
    /// Random factor in [1 - _variance, 1 + _variance], e.g. 0.9 to 1.1 at the default 0.1. It is
    /// re-rolled after each corrosion and when the pool empties.
    /// </summary>
    private float  _unprotectedVariance;
    /// <summary>
    /// Pool size the current target was computed for; a mismatch with _UnprotectedSet.Count
    /// triggers a recompute in Update.
    /// </summary>
    private int    _unprotectedCount;

    /// <summary>
    /// Fog-pool counterparts of the unprotected timer fields, handled the same way.
    /// </summary>
    private double _fogTimer;
    private double _corrodeFogTime;
    private float  _fogVariance;
    private int    _fogCount;

    /// <summary>
    /// Accumulates frame time; each full _damageInterval deals one damage tick to every corroding
    /// structure.
    /// </summary>
    private double _corrosionTimer;
    private float _damagePerInterval;

    /// <summary>
    /// Returns the live list, not a copy, so callers see later changes.
    /// </summary>
    public List<StructureController> CorrodingList
    {
        get
        {
            return _CorrodingList;
        }
    }

    /// <summary>
    /// Set by StartMaintenanceEvent and restored from saves; gates protection-layer expiry in
    /// Update.
    /// </summary>
    public bool EventStarted { get; private set; }

    public event System.Action<StructureController> OnCorrosion;
    /// <summary>
    /// Passes the live corroding list; raised when a structure starts corroding or is removed from
    /// the list.
    /// </summary>
    public event System.Action<List<StructureController>> OnCorrodingListChanged;
    public event System.Action OnMaintenanceEventStarted;

    /// <summary>
    /// Must run before Update or AddStructure, which read _GameLogic. Precomputes the per-tick
    /// damage, e.g. 0.5 dps * 1.0 s = 0.5 per tick, and rolls the first variance factor for each
    /// pool.
    /// </summary>
    public void Init(GameLogic Logic)
    {
        _GameLogic = Logic;

        _damagePerInterval = _dps * _damageInterval;

        // 1 minus a value in [-_variance, _variance]; the Range attribute keeps inspector values
        // at or below 0.99, so the factor stays positive.
        _unprotectedVariance = 1.0f - Random.Range(-_variance, _variance);
        _fogVariance = 1.0f - Random.Range(-_variance, _variance);
    }

    /// <summary>
    /// Each frame has three phases: protection-layer expiry and unprotected corrosion (only during
    /// the event), then fog expiry and fog corrosion, then damage ticks. Nothing runs while a save
    /// or load is in progress.
    /// </summary>
    void Update()
    {
        // We're loading right now, don't corrode structures.
        if (GameLogic.isLoadingSaving)
            return;

        // We only care about protection layers when maintenance event is on
        if (EventStarted)
        {
            // Walks entries from the front and stops at the first one not yet due, relying on the
            // list being ordered by end time.
            for (int i = 0; i < _ProtectionLayerList.Count; i++)
            {
                if (_ProtectionLayerList[i].inGameProtectionTime <= _GameLogic.playTime)
                {
                    // An expired layer only makes the structure unprotected when it is outside fog
                    // and not covered by Maintenance influence. A fogged structure is left to the
                    // fog timers. The ProtectionLayer flag is cleared either way.
                    if (!IsInFog(_ProtectionLayerList[i].Structure) &&
                        !_ProtectionLayerList[i].Structure.IsInfluencedBy(StructureInfluenceType.Maintenance))
                    {
                        _StructureCollectionDictionary[_ProtectionLayerList[i].Structure] |= ECollection.Unprotected;
                        _UnprotectedSet.Add(_ProtectionLayerList[i].Structure);
                    }

                    _StructureCollectionDictionary[_ProtectionLayerList[i].Structure] &= ~ECollection.ProtectionLayer;
                    _ProtectionLayerList.RemoveAt(i);
                }
                else
                    break;
            }

            if (_UnprotectedSet.Count > 0)
            {
                // When the pool grows or shrinks, the target changes, and the elapsed time is
                // scaled by the same ratio so progress keeps its fraction. For example, 900 s of
                // 1800 s with one structure becomes 1800 s of 3600 s with two.
                if (_unprotectedCount != _UnprotectedSet.Count)
                {
                    _unprotectedCount = _UnprotectedSet.Count;
                    float newCorrodeUnprotectedTime = _protectionTimeOneStructure * Mathf.Pow(_unprotectedCount, _protectionExponent) * _unprotectedVariance;
                    // Skipped while the timer is zero. This covers the first fill, when
                    // _corrodeUnprotectedTime is still 0 and would be a zero divisor.
                    if (_unprotectedTimer > 0.0f)
                        _unprotectedTimer *= newCorrodeUnprotectedTime / _corrodeUnprotectedTime;

                    _corrodeUnprotectedTime = newCorrodeUnprotectedTime;
                }

                _unprotectedTimer += Time.deltaTime;

                if (_unprotectedTimer >= _corrodeUnprotectedTime)
                {
                    // Resets the countdown and rolls a new variance, using the count from before
                    // the picked structure leaves. On the next frame the smaller set triggers a
                    // recompute, and because the timer is 0 it is not rescaled.
                    _unprotectedTimer = 0.0;
                    _unprotectedVariance = 1.0f - Random.Range(-_variance, _variance);
                    _corrodeUnprotectedTime = _protectionTimeOneStructure * Mathf.Pow(_unprotectedCount, _protectionExponent) * _unprotectedVariance;

                    // Integer Random.Range excludes the upper bound, so rand is 0..Count-1. The
                    // foreach counts down to that position in enumeration order, and the break
                    // leaves the loop right after Remove.
                    int rand = Random.Range(0, _UnprotectedSet.Count);

                    foreach (StructureController Structure in _UnprotectedSet)
                    {
                        if (rand-- == 0)
                        {
                            _UnprotectedSet.Remove(Structure);
                            _CorrodingList.Add(Structure);
                            _StructureCollectionDictionary[Structure] |= ECollection.Corroding;
                            _StructureCollectionDictionary[Structure] &= ~ECollection.Unprotected;
                            StartCorrosion(Structure);
                            break;
                        }
                    }
                }
            }
            else if (_unprotectedCount != 0)
            {
                // The pool emptied, so progress and the cached count are cleared; the next
                // unprotected structure starts a fresh countdown with a new variance.
                _unprotectedTimer = 0.0;
                _unprotectedCount = 0;
                _unprotectedVariance = 1.0f - Random.Range(-_variance, _variance);
            }
        }

        // Fog expiry runs whether or not the event has started, and stops at the first entry not
        // yet due.
        for (int i = 0; i < _ProtectionFogList.Count; i++)
        {
            if (_ProtectionFogList[i].inGameProtectionTime <= _GameLogic.playTime)
            {
                _StructureCollectionDictionary[_ProtectionFogList[i].Structure] |= ECollection.UnprotectedFog;
                _StructureCollectionDictionary[_ProtectionFogList[i].Structure] &= ~ECollection.ProtectedFog;
                _UnprotectedFogSet.Add(_ProtectionFogList[i].Structure);
                _ProtectionFogList.RemoveAt(i);
            }
            else
                break;
        }

        // Mirrors the unprotected pool: recompute and rescale on a size change, count up, then
        // move one random member to corroding.
        if (_UnprotectedFogSet.Count > 0)
        {
            if (_fogCount != _UnprotectedFogSet.Count)
            {
                _fogCount = _UnprotectedFogSet.Count;
                float newCorrodeFogTime = _fogProtectionTimeOneStructure * Mathf.Pow(_fogCount, _fogExponent) * _fogVariance;

                if (_fogTimer > 0.0f)
                    _fogTimer *= newCorrodeFogTime / _corrodeFogTime;

                _corrodeFogTime = newCorrodeFogTime;
            }

            _fogTimer += Time.deltaTime;

            if (_fogTimer >= _corrodeFogTime)
            {
                _fogTimer = 0.0;
                _fogVariance = 1.0f - Random.Range(-_variance, _variance);
                _corrodeFogTime = _fogProtectionTimeOneStructure * Mathf.Pow(_fogCount, _fogExponent) * _fogVariance;

                int rand = Random.Range(0, _UnprotectedFogSet.Count);

                foreach (StructureController Structure in _UnprotectedFogSet)
                {
                    if (rand-- == 0)
                    {
                        _UnprotectedFogSet.Remove(Structure);
                        _CorrodingList.Add(Structure);
                        _StructureCollectionDictionary[Structure] |= ECollection.Corroding;
                        _StructureCollectionDictionary[Structure] &= ~ECollection.UnprotectedFog;
                        StartCorrosion(Structure);
                        break;
                    }
                }
            }
        }
        else if (_fogCount != 0)
        {
            _fogTimer = 0.0;
            _fogCount = 0;
            _fogVariance = 1.0f - Random.Range(-_variance, _variance);
        }

        if (_CorrodingList.Count > 0)
        {
            _corrosionTimer += Time.deltaTime;

            if (_corrosionTimer >= _damageInterval)
            {
                // Subtracting rather than zeroing keeps the overshoot, so 1.3 s accumulated with a
                // 1.0 s interval leaves 0.3 s toward the next tick. At most one tick is dealt per
                // frame.
                _corrosionTimer -= _damageInterval;

                // Iterates backwards so that if Damage leads to the died handler removing the
                // current entry from _CorrodingList, the lower indices still to visit are
                // unchanged.
                for (int i = _CorrodingList.Count - 1; i >= 0; i--)
                {
                    _CorrodingList[i].Damage(_damagePerInterval, this);
                }
            }
        }
    }

    /// <summary>
    /// Runs once; later calls return immediately. Gives every protection layer at least
    /// _eventStartedProtectionTime of grace: at playTime 1000 with 600, layers ending at 1200 or
    /// 1500 move to 1600. The loop stops at the first layer ending later, relying on end-time
    /// order. Layers could not expire before this, because Update skips them until EventStarted.
    /// </summary>
    public void StartMaintenanceEvent()
    {
        if (EventStarted) return;

        EventStarted = true;

        float eventStartedProtectionTime = (float)(_GameLogic.playTime + _eventStartedProtectionTime);
        for (int i = 0; i < _ProtectionLayerList.Count; i++)
        {
            if (_ProtectionLayerList[i].inGameProtectionTime <= eventStartedProtectionTime)
            {
                ProtectionTime protectionTime = _ProtectionLayerList[i];
                protectionTime.inGameProtectionTime = eventStartedProtectionTime;
                _ProtectionLayerList[i] = protectionTime;
            }
            else
                break;
        }

        GameLogic.instance.ResearchManager.ShowHiddenResearch(new EResearch[] { EResearch.Maintainer });
        OnMaintenanceEventStarted?.Invoke();
    }

    /// <summary>
    /// A structure already in the dictionary is ignored, so repeated calls do not subscribe
    /// handlers twice. Every added structure gets a layer ending _printedProtectionTime seconds
    /// from now. One on the ground in fog also starts the shorter fog timer at once.
    /// </summary>
    public void AddStructure(StructureController Structure)
    {
        if (_StructureCollectionDictionary.ContainsKey(Structure))
            return;

        // Appended at the end rather than inserted; Update and StartMaintenanceEvent scan from the
        // front and assume end-time order.
        _ProtectionLayerList.Add(new ProtectionTime(Structure, (float)(_printedProtectionTime + _GameLogic.playTime)));

        if (Structure.IsOnGround() && IsInFog(Structure))
        {
            _ProtectionFogList.Add(new ProtectionTime(Structure, (float)(_fogProtectionTime + _GameLogic.playTime)));
            _StructureCollectionDictionary.Add(Structure, ECollection.ProtectionLayer | ECollection.ProtectedFog);
        }
        else
        {
            _StructureCollectionDictionary.Add(Structure, ECollection.ProtectionLayer);
        }

        RegisterOnStructureEvents(Structure);
    }

    /// <summary>
    /// A Purifier counts as fogged only when it has neither Air nor Energy influence; any other
    /// structure is fogged whenever Air influence is missing.
    /// </summary>
    private bool IsInFog(StructureController Structure)
    {
        if (Structure.structureSettings.StructureType == EStructure.Purifier)
            return !Structure.IsInfluencedBy(StructureInfluenceType.Air) && !Structure.IsInfluencedBy(StructureInfluenceType.Energy);
        else
            return !Structure.IsInfluencedBy(StructureInfluenceType.Air);
    }

    /// <summary>
    /// Subscriptions are removed again only in DeregisterOnStructureEvents, called from
    /// BuildingDestroyed_Handler; OnLoadFinished subscribes again after loading.
    /// </summary>
    private void RegisterOnStructureEvents(StructureController Structure)
    {
        Structure.isOnGroundChanged += IsOnGroundChanged_Handler;
        Structure.influencesInChanged += InfluencesInChanged_Handler;
        Structure.isDamagedChanged += BuildingFullHealthChanged_Handler;
        Structure.died += BuildingDestroyed_Handler;
    }

    private void DeregisterOnStructureEvents(StructureController Structure)
    {
        Structure.isOnGroundChanged -= IsOnGroundChanged_Handler;
        Structure.influencesInChanged -= InfluencesInChanged_Handler;
        Structure.isDamagedChanged -= BuildingFullHealthChanged_Handler;
        Structure.died -= BuildingDestroyed_Handler;
    }

    /// <summary>
    /// The mask is first intersected with the structure's flags, so only collections it is actually
    /// in are searched, and those bits are cleared at the end. The structure must be a key in the
    /// dictionary, or the indexer throws. Lists are searched linearly, and only the first match is
    /// removed.
    /// </summary>
    private void RemoveFromCollections(StructureController Structure, ECollection removeMask)
    {
        removeMask &= _StructureCollectionDictionary[Structure];

        if ((removeMask & ECollection.Corroding) != 0)
        {
            for (int i = 0; i < _CorrodingList.Count; i++)
            {
                if (_CorrodingList[i] == Structure)
                {
                    _CorrodingList.RemoveAt(i);
                    // Raised only when a corroding entry is actually removed.
                    OnCorrodingListChanged?.Invoke(_CorrodingList);
                    break;
                }
            }
        }

        if ((removeMask & ECollection.UnprotectedFog) != 0)
            _UnprotectedFogSet.Remove(Structure);

        if ((removeMask & ECollection.ProtectedFog) != 0)
        {
            for (int i = 0; i < _ProtectionFogList.Count; i++)
            {
                if (_ProtectionFogList[i].Structure == Structure)
                {
                    _ProtectionFogList.RemoveAt(i);
                    break;
                }
            }
        }

        if ((removeMask & ECollection.ProtectionLayer) != 0)
        {
            for (int i = 0; i < _ProtectionLayerList.Count; i++)
            {
                if (_ProtectionLayerList[i].Structure == Structure)
                {
                    _ProtectionLayerList.RemoveAt(i);
                    break;
                }
            }
        }

        if ((removeMask & ECollection.Unprotected) != 0)
            _UnprotectedSet.Remove(Structure);

        _StructureCollectionDictionary[Structure] = (ECollection)((int)_StructureCollectionDictionary[Structure] & ~(int)removeMask);
    }

    private void ShowAlertOnStructure(StructureController Structure)
    {
        Structure.ShowAlert(Structure.structureSettings.commonStructureSettings.fogDamageAlert, false);
    }

    private void HideAlertOnStructure(StructureController Structure)
    {
        Structure.HideAlert(Structure.structureSettings.commonStructureSettings.fogDamageAlert, false);
    }

    /// <summary>
    /// Called right after the structure joins _CorrodingList, so OnCorrodingListChanged listeners
    /// see it. It deals the first damage tick immediately instead of waiting for the next interval.
    /// </summary>
    private void StartCorrosion(StructureController Structure)
    {
        Structure.Damage(_damagePerInterval, this);
        MessageManager.instance.AddMessage(I2.Loc.ScriptLocalization.Get("Alerts/BuildingDamagedHeader"),
            I2.Loc.ScriptLocalization.Get("Alerts/BuildingDamagedBody"), Structure.gameObject, Structure.settings.icon);
        ShowAlertOnStructure(Structure);

        OnCorrosion?.Invoke(Structure);
        OnCorrodingListChanged?.Invoke(_CorrodingList);
        Structure.ShowCorrosionWarning();
        // Passes null as the sound name when no clip is assigned.
        AL.SoundManager.SoundManager.instance.PlaySoundEffect(_BuildingCorrodedSound != null ? _BuildingCorrodedSound.name : null);
    }

    /// <summary>
    /// Corroding structures ignore ground changes. Landing in fog starts a fog timer. Landing
    /// outside fog makes the structure unprotected only if it has no protection layer and no
    /// Maintenance influence. Lifting off drops unprotected and fog membership but keeps the
    /// protection layer.
    /// </summary>
    private void IsOnGroundChanged_Handler(StructureController Structure)
    {
        ECollection structureState = _StructureCollectionDictionary[Structure];
        if ((structureState & ECollection.Corroding) != 0)
            return;

        if (Structure.IsOnGround())
        {
            if (IsInFog(Structure))
            {
                _ProtectionFogList.Add(new ProtectionTime(Structure, (float)(_fogProtectionTime + _GameLogic.playTime)));
                _StructureCollectionDictionary[Structure] |= ECollection.ProtectedFog;
            }
            else if ((structureState & ECollection.ProtectionLayer) == 0 &&
                     !Structure.IsInfluencedBy(StructureInfluenceType.Maintenance))
            {
                _UnprotectedSet.Add(Structure);
                _StructureCollectionDictionary[Structure] |= ECollection.Unprotected;
            }
        }
        else
        {
            RemoveFromCollections(Structure, ECollection.Unprotected | ECollection.ProtectedFog | ECollection.UnprotectedFog);
        }
    }

    /// <summary>
    /// Ignores corroding or airborne structures. Entering fog starts a fog timer once, leaves a
    /// running one untouched, and takes the structure out of the unprotected pool. Leaving fog
    /// clears fog state. With Maintenance influence the structure also stops being unprotected;
    /// without it, it joins the unprotected pool unless it still has a protection layer.
    /// </summary>
    private void InfluencesInChanged_Handler(StructureController Structure, IEnumerable<StructureInfluenceIn> Influences)
    {
        ECollection structureState = _StructureCollectionDictionary[Structure];
        if ((structureState & ECollection.Corroding) != 0 ||
            !Structure.IsOnGround())
            return;

        if (IsInFog(Structure))
        {
            if ((structureState & (ECollection.ProtectedFog | ECollection.UnprotectedFog)) != 0)
                return;

            _ProtectionFogList.Add(new ProtectionTime(Structure, (float)(_fogProtectionTime + _GameLogic.playTime)));
            _StructureCollectionDictionary[Structure] |= ECollection.ProtectedFog;

            RemoveFromCollections(Structure, ECollection.Unprotected);
        }
        else
        {
            if (Structure.IsInfluencedBy(StructureInfluenceType.Maintenance))
            {
                RemoveFromCollections(Structure, ECollection.Unprotected | ECollection.ProtectedFog | ECollection.UnprotectedFog);
            }
            else
            {
                RemoveFromCollections(Structure, ECollection.ProtectedFog | ECollection.UnprotectedFog);

                // Tests structureState as read before RemoveFromCollections. Only fog bits changed
                // since then, so the ProtectionLayer and Unprotected bits are still accurate.
                if ((structureState & (ECollection.ProtectionLayer | ECollection.Unprotected)) == 0)
                {
                    _UnprotectedSet.Add(Structure);
                    _StructureCollectionDictionary[Structure] |= ECollection.Unprotected;
                }
            }
        }
    }

    /// <summary>
    /// Only the change to fully repaired does anything, and the IHealth is cast to
    /// StructureController, which must be a registered key.
    /// </summary>
    private void BuildingFullHealthChanged_Handler(IHealth buildingHealth, bool damaged)
    {
        if (!damaged)
        {
            // since building has been repaired hide the corrosion indicator
            StructureController structure = (StructureController)buildingHealth;
            ECollection structureState = _StructureCollectionDictionary[structure];
            if ((structureState & ECollection.Corroding) != 0)
            {
                HideAlertOnStructure(structure);
            }

            // extend protection layer of structure to _repairedProtectionTime + current timer
            // Technically we could just use _repairedProtectionTime + _GameLogic.playTime, but then building a structure and repairing immidiately
            // would be unfair for the players.
            float endTimer = 0;
            // i is shared with the insert loop below. The new end time is never earlier than the
            // removed one, so the search can resume where the old entry was.
            int i = 0;

            //Remove from protection layer list first.
            if ((structureState & ECollection.ProtectionLayer) != 0)
            {
                for (; i < _ProtectionLayerList.Count; i++)
                {
                    if (_ProtectionLayerList[i].Structure == structure)
                    {
                        endTimer = _ProtectionLayerList[i].inGameProtectionTime;
                        _ProtectionLayerList.RemoveAt(i);
                        break;
                    }
                }
            }

            //Calculate new protection layer time
            endTimer = Mathf.Max(endTimer, (float)(_GameLogic.playTime + _repairedProtectionTime));

            //Finally re-add with new protection layer time
            bool inserted = false;
            // Example: a layer ending at 3000, repaired at playTime 2500 with 1200, becomes
            // max(3000, 3700) = 3700. A layer ending at 5000 keeps 5000, and a structure with no
            // layer gets playTime + 1200. The entry goes before the first one ending at or after
            // it, or at the end, keeping end-time order.
            for (; i < _ProtectionLayerList.Count; i++)
            {
                if (_ProtectionLayerList[i].inGameProtectionTime >= endTimer)
                {
                    inserted = true;
                    _ProtectionLayerList.Insert(i, new ProtectionTime(structure, endTimer));
                    break;
                }
            }

            if (!inserted)
                _ProtectionLayerList.Add(new ProtectionTime(structure, endTimer));

            _StructureCollectionDictionary[structure] |= ECollection.ProtectionLayer;

            // remove building from fog if needed
            if (structure.IsOnGround() && IsInFog(structure))
            {
                // A repaired structure in fog stops corroding and restarts its fog countdown from
                // a full _fogProtectionTime, even if it was already in the fog pool.
                RemoveFromCollections(structure, ECollection.ProtectedFog | ECollection.UnprotectedFog | ECollection.Corroding);
                _ProtectionFogList.Add(new ProtectionTime(structure, (float)(_fogProtectionTime + _GameLogic.playTime)));
                _StructureCollectionDictionary[structure] |= ECollection.ProtectedFog;
            }
            else
            {
                // Outside fog, the new layer replaces the unprotected and corroding state.
                RemoveFromCollections(structure, ECollection.Corroding | ECollection.Unprotected);
            }
        }
    }

    /// <summary>
    /// The alert is hidden first, while the Corroding flag can still be read. Then all membership,
    /// the dictionary key and the event subscriptions are dropped.
    /// </summary>
    private void BuildingDestroyed_Handler(IHealth buildingHealth)
    {
        StructureController structure = (StructureController)buildingHealth;
        if ((_StructureCollectionDictionary[structure] & ECollection.Corroding) != 0)
        {
            HideAlertOnStructure(structure);
        }

        RemoveFromCollections(structure, ECollection.All);
        _StructureCollectionDictionary.Remove(structure);
        DeregisterOnStructureEvents(structure);
    }

    /// <summary>
    /// Key names match those read in LoadGame; renaming one stops existing saves from loading that
    /// value. Event subscriptions are not part of the saved data.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("_CorrodingList", _CorrodingList);
        ctx.Custom("_ProtectionLayerList", _ProtectionLayerList);
        ctx.Custom("_UnprotectedSet", _UnprotectedSet);
        ctx.Custom("_ProtectionFogList", _ProtectionFogList);
        ctx.Custom("_UnprotectedFogSet", _UnprotectedFogSet);
        ctx.Custom("_StructureCollectionDictionary", _StructureCollectionDictionary);
        ctx.Custom("_unprotectedTimer", _unprotectedTimer);
        ctx.Custom("_corrodeUnprotectedTime", _corrodeUnprotectedTime);
        ctx.Custom("_unprotectedVariance", _unprotectedVariance);
        ctx.Custom("_unprotectedCount", _unprotectedCount);
        ctx.Custom("_fogTimer", _fogTimer);
        ctx.Custom("_corrodeFogTime", _corrodeFogTime);
        ctx.Custom("_fogVariance", _fogVariance);
        ctx.Custom("_fogCount", _fogCount);
        ctx.Custom("_corrosionTimer", _corrosionTimer);
        ctx.Custom("_damagePerInterval", _damagePerInterval);
        ctx.Custom("EventStarted", EventStarted);
    }

    /// <summary>
    /// Restores collections and timers but not subscriptions or alerts, so OnLoadFinished must run
    /// afterwards. _damagePerInterval comes from the save, replacing the value Init computed from
    /// the current _dps.
    /// </summary>
    public void LoadGame(ISaveLoadContext ctx)
    {
        _CorrodingList = (List<StructureController>)ctx.Custom("_CorrodingList", _CorrodingList);
        _ProtectionLayerList = (List<ProtectionTime>)ctx.Custom("_ProtectionLayerList", _ProtectionLayerList);
        _UnprotectedSet = (HashSet<StructureController>)ctx.Custom("_UnprotectedSet", _UnprotectedSet);
        _ProtectionFogList = (List<ProtectionTime>)ctx.Custom("_ProtectionFogList", _ProtectionFogList);
        _UnprotectedFogSet = (HashSet<StructureController>)ctx.Custom("_UnprotectedFogSet", _UnprotectedFogSet);
        _StructureCollectionDictionary = (Dictionary<StructureController, ECollection>)ctx.Custom("_StructureCollectionDictionary", _StructureCollectionDictionary);
        _unprotectedTimer = (double)ctx.Custom("_unprotectedTimer");
        _corrodeUnprotectedTime = (double)ctx.Custom("_corrodeUnprotectedTime");
        _unprotectedVariance = (float)ctx.Custom("_unprotectedVariance");
        _unprotectedCount = (int)ctx.Custom("_unprotectedCount");
        _fogTimer = (double)ctx.Custom("_fogTimer");
        _corrodeFogTime = (double)ctx.Custom("_corrodeFogTime");
        _fogVariance = (float)ctx.Custom("_fogVariance");
        _fogCount = (int)ctx.Custom("_fogCount");
        _corrosionTimer = (double)ctx.Custom("_corrosionTimer");
        _damagePerInterval = (float)ctx.Custom("_damagePerInterval");
        EventStarted = (bool)ctx.Custom("EventStarted");
    }

    /// <summary>
    /// Subscribes every tracked structure again and restores the fog damage alert on those that
    /// were corroding, since neither is kept in the saved data.
    /// </summary>
    public void OnLoadFinished()
    {
        foreach (KeyValuePair<StructureController, ECollection> structureData in _StructureCollectionDictionary)
        {
            RegisterOnStructureEvents(structureData.Key);
            if ((structureData.Value & ECollection.Corroding) != 0)
            {
                ShowAlertOnStructure(structureData.Key);
            }
        }
    }
}
