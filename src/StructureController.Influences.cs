using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Influences and the operational state. A structure works (isOperational) when it stands alive
/// on the ground, out of the printer and not being recycled, and every essential influence it
/// needs reaches it. While it works it sends its own influences; the energy network can force an
/// energy relay that no source feeds to stop.
/// </summary>
public abstract partial class StructureController
{
    #region Influence events

    public event Action<StructureController, bool> isOperationalChanged;

    public event Action<StructureController, IEnumerable<StructureInfluenceIn>> influencesInChanged;

    #endregion

    #region Influence state

    static int _structureAreaMask = -1;

    bool _forcedNotSendingInfluences;
    object _miniMapInfluenceRef;

    public bool isOperational { get; private set; }

    public bool isSendingInfluences { get { return structureInfluences != null && structureInfluences.isSendingInfluences; } }

    public IEnumerable<StructureInfluenceIn> influencesIn
    {
        get { return structureInfluences != null ? structureInfluences.influencesIn : Enumerable.Empty<StructureInfluenceIn>(); }
    }

    public IEnumerable<StructureInfluenceOut> influencesOut
    {
        get
        {
            if (structureInfluences != null)
                return structureInfluences.influencesOut;
            return structureSettings != null ? structureSettings.influencesOut : Enumerable.Empty<StructureInfluenceOut>();
        }
    }

    /// <summary>
    /// Sends energy without needing it from the network (the HQ, generators).
    /// </summary>
    public bool isEnergySource
    {
        get { return SendsInfluence(StructureInfluenceType.Energy) && (this is HQController || !NeedsInfluence(StructureInfluenceType.Energy)); }
    }

    /// <summary>
    /// Passes energy on: sends it only while the network feeds it.
    /// </summary>
    public bool isEnergyRelay
    {
        get { return SendsInfluence(StructureInfluenceType.Energy) && !isEnergySource; }
    }

    /// <summary>
    /// Where energy connection lines attach to the structure.
    /// </summary>
    public virtual Vector3 energyRelayConnectionPoint { get { return transform.position; } }

    /// <summary>
    /// Layers of the structure area colliders, which influences and locators search.
    /// </summary>
    public int structureAreaMask
    {
        get
        {
            if (_structureAreaMask == -1)
                _structureAreaMask = LayerMask.GetMask(STRUCTURE_AREA_LAYER_NAME);
            return _structureAreaMask;
        }
    }

    const string STRUCTURE_AREA_LAYER_NAME = "Structure_Area";

    #endregion

    #region Setup

    void AwakeInfluences()
    {
        if (structureInfluences != null)
            structureInfluences.influencesInChanged += StructureInfluences_influencesInChanged;
        EnsureStructureArea();
    }

    /// <summary>
    /// Influences find each other through a trigger on the structure area layer whose rigidbody
    /// holds the structure. A model without one gets a sphere of the structure's radius.
    /// </summary>
    void EnsureStructureArea()
    {
        int areaLayer = LayerMask.NameToLayer(STRUCTURE_AREA_LAYER_NAME);
        if (areaLayer < 0)
            return;
        foreach (var c in GetComponentsInChildren<Collider>(true))
        {
            if (c.gameObject.layer == areaLayer)
                return;
        }

        if (GetComponent<Rigidbody>() == null)
        {
            var body = gameObject.AddComponent<Rigidbody>();
            body.isKinematic = true;
        }
        var area = new GameObject(STRUCTURE_AREA_LAYER_NAME);
        area.layer = areaLayer;
        area.transform.SetParent(transform, false);
        var sphere = area.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        sphere.radius = Mathf.Max(0.01f, radius);
    }

    void InitInfluences(bool gameLoading)
    {
        if (structureInfluences == null)
            return;
        structureInfluences.Init(this);
        // On a load the influence lists and flags come from the save.
        if (!gameLoading && structureSettings != null)
        {
            foreach (var type in structureSettings.essentialInfluencesIn.Concat(structureSettings.nonessentialInfluencesIn).Concat(structureSettings.boosterInfluencesIn))
                structureInfluences.AddInfluenceIn(type);
            foreach (var influenceOut in structureSettings.influencesOut)
                structureInfluences.AddInfluenceOut(influenceOut.type, influenceOut.radius, influenceOut.fullOverlap, influenceOut.influenceSelf);
        }
    }

    #endregion

    #region Operational state

    public bool IsOperational()
    {
        return isOperational;
    }

    bool ComputeIsOperational()
    {
        if (!IsAlive() || !IsOnGround() || isBeingPrinted || isBeingRecycled || structureSettings == null)
            return false;
        foreach (var type in structureSettings.essentialInfluencesIn)
        {
            if (!IsInfluencedBy(type) && !ProvidesOwnInfluence(type))
                return false;
        }
        return true;
    }

    /// <summary>
    /// A structure covers an influence it sends itself, except energy for a relay, which only
    /// works while the network feeds it.
    /// </summary>
    bool ProvidesOwnInfluence(StructureInfluenceType type)
    {
        if (!SendsInfluence(type))
            return false;
        return type != StructureInfluenceType.Energy || isEnergySource;
    }

    bool SendsInfluence(StructureInfluenceType type)
    {
        foreach (var influenceOut in influencesOut)
        {
            if (influenceOut.type == type && influenceOut.radius > 0)
                return true;
        }
        return false;
    }

    bool NeedsInfluence(StructureInfluenceType type)
    {
        return structureSettings != null && structureSettings.essentialInfluencesIn.Contains(type);
    }

    /// <summary>
    /// Recomputes isOperational and, on a change, lets the structure react and raises
    /// isOperationalChanged.
    /// </summary>
    protected void UpdateOperational()
    {
        bool operational = ComputeIsOperational();
        if (operational == isOperational)
            return;

        isOperational = operational;
        // A stopped structure may send again once it works again; the network decides anew.
        if (!operational)
            _forcedNotSendingInfluences = false;

        OnIsOperationalChanged(operational);

        if (isOperationalChanged != null)
            isOperationalChanged(this, operational);
    }

    /// <summary>
    /// The structure started or stopped working. The base starts or stops sending influences and
    /// updates the look and the actions; subclasses start or stop their own work.
    /// </summary>
    protected virtual void OnIsOperationalChanged(bool isOperational)
    {
        UpdateSendingInfluences();
        UpdateShowingIsOperational();
        _healthBar.RefreshDisplay();
        RefreshActionStates();
    }

    /// <summary>
    /// A landed structure that doesn't work freezes its animation; working, flying and printing
    /// ones are shown as they are.
    /// </summary>
    protected virtual void UpdateShowingIsOperational()
    {
        if (animator == null)
            return;
        if (isBeingPrinted || (!isOperational && IsAlive() && IsOnGround()))
            animator.speed = 0f;
        else
            animator.speed = 1f;
    }

    #endregion

    #region Sending and receiving

    void UpdateReceivingInfluences()
    {
        if (structureInfluences != null)
            structureInfluences.isReceivingInfluences = IsAlive() && IsOnGround() && !isBeingPrinted;
    }

    void UpdateSendingInfluences()
    {
        SetSendingInfluences(isOperational && !_forcedNotSendingInfluences);
    }

    void SetSendingInfluences(bool send)
    {
        if (structureInfluences == null || structureInfluences.isSendingInfluences == send)
            return;
        structureInfluences.isSendingInfluences = send;
        if (player != null && player.structures != null)
        {
            if (send)
                player.structures.RegisterInfluencingStructure(this);
            else
                player.structures.DeregisterInfluencingStructure(this);
        }
    }

    /// <summary>
    /// Called by the energy network for a relay that no energy source reaches: it stops sending
    /// until it stops working or leaves the ground.
    /// </summary>
    public void ForceNotSendingInfluences()
    {
        _forcedNotSendingInfluences = true;
        SetSendingInfluences(false);
    }

    void StructureInfluences_influencesInChanged()
    {
        OnStructureInfluencesInfluencesInChanged();
    }

    /// <summary>
    /// The influences reaching the structure changed.
    /// </summary>
    protected virtual void OnStructureInfluencesInfluencesInChanged()
    {
        UpdateOperational();
        if (influencesInChanged != null)
            influencesInChanged(this, influencesIn);
    }

    #endregion

    #region Influence queries

    public StructureInfluenceOut GetInfluenceOut(StructureInfluenceType type)
    {
        if (structureInfluences != null)
            return structureInfluences.GetInfluenceOut(type);
        StructureInfluenceOut influenceOut;
        if (structureSettings != null && structureSettings.GetInfluenceOut(type, out influenceOut))
            return influenceOut;
        return new StructureInfluenceOut { type = type, radius = 0 };
    }

    public bool IsInfluencedBy(StructureInfluenceType type)
    {
        return structureInfluences != null && structureInfluences.IsInfluencedBy(type);
    }

    /// <summary>
    /// Whether source sends influence type to this structure.
    /// </summary>
    public bool IsInfluencedBy(StructureInfluenceType type, StructureController source)
    {
        return structureInfluences != null && source != null && source.structureInfluences != null && structureInfluences.IsInfluencedBy(type, source.structureInfluences);
    }

    /// <summary>
    /// Whether this structure sends influence type to target.
    /// </summary>
    public bool IsInfluencingWith(StructureInfluenceType type, StructureController target)
    {
        return structureInfluences != null && target != null && target.structureInfluences != null && structureInfluences.IsInfluencingWith(type, target.structureInfluences);
    }

    /// <summary>
    /// Structures in reach that this structure currently influences with type.
    /// </summary>
    public IEnumerable<StructureController> NearbyStructuresInfluencedBy(StructureInfluenceType type)
    {
        if (structureInfluences == null)
            return Enumerable.Empty<StructureController>();
        return structureInfluences.NearbyStructureInfluencesInfluencedBy(type).Select(x => x.structure).Where(x => x != null);
    }

    /// <summary>
    /// Structures in reach of this structure's influence type that can receive it.
    /// </summary>
    public IEnumerable<StructureController> NearbyStructuresWithInfluenceIn(StructureInfluenceType type)
    {
        if (structureInfluences == null)
            return Enumerable.Empty<StructureController>();
        return structureInfluences.NearbyStructureInfluencesWithInfluenceIn(type).Select(x => x.structure).Where(x => x != null);
    }

    /// <summary>
    /// Structures whose influence type reaches this structure.
    /// </summary>
    public IEnumerable<StructureController> NearbyStructuresWithInfluenceOut(StructureInfluenceType type)
    {
        if (structureInfluences == null)
            return Enumerable.Empty<StructureController>();
        return structureInfluences.NearbyStructureInfluencesWithInfluenceOut(type).Select(x => x.structure).Where(x => x != null);
    }

    #endregion

    #region Influence display

    public void ShowInfluenceOutArea(StructureInfluenceType type)
    {
        if (structureInfluences != null)
            structureInfluences.ShowInfluenceOutArea(type);
    }

    public void HideInfluenceOutArea(StructureInfluenceType type)
    {
        if (structureInfluences != null)
            structureInfluences.HideInfluenceOutArea(type);
    }

    /// <summary>
    /// Shows the reach of influence type on the minimap.
    /// </summary>
    public void ShowMinimapInfluence(StructureInfluenceType type)
    {
        if (!GameLogic.instanceExists || GameLogic.instance.miniMapRenderer == null)
            return;
        HideMinimapInfluence();
        var influenceOut = GetInfluenceOut(type);
        if (influenceOut.radius <= 0)
            return;
        Color color = commonStructureSettings != null ? commonStructureSettings.MiniMapIconInfluenceColor : Color.white;
        _miniMapInfluenceRef = GameLogic.instance.miniMapRenderer.ShowIcon(transform, influenceOut.radius, MiniMapRenderer.EMiniMapIcon.INFLUENCE, MiniMapRenderer.EArrayOffset.BUILDING, false, color);
    }

    public void HideMinimapInfluence()
    {
        if (_miniMapInfluenceRef != null)
        {
            if (GameLogic.instanceExists && GameLogic.instance.miniMapRenderer != null)
                GameLogic.instance.miniMapRenderer.RemoveIcon(_miniMapInfluenceRef);
            _miniMapInfluenceRef = null;
        }
    }

    #endregion
}
