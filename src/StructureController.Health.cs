using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Extensions.UnityEngine;

/// <summary>
/// Health, damage, death and repair of a structure. Hit points live in the Health component; this
/// part turns its events into the structure's IHealth events, the low and mid health looks, the
/// health bar, attack warnings, and the death and removal of the structure.
/// </summary>
public abstract partial class StructureController
{
    /// <summary>
    /// At or below this ratio the structure shows its low health look and can't take off.
    /// </summary>
    protected const float LOW_HEALTH_RATIO = 0.25f;

    /// <summary>
    /// At or below this ratio (and above the low one) the structure shows its mid health look.
    /// </summary>
    protected const float MID_HEALTH_RATIO = 0.5f;

    /// <summary>
    /// Seconds between two "under attack" warnings of the same structure.
    /// </summary>
    const float ATTACK_WARNING_INTERVAL = 10f;

    /// <summary>
    /// Seconds the structure stays in the scene after its death when it has no destruction effect.
    /// </summary>
    const float DEFAULT_DESTROY_DELAY = 5f;

    static readonly int animHitID = Animator.StringToHash("hit");

    #region Health events

    public event Action<IHealth, float> healthValueChanged;
    public event Action<IHealth> died;
    public event Action<IHealth, bool> isDamagedChanged;

    #endregion

    #region Health state

    Health _health;
    Health health
    {
        get
        {
            // Looked up lazily: settings read the max health from the prefab, which is never awake.
            if (_health == null)
                _health = GetComponent<Health>();
            return _health;
        }
    }

    bool _dead;
    ISaveLoad _lastDamageSource;
    float _attackWarningTimeLeft;
    bool _tooDamagedToLift;

    readonly ModelHealthEffect _healthEffect = new ModelHealthEffect();
    List<RepairController> _beingRepairedBy = new List<RepairController>();

    public ReasonOfDeath reasonOfDeath { get; private set; }

    /// <summary>
    /// True while a structure that was dead in the save is taken away after loading.
    /// </summary>
    protected bool isBeingRemovedOnLoad { get; private set; }

    // A model without renderers has no health looks (the effect indexes its first renderer).
    public bool lowHealthEffectShown { get { return _renderers.renderersNormalCount > 0 && _healthEffect.lowHealthEffectShown; } }

    public bool midHealthEffectShown { get { return _renderers.renderersNormalCount > 0 && _healthEffect.midHealthEffectShown; } }

    public bool isBeingRepaired { get { return _beingRepairedBy.Count > 0; } }

    /// <summary>
    /// Whether a repair building may heal the structure now (resources are its own business).
    /// </summary>
    public bool canBeRepaired
    {
        get { return IsAlive() && IsDamaged() && IsOnGround() && !isBeingPrinted && !isBeingRecycled; }
    }

    public bool isInvulnerable
    {
        get { return health != null && health.isInvulnerable; }
        set
        {
            if (health != null)
                health.isInvulnerable = value;
        }
    }

    public GameObject aimTarget { get { return _aimTarget != null ? _aimTarget : gameObject; } }

    public string targetTag { get { return gameObject.tag; } }

    #endregion

    #region Setup

    void AwakeHealth()
    {
        if (health != null)
        {
            health.healthValueChanged += Health_healthValueChanged;
            health.isDamagedChanged += Health_isDamagedChanged;
            health.damaged += Health_damaged;
            health.died += Health_died;
        }

        // An empty exclusion list is kept as null, which the health effect reads as "none".
        if (_renderersNoLowHealthMaterial != null && _renderersNoLowHealthMaterial.Count == 0)
            _renderersNoLowHealthMaterial = null;
        if (_renderersNoMidHealthMaterial != null && _renderersNoMidHealthMaterial.Count == 0)
            _renderersNoMidHealthMaterial = null;
    }

    void InitHealth()
    {
        var common = commonStructureSettings;
        _healthBar.Init(GameLogic.instanceExists ? GameLogic.instance.healthBarManager : null, this, common != null ? common.healthBarPool : null, ShouldDisplayHealthBar, HealthRatio);
        UpdateHealthEffects();
    }

    bool ShouldDisplayHealthBar()
    {
        return IsAlive() && IsDamaged() && !isBeingPrinted && rendererEvents != null && rendererEvents.isVisible;
    }

    #endregion

    #region IHealth

    public float HealthValue()
    {
        return health != null ? health.HealthValue() : 0f;
    }

    public void SetHealthValue(float value)
    {
        if (health != null)
            health.SetHealthValue(value);
    }

    public float MaxHealthValue()
    {
        return health != null ? health.MaxHealthValue() : 0f;
    }

    public void SetMaxHealthValue(float value)
    {
        if (health != null)
            health.SetMaxHealthValue(value);
    }

    public float HealthRatio()
    {
        return health != null ? health.HealthRatio() : 0f;
    }

    public void Damage(Damage damage, ISaveLoad DamageSource = null)
    {
        if (!IsAlive() || health == null)
            return;
        BeforeDamage(DamageSource);
        health.Damage(damage);
    }

    public void Damage(float amount, ISaveLoad DamageSource = null)
    {
        if (!IsAlive() || health == null)
            return;
        BeforeDamage(DamageSource);
        health.Damage(amount);
    }

    public void Heal(float amount)
    {
        if (IsAlive() && health != null)
            health.Heal(amount);
    }

    public bool IsAlive()
    {
        return !_dead && health != null && health.IsAlive();
    }

    public bool IsDamaged()
    {
        return health != null && health.IsDamaged();
    }

    /// <summary>
    /// Whether enemies may pick the structure as a target: it stands on the ground, alive, and is
    /// neither in a printer nor being recycled.
    /// </summary>
    public bool CanBeAttacked()
    {
        return IsAlive() && IsOnGround() && !isBeingPrinted && !isBeingRecycled && !isInvulnerable;
    }

    /// <summary>
    /// Remembers who deals the damage (it names the reason of death) and reports storm damage and
    /// enemy attacks.
    /// </summary>
    void BeforeDamage(ISaveLoad damageSource)
    {
        _lastDamageSource = damageSource;
        if (damageSource is ElectricStorm && player != null && player.structures != null)
            player.structures.NotifyDamageFromStorm();
        if (GetReasonOfDeath(damageSource) == ReasonOfDeath.Enemy)
            NotifyAttacked();
    }

    static ReasonOfDeath GetReasonOfDeath(ISaveLoad damageSource)
    {
        if (damageSource is MaintenanceManager)
            return ReasonOfDeath.Maintenance;
        if (damageSource is EnemyController || damageSource is Hive || damageSource is MoleEsterController)
            return ReasonOfDeath.Enemy;
        return ReasonOfDeath.Environment;
    }

    #endregion

    #region Attack warnings

    /// <summary>
    /// An enemy hit the structure (a kamikaze blowing up on it, a rhino charging it).
    /// </summary>
    public void StructureAttacked(EnemyController attacker)
    {
        if (IsAlive())
            NotifyAttacked();
    }

    /// <summary>
    /// Warns the player that the structure is under attack, at most once per interval.
    /// </summary>
    void NotifyAttacked()
    {
        if (_attackWarningTimeLeft > 0f)
            return;
        _attackWarningTimeLeft = ATTACK_WARNING_INTERVAL;
        if (GameLogic.instanceExists && GameLogic.instance.miniMapRenderer != null)
            GameLogic.instance.miniMapRenderer.ShowWarning(transform);
    }

    /// <summary>
    /// Ticked by the player's attack warning manager: counts down until the next warning may show.
    /// </summary>
    public void UpdateAttackWarning(float deltaTime)
    {
        if (_attackWarningTimeLeft > 0f)
            _attackWarningTimeLeft = Mathf.Max(0f, _attackWarningTimeLeft - deltaTime);
    }

    /// <summary>
    /// Fog corrosion started on the structure: it flashes on the minimap.
    /// </summary>
    public void ShowCorrosionWarning()
    {
        if (GameLogic.instanceExists && GameLogic.instance.miniMapRenderer != null)
            GameLogic.instance.miniMapRenderer.ShowWarningLong(transform);
    }

    #endregion

    #region Health component events

    void Health_healthValueChanged(float value)
    {
        _healthBar.ratio = HealthRatio();
        UpdateHealthEffects();
        // Crossing the low band changes whether the structure may take off.
        bool tooDamagedToLift = IsAlive() && HealthRatio() <= LOW_HEALTH_RATIO;
        if (tooDamagedToLift != _tooDamagedToLift)
        {
            _tooDamagedToLift = tooDamagedToLift;
            if (!_gameLoading)
                RefreshActionStates();
        }
        if (healthValueChanged != null)
            healthValueChanged(this, value);
    }

    void Health_isDamagedChanged(bool damaged)
    {
        // The player's damaged list is part of the save, so it is left alone while loading.
        if (!_gameLoading && _registeredInGame && player != null && player.structures != null)
        {
            if (damaged)
                player.structures.RegisterDamagedStructure(this);
            else
                player.structures.DeregisterDamagedStructure(this);
        }
        _healthBar.RefreshDisplay();
        // Repair becomes possible or pointless.
        if (!_gameLoading)
            RefreshActionStates();
        if (isDamagedChanged != null)
            isDamagedChanged(this, damaged);
    }

    void Health_damaged(float delta)
    {
        // The hit reaction only plays where it can be seen.
        if (animator != null && animator.enabled && rendererEvents != null && rendererEvents.isVisible && animator.HasParameter(animHitID))
            animator.SetTrigger(animHitID);
    }

    void Health_died()
    {
        Die();
    }

    #endregion

    #region Health looks

    /// <summary>
    /// Picks the health look from the health ratio: low at or below LOW_HEALTH_RATIO, mid up to
    /// MID_HEALTH_RATIO, none above.
    /// </summary>
    void UpdateHealthEffects()
    {
        if (!IsAlive() || commonStructureSettings == null)
        {
            ResetHealthEffects();
            return;
        }
        float ratio = HealthRatio();
        if (ratio <= LOW_HEALTH_RATIO)
        {
            if (midHealthEffectShown)
                HideMidHealth();
            if (!lowHealthEffectShown)
                ShowLowHealth();
        }
        else if (ratio <= MID_HEALTH_RATIO)
        {
            if (lowHealthEffectShown)
                HideLowHealth();
            if (!midHealthEffectShown)
                ShowMidHealth();
        }
        else
        {
            ResetHealthEffects();
        }
    }

    void ResetHealthEffects()
    {
        if (lowHealthEffectShown)
            HideLowHealth();
        if (midHealthEffectShown)
            HideMidHealth();
    }

    protected virtual void ShowLowHealth()
    {
        var common = commonStructureSettings;
        if (common != null && _renderers.renderersNormalCount > 0)
            _healthEffect.ShowLowHealth(_renderers, common.lowHealthEffectMaterial, common.lowHealthEffectMaterialAnimation, _renderersNoLowHealthMaterial);
    }

    protected virtual void HideLowHealth()
    {
        _healthEffect.HideLowHealth(_renderers, _renderersNoLowHealthMaterial);
    }

    protected virtual void ShowMidHealth()
    {
        var common = commonStructureSettings;
        if (common != null && _renderers.renderersNormalCount > 0)
            _healthEffect.ShowMidHealth(_renderers, common.midHealthEffectMaterial, _renderersNoMidHealthMaterial);
    }

    protected virtual void HideMidHealth()
    {
        _healthEffect.HideMidHealth(_renderers, _renderersNoMidHealthMaterial);
    }

    /// <summary>
    /// Keeps the low health material off renderer (parts whose materials the subclass swaps).
    /// </summary>
    protected void AddNoLowHealthMaterial(Renderer renderer)
    {
        if (_renderersNoLowHealthMaterial == null)
            _renderersNoLowHealthMaterial = new List<Renderer>();
        if (!_renderersNoLowHealthMaterial.Contains(renderer))
            _renderersNoLowHealthMaterial.Add(renderer);
    }

    protected void RemoveNoLowHealthMaterial(Renderer renderer)
    {
        if (_renderersNoLowHealthMaterial != null)
        {
            _renderersNoLowHealthMaterial.Remove(renderer);
            if (_renderersNoLowHealthMaterial.Count == 0)
                _renderersNoLowHealthMaterial = null;
        }
    }

    protected void AddNoMidHealthMaterial(Renderer renderer)
    {
        if (_renderersNoMidHealthMaterial == null)
            _renderersNoMidHealthMaterial = new List<Renderer>();
        if (!_renderersNoMidHealthMaterial.Contains(renderer))
            _renderersNoMidHealthMaterial.Add(renderer);
    }

    protected void RemoveNoMidHealthMaterial(Renderer renderer)
    {
        if (_renderersNoMidHealthMaterial != null)
        {
            _renderersNoMidHealthMaterial.Remove(renderer);
            if (_renderersNoMidHealthMaterial.Count == 0)
                _renderersNoMidHealthMaterial = null;
        }
    }

    #endregion

    #region Death

    /// <summary>
    /// Destroys the structure at the player's request.
    /// </summary>
    public void SelfDestroy()
    {
        if (!IsAlive())
            return;
        reasonOfDeath = ReasonOfDeath.SelfDestruct;
        Kill();
    }

    /// <summary>
    /// Brings health to zero, which raises the death through the Health component.
    /// </summary>
    void Kill()
    {
        if (health != null && health.IsAlive())
            health.SetHealthValue(0f);
        // Without a Health component (or with one already at zero) the death is raised here.
        Die();
    }

    void Die()
    {
        if (_dead)
            return;
        if (reasonOfDeath == ReasonOfDeath.None)
            reasonOfDeath = GetReasonOfDeath(_lastDamageSource);
        _dead = true;

        OnDied();

        if (died != null)
            died(this);
    }

    /// <summary>
    /// The structure died: it leaves the player's structures, stops working and influencing, falls
    /// or stays as a wreck and is removed after its destruction effect. Subclasses release their
    /// own parts before calling the base.
    /// </summary>
    protected virtual void OnDied()
    {
        UpdateInteractive();
        UpdateOperational();
        SetSendingInfluences(false);
        if (structureInfluences != null)
            structureInfluences.isReceivingInfluences = false;

        StopBeingRepaired();
        if (isMarkedForRecycling && !isBeingRecycled)
            UnmarkedForRecycling();

        bool diedOnGround = IsOnGround();
        // The mover leaves its sector and the landed/flying lists first, while the energy network
        // still knows the structure.
        if (structureMover != null)
            structureMover.StructureDied();
        DeregisterFromGame();

        ResetHealthEffects();
        _healthBar.RefreshDisplay();
        HideOnMiniMap();
        HideMinimapInfluence();
        ClearDestinationController();
        ClearAlerts();
        DisableGameColliders();
        UpdateShowingIsOperational();
        RefreshActionStates();

        float destroyDelay = 0f;
        if (!_silentRemoval && !isBeingRemovedOnLoad)
            destroyDelay = ShowDestruction(diedOnGround);
        else
            _renderers.DisableRenderers();

        if (gameObject.activeInHierarchy)
            StartCoroutine(DestroyAfterDeath(destroyDelay));
        else
            Destroy();
    }

    /// <summary>
    /// Plays the destruction prefab of the structure where it died and returns how long the wreck
    /// stays before the structure is removed.
    /// </summary>
    float ShowDestruction(bool diedOnGround)
    {
        float delay = DEFAULT_DESTROY_DELAY;
        var pool = structureSettings != null ? structureSettings.destructionPrefabPool : null;
        if (pool != null)
        {
            GameObject instance = pool.TakeInstance(transform.position, transform.rotation);
            var destruction = instance.GetComponent<StructureDestruction>();
            if (destruction != null)
            {
                destruction.OnDestructionFinished += d =>
                {
                    pool.ReturnInstance(d.gameObject);
                };
                destruction.Init(this, diedOnGround);
                delay = Mathf.Max(0f, destruction.destroyTime - Time.time);
            }
            // The wreck stands in for the model from now on.
            _renderers.DisableRenderers();
        }

        if (diedOnGround && commonStructureSettings != null && commonStructureSettings.ExplosionDecalPrefab != null)
            DecalSpawner.Spawn(commonStructureSettings.ExplosionDecalPrefab, transform.position, radius * 2f, 10f);

        return delay;
    }

    IEnumerator DestroyAfterDeath(float delay)
    {
        if (delay > 0f)
            yield return new WaitForSeconds(delay);
        while (GameLogic.isLoadingSaving)
            yield return new WaitWhileLoadingSaving();
        Destroy();
    }

    #endregion

    #region Repair

    /// <summary>
    /// Why the structure can't be repaired now.
    /// </summary>
    public ECanBeRepairedReason CanBeRepairedReason()
    {
        ECanBeRepairedReason reason = ECanBeRepairedReason.Yes;
        if (!IsDamaged())
            reason |= ECanBeRepairedReason.IsDamaged;
        if (!IsOnGround())
            reason |= ECanBeRepairedReason.IsOnGround;
        if (!RepairersInRange().Any())
            reason |= ECanBeRepairedReason.IsInRangeOfRepair;
        // Repairs are paid in resources A and B, of which at least one unit each must be at hand.
        if (player != null && player.resources != null)
        {
            var available = player.resources.usableResources;
            if (available.resourceA < 1f || available.resourceB < 1f)
                reason |= ECanBeRepairedReason.MissingResources;
        }
        return reason;
    }

    /// <summary>
    /// Operational repair buildings whose repair influence reaches this structure.
    /// </summary>
    IEnumerable<RepairController> RepairersInRange()
    {
        if (structureInfluences == null)
            return Enumerable.Empty<RepairController>();
        return structureInfluences.NearbyStructureInfluencesInfluencingWith(StructureInfluenceType.Repair)
            .Select(x => x.structure as RepairController)
            .Where(x => x != null && x.isOperational);
    }

    /// <summary>
    /// Asks every repair building in reach to repair this structure.
    /// </summary>
    public void RequestStartRepair()
    {
        if (!canBeRepaired)
            return;
        foreach (var repairer in RepairersInRange().ToList())
            repairer.StartRepair(this);
        RefreshActionStates();
    }

    /// <summary>
    /// Asks the repair buildings repairing this structure to stop.
    /// </summary>
    public void RequestStopRepair()
    {
        StopBeingRepaired();
        RefreshActionStates();
    }

    void StopBeingRepaired()
    {
        foreach (var repairer in _beingRepairedBy.ToList())
        {
            if (repairer != null)
                repairer.StopRepair(this);
        }
        _beingRepairedBy.Clear();
    }

    public void RegisterBeingRepairedBy(RepairController repairer)
    {
        if (repairer != null && !_beingRepairedBy.Contains(repairer))
        {
            _beingRepairedBy.Add(repairer);
            if (_beingRepairedBy.Count == 1)
                RefreshActionStates();
        }
    }

    public void DeregisterBeingRepairedBy(RepairController repairer)
    {
        if (_beingRepairedBy.Remove(repairer) && _beingRepairedBy.Count == 0)
            RefreshActionStates();
    }

    /// <summary>
    /// Sets the repair action: active while being repaired, enabled when a repair can start,
    /// disabled otherwise (the UI then explains why).
    /// </summary>
    void RefreshRepairState()
    {
        ActState repairState;
        if (!IsAlive() || isBeingPrinted || isBeingRecycled)
            repairState = ActState.Hidden;
        else if (isBeingRepaired)
            repairState = ActState.Active;
        else if (CanBeRepairedReason() == ECanBeRepairedReason.Yes)
            repairState = ActState.Enabled;
        else
            repairState = ActState.Disabled;
        actionStates[(int)EAction.Repair] = repairState;
    }

    #endregion
}
