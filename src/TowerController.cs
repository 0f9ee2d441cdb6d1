/*
 * Defines the shared behaviour of every tower type: levels, timed upgrades, downgrades with
 * partial refunds, a capsule attack range that filters targets, and saving and restoring an
 * upgrade that is in progress. Awake numbers the levels, Init then applies settings and either
 * sets level 0 or leaves that to DoOnLoadFinished when a save is being loaded. An upgrade spends
 * the next level's cost first, then a coroutine counts down against GameLogic play time and calls
 * SetLevel when it ends. SetLevel is the one place that pushes a new level into the model manager,
 * the range capsule and the subclass hook. Subclasses supply the level table, model options and
 * the range enter and exit handlers.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;
using AL.SoundManager;
using ch.sycoforge.Decal;

public abstract class TowerController : StructureController
{
    /// <summary>
    /// Bit flags, so CanUpgradeReason can report several blockers at once; Yes is zero and means no
    /// blocker is set.
    /// </summary>
    [Flags]
    public enum ECanUpgradeReason
    {
        Yes = 0x0,
        MaxLevelReached = 0x1,
        UpgradeLocked = 0x2,
        MissingResources = 0x4,
        IsNotOperational = 0x8,
    }
    public LayerMask aimLayerMask;
    #region Upgrade Effect Properties

    [SerializeField]
    private Transform _upgradeEffectContainer;
    private GameObject _upgradeEffect;
    /// <summary>
    /// Starts as the dummy controller so isRangeShown, ShowRange and HideRange can be called before
    /// Init builds the real one from settings.
    /// </summary>
    private EffectController rangeEffectController = EffectController.dummy;

    public bool isRangeShown
    {
        get { return rangeEffectController.isShown; }
    }

    // Settings properites and helper functions
    public TowerSettings towerSettings
    {
        get { return settings as TowerSettings; }
    }

    protected override int gameColliderLayer
    {
        get
        {
            return WorldUtils.TowerLayer;
        }
    }

    // Subclass defines upgrade behavior
    protected ModelUpgradeManager modelUpgradeManager
    {
        get;
        private set;
    }

    public override void RefreshActionStates()
    {
        // The upgrade action stays enabled when only resources are missing; lock, max level and
        // operational state disable it.
        if (CanUpgradeWithoutResourceCheck())
        {
            actionStates[(int)EAction.Upgrade] = ActState.Enabled;
        }
        else
        {
            actionStates[(int)EAction.Upgrade] = ActState.Disabled;
        }

        base.RefreshActionStates();
    }

    protected override void Awake()
    {
        // Guards against running setup twice when Awake is reached more than once.
        if (awaked)
            return;

        base.Awake();

        if (animator != null)
        {
            // Keeps tower animations running while they are off screen.
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }
        modelUpgradeManager = new ModelUpgradeManager(gameObject, ModelUpgradeManagerOptions());
        
        // Gives each level its index and caches the squared range, e.g. radius 5 gives 25, for
        // distance checks without a square root.
        int level = 0;
        foreach (var levelData in levels)
        {
            levelData.level = level;
            levelData.sqrAttackRangeRadius = levelData.attackRangeRadius * levelData.attackRangeRadius;
            ++level;
        }
    }
    public virtual void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted)
    {
        // Upgrade times need towerSettings, so levels are initialized only after InitStructure has
        // stored the settings.
        InitStructure(gameLoading,player, navigationManager, sectorManager, settings, isBeingPrinted);
        InitializeLevels();
        rangeEffectController = new EffectController(gameObject, settings.commonStructureSettings.towerRangeEffect);
        // Subscribes to unlock notifications; OnDied removes this handler again.
        GameLogic.instance.player.structures.OnTowerUpgradeUnlocked += OnTowerUpgradeUnlocked;
        // When loading, the attack range and level are built in DoOnLoadFinished, after the saved
        // level has been read.
        if (!gameLoading)
        {
            CreateAttackRange();
            SetLevel(0, true, false);
        }
    }

    public void OnTowerUpgradeUnlocked(PlayerStructures ps, TowerSettings ts)
    {
        // Only unlocks for this tower's own settings refresh the upgrade button.
        if(ts == towerSettings) RefreshActionStates();        
    }

    public virtual void PrefabInitializeLevels(TowerSettings towerSettings){
        foreach (var levelData in levels)
        {
            // Every level gets the same duration: print time times the ratio, rounded up, e.g. 10
            // s times 0.75 is 7.5, stored as 8.
            levelData.upgradeTime = Mathf.CeilToInt(towerSettings.printTimeInSeconds * towerSettings.commonStructureSettings.towerUpgradeTimeToPrintTimeRatio);
        }
    }

    protected virtual void InitializeLevels(){
        foreach (var levelData in levels)
        {
            levelData.upgradeTime = Mathf.CeilToInt(towerSettings.printTimeInSeconds * towerSettings.commonStructureSettings.towerUpgradeTimeToPrintTimeRatio);
        }
    }
    abstract protected ModelUpgradeManager.EOptions ModelUpgradeManagerOptions();
    abstract public IEnumerable<LevelData> levels { get; }
    public int level { get; private set; }
    /// <summary>
    /// Index of the last level, e.g. 3 entries give 2; the sequence is counted again on each read.
    /// </summary>
    public int maxLevel { get { return levels.Count() - 1; } }

    public bool isUpgrading { get; private set; }
    public float upgradingTimeLeft { get; private set; }
    /// <summary>
    /// Play time at which the running upgrade began; it is saved so the remaining time can be
    /// worked out again on load.
    /// </summary>
    private float upgradeStartTime = -1;
    public event Action<TowerController, bool> OnIsUpgradingChanged;
    public event Action<TowerController, float> OnUpgradingTimeLeftSecsChanged;

    abstract public LevelData levelData { get; }

    abstract public LevelData nextLevelData { get; }

    public event Action<TowerController, int> levelChanged;

    const string TOWER_ATTACK_RANGE_NAME = "Attack_Range";
    GameObject attackRangeContainer;
    CapsuleRange capsuleAttackRange;
    
    private void CreateAttackRange()
    {
        attackRangeContainer = new GameObject(TOWER_ATTACK_RANGE_NAME);
        // The container is kept inactive while its component is added and configured, then
        // activated once the mask and handlers are set.
        attackRangeContainer.SetActive(false);
        attackRangeContainer.layer = WorldUtils.StructureAttackRangeLayer;
        // Passing false keeps the range centred on the tower in local space.
        attackRangeContainer.transform.SetParent(transform, false);

        StructureAttackRangeEvents attackRangeEvents = attackRangeContainer.AddComponent<StructureAttackRangeEvents>();
        attackRangeEvents.layerMask = aimLayerMask;
        attackRangeEvents.entered += OnAttackRangeEnterInternal;
        attackRangeEvents.exited += OnAttackRangeExitInternal;
        
        capsuleAttackRange = new CapsuleRange(attackRangeContainer);
        attackRangeContainer.SetActive(true);
    }
    
    public bool CanUpgradeWithoutResourceCheck()
    {
        return CanUpgradeWithoutResourceCheck(CanUpgradeReason());
    }

    public bool CanUpgradeWithoutResourceCheck(ECanUpgradeReason reason)
    {
        // Clears the MissingResources bit before comparing, e.g. MissingResources alone passes,
        // but MissingResources with UpgradeLocked fails.
        return (reason & ~ECanUpgradeReason.MissingResources) == ECanUpgradeReason.Yes;
    }

    public bool CanUpgrade()
    {
        return CanUpgradeReason() == ECanUpgradeReason.Yes;
    }

    public ECanUpgradeReason CanUpgradeReason()
    {
        ECanUpgradeReason reason = ECanUpgradeReason.Yes;
        // During an upgrade the level being built counts as reached: with maxLevel 2 and level 1
        // upgrading, the limit is already hit.
        if (isUpgrading ? maxLevel <= level + 1 : maxLevel <= level)
        {
            reason |= ECanUpgradeReason.MaxLevelReached;
        }

        if (!player.structures.IsTowerUpgradeUnlocked(towerSettings))
        {
            reason |= ECanUpgradeReason.UpgradeLocked;
        }

        // The resource check looks only at the next level's cost, and is skipped at the last
        // level, where no next entry exists.
        if (level < maxLevel && !player.resources.AreUsableResourcesAvailable(levels.ElementAt(level + 1).cost))
        {
            reason |= ECanUpgradeReason.MissingResources;
        }

        if (!isOperational)
        {
            reason |= ECanUpgradeReason.IsNotOperational;
        }

        return reason;
    }

    public bool CanDowngrade()
    {
        return level > 0;
    }
    public void Upgrade(bool force = false)
    {
        if (isUpgrading) 
            return;

        // A forced upgrade skips every check except that a higher level exists; otherwise all
        // reasons must be clear.
        if (!(force && level < maxLevel || CanUpgrade()))
        { 
            return;
        }

        if (player != null)
        {
            // Resources are taken up front, before the timed upgrade begins.
            player.resources.RequestUsableResources(levels.ElementAt(level + 1).cost);
        }
        StartUpgradeCoroutine(false);
    }

    public void Downgrade()
    {
        if (isUpgrading || !CanDowngrade())
            return;

        if (player != null && structureSettings != null)
        {
            // Refunds a share of the current level's cost, the price paid to reach it, before
            // dropping one level.
            player.resources.ReturnUsableResources(levelData.cost * structureSettings.commonStructureSettings.recyclePrintCostReturnRatio);
        }

        SetLevel(level - 1);
        RefreshRange();
    }

    IEnumerator _UpgradeCoroutine;
    void StartUpgradeCoroutine(bool loading = false, float timeLeft = -1f)
    {
        // The stored handle stops a second coroutine from starting while one is still running.
        if(_UpgradeCoroutine != null) return;
        
        if (!loading && isUpgrading) return;
        // A fresh upgrade lasts the next level's upgradeTime; a loaded one resumes with the time
        // passed in.
        float coroutineTimeLeft = !loading ? levels.ElementAt(level + 1).upgradeTime : timeLeft;
        CoroutineHelper.CheckedStartCoroutine(this, out _UpgradeCoroutine, 
          () => UpgradeCoroutine(loading, coroutineTimeLeft));
    }

    void StopUpgradeCoroutine()
    {
        CoroutineHelper.StopCoroutine(this, ref _UpgradeCoroutine);
    }

    private IEnumerator UpgradeCoroutine(bool loading, float timeLeft)
    {     
        // A loaded upgrade whose time ran out while saved still gets a tiny positive duration, so
        // it finishes through the normal loop on the next tick.
        if (loading) timeLeft = Mathf.Max(1e-3f, timeLeft);
        float upgradeEndTime = Mathf.Max(0, (float)GameLogic.instance.playTime + timeLeft);
        // On load, isUpgrading and upgradeStartTime already come from the save, so only a fresh
        // upgrade sets them.
        if (!loading)
        {
            upgradeStartTime = (float)GameLogic.instance.playTime;
            isUpgrading = true;
            RefreshActionStates();
        }

        upgradingTimeLeft = timeLeft;
        OnUpgradeStart(loading);
        if (OnIsUpgradingChanged != null) OnIsUpgradingChanged(this, isUpgrading);        
        if (OnUpgradingTimeLeftSecsChanged != null) OnUpgradingTimeLeftSecsChanged(this, upgradingTimeLeft);
        
        while (true)
        {
            // Sleeps for the fractional part first so later ticks fall on whole seconds, e.g. 3.4
            // s left waits 0.4, then 1, 1, 1.
            float sleepTime = upgradingTimeLeft - (int)upgradingTimeLeft;
            if (sleepTime == 0f) sleepTime = 1f;
            yield return new WaitForSeconds(sleepTime);
                        
            if (GameLogic.isLoadingSaving) yield return new WaitWhileLoadingSaving();
            // A tower that died mid upgrade stops here, and its level is never raised.
            if (!IsAlive()) yield break;

            // The remaining time is recomputed from play time rather than counted down, so waits
            // that run long do not build up error.
            upgradingTimeLeft = Mathf.Max(0, upgradeEndTime - (float)GameLogic.instance.playTime);
            
            if (OnUpgradingTimeLeftSecsChanged != null) OnUpgradingTimeLeftSecsChanged(this, upgradingTimeLeft);
             
            if (0f >= upgradingTimeLeft) break;

        }
        
        isUpgrading = false;
        // The clamp guards a forced or loaded upgrade that ends at the top level.
        if (level < maxLevel)
        {
            SetLevel(level + 1);
            RefreshRange();
        }
        RefreshActionStates();
        OnUpgradeDone();

        if (OnIsUpgradingChanged != null) OnIsUpgradingChanged(this, isUpgrading);
        // Clearing the handle lets the next upgrade start.
        _UpgradeCoroutine = null;
    }
    protected abstract void OnLevelChanged(int level);

    protected virtual void OnUpgradeStart(bool loading)
    {
        // Takes an effect from the pool and turns off its timed destroy so it stays up for the
        // whole upgrade.
        _upgradeEffect = towerSettings.commonStructureSettings.towerUpgradeEffectPool.TakeInactiveInstance();
        _upgradeEffect.transform.SetParent(_upgradeEffectContainer, false);
        DestroyAfterTime destroyAfterTime = _upgradeEffect.GetComponent<DestroyAfterTime>();
        if (destroyAfterTime != null)
        {
            destroyAfterTime.enabled = false;
        }
        _upgradeEffect.SetActive(true);
    }

    protected virtual void OnUpgradeDone()
    {
        if (_upgradeEffect != null)
        {
            DestroyAfterTime destroyAfterTime = _upgradeEffect.GetComponent<DestroyAfterTime>();
            if (destroyAfterTime != null)
            {
                // Re-enabling the timed destroy and stopping the particles, children included,
                // lets the effect fade out; effects without that component go straight back to the
                // pool.
                destroyAfterTime.enabled = true;
                ParticleSystem particleSystem = _upgradeEffect.GetComponent<ParticleSystem>();
                if (particleSystem != null)
                {
                    particleSystem.Stop(true);
                }
            }
            else
            {
                structureSettings.commonStructureSettings.towerUpgradeEffectPool.ReturnInstance(_upgradeEffect);
            }
            _upgradeEffect = null;
        }
    }

    

    public override ECanLiftReason CanLiftReason()
    {
        ECanLiftReason reason = base.CanLiftReason();
        if (isUpgrading) 
        {
            // A tower cannot be lifted while an upgrade is running.
            reason |= ECanLiftReason.IsUpgrading;
        }
        return reason;
    }

    public void ShowRange()
    {
        rangeEffectController.Show();
    }

    public void HideRange()
    {
        rangeEffectController.Hide();
    }

    protected override void OnStructureMoverIsOnGroundChanged()
    {
        base.OnStructureMoverIsOnGroundChanged();
        // Keeps the range display in step for a selected tower as it is lifted or set down.
        if (isSelected)
        {
            if (IsOnGround())
            {
                ShowRange();
            }
            else
            {
                HideRange();
            }
        }
    }
    #endregion
        
    public override void Destroy()
    {
        base.Destroy();
    }

    protected void SetLevel(int newLevel)
    {
        SetLevel(newLevel, false);
    }

    private void SetLevel(int newLevel, bool force, bool notify = true)
    {
        // Clamps to valid indices, e.g. 5 with maxLevel 2 becomes 2. With force set, an unchanged
        // level is still applied, as Init and load need. With notify off, levelChanged is not
        // raised.
        var clampedLevel = Mathf.Clamp(newLevel, 0, maxLevel);
        if (clampedLevel != level || force)
        {
            level = clampedLevel;
            modelUpgradeManager.SetLevel(level);
            capsuleAttackRange.range = levels.ElementAt(level).attackRangeRadius;
            OnLevelChanged(clampedLevel);
            
            if (notify && levelChanged != null)
                levelChanged(this, clampedLevel);
        }
    }

    private void RefreshRange()
    {
        rangeEffectController.Refresh();
    }

    private bool CanAttackTarget(ITargetable target)
    {
        // A null or empty tag list lets the tower attack any target.
        return towerSettings.attackTargetTags == null || towerSettings.attackTargetTags.Length == 0 || towerSettings.attackTargetTags.Contains(target.targetTag);
    }

    private void OnAttackRangeEnterInternal(ITargetable target)
    {
        if(!IsAlive () || !target.IsAlive () || !CanAttackTarget(target)) // even += doesn't fix situation when the event is invoked when the tower is already dead
            return;
        
        OnAttackRangeEnter(target);
    }

    private void OnAttackRangeExitInternal(ITargetable target)
    {
        // Exits are passed on even for dead targets, so subclasses can still drop them.
        if (!CanAttackTarget(target))
            return;

        OnAttackRangeExit(target);
    }
    protected abstract void OnAttackRangeEnter(ITargetable target);
    protected abstract void OnAttackRangeExit(ITargetable target);

    protected override void OnDied()
    {
        if (_upgradeEffect != null)
        {
            // Returns an effect still held mid upgrade to the pool and disables the range, so no
            // more enter or exit events reach a dead tower.
            structureSettings.commonStructureSettings.towerUpgradeEffectPool.ReturnInstance(_upgradeEffect);
            _upgradeEffect = null;
        }

        if (attackRangeContainer != null)
        {
            attackRangeContainer.SetActive(false);
        }

        GameLogic.instance.player.structures.OnTowerUpgradeUnlocked -= OnTowerUpgradeUnlocked;

        base.OnDied();

        // The destruction sound plays only when the tower is destroyed, not when it is recycled.
        if (!isBeingRecycled)
        {
            SoundManager.instance.PlaySoundEffect(structureSettings.commonStructureSettings.onDestroyedBuildingSound, transform.position);
        }
    }
        
    protected void HandleVictimsHitInternal(IEnumerable<IHealth> victimsHit)
    {
        foreach (var hit in victimsHit)
        {
            // Enemies report damage to their hive; hives hit directly are told themselves; other
            // victims are ignored.
            EnemyController enemy = hit as EnemyController;
            if (enemy != null)
            {
                if (enemy.hive != null)
                {
                    enemy.hive.EnemyDamaged(this, enemy);
                    // Each frozen enemy hit by a Flamatron adds one to the achievement count.
                    if( structureSettings.StructureType == EStructure.Flamatron && enemy.IsEnemyFrozen ){
                         AchievementManager.instance.AddAmount( EAchievement.HotNCold, 1 );
                    }
                }
                continue;
            }
            
            Hive hive = hit as Hive;
            if (hive != null)
            {
                hive.HiveDamaged(this);
                continue;
            }
        }
    }
    
#region UI interface
    public override void Select()
    {
        base.Select();

        if (playSelectSound)
        {
            SoundManager.instance.PlaySoundEffect(towerSettings.commonStructureSettings.onSelectTowerSound);
        }

        // The range is shown only for a tower standing on the ground.
        if (IsOnGround())
        {
            ShowRange();
        }
    }

    public override void Deselect()
    {
        base.Deselect();
        if (IsOnGround())
        {
            HideRange();
        }
    }
#endregion

    #region SaveLoad Save/Load

    protected override void DoSaveGame(ISaveLoadContext ctx)
    {
        base.DoSaveGame(ctx);
        ctx.Custom("level", level);
        // The start time is saved rather than the time left, because play time is saved too.
        ctx.Custom("upgradeStartTime", upgradeStartTime);
        ctx.Custom("isUpgrading", isUpgrading);
    }

    protected override void DoLoadGame(ISaveLoadContext ctx)
    {
        base.DoLoadGame(ctx);
        level = (int)ctx.Custom("level");
        upgradeStartTime = (float)ctx.Custom("upgradeStartTime");
        isUpgrading = (bool)ctx.Custom("isUpgrading");
    }
    protected override void DoOnLoadFinished()
    {
        base.DoOnLoadFinished();

        // Built here because Init skips the range and level setup while loading; the saved level
        // is applied without raising levelChanged.
        CreateAttackRange();
        SetLevel(level, true, false);

        if (isUpgrading)
        {
            // Time left is the next level's duration minus the time already passed, e.g. 8 s
            // started at 100 with play time 105 gives 3.
            float timeLeft = levels.ElementAt(level + 1).upgradeTime - ((float)GameLogic.instance.playTime - upgradeStartTime);
            StartUpgradeCoroutine(true, timeLeft);
        }
    }
    #endregion

    #region Level Data

    [Serializable]
    public abstract class LevelData
    {
        [Header("Aiming")]
        [Tooltip("Fire range")]
        public float attackRangeRadius;
        [Tooltip("Fire interval in seconds")]
        [UnityEngine.Serialization.FormerlySerializedAs("fireRate")]
        public float fireInterval;
        [Tooltip("Number of bullets spawned per fire (one animation run)")]
        public int bulletsPerFire;

        [Header("Upgrade")]
        [Tooltip("Cost to pay to upgrade tower from a lower level to this level. It is ignored for first level.")]
        public UsableResources cost;

        abstract public float maxDamage { get; }
        /// <summary>
        /// Filled in Awake; sqrAttackRangeRadius and level are not serialized.
        /// </summary>
        public float sqrAttackRangeRadius { get; set; }
        public int level { get; set; }

        /// <summary>
        /// Filled in Init from print time, so every entry holds the same value.
        /// </summary>
        public int upgradeTime { get; set; }
        /// <summary>
        /// Shots per 60 units of fireInterval, e.g. interval 0.5 and 2 bullets give 240; a zero
        /// interval gives infinity.
        /// </summary>
        public float fireRate { get { return (60.0f / fireInterval) * bulletsPerFire; } }
    }

    #endregion levelData
}
