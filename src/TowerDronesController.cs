/*
 * Runs a tower whose attacks are carried out by drones held in a DroneManager. Each serialized
 * tower level is paired with the drone level at the same index. Targets entering and leaving the
 * attack range are handed to the manager, and print colliders and health effects are mirrored onto
 * every drone. Lifting is deferred while drones are out: the tower docks them and sets
 * liftPending, and the manager's dronesDockedChanged event completes the lift once they are
 * docked. The pending flag is saved, and DoOnLoadFinished picks the lift up again after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(DroneManager))]
public class TowerDronesController : TowerController {
    [Serializable]
    class DronesLevelData : LevelData {
        /// <summary>
        /// Reads the bullet prefab of the paired drone level, so it returns 0 until
        /// PrefabInitializeLevels or InitializeLevels has assigned droneLevelData, or when that
        /// level has no bullet prefab.
        /// </summary>
        public override float maxDamage {
            get {
                if (droneLevelData != null && droneLevelData.bulletPrefab != null) {
                    return droneLevelData.bulletPrefab.maxDamage;
                }
                return 0f;
            }
        }

        /// <summary>
        /// An auto-property, so Unity does not serialize it with the level list; it is refilled by
        /// index from the drone settings each time levels are initialized.
        /// </summary>
        public AttackDroneSettings.AttackDroneLevelData droneLevelData { get; set; }
    }

    [Header("Tower")]
    [FormerlySerializedAs("levels")]
    [SerializeField]
    List<DronesLevelData> _levels;

    [Tooltip("Drone settings")]
    [Header("Drones")]
    public AttackDroneSettings attackDroneSettings;
    [SerializeField]
    DroneManager attackDroneManager;

    bool liftPending;

    /// <summary>
    /// Indexes the list directly by the current level, so a level outside the list throws.
    /// </summary>
    DronesLevelData _levelData {
        get {
            return _levels[level];
        }
    }

    public override IEnumerable<LevelData> levels {
        get {
            return _levels.Cast<LevelData>();
        }
    }

    public override LevelData levelData {
        get {
            return _levels[level];
        }
    }

    /// <summary>
    /// Returns null once level has reached maxLevel, so no level past the end of the list is read.
    /// </summary>
    public override LevelData nextLevelData {
        get {
            if (level < maxLevel) {
                return _levels[level + 1];
            } else {
                return null;
            }
        }
    }

    protected override void Awake() {
        // Keeps the base Awake from running a second time when Awake is reached again.
        if (awaked) {
            return;
        }
        base.Awake();
    }

    public override void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted) {
        // Replaces the serialized reference with whatever the game settings resolve it to, before
        // the manager is initialized with it.
        attackDroneSettings = GameLogic.instance.gameSettings.Resolve(attackDroneSettings);
        if (attackDroneSettings != null && attackDroneManager != null) {
            attackDroneManager.Init(attackDroneSettings, navigationManager);
            // Drones are only created for a new tower; when loading, DoOnLoadFinished asks the
            // manager to rebuild them.
            if (!gameLoading) {
                attackDroneManager.CreateDrones(this, create: true);
                attackDroneManager.DockDrones();
                // A tower still being printed marks its drones printed later, in
                // OnPrintedInternal.
                if (!isBeingPrinted) {
                    attackDroneManager.DronesPrinted();
                }
            }
            // Subscriptions sit inside the null check, so without settings or a manager no docking
            // or hit events arrive.
            attackDroneManager.dronesDockedChanged += AttackDroneManager_dronesDockedChanged;
            attackDroneManager.victimsHit += HandleVictimsHitInternal;
        }
        base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);
    }

    protected override void OnPrintedInternal() {
        base.OnPrintedInternal();
        if (attackDroneManager != null) {
            attackDroneManager.DronesPrinted();
        }
    }

    protected override ModelUpgradeManager.EOptions ModelUpgradeManagerOptions() {
        return ModelUpgradeManager.EOptions.Basic;
    }

    public override void PrefabInitializeLevels(TowerSettings towerSettings) {
        base.PrefabInitializeLevels(towerSettings);
        // A local resolution that leaves the serialized field untouched during prefab setup.
        var attackDroneSettings = GameLogic.instance.gameSettings.Resolve(this.attackDroneSettings);
        // Levels are paired only when both counts match; for 3 tower levels and 3 drone levels,
        // tower level i gets drone level i. On a mismatch droneLevelData stays null and maxDamage
        // reports 0.
        if (_levels.Count == attackDroneSettings.levels.Count()) {
            for (var i = 0; i < _levels.Count; ++i) {
                _levels[i].droneLevelData = attackDroneSettings.attackDroneLevels.ElementAt(i);
            }
        }
    }

    protected override void InitializeLevels() {
        base.InitializeLevels();
        if (_levels.Count == attackDroneSettings.levels.Count()) {
            for (var i = 0; i < _levels.Count; ++i) {
                _levels[i].droneLevelData = attackDroneSettings.attackDroneLevels.ElementAt(i);
            }
        }
    }

    public override bool Lift() {
        // Clears any earlier pending lift first, which also tries to undock.
        SetLiftPending(false);
        // Lifts at once only when every drone is already docked.
        if (attackDroneManager.dronesDocked) {
            return base.Lift();
        } else {
            UnsetDestination();
            // Setting the flag docks the drones, and true is returned as if the lift were
            // accepted. HandleLiftPending finishes it when the docked event fires.
            SetLiftPending(true);
            return true;
        }
    }

    protected override bool Land(bool forceLand) {
        // Landing or relocating cancels a pending lift.
        SetLiftPending(false);
        return base.Land(forceLand);
    }

    protected override bool Relocate(Vector3 destination, bool forceLand, Quaternion? destinationRotation) {
        SetLiftPending(false);
        return base.Relocate(destination, forceLand, destinationRotation);
    }

    protected override void OnUpgradeStart(bool loading) {
        base.OnUpgradeStart(loading);
        // While loading, the upgrade state is restored without clearing the destination or
        // redocking.
        if (!loading) {
            UnsetDestination();
            SetLiftPending(false);
            DockDrones();
        }
    }

    protected override void OnUpgradeDone() {
        base.OnUpgradeDone();
        // TryUndockDrones checks isUpgrading, so this only succeeds once the base has finished the
        // upgrade.
        TryUndockDrones();
    }

    protected override void OnLevelChanged(int level) {
        // The drone level is not pushed while a save is being loaded.
        if (!_gameLoading) {
            attackDroneManager.SetDronesLevel(level);
        }
    }

    protected override void OnAttackRangeEnter(ITargetable target) {
        // Dead targets are never handed to the manager.
        if (IsAlive() && target.IsAlive()) {
            AddTargetToAttackRange(target);
        }
    }

    protected override void OnAttackRangeExit(ITargetable target) {
        if (IsAlive()) {
            RemoveTargetFromAttackRange(target);
        }
    }

    protected override void OnIsOperationalChanged(bool isOperational) {
        base.OnIsOperationalChanged(isOperational);
        if (isOperational) {
            TryUndockDrones();
        } else {
            DockDrones();
        }
    }

    void TryUndockDrones() {
        // Any one of a pending lift, a non-operational tower or an ongoing upgrade keeps the
        // drones docked.
        if (!liftPending && IsOperational() && !isUpgrading) {
            attackDroneManager.UndockDrones();
        }
    }

    void DockDrones() {
        attackDroneManager.DockDrones();
    }

    /// <summary>
    /// The single place the flag changes, which keeps it tied to drone state: true docks the
    /// drones, false attempts to undock them.
    /// </summary>
    void SetLiftPending(bool pending) {
        liftPending = pending;
        if (liftPending) {
            DockDrones();
        } else {
            TryUndockDrones();
        }
    }

    void HandleLiftPending() {
        // Calls the base lift directly so this class's Lift override, which would reset the flag
        // and the destination, is not entered again. If the lift fails, the tower lands and its
        // drones go back out.
        if (liftPending && attackDroneManager.dronesDocked) {
            var lifted = base.LiftAndKeepDestination();
            SetLiftPending(false);
            if (!lifted) {
                Land();
                TryUndockDrones();
            }
        }
    }

    void AddTargetToAttackRange(ITargetable target) {
        // The died subscription follows the manager's return value, so it is added and removed
        // only alongside a successful add or remove.
        if (attackDroneManager.AddTarget(target)) {
            target.died += OnTargetInsideAttackRangeDied;
        }
    }

    void RemoveTargetFromAttackRange(ITargetable target) {
        if (attackDroneManager.RemoveTarget(target)) {
            target.died -= OnTargetInsideAttackRangeDied;
        }
    }

    void RemoveAllTargetsFromAttackRange() {
        // Unsubscribes before clearing, because after ClearTargets the manager no longer lists
        // these targets.
        foreach (var target in attackDroneManager.targets) {
            target.died -= OnTargetInsideAttackRangeDied;
        }
        attackDroneManager.ClearTargets();
    }

    void OnTargetInsideAttackRangeDied(IHealth targetHealth) {
        // died passes an IHealth; anything that is not also an ITargetable is ignored.
        var target = targetHealth as ITargetable;
        if (target != null) {
            RemoveTargetFromAttackRange(target);
        }
    }

    bool HeuristicsIsValidTarget(ITargetable target) {
        // Squared distance is compared with the squared radius, so no square root is taken.
        var dist = UnitLocator.SqrDistance(transform.position, target.gameObject.transform.position);
        return dist <= levelData.sqrAttackRangeRadius;
    }

    /// <summary>
    /// Only drops the died subscription; the manager handles removing the target.
    /// </summary>
    void HeuristicsTargetRemoved(ITargetable target) {
        target.died -= OnTargetInsideAttackRangeDied;
    }

    public override void ActivatePrintColliders() {
        base.ActivatePrintColliders();
        // Skips null entries in the manager's drone list, as every drone loop here does.
        foreach (var drone in attackDroneManager.drones) {
            if (drone != null) {
                drone.ActivatePrintColliders();
            }
        }
    }

    public override void DeactivatePrintColliders() {
        base.DeactivatePrintColliders();
        if (attackDroneManager != null && attackDroneManager.drones != null) {
            foreach (var drone in attackDroneManager.drones) {
                if (drone != null) {
                    drone.DeactivatePrintColliders();
                }
            }
        }
    }

    protected override void DestroyPrintColliders() {
        base.DestroyPrintColliders();
        if (attackDroneManager != null && attackDroneManager.drones != null) {
            foreach (var drone in attackDroneManager.drones) {
                if (drone != null) {
                    drone.DeactivatePrintColliders();
                }
            }
        }
    }

    protected override void ShowLowHealth() {
        base.ShowLowHealth();
        foreach (var drone in attackDroneManager.drones) {
            if (drone != null) {
                drone.ShowLowHealth();
            }
        }
    }

    protected override void HideLowHealth() {
        base.HideLowHealth();
        foreach (var drone in attackDroneManager.drones) {
            if (drone != null) {
                drone.HideLowHealth();
            }
        }
    }

    protected override void ShowMidHealth() {
        base.ShowMidHealth();
        foreach (var drone in attackDroneManager.drones) {
            if (drone != null) {
                drone.ShowMidHealth();
            }
        }
    }

    protected override void HideMidHealth() {
        base.HideMidHealth();
        foreach (var drone in attackDroneManager.drones) {
            if (drone != null) {
                drone.HideMidHealth();
            }
        }
    }

    protected override void OnDied() {
        // Drones are destroyed and target subscriptions released before the base handles death.
        attackDroneManager.DestroyDrones();
        RemoveAllTargetsFromAttackRange();
        base.OnDied();
    }

    protected override void OnStructureMoverIsOnGroundChanged() {
        // Once the tower has left the ground the lift is under way, so the pending flag is
        // cleared.
        if (!IsOnGround()) {
            SetLiftPending(false);
        }
        base.OnStructureMoverIsOnGroundChanged();
    }

    void AttackDroneManager_dronesDockedChanged(bool areDocked) {
        // Only a change to docked while a lift is pending triggers the lift.
        if (liftPending) {
            if (areDocked) {
                HandleLiftPending();
            }
        }
    }

    protected override void DoSaveGame(ISaveLoadContext ctx) {
        base.DoSaveGame(ctx);
        // Only the pending lift flag is stored here; the targets' died subscriptions are rebuilt
        // after loading.
        ctx.Custom("liftPending", liftPending);
    }

    protected override void DoLoadGame(ISaveLoadContext ctx) {
        base.DoLoadGame(ctx);
        liftPending = (bool)ctx.Custom("liftPending");
    }

    protected override void DoOnLoadFinished() {
        if (attackDroneManager != null) {
            // The target heuristics are installed only when the save restored targets, and before
            // OnLoadFinished runs.
            if (0 < attackDroneManager.targets.Count) {
                attackDroneManager.heuristicsIsValidTarget = HeuristicsIsValidTarget;
                attackDroneManager.heuristicsTargetRemoved = HeuristicsTargetRemoved;
            }
            attackDroneManager.OnLoadFinished(this, create: true);
            // Event subscriptions are not saved, so each restored target is subscribed again.
            foreach (var target in attackDroneManager.targets) {
                target.died += OnTargetInsideAttackRangeDied;
            }
            foreach (var drone in attackDroneManager.drones) {
                if (drone != null) {
                    // Restored drones get the print collider and health effect states the tower
                    // already shows.
                    if (!isBeingPrinted) {
                        drone.DeactivatePrintColliders();
                    }
                    if (midHealthEffectShown) {
                        drone.ShowMidHealth();
                    }
                    if (lowHealthEffectShown) {
                        drone.ShowLowHealth();
                    }
                }
            }
        }

        base.DoOnLoadFinished();

        // The pending lift is resumed after the base finishes loading. If drones are still out
        // they are docked and the docked event completes the lift; if they are already docked the
        // lift happens now.
        attackDroneManager.UpdateDroneTargets();
        if (liftPending) {
            if (!attackDroneManager.dronesDocked) {
                DockDrones();
            } else {
                HandleLiftPending();
            }
        } else {
            TryUndockDrones();
        }
    }
}
