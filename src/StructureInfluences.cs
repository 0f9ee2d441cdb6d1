/*
 * Tracks which influence types a structure sends over a radius and which it receives. Receivers
 * hold a count per type of senders currently reaching them. Counts change by one whenever sending
 * or receiving is turned on or off or an influence is added or removed, with UnitLocator.IsInArea
 * deciding overlap. Each count change sets a dirty flag and enables the component, so Update
 * raises influencesInChanged once on a later frame and then sleeps. Init must supply the structure
 * before anything needs its radius, collider mask or settings.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions.System.Collections.Generic;

/// <summary>
/// One received influence type; value is the number of in-range senders of that type currently
/// counted on this structure.
/// </summary>
[Serializable]
public struct StructureInfluenceIn
{
    public StructureInfluenceType type;
    public int value;

    public bool isInfluenced { get { return value > 0; } }
}

// This script was only made for the components on structures, UnitLocator related functions probably won't work on units
[DisallowMultipleComponent]
public class StructureInfluences : MonoBehaviour, ISaveLoad // NOTE: Icludes some unitlocator functions
{

    /// <summary>
    /// Links an influence type to the effect controller that shows its area; CreateInfluenceOutArea
    /// adds one entry per call.
    /// </summary>
    struct InfluenceOutEffect
    {
        public StructureInfluenceType type;
        public EffectController effectController;

        public InfluenceOutEffect(StructureInfluenceType type, EffectController effectController)
        {
            this.type = type;
            this.effectController = effectController;
        }
    }


    private List<StructureInfluenceOut> _influencesOut = new List<StructureInfluenceOut>();
    private List<StructureInfluenceIn> _influencesIn = new List<StructureInfluenceIn>();
    private List<InfluenceOutEffect> influenceOutEffectControllers = new List<InfluenceOutEffect>();
    /// <summary>
    /// Raised from Update, at most once per frame, after one or more received counts have changed.
    /// </summary>
    public event Action influencesInChanged;
    public IEnumerable<StructureInfluenceOut> influencesOut { get { return _influencesOut; } }
    public IEnumerable<StructureInfluenceIn> influencesIn { get { return _influencesIn; } }
    /// <summary>
    /// Only a real change does anything: turning on adds one to every receiver in range for each
    /// matching type, and turning off takes that one away again.
    /// </summary>
    public bool isSendingInfluences
    {
        get { return _isSendingInfluences; }
        set
        {
            if(_isSendingInfluences != value)
            {
                if(value)
                {
                    EnableSendingInfluences();
                }
                else
                {
                    DisableSendingInfluences();
                }
            }
        }
    }
    public bool isReceivingInfluences
    {
        get { return _isReceivingInfluences; }
        set
        {
            if(_isReceivingInfluences != value)
            {
                if(value)
                {
                    EnableReceivingInfluences();
                }
                else
                {
                    DisableReceivingInfluences();
                }
            }
        }
    }
    /// <summary>
    /// Show and hide requests are counted, so areas stay shown until every ShowInfluenceOutAreas
    /// has been matched by a hide.
    /// </summary>
    public bool areInfluenceOutAreasShown { get { return influenceOutEffectControllersShowCount > 0; } }
    public StructureController structure { get; private set; }
    /// <summary>
    /// Largest send radius seen by any instance; it is shared and only grows, so receivers can
    /// search far enough to find every possible sender.
    /// </summary>
    public static int maxInfluenceRadius { get; private set; }
    private float structureRadius            { get { return structure == null ? 0 : structure.radius; } }
    /// <summary>
    /// A sender's area only has to touch this structure's edge; for example, a max radius of 10 and
    /// a structure radius of 2 give a search radius of 12.
    /// </summary>
    private float maxRadiusForInfluencingThis  { get { return maxInfluenceRadius + structureRadius; } }
    private int structureColliderMask        { get { return structure.structureAreaMask; } }
    private bool _isSendingInfluences = false;
    private bool _isReceivingInfluences = false;
    private bool influencesInChangedDirty = false;
    private int influenceOutEffectControllersShowCount = 0;
    private const int ONE_INFLUENCE_AMOUNT = 1;
    /// <summary>
    /// Caps the collider results of one physics search; colliders past this count are not seen.
    /// </summary>
    private const int SPHERE_CHECK_MAX_RESULTS = 1000;
    protected bool awaked = false;
    /// <summary>
    /// Static buffers shared by all instances, so a returned search result is valid only until the
    /// next search by any instance.
    /// </summary>
    private static StructureInfluences[] _FindStructureInfluencesInRange_structureInfluences = new StructureInfluences[SPHERE_CHECK_MAX_RESULTS];
    private static Collider[] _FindStructureInfluencesInRange_colliders = new Collider[SPHERE_CHECK_MAX_RESULTS];
    /// <summary>
    /// Guarded so Init can run it early without repeating it. Received counts restored from
    /// serialized data are reset to 0, and disabling afterwards keeps Update asleep even though the
    /// reset may have left the dirty flag set.
    /// </summary>
    void Awake()
    {
        if(awaked) { return; }
        awaked = true;

        foreach(var influenceOut in _influencesOut)
        {
            if(influenceOut.radius > maxInfluenceRadius) { maxInfluenceRadius = influenceOut.radius; }
        }

        for(int i = 0; i < _influencesIn.Count; i++)
        {
            SetInfluenceInValue(i, 0);
        }

        enabled = false;
    }

    public void Init(StructureController structure)
    {
        // Awake is called first so this works even before Unity has run Awake.
        Awake();
        this.structure = structure;
    }

    /// <summary>
    /// The flag is cleared before the event is invoked, so a handler that changes counts sets it
    /// again and the component stays enabled to report that change next frame.
    /// </summary>
    void Update()
    {
        if (GameLogic.isLoadingSaving) { return; }

        if(influencesInChangedDirty)
        {
            influencesInChangedDirty = false;
            if(influencesInChanged != null)
            {
                influencesInChanged();
            }
            enabled = influencesInChangedDirty;
        }
        else
        {
            enabled = false;
        }
    }






    #region COMMON METHODS

    /// <summary>
    /// Lists neighbours that declare a send of this type reaching this structure, whether or not
    /// they are sending; the filter runs lazily each time the result is enumerated.
    /// </summary>
    public IEnumerable<StructureInfluences> NearbyStructureInfluencesWithInfluenceOut(StructureInfluenceType type)
    {
        if(HasInflueceIn(type))
        {
            return UnitLocator.StructureComponentsInArea<StructureInfluences>(transform.position, maxRadiusForInfluencingThis).Where(
            structureInfluences =>
            {
                return structureInfluences.HasInflueceOut(type) && structureInfluences.IsInRange(this, structureInfluences.GetInfluenceOut(type));
            });
        }
        else
        {
            return IEnumerableExtensions.Empty<StructureInfluences>();
        }
    }

    /// <summary>
    /// Lists neighbours that declare a receive of this type and lie inside this structure's send
    /// area; the search radius is the send radius alone.
    /// </summary>
    public IEnumerable<StructureInfluences> NearbyStructureInfluencesWithInfluenceIn(StructureInfluenceType type)
    {
        if(HasInflueceOut(type))
        {
            var influenceOut = GetInfluenceOut(type);
            return UnitLocator.StructureComponentsInArea<StructureInfluences>(transform.position, influenceOut.radius).Where(
                        structureInfluences =>
                        {
                            return structureInfluences.HasInflueceIn(type) && IsInRange(structureInfluences, influenceOut);
                        });
        }
        else
        {
            return IEnumerableExtensions.Empty<StructureInfluences>();
        }
    }

    /// <summary>
    /// Unlike the version above, it needs this structure to be receiving and the neighbour to be
    /// actively sending with a radius above 0.
    /// </summary>
    public IEnumerable<StructureInfluences> NearbyStructureInfluencesInfluencingWith(StructureInfluenceType type)
    {
        if(isReceivingInfluences && HasInflueceIn(type))
        {
            return UnitLocator.StructureComponentsInArea<StructureInfluences>(transform.position, maxRadiusForInfluencingThis).Where(
                        structureInfluences =>
                        {
                            return structureInfluences.IsInfluencingWith(type) && structureInfluences.IsInRange(this, structureInfluences.GetInfluenceOut(type));
                        });
        }
        else
        {
            return IEnumerableExtensions.Empty<StructureInfluences>();
        }
    }

    /// <summary>
    /// Lists only neighbours whose count for this type is above 0 while they receive; it requires
    /// this structure to be sending.
    /// </summary>
    public IEnumerable<StructureInfluences> NearbyStructureInfluencesInfluencedBy(StructureInfluenceType type)
    {
        if(isSendingInfluences && HasInflueceOut(type))
        {
            var influenceOut = GetInfluenceOut(type);
            return UnitLocator.StructureComponentsInArea<StructureInfluences>(transform.position, influenceOut.radius).Where(
                        structureInfluences =>
                        {
                            return structureInfluences.IsInfluencedBy(type) && IsInRange(structureInfluences, influenceOut);
                        });
        }
        else
        {
            return IEnumerableExtensions.Empty<StructureInfluences>();
        }
    }

    // all posible inputs need to be valid 
    public bool IsNearbyStructureInfluncesWithInfluenceOut(StructureInfluenceType type, StructureInfluences structureInfluences)
    {
        // Unlike the enumerating version, it does not check that this structure receives the type.
        return structureInfluences.HasInflueceOut(type) && structureInfluences.IsInRange(this, structureInfluences.GetInfluenceOut(type));
    }

    public bool IsNearbyStructureInfluncesWithInfluenceIn(StructureInfluenceType type, StructureInfluences structureInfluences)
    {
        // If this structure lacks the send type, GetInfluenceOut supplies a radius-0 default that
        // still goes through the range test.
        return structureInfluences.HasInflueceIn(type) && IsInRange(structureInfluences, GetInfluenceOut(type));
    }

    #endregion



    #region HELPER METHODS

    /// <summary>
    /// Linear scans are enough because both Add methods keep at most one entry per type.
    /// </summary>
    public bool HasInflueceOut(StructureInfluenceType type)
    {
        foreach(var influenceOut in _influencesOut)
        {
            if(influenceOut.type == type) { return true; }
        }
        return false;
    }
    public bool HasInflueceIn(StructureInfluenceType type)
    {
        foreach(var influenceIn in _influencesIn)
        {
            if(influenceIn.type == type) { return true; }
        }
        return false;
    }

    public bool IsInfluencingWith(StructureInfluenceType type)
    {
        // A send whose radius was clamped to 0 counts as not influencing.
        return isSendingInfluences && GetInfluenceOut(type).radius > 0;
    }
    public bool IsInfluencedBy(StructureInfluenceType type)
    {
        return isReceivingInfluences && GetInfluenceIn(type).value > 0;
    }

    public bool IsInfluencingWith(StructureInfluenceType type, StructureInfluences target)
    {
        // Requires active sending, geometric reach and a target count above 0; a matching type
        // alone is not enough.
        return IsInfluencingWith(type) && IsInRange(target, GetInfluenceOut(type)) && target.IsInfluencedBy(type);
    }

    public bool IsInfluencedBy(StructureInfluenceType type, StructureInfluences source)
    {
        return source.IsInfluencingWith(type) && source.IsInRange(this, source.GetInfluenceOut(type)) && IsInfluencedBy(type);
    }

    /// <summary>
    /// A missing type yields a radius-0 entry with fullOverlap and influenceSelf false, so callers
    /// can treat it as a send that reaches nothing.
    /// </summary>
    public StructureInfluenceOut GetInfluenceOut(StructureInfluenceType type)
    {
        foreach(var influenceOut in _influencesOut)
        {
            if(influenceOut.type == type) { return influenceOut; }
        }
        return new StructureInfluenceOut { type = type, radius = 0 };
    }

    public StructureInfluenceIn GetInfluenceIn(StructureInfluenceType type)
    {
        foreach(var influenceIn in _influencesIn)
        {
            if(influenceIn.type == type) { return influenceIn; }
        }
        return new StructureInfluenceIn { type = type, value = 0 };
    }

    #endregion




    #region INFLUENCE IN/OUT MODIFICATION METHODS

    /// <summary>
    /// A type already present is ignored, with its radius unchanged; negative radii become 0. When
    /// already sending, the new type is pushed at once to each structure within its radius, so
    /// those counts match what enabling would have given.
    /// </summary>
    public void AddInfluenceOut(StructureInfluenceType type, int radius, bool fullOverlap, bool influenceSelf)
    {
        if(_influencesOut.Any(io => io.type == type)) { return; }

        var influenceOut = new StructureInfluenceOut
        {
            type = type,
            radius = radius <= 0 ? 0 : radius,
            fullOverlap = fullOverlap,
            influenceSelf = influenceSelf
        };

        _influencesOut.Add(influenceOut);
        CreateInfluenceOutArea(influenceOut.type);

        if(influenceOut.radius > maxInfluenceRadius) { maxInfluenceRadius = influenceOut.radius; }

        if(isSendingInfluences)
        {
            StructureInfluences[] structureInfluences;
            int structureInfluencesCount = FindStructureInfluencesInRange(influenceOut.radius, out structureInfluences);
            for(int i = 0 ; i < structureInfluencesCount; i++)
            {
                SendInfluence(structureInfluences[i], influenceOut);
            }
        }
    }

    public void AddInfluenceIn(StructureInfluenceType type)
    {
        // A new receive starts at 0, and if receiving is on, each structure within the widest
        // possible sender reach is asked to send just this type, so current senders are counted at
        // once.
        if(_influencesIn.Any(ii => ii.type == type)) { return; }

        var influenceIn = new StructureInfluenceIn
        {
            type = type,
            value = 0
        };

        _influencesIn.Add(influenceIn);
        RegisterInfluencesInChange();

        if(isReceivingInfluences)
        {
            StructureInfluences[] structureInfluences;
            int structureInfluencesCount = FindStructureInfluencesInRange(maxRadiusForInfluencingThis, out structureInfluences);
            for(int i = 0 ; i < structureInfluencesCount; i++)
            {
                SendInfluenceIfSendingAndInRange(structureInfluences[i], influenceIn.type);
            }
        }
    }

    /// <summary>
    /// The entry is removed before receivers are told, and each receiver still in range loses
    /// exactly the one it gained, keeping counts balanced.
    /// </summary>
    public void RemoveInfluenceOut(StructureInfluenceType type)
    {
        for(int i = 0; i < _influencesOut.Count; i++)
        {
            var influenceOut = _influencesOut[i];
            if(influenceOut.type == type)
            {
                _influencesOut.RemoveAt(i);
                if(isSendingInfluences)
                {
                    StructureInfluences[] structureInfluences;
                    int structureInfluencesCount = FindStructureInfluencesInRange(influenceOut.radius, out structureInfluences);
                    for(int j = 0 ; j < structureInfluencesCount; j++)
                    {
                        DesendInfluence(structureInfluences[j], influenceOut);
                    }
                }
                return;
            }
        }
    }

    public void RemoveInfluenceIn(StructureInfluenceType type)
    {
        for(int i = 0; i < _influencesIn.Count; i++)
        {
            var influenceIn = _influencesIn[i];
            if(influenceIn.type == type)
            {
                // The count lives only on this structure, so no sender has to be told.
                _influencesIn.RemoveAt(i);
                RegisterInfluencesInChange();
                return;
            }
        }
    }
    #endregion








    #region INFLUENCES MANAGEMENT METHODS

    void CreateInfluenceOutArea(StructureInfluenceType type)
    {
        // Needs structure set by Init; the effect comes from the structure settings for this type.
        var effectController = new EffectController(gameObject, structure.structureSettings.commonStructureSettings.GetLayerInfluenceOutEffect(type));
        effectController.OnPreInit = inactiveEffect =>
        {
            (inactiveEffect as StructureInfluenceOutEffect).influenceType = type;
        };
        influenceOutEffectControllers.Add(new InfluenceOutEffect(type, effectController));

        // A controller created while areas are shown gets Show once per pending request; with a
        // count of 2 it is shown twice, so later hides balance out.
        for(int i = 0; i < influenceOutEffectControllersShowCount; i++) { effectController.Show(); }
    }

    public void ShowInfluenceOutAreas()
    {
        influenceOutEffectControllersShowCount++;
        foreach(var influenceOutEffectController in influenceOutEffectControllers) { influenceOutEffectController.effectController.Show(); }
    }
    public void HideInfluenceOutAreas()
    {
        // The counter never drops below 0, but Hide is still passed to every controller.
        if(influenceOutEffectControllersShowCount > 0) { influenceOutEffectControllersShowCount--; }
        foreach(var influenceOutEffectController in influenceOutEffectControllers) { influenceOutEffectController.effectController.Hide(); }
    }

    /// <summary>
    /// Per-type show and hide leave the shared counter unchanged.
    /// </summary>
    public void ShowInfluenceOutArea(StructureInfluenceType type)
    {
        foreach(var influenceOutEffectController in influenceOutEffectControllers)
        {
            if(influenceOutEffectController.type == type) { influenceOutEffectController.effectController.Show(); }
        }
    }
    public void HideInfluenceOutArea(StructureInfluenceType type)
    {
        foreach(var influenceOutEffectController in influenceOutEffectControllers)
        {
            if(influenceOutEffectController.type == type) { influenceOutEffectController.effectController.Hide(); }
        }
    }

    /// <summary>
    /// List elements are structs, so the modified copy must be written back; equal values change
    /// nothing and raise no event.
    /// </summary>
    void SetInfluenceInValue(int index, int value)
    {
        var influenceIn = _influencesIn[index];
        if(influenceIn.value != value)
        {
            influenceIn.value = value;
            _influencesIn[index] = influenceIn;
            RegisterInfluencesInChange();
        }
    }

    void EnableSendingInfluences()
    {
        if(!_isSendingInfluences)
        {
            _isSendingInfluences = true;

            StructureInfluences[] structureInfluences;
            // The search uses the largest own send radius, with DefaultIfEmpty making it 0 instead
            // of throwing when there are none; each influence is range-checked separately.
            int structureInfluencesCount = FindStructureInfluencesInRange(_influencesOut.Select(influenceOut => influenceOut.radius).DefaultIfEmpty(0).Max(), out structureInfluences);

            for(int i = 0 ; i < structureInfluencesCount; i++)
            {
                foreach(var influenceOut in _influencesOut)
                {
                    SendInfluence(structureInfluences[i], influenceOut);
                }
            }
        }
    }
    void DisableSendingInfluences()
    {
        if(_isSendingInfluences)
        {
            // The flag is cleared first, then every in-range receiver loses the one each send type
            // had given it.
            _isSendingInfluences = false;

            StructureInfluences[] structureInfluences;
            int structureInfluencesCount = FindStructureInfluencesInRange(_influencesOut.Select(influenceOut => influenceOut.radius).DefaultIfEmpty(0).Max(), out structureInfluences);

            for(int i = 0 ; i < structureInfluencesCount; i++)
            {
                foreach(var influenceOut in _influencesOut)
                {
                    DesendInfluence(structureInfluences[i], influenceOut);
                }
            }
        }
    }

    void SendInfluence(StructureInfluences structureInfluences, StructureInfluenceOut influenceOut)
    {
        // Needed because the physics search used the largest radius, which may exceed this send's
        // own radius.
        if(IsInRange(structureInfluences, influenceOut))
        {
            structureInfluences.ReceiveInfluence(influenceOut);
        }
    }

    void DesendInfluence(StructureInfluences structureInfluences, StructureInfluenceOut influenceOut)
    {
        if(IsInRange(structureInfluences, influenceOut))
        {
            structureInfluences.DereceiveInfluence(influenceOut);
        }
    }


    void EnableReceivingInfluences()
    {
        if(!_isReceivingInfluences)
        {
            // The flag must be set before asking senders, since ReceiveInfluence ignores calls
            // while not receiving.
            _isReceivingInfluences = true;

            StructureInfluences[] structureInfluences;
            int structureInfluencesCount = FindStructureInfluencesInRange(maxRadiusForInfluencingThis, out structureInfluences);

            for(int i = 0 ; i < structureInfluencesCount; i++)
            {
                structureInfluences[i].SendInfluencesIfSendingAndInRange(this);
            }
        }
    }

    /// <summary>
    /// Senders are not asked to withdraw; every count is zeroed instead, and the next enable
    /// rebuilds counts from current senders.
    /// </summary>
    void DisableReceivingInfluences()
    {
        if(_isReceivingInfluences)
        {
            _isReceivingInfluences = false;


            for(int i = 0; i < _influencesIn.Count; i++)
            {
                if(_influencesIn[i].value > 0)
                {
                    SetInfluenceInValue(i, 0);
                }
            }
        }
    }



    void ReceiveInfluence(StructureInfluenceOut influenceOut)
    {
        // Ignored while not receiving or when no receive of the same type exists; only the first
        // match is raised.
        if(!isReceivingInfluences) { return; }

        for(int i = 0; i < _influencesIn.Count; i++)
        {
            var influenceIn = _influencesIn[i];
            if(influenceOut.type == influenceIn.type)
            {
                SetInfluenceInValue(i, _influencesIn[i].value + ONE_INFLUENCE_AMOUNT);
                return;
            }
        }
    }

    void DereceiveInfluence(StructureInfluenceOut influenceOut)
    {
        if(!isReceivingInfluences) { return; }

        for(int i = 0; i < _influencesIn.Count; i++)
        {
            var influenceIn = _influencesIn[i];
            if(influenceOut.type == influenceIn.type)
            {
                SetInfluenceInValue(i, _influencesIn[i].value - ONE_INFLUENCE_AMOUNT);
                return;
            }
        }
    }

    /// <summary>
    /// Called by a receiver that has just turned on receiving, so it gets every send type that
    /// reaches it.
    /// </summary>
    void SendInfluencesIfSendingAndInRange(StructureInfluences targetStructureInfluences)
    {
        if(!isSendingInfluences) { return; }

        foreach(var influenceOut in _influencesOut)
        {
            if(IsInRange(targetStructureInfluences, influenceOut))
            {
                targetStructureInfluences.ReceiveInfluence(influenceOut);
            }
        }
    }

    void SendInfluenceIfSendingAndInRange(StructureInfluences targetStructureInfluences, StructureInfluenceType type)
    {
        if(!isSendingInfluences) { return; }

        foreach(var influenceOut in _influencesOut)
        {
            if(influenceOut.type != type) { continue; }

            if(IsInRange(targetStructureInfluences, influenceOut))
            {
                targetStructureInfluences.ReceiveInfluence(influenceOut);
            }
        }
    }

    /// <summary>
    /// A structure reaches itself only through influenceSelf, whatever the radius; otherwise the
    /// sender's centre and radius are tested against the target's centre and structure radius.
    /// </summary>
    bool IsInRange(StructureInfluences targetStructureInfluences, StructureInfluenceOut influenceOut)
    {
        if(this != targetStructureInfluences)
        {
            return UnitLocator.IsInArea(transform.position, influenceOut.radius, targetStructureInfluences.transform.position, targetStructureInfluences.structureRadius, influenceOut.fullOverlap);
        }
        else
        {
            return influenceOut.influenceSelf;
        }
    }

    /// <summary>
    /// Marks a pending report and wakes Update to deliver it.
    /// </summary>
    void RegisterInfluencesInChange()
    {
        influencesInChangedDirty = true;
        enabled = true;
    }

    int FindStructureInfluencesInRange(float radius, out StructureInfluences[] structureInfluences)
    {
        // Trigger colliders on the structure mask are included; only colliders with an attached
        // Rigidbody are mapped to a component.
        var collidersCount = Physics.OverlapSphereNonAlloc(transform.position, radius, _FindStructureInfluencesInRange_colliders, structureColliderMask, QueryTriggerInteraction.Collide);
        var structureInfluencesCount = 0;
        for(var i = 0; i < collidersCount; i++)
        {
            var col = _FindStructureInfluencesInRange_colliders[i];

            if(col.attachedRigidbody == null) { continue; }

            var structInfluences = col.attachedRigidbody.GetComponent<StructureInfluences>();
            if(structInfluences != null && Array.IndexOf(_FindStructureInfluencesInRange_structureInfluences, structInfluences, 0, structureInfluencesCount) < 0)
            {
                // A structure with several colliders in range is added only once.
                _FindStructureInfluencesInRange_structureInfluences[structureInfluencesCount] = structInfluences;
                structureInfluencesCount++;
            }
        }

        // The caller gets the shared static buffer, not a copy, so it must read the first count
        // entries before any other search runs.
        structureInfluences = _FindStructureInfluencesInRange_structureInfluences;
        return structureInfluencesCount;
    }

    #endregion


    #region SAVE LOAD

    /// <summary>
    /// maxInfluenceRadius and the area effects are not stored; loading rebuilds them from the
    /// sends.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("enabled", enabled);
        ctx.Custom("_influencesOut", _influencesOut);
        ctx.Custom("_influencesIn", _influencesIn);
        ctx.Custom("_isSendingInfluences", _isSendingInfluences);
        ctx.Custom("_isReceivingInfluences", _isReceivingInfluences);
        ctx.Custom("influencesInChangedDirty", influencesInChangedDirty);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        enabled = (bool)ctx.Custom("enabled");
        _influencesOut = (List<StructureInfluenceOut>)ctx.Custom("_influencesOut", _influencesOut);
        _influencesIn = (List<StructureInfluenceIn>)ctx.Custom("_influencesIn", _influencesIn);
        _isSendingInfluences = (bool)ctx.Custom("_isSendingInfluences");
        _isReceivingInfluences = (bool)ctx.Custom("_isReceivingInfluences");
        influencesInChangedDirty = (bool)ctx.Custom("influencesInChangedDirty");

        // Areas are recreated with the current show count, and the shared max radius only grows to
        // cover the loaded radii.
        foreach(var influenceOut in _influencesOut)
        {
            if(influenceOut.radius > maxInfluenceRadius) { maxInfluenceRadius = influenceOut.radius; }
            CreateInfluenceOutArea(influenceOut.type);
        }
    }

    #endregion
}
