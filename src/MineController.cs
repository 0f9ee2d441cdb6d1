/*
 * Drives a ResourceProducer so that a building which lands on a sector's resource deposit can
 * extract from it. Mining depends on several flags working together. isMiningEnabled is the on/off
 * state. canMineCurrentSectorResource is true while the mine is registered on a compatible
 * resource within landing tolerance. For collectable producers, the player's collectable target
 * also gates mining, and canMine combines all of these with isOperational. Landing registers the
 * mine on the resource and starts production, while takeoff, death and depletion deregister or
 * stop it. The producer's isProducingChanged event drives animation, looping sound, show/hide
 * events, sector registration and depletion messages. Research completion swaps in upgraded rates,
 * and save/load restores the flags and restarts production once loading finishes.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(ResourceProducer))]
public class MineController : BuildingController {
  /// <summary>
  /// Taken from the settings object in Init; it stays null if the settings carry no
  /// MineSubsettings, and then production rates are never assigned.
  /// </summary>
  public MineSubsettings mineSubsettings { get; private set; }
  public bool isMining { get { return resourceProducer.isProducing; } }

  bool _isMiningEnabled;
  public bool isMiningEnabled {
    get { return _isMiningEnabled; }
    // Assigning always refreshes action states, even when the value is unchanged, so the Mine and
    // MineDisable buttons follow every assignment.
    private set {
      _isMiningEnabled = value;
      RefreshActionStates();
    }
  }

  bool _canMineCurrentSectorResource;
  public bool canMineCurrentSectorResource {
    get { return _canMineCurrentSectorResource; }
    // Only a real change has effects, and they run in order: action states first, then listeners,
    // then canMine is recomputed, then the paused alert is refreshed against the new value.
    set {
      if (_canMineCurrentSectorResource != value) {
        _canMineCurrentSectorResource = value;
        RefreshActionStates();
        if (canMineCurrentSectorResourceChanged != null) {
          canMineCurrentSectorResourceChanged(this, value);
        }
        UpdateCanMine();
        RefreshMinePausedAlert();
      }
    }
  }
  public event System.Action<MineController, bool> canMineCurrentSectorResourceChanged;

  bool _canMine;
  public bool canMine {
    get { return _canMine; }
    set {
      // Listeners hear only transitions; assigning the same value again raises nothing.
      if (_canMine != value) {
        _canMine = value;
        if (canMineChanged != null) {
          canMineChanged(this, value);
        }
      }
    }
  }
  public event System.Action<MineController, bool> canMineChanged;

  /// <summary>
  /// True only when the mine sits on a resource it can mine, produces collectables, and the
  /// player's target for the collectable type mapped from this sector's resource type is reached;
  /// while it holds, CanEnableMining returns false.
  /// </summary>
  public bool collectableResourceTargetReachedOnCurrentSectorResource {
    get {
      return
        canMineCurrentSectorResource &&
        producesCollectableResources &&
        player.resources.IsCollectableResourceTargetReached(GameResources.ResourceTypeToCollectableResourceType(sector.resourceSettings.resourceType));
    }
  }

  public bool producesUsableResources {
    get {
      return usableResourcesProductionPerSecond.AnyBiggerThan(UsableResources.zero);
    }
  }

  public bool producesCollectableResources {
    get {
      return collectableResourcesProductionPerSecond.AnyBiggerThan(CollectableResources.zero);
    }
  }

  public UsableResources usableResourcesProductionPerSecond { get { return resourceProducer.usableResourcesProductionPerSecond; } }
  public CollectableResources collectableResourcesProductionPerSecond { get { return resourceProducer.collectableResourcesProductionPerSecond; } }

  [Header("Mining")]
  public UnityEvent onMiningShow;
  public UnityEvent onMiningHide;

  /// <summary>
  /// False once upgraded, so Upgrade cannot apply twice, and also false when no subsettings exist
  /// or no upgrade research is configured.
  /// </summary>
  public bool CanBeUpgraded {
    get { return !IsUpgraded && mineSubsettings != null && mineSubsettings.researchUpgrade != EResearch.None; }
  }

  public bool IsUpgraded { get; private set; }

  public event System.Action<MineController, bool> OnIsUpgradedChanged;

  public UnityEvent onMiningUpgraded;

  /// <summary>
  /// Public delegate field rather than an event; it is raised at the end of every producer state
  /// change with the new mining state.
  /// </summary>
  public System.Action<MineController, bool> OnIsMiningChanged;

  /// <summary>
  /// Only the sector is stored and the target resource is read through it, so a null sector means
  /// no target; this is also the value that gets saved.
  /// </summary>
  Sector _targetSector;
  public SectorResource targetSectorResource {
    get { return _targetSector == null ? null : _targetSector.sectorResource; }
  }

  ResourceProducer resourceProducer;

  /// <summary>
  /// Handle to the looping mining sound; it is null while no sound plays, which stops
  /// StartActiveSound from starting a second loop.
  /// </summary>
  AudioSource _ActiveAudioSource;

  protected const string ANIM_STATE_MINING_NAME = "Mining";
  protected static int animStateMiningID = Animator.StringToHash(ANIM_STATE_MINING_NAME);
  private const string ANIM_MINING_NAME = "mining";
  private static int animMiningID = Animator.StringToHash(ANIM_MINING_NAME);
  /// <summary>
  /// Shared limit for two checks: how close the mine must be to the resource to register on
  /// landing, and how far a new destination may drift before the target is dropped.
  /// </summary>
  private const float RESOURCE_LAND_DISTANCE_TOLERANCE = 2f;

  /// <summary>
  /// When the mine is on a minable resource and allowed to mine, exactly one of Mine and
  /// MineDisable is Enabled: Mine while mining is enabled, MineDisable otherwise. In every other
  /// case both are hidden.
  /// </summary>
  public override void RefreshActionStates() {
    if (canMineCurrentSectorResource && CanEnableMining()) {
      if (isMiningEnabled) {
        actionStates[(int)Action.Mine] = ActState.Enabled;
        actionStates[(int)Action.MineDisable] = ActState.Hidden;
      } else {
        actionStates[(int)Action.Mine] = ActState.Hidden;
        actionStates[(int)Action.MineDisable] = ActState.Enabled;
      }
    } else {
      actionStates[(int)Action.Mine] = ActState.Hidden;
      actionStates[(int)Action.MineDisable] = ActState.Hidden;
    }
    base.RefreshActionStates();
  }

  /// <summary>
  /// The awaked guard lets Awake run only once, so the producer handler is subscribed a single
  /// time; setting isMiningEnabled also refreshes action states.
  /// </summary>
  protected override void Awake() {
    if (awaked) {
      return;
    }
    base.Awake();
    resourceProducer = GetComponent<ResourceProducer>();
    if (resourceProducer != null) {
      resourceProducer.isProducingChanged += ResourceProducer_onIsProducingChanged;
    }
    isMiningEnabled = true;
  }

  protected override void OnDestroy() {
    base.OnDestroy();
    StopActiveSound();
  }

  public override void Init(
      bool gameLoading,
      Player player,
      NavigationManager navigationManager,
      SectorManager sectorManager,
      StructureSettings settings,
      bool isBeingPrinted
  ) {
    // The base runs first so that player and settings are in place before the producer is
    // initialised with the player's resource pool and given the base rates.
    base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);
    mineSubsettings = settings.GetComponent<MineSubsettings>();
    if (resourceProducer != null) {
      resourceProducer.Init(player.resources);
      if (mineSubsettings != null) {
        resourceProducer.usableResourcesProductionPerSecond = mineSubsettings.usableResourcesProductionPerSecond;
        resourceProducer.collectableResourcesProductionPerSecond = mineSubsettings.collectableResourcesProductionPerSecond;
      }
    }
    isMiningEnabled = true;
    // While loading, the upgrade check is skipped, because DoLoadGame restores upgraded rates and
    // DoOnLoadFinished registers the research handler.
    if (!gameLoading && mineSubsettings.researchUpgrade != EResearch.None) {
      if (player.researchManager.IsResearchComplete(mineSubsettings.researchUpgrade)) {
        Upgrade();
      } else {
        player.researchManager.RegisterOnResearchCompletedHandler(mineSubsettings.researchUpgrade, ResearchManager_OnResearchCompleted);
      }
    }
    // Only collectable producers react to target changes; OnDied removes the handler
    // unconditionally, which is harmless in C# when it was never added.
    if (producesCollectableResources) {
      player.resources.collectableResourcesTargetsReachedChanged += CollectableResourcesTargetsReachedChanged_Handler;
    }
  }

  protected override void Start() {
    base.Start();
  }

  /// <summary>
  /// Does nothing if mining is already enabled or the collectable target blocks it; even then,
  /// StartMining only starts when canMine is true.
  /// </summary>
  public void EnableMining() {
    if (!isMiningEnabled && CanEnableMining()) {
      isMiningEnabled = true;
      StartMining();
    }
  }

  public void DisableMining() {
    if (isMiningEnabled) {
      isMiningEnabled = false;
      StopMining();
    }
  }

  /// <summary>
  /// Mines producing only usable resources always pass; collectable producers fail once the target
  /// for their current resource is reached.
  /// </summary>
  private bool CanEnableMining() {
    return !producesCollectableResources || !collectableResourceTargetReachedOnCurrentSectorResource;
  }

  void UpdateCanMine() {
    canMine = isOperational && canMineCurrentSectorResource && CanEnableMining();
  }

  /// <summary>
  /// The resource kind must match what the mine produces; for example, a mine with only usable
  /// production rejects a collectable resource.
  /// </summary>
  public bool CanMineSectorResource(SectorResource resource) {
    return resource != null && mineSubsettings != null && (
      (producesUsableResources && resource.resourceSettings.IsUsableResource()) ||
      (producesCollectableResources && resource.resourceSettings.IsCollectableResource())
    );
  }

  /// <summary>
  /// Convenience overload that discards the landing position and overlap details.
  /// </summary>
  public bool CanRelocateOnResource(SectorResource resource) {
    Vector3 landPosition;
    bool overlappingMover;
    bool overlappingLandDestination;
    return CanRelocateOnResource(resource, out landPosition, out overlappingMover, out overlappingLandDestination, null, null);
  }

  public bool CanRelocateOnResource(SectorResource resource, out Vector3 landPosition, out bool overlappingMover,
      out bool overlappingLandDestination, System.Collections.Generic.IList<IMover> overlappingMovers = null, System.Collections.Generic.IList<MoveDestination> overlappingLandDestinations = null) {
    // The result of CanRelocate is ignored; only the overlap outputs and resource compatibility
    // decide the answer.
    CanRelocate(resource.transform.position, out landPosition, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);
    return !overlappingMover && !overlappingLandDestination && CanMineSectorResource(resource);
  }

  /// <summary>
  /// Snaps the landing yaw to the nearest quarter turn relative to the resource's own yaw. Example:
  /// resource yaw 30 and desired yaw 100 give delta 70, which is under 135, so 90 is chosen and 90
  /// + 30 = 120 is returned.
  /// </summary>
  public Quaternion GetResourceDestinationRotation(SectorResource resource, Quaternion? desiredRotation) {
    float resourceRotation = resource.transform.eulerAngles.y;
    float r;
    if (desiredRotation == null) {
      Vector2 direction = UnitLocator.Location(resource.transform.position) - UnitLocator.Location(base.transform.position);
      // Vector2.Angle gives 0 to 180 degrees from the resource's forward, and the sign of the x
      // offset extends this to -180 to 180, a heading from the mine toward the resource.
      r = Vector2.Angle(Vector2.up, direction) * Mathf.Sign(direction.x);
    } else {
      r = ((Quaternion)desiredRotation).eulerAngles.y;
    }
    float delta = r - resourceRotation;
    // eulerAngles lie in 0 to 360, so delta starts above -360 and ends in [0, 360) after the wrap;
    // for example, 0 minus 10 gives -10, which becomes 350.
    while (delta < 0f) {
      delta += 360f;
    }
    float destinationRotation;
    if (delta < 45f) {
      destinationRotation = 0f;
    } else if (delta < 45f + 90f) {
      destinationRotation = 90f;
    } else if (delta < 45f + 90f * 2f) {
      destinationRotation = 90f * 2f;
    } else if (delta < 45f + 90f * 3f) {
      destinationRotation = 90f * 3f;
    } else {
      // A delta of 315 or more rounds up to a full turn; with resource yaw 10 and delta 350 this
      // gives 370, which the check below reduces to 10.
      destinationRotation = 90f * 4f;
    }
    destinationRotation += resourceRotation;
    if (destinationRotation > 360f) {
      destinationRotation -= 360f;
    }
    return Quaternion.Euler(0f, destinationRotation, 0f);
  }

  /// <summary>
  /// Any pending destination is cleared first; the resource becomes the target only if Relocate
  /// succeeds, otherwise the target is cleared.
  /// </summary>
  public bool RelocateOnResource(SectorResource resource, Quaternion? destinationRotation) {
    UnsetDestination();
    if (CanRelocateOnResource(resource)) {
      var ret = Relocate(resource.transform.position, true, GetResourceDestinationRotation(resource, destinationRotation));
      UpdateTargetSectorResource(ret ? resource : null);
      return ret;
    }
    return false;
  }

  /// <summary>
  /// Reached from Init or from the research handler; it swaps the producer to the upgraded rates
  /// and then notifies both C# and UnityEvent listeners.
  /// </summary>
  public void Upgrade() {
    if (CanBeUpgraded) {
      if (resourceProducer != null && mineSubsettings != null) {
        resourceProducer.usableResourcesProductionPerSecond = mineSubsettings.upgradedUsableResourcesProductionPerSecond;
        resourceProducer.collectableResourcesProductionPerSecond = mineSubsettings.upgradedCollectableResourcesProductionPerSecond;
      }
      IsUpgraded = true;
      if (OnIsUpgradedChanged != null) {
        OnIsUpgradedChanged(this, IsUpgraded);
      }
      if (onMiningUpgraded != null) {
        onMiningUpgraded.Invoke();
      }
    }
  }

  /// <summary>
  /// Keeps the target marker on the resource in step with the target while the mine is selected:
  /// the old marker is hidden only while in flight and not landing, and the new one is shown unless
  /// landing.
  /// </summary>
  protected void UpdateTargetSectorResource(SectorResource newSectorResource) {
    if (targetSectorResource != newSectorResource) {
      if (isSelected && targetSectorResource != null && !IsLanding() && !IsOnGround()) {
        targetSectorResource.HideMineTargetEffect(mineSubsettings.mineTargetEffectPool);
      }
      _targetSector = newSectorResource == null ? null : newSectorResource.sector;
      if (isSelected && newSectorResource != null && !IsLanding()) {
        newSectorResource.ShowMineTargetEffect(mineSubsettings.mineTargetEffectPool);
      }
    }
  }

  /// <summary>
  /// canMine must already be current, which is why callers run UpdateCanMine first; starting the
  /// producer fires ResourceProducer_onIsProducingChanged.
  /// </summary>
  protected void StartMining() {
    if (!resourceProducer.isProducing && canMine) {
      resourceProducer.StartProducingFromSector(sector);
    }
  }

  protected void StopMining() {
    if (resourceProducer.isProducing) {
      resourceProducer.StopProducing();
    }
  }

  /// <summary>
  /// A mine registered on a minable resource cannot be recycled.
  /// </summary>
  public override bool CanBeRecycled() {
    return base.CanBeRecycled() && !canMineCurrentSectorResource;
  }

  protected override void OnIsOperationalChanged(bool isOperational) {
    base.OnIsOperationalChanged(isOperational);
    // canMine is recomputed before StartMining, because StartMining checks it.
    UpdateCanMine();
    if (isOperational) {
      if (isMiningEnabled) {
        StartMining();
      }
    } else {
      StopMining();
    }
  }

  protected override void OnStructureMoverIsOnGroundChanged() {
    if (IsOnGround()) {
      base.OnStructureMoverIsOnGroundChanged();
      // Clearing the flag first means that setting it to true in RegisterOnSectorResource counts
      // as a change, so listeners and the paused alert fire on every landing.
      canMineCurrentSectorResource = false;
      UpdateTargetSectorResource(null);
      RegisterOnSectorResource();
      if (CanEnableMining()) {
        isMiningEnabled = true;
        StartMining();
      } else {
        isMiningEnabled = false;
        RefreshActionStates();
      }
    } else {
      // Deregistering clears canMineCurrentSectorResource, which makes the target-reached check
      // false, so CanEnableMining is true here and mining is re-enabled for the next landing.
      DeregisterOnSectorResource();
      if (CanEnableMining()) {
        isMiningEnabled = true;
      }
      base.OnStructureMoverIsOnGroundChanged();
    }
  }

  protected override void OnStructureMoverIsFlyingChanged() {
    base.OnStructureMoverIsFlyingChanged();
    // Once landing begins, the in-flight target marker is removed.
    if (isSelected && targetSectorResource != null && IsLanding()) {
      targetSectorResource.HideMineTargetEffect(mineSubsettings.mineTargetEffectPool);
    }
  }

  protected override void OnStructureMoverDestinationChanged(Vector3? destination) {
    base.OnStructureMoverDestinationChanged(destination);
    if (targetSectorResource != null && destination != null && RESOURCE_LAND_DISTANCE_TOLERANCE < UnitLocator.Distance((Vector3)destination, targetSectorResource.transform.position)) {
      //Land position chosen is too far from the destination resource, so we aren't longer targeting it
      UpdateTargetSectorResource(null);
    }
  }

  protected override void OnStructureMoverLandAtDestinationChanged(bool land) {
    base.OnStructureMoverLandAtDestinationChanged(land);
    // Any change to whether the mover lands at its destination drops the current resource target.
    UpdateTargetSectorResource(null);
  }

  protected override void IsSelectedChangedInternal(bool IsSelected) {
    base.IsSelectedChangedInternal(IsSelected);
    if (targetSectorResource != null && !IsLanding() && !IsOnGround()) {
      if (isSelected) {
        targetSectorResource.ShowMineTargetEffect(mineSubsettings.mineTargetEffectPool);
      } else {
        targetSectorResource.HideMineTargetEffect(mineSubsettings.mineTargetEffectPool);
      }
    }
  }

  protected override void OnDied() {
    // Unsubscribes from research, resource targets and the sector before stopping, so no handler
    // restarts mining during death.
    if (mineSubsettings.researchUpgrade != EResearch.None) {
      player.researchManager.DeregisterOnResearchCompletedHandler(mineSubsettings.researchUpgrade, ResearchManager_OnResearchCompleted);
    }
    player.resources.collectableResourcesTargetsReachedChanged -= CollectableResourcesTargetsReachedChanged_Handler;
    DeregisterOnSectorResource();
    StopMining();
    isMiningEnabled = false;
    base.OnDied();
  }

  protected override void OnRendererBecameVisible() {
    // A visible mine that is still mining resumes the Mining state at a random normalized time;
    // Update(0) applies that pose before the frame renders.
    if (isMining && animator.HasState(0, animStateMiningID)) {
      if (!animator.enabled) {
        ResetHit();
        animator.enabled = true;
        animator.Play(animStateMiningID, 0, Random.Range(0f, 1f));
        animator.Update(0f);
      }
    } else {
      base.OnRendererBecameVisible();
    }
    // The looping sound and show event are tied to visibility, matching their removal when the
    // renderer is hidden.
    if (isMining) {
      StartActiveSound();
      if (onMiningShow != null) {
        onMiningShow.Invoke();
      }
    }
  }

  protected override void OnRendererBecameInvisible() {
    base.OnRendererBecameInvisible();
    if (isMining) {
      StopActiveSound();
      if (onMiningHide != null) {
        onMiningHide.Invoke();
      }
    }
  }

  /// <summary>
  /// Registers only when the resource is compatible and within tolerance: landing 1.5 units from
  /// the resource registers, 2.5 does not. canMine is recomputed in every case.
  /// </summary>
  void RegisterOnSectorResource() {
    var resource = sector == null ? null : sector.sectorResource;
    if (resource != null && CanMineSectorResource(resource) && UnitLocator.Distance(base.transform.position, resource.transform.position) <= RESOURCE_LAND_DISTANCE_TOLERANCE) {
      canMineCurrentSectorResource = true;
      sector.RegisterMineOnResource(this);
      sector.OnResourcesFullReached += OnResourcesFullReached_Handler;
    }
    UpdateCanMine();
  }

  /// <summary>
  /// Unregisters from the sector only if the mine was registered, then clears the flag; that setter
  /// raises events only when the flag was true.
  /// </summary>
  void DeregisterOnSectorResource() {
    var resource = sector == null ? null : sector.sectorResource;
    if (resource != null && canMineCurrentSectorResource) {
      sector.DeregisterMineOnResource(this);
      sector.OnResourcesFullReached -= OnResourcesFullReached_Handler;
    }
    canMineCurrentSectorResource = false;
    UpdateCanMine();
  }

  private void StartActiveSound() {
    // The sound is played as a loop at the mine's position, and only when a sound manager instance
    // exists.
    if (_ActiveAudioSource == null && AL.SoundManager.SoundManager.instanceExists) {
      _ActiveAudioSource = AL.SoundManager.SoundManager.instance.PlaySoundEffectReference(mineSubsettings.activeSound, transform.position, true);
    }
  }

  private void StopActiveSound() {
    if (_ActiveAudioSource != null && AL.SoundManager.SoundManager.instanceExists) {
      AL.SoundManager.SoundManager.instance.StopSoundEffect(_ActiveAudioSource);
      _ActiveAudioSource = null;
    }
  }

  /// <summary>
  /// The alert is raised when the mine sits on a minable resource but the producer is idle.
  /// </summary>
  bool IsInMinePausedAlert() {
    return canMineCurrentSectorResource && !isMining;
  }

  void RefreshMinePausedAlert() {
    RefreshAlert(structureSettings.commonStructureSettings.minePausedAlert, IsInMinePausedAlert(), false);
  }

  /// <summary>
  /// Re-enables mining and tries to start it when the sector raises OnResourcesFullReached, unless
  /// the collectable target still blocks it.
  /// </summary>
  void OnResourcesFullReached_Handler(Sector sector) {
    if (CanEnableMining()) {
      isMiningEnabled = true;
      StartMining();
    }
  }

  /// <summary>
  /// Runs on every producer start or stop. Sector registration is skipped while loading, and sound
  /// and show/hide events fire only while visible, so they mirror the renderer callbacks.
  /// </summary>
  void ResourceProducer_onIsProducingChanged(bool isMining) {
    if (isMining) {
      if (!_gameLoading) {
        sector.RegisterStructureMining(this);
      }
      if (animator != null) {
        animator.SetBool(animMiningID, true);
      }
      if (rendererEvents.isVisible) {
        StartActiveSound();
        if (onMiningShow != null) {
          onMiningShow.Invoke();
        }
      }
    } else {
      if (!_gameLoading) {
        sector.DeregisterStructureMining(this);
      }
      // When both of the sector's resource pools equal zero, the stop is treated as depletion.
      // Mining is disabled, a minimap warning and an achievement step are issued, and a localized
      // message is posted: mining text if the mine produces usable resources, excavating text
      // otherwise.
      if (sector.usableResources == UsableResources.zero && sector.collectableResources == CollectableResources.zero) {
        isMiningEnabled = false;
        GameLogic.instance.miniMapRenderer.ShowWarningLong(transform);
        AchievementManager.instance.AddAmount(EAchievement.Miner, 1);
        if (producesUsableResources) {
          MessageManager.instance.AddMessage(
            I2.Loc.ScriptLocalization.Get("Alerts/MiningSuspendedHeader"),
            I2.Loc.ScriptLocalization.Get("Alerts/MiningSuspendedBody").Replace("{[RESOURCE]}", sector.sectorResource.resourceSettings.localizedName),
            transform.position,
            sector.sectorResource.resourceSettings.icon
          );
        } else {
          MessageManager.instance.AddMessage(
            I2.Loc.ScriptLocalization.Get("Alerts/ExcavatingSuspendedHeader"),
            I2.Loc.ScriptLocalization.Get("Alerts/ExcavatingSuspendedBody").Replace("{[RESOURCE]}", sector.sectorResource.resourceSettings.localizedName),
            transform.position,
            sector.sectorResource.resourceSettings.icon
          );
        }
        AL.SoundManager.SoundManager.instance.PlaySoundEffect(mineSubsettings.mineDepletedSound);
      }
      if (animator != null) {
        animator.SetBool(animMiningID, false);
      }
      if (rendererEvents.isVisible) {
        StopActiveSound();
        if (onMiningHide != null) {
          onMiningHide.Invoke();
        }
      }
    }
    RefreshMinePausedAlert();
    if (OnIsMiningChanged != null) {
      OnIsMiningChanged(this, isMining);
    }
  }

  void ResearchManager_OnResearchCompleted(EResearch research) {
    if (research == mineSubsettings.researchUpgrade) {
      Upgrade();
    }
  }

  /// <summary>
  /// The player's collectable targets changed. If canMine still holds and mining is enabled,
  /// production resumes. Otherwise production stops, mining is disabled when the target blocks it,
  /// and the paused alert is refreshed if the mine was producing.
  /// </summary>
  void CollectableResourcesTargetsReachedChanged_Handler(PlayerResources playerResources) {
    UpdateCanMine();
    if (canMine) {
      if (isMiningEnabled) {
        StartMining();
      }
    } else {
      var wasMining = isMining;
      StopMining();
      if (!CanEnableMining()) {
        isMiningEnabled = false;
      }
      if (wasMining) {
        RefreshMinePausedAlert();
      }
    }
    RefreshActionStates();
  }

  /// <summary>
  /// Each key written here must match the key read in DoLoadGame.
  /// </summary>
  protected override void DoSaveGame(ISaveLoadContext ctx) {
    base.DoSaveGame(ctx);
    ctx.Custom<bool>("_isMiningEnabled", _isMiningEnabled);
    ctx.Custom<bool>("_canMineCurrentSectorResource", _canMineCurrentSectorResource);
    ctx.Custom<bool>("_canMine", _canMine);
    ctx.Custom<bool>("IsUpgraded", IsUpgraded);
    ctx.Custom<Sector>("_targetSector", _targetSector);
    ctx.Custom<bool>("isMining", isMining);
  }

  bool _loadedIsMining;
  /// <summary>
  /// Restores the backing fields directly, bypassing the setters, so no events, action refreshes or
  /// canMine recomputation run mid-load. The saved mining state is kept aside for DoOnLoadFinished,
  /// and upgraded rates are reapplied because Init skips Upgrade while loading.
  /// </summary>
  protected override void DoLoadGame(ISaveLoadContext ctx) {
    base.DoLoadGame(ctx);
    _isMiningEnabled = (bool)ctx.Custom("_isMiningEnabled");
    _canMineCurrentSectorResource = (bool)ctx.Custom("_canMineCurrentSectorResource");
    _canMine = (bool)ctx.Custom("_canMine");
    IsUpgraded = (bool)ctx.Custom("IsUpgraded");
    _targetSector = (Sector)ctx.Custom("_targetSector", _targetSector);
    _loadedIsMining = (bool)ctx.Custom("isMining");

    if (IsUpgraded) {
      resourceProducer.usableResourcesProductionPerSecond = mineSubsettings.upgradedUsableResourcesProductionPerSecond;
      resourceProducer.collectableResourcesProductionPerSecond = mineSubsettings.upgradedCollectableResourcesProductionPerSecond;
    }
  }

  protected override void DoLoadGameAnimator() {
    // The animator is enabled just long enough to jump to a random point in the Mining state and
    // evaluate it, then left enabled only if the mine is visible.
    if (isMining && animator.HasState(0, animStateMiningID)) {
      animator.enabled = true;
      animator.SetBool(animMiningID, true);
      animator.Play(animStateMiningID, 0, Random.Range(0f, 1f));
      animator.Update(0f);
      animator.enabled = rendererEvents.isVisible;
    } else {
      base.DoLoadGameAnimator();
      animator.SetBool(animMiningID, isMining);
    }
  }

  protected override void DoOnLoadFinished() {
    // Production restarts from the saved state before the base finishes loading.
    if (_loadedIsMining) {
      StartMining();
    }

    base.DoOnLoadFinished();
    // Only the sector event subscription is restored here, since RegisterOnSectorResource does not
    // run on load.
    if (_canMineCurrentSectorResource) {
      sector.OnResourcesFullReached += OnResourcesFullReached_Handler;
    }
    if (isMining && rendererEvents.isVisible) {
      if (onMiningShow != null) {
        onMiningShow.Invoke();
      }
    } else {
      if (onMiningHide != null) {
        onMiningHide.Invoke();
      }
    }
    // Repeats the research registration that Init skips while loading, but only if the mine is not
    // yet upgraded.
    if (mineSubsettings.researchUpgrade != EResearch.None && !IsUpgraded) {
      player.researchManager.RegisterOnResearchCompletedHandler(mineSubsettings.researchUpgrade, ResearchManager_OnResearchCompleted);
    }
    RefreshMinePausedAlert();
  }
}
