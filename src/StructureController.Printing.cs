using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Printing and recycling. A printed structure is spawned inside its printer (isBeingPrinted) and
/// raised out of it; Printed() releases it into the game. A recycler marks a structure, lands on
/// it and recycles it: the structure is then removed without a destruction effect.
/// </summary>
public abstract partial class StructureController
{
    #region Printing state

    // Made per instance (never shared with the prefab); StructureManager listens before Init.
    [NonSerialized]
    UnityEvent _onPrinted;

    public bool isBeingPrinted { get; private set; }

    /// <summary>
    /// Invoked once the print is done and the structure joined the game.
    /// </summary>
    public UnityEvent onPrinted
    {
        get
        {
            if (_onPrinted == null)
                _onPrinted = new UnityEvent();
            return _onPrinted;
        }
    }

    /// <summary>
    /// How deep below the printer's spawn point the pivot sits: x when the print is done, y when
    /// it starts. By default the model starts fully below the floor and ends with its pivot on it.
    /// </summary>
    public Vector2 minMaxPrintHeight
    {
        get
        {
            if (_minMaxPrintHeight != Vector2.zero)
                return _minMaxPrintHeight;
            return new Vector2(0f, Mathf.Max(0f, localBounds.max.y));
        }
    }

    #endregion

    #region Printing

    /// <summary>
    /// The printer finished: the structure joins the game and takes off.
    /// </summary>
    public void Printed()
    {
        if (!isBeingPrinted || !IsAlive())
            return;
        isBeingPrinted = false;

        DestroyPrintColliders();
        if (structureMover != null)
            structureMover.Printed();
        RegisterInGame(true);

        UpdateReceivingInfluences();
        UpdateInteractive();
        UpdateOperational();
        UpdateMiniMapIcon();
        _healthBar.RefreshDisplay();

        OnPrintedInternal();

        onPrinted.Invoke();

        RefreshActionStates();
    }

    /// <summary>
    /// Lets subclasses release their parts (drones, traps) when the print is done. The base wakes
    /// the model from its birth pose.
    /// </summary>
    protected virtual void OnPrintedInternal()
    {
        UpdateShowingIsOperational();
        if (animator != null && animator.enabled)
            ResetHit();
    }

    /// <summary>
    /// The print was cancelled: the half-printed structure is removed.
    /// </summary>
    public void CancelPrinting()
    {
        if (!isBeingPrinted)
            return;
        RemoveSilently(ReasonOfDeath.RemovedFromGame);
    }

    /// <summary>
    /// The colliders the structure uses while it stands in the printer.
    /// </summary>
    public virtual void ActivatePrintColliders()
    {
        if (_printCollidersRoot != null)
            _printCollidersRoot.SetActive(true);
    }

    public virtual void DeactivatePrintColliders()
    {
        if (_printCollidersRoot != null)
            _printCollidersRoot.SetActive(false);
    }

    /// <summary>
    /// The print colliders are no longer needed once the structure is out of the printer.
    /// </summary>
    protected virtual void DestroyPrintColliders()
    {
        if (_printCollidersRoot != null)
        {
            _printCollidersRoot.SetActive(false);
            UnityEngine.Object.Destroy(_printCollidersRoot);
            _printCollidersRoot = null;
        }
    }

    #endregion

    #region Recycling state

    Pool _recycleTargetEffectPool;
    GameObject _recycleTargetEffectInstance;

    /// <summary>
    /// The recycler that chose this structure, null when none did.
    /// </summary>
    public RecycleController markerRecycleBuilding { get; private set; }

    public bool isMarkedForRecycling { get { return markerRecycleBuilding != null; } }

    public bool isBeingRecycled { get; private set; }

    #endregion

    #region Recycling

    /// <summary>
    /// Whether a recycler may take this structure: one the settings allow, standing alive on the
    /// ground, out of the printer. The HQ is never recycled.
    /// </summary>
    public virtual bool CanBeRecycled()
    {
        return structureSettings != null && structureSettings.canBeRecycled && !(this is HQController)
            && IsAlive() && IsOnGround() && !isBeingPrinted && !isBeingRecycled;
    }

    public void MarkForRecycling(RecycleController recycler)
    {
        if (markerRecycleBuilding == recycler || recycler == null)
            return;
        markerRecycleBuilding = recycler;
        OnIsMarkedForRecyclingChanged();
    }

    public void UnmarkedForRecycling()
    {
        if (markerRecycleBuilding == null)
            return;
        markerRecycleBuilding = null;
        OnIsMarkedForRecyclingChanged();
    }

    /// <summary>
    /// The mark changed: the recycle target effect shows on a marked structure.
    /// </summary>
    protected virtual void OnIsMarkedForRecyclingChanged()
    {
        if (isMarkedForRecycling && !isBeingRecycled)
            ShowRecycleTargetEffect();
        else
            HideRecycleTargetEffect();
        RefreshActionStates();
    }

    /// <summary>
    /// The recycler started to land on the structure: it stops working and can't be used any more.
    /// </summary>
    public void StartBeingRecycled(RecycleController recycler)
    {
        if (isBeingRecycled)
            return;
        markerRecycleBuilding = recycler;
        isBeingRecycled = true;
        OnRecyclingStart();
    }

    /// <summary>
    /// Recycling began. The base hides the target mark, stops repairs and takes the structure out
    /// of work and interaction.
    /// </summary>
    protected virtual void OnRecyclingStart()
    {
        HideRecycleTargetEffect();
        StopBeingRepaired();
        UpdateInteractive();
        UpdateOperational();
        RefreshActionStates();
    }

    /// <summary>
    /// The recycler is done: the structure is removed without a destruction effect.
    /// </summary>
    public void FinishBeingRecycled(RecycleController recycler)
    {
        if (!isBeingRecycled)
            StartBeingRecycled(recycler);
        RemoveSilently(ReasonOfDeath.Recycled);
    }

    void ShowRecycleTargetEffect()
    {
        if (_recycleTargetEffectInstance != null)
            return;
        var pool = commonStructureSettings != null ? commonStructureSettings.recycleTargetEffectPool : null;
        if (pool != null)
        {
            _recycleTargetEffectPool = pool;
            _recycleTargetEffectInstance = pool.TakeInstance(inactiveInstance =>
            {
                inactiveInstance.transform.SetParent(transform, false);
                inactiveInstance.transform.localPosition = Vector3.zero;
            });
        }
    }

    void HideRecycleTargetEffect()
    {
        if (_recycleTargetEffectInstance != null)
        {
            if (_recycleTargetEffectPool != null)
                _recycleTargetEffectPool.ReturnInstance(_recycleTargetEffectInstance);
            else
                UnityEngine.Object.Destroy(_recycleTargetEffectInstance);
            _recycleTargetEffectInstance = null;
            _recycleTargetEffectPool = null;
        }
    }

    #endregion
}
