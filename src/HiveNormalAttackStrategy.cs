/*
 * Runs a hive's attack as a sequence of enemy waves aimed at the player's structures, in either a
 * normal or a hyperactive mode. While active it listens to landed-structure changes, its spawner
 * and the hive's death. From these it keeps an attack area around the closest attackable building,
 * from which a weighted random target structure is drawn, plus a hyperactive area of nearby
 * structures and sets of towers that hit the hive or its enemies. DoStartAttacking leads into
 * HandleNextWave, which sizes the wave's power, may split the wave with a supporting tree hive,
 * and starts it. Each spawned enemy is registered; when every enemy of this hive's wave has died
 * and any support wave has finished, the next wave is queued on a coroutine, while some enemies
 * are moved from the main target to override targets at a cadence set by spawned-plus-died counts.
 * SaveGame writes this state, and LoadGame and OnLoadFinished rebuild it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

public class HiveNormalAttackStrategy : HiveAttackStrategy
{
    /// <summary>
    /// Normal attacks run several waves against the attack-area target with growing power.
    /// Hyperactive attacks run a single wave, since HandleNextWave fails any later one, and can
    /// also aim at hyperactive-area structures and at towers that hit the hive or its enemies.
    /// </summary>
    public enum EAttackingType
    {
        Normal,
        Hyperactive
    }

    #region Constructors

    /// <summary>
    /// Leaves the hive, manager, spawner and game references unset; LoadGame assigns all of them,
    /// taking the game reference from GameLogic.instance.
    /// </summary>
    public HiveNormalAttackStrategy()
    {
    }

    /// <summary>
    /// The gameLogic reference is used for the player's structure events, play time and difficulty
    /// settings.
    /// </summary>
    public HiveNormalAttackStrategy(GameLogic gameLogic, HiveManager HiveManager, Hive Hive, HiveEnemySpawner HiveEnemySpawner)
    {
        _GameLogic = gameLogic;
        _HiveManager = HiveManager;
        _Hive = Hive;
        _HiveEnemySpawner = HiveEnemySpawner;
    }

    #endregion

    #region Public state - AttackStrategy

    /// <summary>
    /// Reading the target while active may rebuild the attack area or re-pick the target first, so
    /// a plain getter call can change _targetStructure.
    /// </summary>
    public override StructureController targetStructure
    {
        get
        {
            if (IsActive)
                UpdateAttackArea();

            return _targetStructure;
        }
    }

    #endregion

    #region Public state

    /// <summary>
    /// Within this class only LoadGame assigns it; DoStartAttacking, HandleNextWave and the
    /// targeting code all branch on it.
    /// </summary>
    public EAttackingType attackingType { get; set; }

    /// <summary>
    /// Start delay handed to the first wave of an attack by DoStartAttacking; later normal waves
    /// use a random pause instead.
    /// </summary>
    public float attackingCountdown { get; set; }

    /// <summary>
    /// Structure currently picked from the attack area; null when there is no area, no attackable
    /// building, or the target was removed.
    /// </summary>
    StructureController _targetStructure;
    bool _wantsToBeHyperactive;

    /// <summary>
    /// True when active and, after refreshing the attack area, a target structure exists; a Normal
    /// attack needs this both to start and to continue into each later wave.
    /// </summary>
    public bool canAttack
    {
        get
        {
            if (IsActive)
            {
                UpdateAttackArea();
                return (_targetStructure != null);
            }

            return false;
        }
    }

    /// <summary>
    /// A hyperactive attack has more possible targets than a normal one: the attack-area target,
    /// any attackable tower hitting the hive, any non-null recent tower that hit an enemy, or any
    /// attackable structure in the hyperactive area.
    /// </summary>
    public bool canHyperAttack
    {
        get
        {
            if (IsActive)
            {
                UpdateAttackArea();
                return (_targetStructure != null || attackableTowersHittingHive.Count > 0
                    || lastAttackableTowersToHitEnemy.Any(x => x != null) || hyperactiveAreaAttackableStructures.Count > 0);
            }

            return false;
        }
    }

    /// <summary>
    /// Only UpdateWantsToBeHyperactive assigns this, through the private setter, so every change
    /// runs the side effects below.
    /// </summary>
    public bool wantsToBeHyperactive
    {
        get
        {
            return _wantsToBeHyperactive;
        }
        private set
        {
            // Side effects run only on a real change, so repeated updates with the same value
            // neither re-fire the event nor restart the icon animation.
            if (_wantsToBeHyperactive != value)
            {
                _wantsToBeHyperactive = value;

                // Recomputed right after the field is stored because the redirection cadence
                // depends on wantsAndCanHyperAttack, which reads the new value.
                UpdateNextEnemiesSpawnedPlusDiedOverrideTarget();

                // Turning off outside an attack resets the hyperactive counter to -1, so the next
                // hyperactive wave, which adds one before use, starts at step 0. During an attack
                // the counter is kept until DoStopAttacking.
                if (!_wantsToBeHyperactive && !IsAttacking)
                    hyperactiveWavePowerIncreaseMultiplier = -1;

                if (_wantsToBeHyperactive)
                    _Hive.AnimateMinimapIcon();
                else
                    _Hive.StopAnimateMinimapIcon();

                if (wantsToBeHyperactiveChanged != null)
                    wantsToBeHyperactiveChanged(this, _wantsToBeHyperactive);
            }
        }
    }

    /// <summary>
    /// Raised with the new value after each change; DoDestroy drops all subscribers.
    /// </summary>
    public event Action<HiveNormalAttackStrategy, bool> wantsToBeHyperactiveChanged;

    /// <summary>
    /// Both parts are needed: wanting comes from the hyperactive-area and hit state, while
    /// canHyperAttack checks that some target actually exists.
    /// </summary>
    public bool wantsAndCanHyperAttack
    {
        get
        {
            return (wantsToBeHyperactive && canHyperAttack);
        }
    }

    public BuildingController closestAttackableBuilding
    {
        get
        {
            return GetClosestAttackableBuilding();
        }
    }

    /// <summary>
    /// Gap between the hive and the closest attackable building's edge: center distance minus the
    /// building's radius, clamped at 0, or infinity when inactive or when no such building exists.
    /// Example: a center 12 away with radius 3 gives 9.
    /// </summary>
    public float distanceToClosestAttackableBuilding
    {
        get
        {
            return
                (IsActive && closestAttackableBuilding != null ?
                    Mathf.Max(0, UnitLocator.Distance(position, closestAttackableBuilding.transform.position) - closestAttackableBuilding.radius) :
                    float.PositiveInfinity
                );
        }
    }

    #endregion

    #region State - Non inspector

    GameLogic _GameLogic;
    HiveManager _HiveManager;
    Hive _Hive;
    HiveEnemySpawner _HiveEnemySpawner;

    /// <summary>
    /// Settings and geometry are read through the hive on each access rather than copied into this
    /// object.
    /// </summary>
    HiveSettings hiveSettings { get { return _Hive.hiveSettings; } }
    AIHivesSettings aiHivesSettings { get { return _Hive.aiHivesSettings; } }

    Vector3 position { get { return _Hive.worldPosition; } }
    float activationRangeRadius { get { return _Hive.activationRangeRadius; } }
    float hyperactiveRangeRadius { get { return _Hive.hyperactiveRangeRadius; } }
    float attackAreaRadius { get { return _Hive.attackAreaRadius; } }

    #endregion

    #region State - Attacking

    /// <summary>
    /// Start of the current run of consecutive war cycles that had a normal attack;
    /// DoStartAttacking maintains it and it is null until the first normal attack.
    /// </summary>
    public int? FirstAttackingWarCycle
    {
        get
        {
            return firstAttackingWarCycle;
        }
    }
    int? firstAttackingWarCycle;
    /// <summary>
    /// War cycle of the most recent normal attack; compared with the current cycle to decide
    /// whether the run continues.
    /// </summary>
    public int? LastAttackingWarCycle
    {
        get
        {
            return lastAttackingWarCycle;
        }
    }
    int? lastAttackingWarCycle;

    /// <summary>
    /// attackingStateCount counts started attacks; attackingStartTime is the play time of the
    /// latest one and feeds the maxWarTime limit in HandleNextWave.
    /// </summary>
    int attackingStateCount;
    float attackingStartTime;

    /// <summary>
    /// Set by the removed-structure handler when the breached target died; ends a normal attack at
    /// the next wave and makes DoStopAttacking reset the minimum multipliers.
    /// </summary>
    bool targetStructureDestroyed;
    public bool TargetStructureDestroyed
    {
        get
        {
            return targetStructureDestroyed;
        }
    }

    /// <summary>
    /// Set when an enemy of this attack or of its supporting hive damages any structure; it blocks
    /// the extra elite on the last normal wave.
    /// </summary>
    bool anyStructureDamaged;
    public bool AnyStructureDamaged
    {
        get
        {
            return anyStructureDamaged;
        }
    }

    /// <summary>
    /// Set together with waveBreached, but kept for the whole attack instead of being reset each
    /// wave.
    /// </summary>
    bool anyWaveBreached;
    public bool AnyWaveBreached
    {
        get
        {
            return anyWaveBreached;
        }
    }

    #endregion

    #region State - Wave

    /// <summary>
    /// Wave number in the current attack: 1 on the first wave, incremented before each later wave
    /// is handled.
    /// </summary>
    public int AttackingStateWaveCount
    {
        get
        {
            return attackingStateWaveCount;
        }
    }
    int attackingStateWaveCount;

    /// <summary>
    /// Deaths of this hive's enemies needed to finish the wave; DoStoppedSpawning lowers it to the
    /// number actually spawned.
    /// </summary>
    int waveEnemiesCount;

    float wavePower;
    /// <summary>
    /// Counts power steps for normal waves. It starts each attack at the minimum carried over from
    /// earlier attacks and can grow to at most max(min, wave - 1); for example, min 0 on wave 4
    /// allows up to 3 steps.
    /// </summary>
    int wavePowerIncreaseMultiplier;
    int minWavePowerIncreaseMultiplier;
    int maxWavePowerIncreaseMultiplier { get { return Mathf.Max(minWavePowerIncreaseMultiplier, attackingStateWaveCount - 1); } }

    /// <summary>
    /// True when the current wave's target structure was damaged. HandleNextWave reads and resets
    /// it; a breached wave keeps the same attack area and freezes growth of both multipliers for
    /// the next wave.
    /// </summary>
    bool waveBreached;
    public bool WaveBreached
    {
        get
        {
            return waveBreached;
        }
    }
    /// <summary>
    /// Step count for hyperactive wave power; -1 means no hyperactive wave has run yet, because
    /// HandleNextWave increments before use and rolls back if the wave does not start.
    /// </summary>
    int hyperactiveWavePowerIncreaseMultiplier { get; set; }

    /// <summary>
    /// Spawn and death counts cover only enemies whose hive is this hive; their sum is the clock
    /// that decides when an enemy is moved to an override target.
    /// </summary>
    int waveEnemiesSpawned;
    int waveEnemiesDied;
    int waveEnemiesSpawnedPlusEnemiesDied { get { return (waveEnemiesSpawned + waveEnemiesDied); } }

    #endregion

    #region State - Wave override target

    /// <summary>
    /// Enemies skipped between redirections to an override target. While it is int.MaxValue the
    /// cadence is parked at int.MaxValue, so no count-driven redirections happen until a wave
    /// computes a real value.
    /// </summary>
    int overrideTargetEnemiesSkip = int.MaxValue;
    /// <summary>
    /// Follows the same min/max scheme as the wave power multiplier; each step lowers the skip by
    /// decreaseEnemiesSkipAttackTower.
    /// </summary>
    int overrideTargetEnemiesSkipMultiplier;
    int minOverrideTargetEnemiesSkipMultiplier;
    int maxOverrideTargetEnemiesSkipMultiplier { get { return Mathf.Max(minOverrideTargetEnemiesSkipMultiplier, attackingStateWaveCount - 1); } }

    /// <summary>
    /// Added to the skip when spacing redirections; it is lowered by startEnemiesSkipAttackTower
    /// minus startEnemiesSkipAttackTowerIfHiveUnderAttack while any attackable tower is hitting the
    /// hive.
    /// </summary>
    int overrideTargetEnemiesSkipModifier;

    /// <summary>
    /// Spawned-plus-died value at which the next enemy is moved off the main target; after a reset
    /// it is 0, so a redirection is due until UpdateNextEnemiesSpawnedPlusDiedOverrideTarget
    /// advances it.
    /// </summary>
    int nextWaveEnemiesSpawnedPlusDiedOverrideTarget;

    /// <summary>
    /// Ring buffer of the last three attackable towers that damaged an enemy. Entries may be null
    /// after clearing, and the indexer wraps to 0 once it reaches the list length.
    /// </summary>
    const int MAX_LAST_ATTACKABLE_TOWERS_TO_HIT_ENEMY = 3;
    List<TowerController> lastAttackableTowersToHitEnemy = new List<TowerController>();
    int lastAttackableTowersToHitEnemyIndexer;

    #endregion

    #region State - Wave coroutines

    /// <summary>
    /// Pending DelayedHandleNextWave coroutine, or null; it is saved only as a flag and re-queued
    /// on load.
    /// </summary>
    IEnumerator _HandleNextWaveCoroutine;

    /// <summary>
    /// Running CheckStayHyperactiveCoroutine, or null; it keeps a second one from starting.
    /// </summary>
    IEnumerator _stayAttackedHyperactiveCoroutine;

    #endregion

    #region State - Enemies targeting

    /// <summary>
    /// Each registered enemy is kept either here, going for the normal target, or in the list of
    /// the override structure it was sent to. A structure is dropped from the dictionary when its
    /// list empties.
    /// </summary>
    List<EnemyController> mainTargetEnemies = new List<EnemyController>();
    Dictionary<StructureController, List<EnemyController>> overrideTargetEnemies = new Dictionary<StructureController, List<EnemyController>>();

    #endregion

    #region State - Manual attack area

    /// <summary>
    /// Caches passed by reference to Hive.GetClosestStructure and patched by the landed-structure
    /// handlers.
    /// </summary>
    BuildingController cachedClosestBuilding;
    BuildingController cachedClosestAttackableBuilding;

    /// <summary>
    /// Position of the building the attack area is centered on; null when there is no area.
    /// </summary>
    Vector3? attackAreaCenter;
    /// <summary>
    /// Attackable buildings within attackAreaRadius of the center, grouped by their BuildingData;
    /// attackWeight of each key drives the random target pick.
    /// </summary>
    Dictionary<AIHivesSettings.BuildingData, List<BuildingController>> attackAreaBuildings = new Dictionary<AIHivesSettings.BuildingData, List<BuildingController>>();

    #endregion

    #region State - Manual attackable towers hitting hive

    /// <summary>
    /// Attackable towers that damaged the hive. A non-empty set makes the hive want hyperactivity
    /// and lowers the redirection skip modifier.
    /// </summary>
    HashSet<TowerController> attackableTowersHittingHive = new HashSet<TowerController>();
    const float HIVE_HIT_HYPERACTIVE_TIME = 10;
    /// <summary>
    /// A hit keeps the hive wanting hyperactivity until play time passes this value, which is 10
    /// seconds after the latest hit; -1 means never hit.
    /// </summary>
    float _stayHyperactiveAtLeastUntilTime = -1;

    #endregion

    #region State - Manual hyperactive area

    /// <summary>
    /// Structures within hyperactiveRangeRadius of the hive show the hyperactive alert while the
    /// hive lives. The second set holds those that could be attacked at the moment they were added.
    /// </summary>
    HashSet<StructureController> hyperactiveAreaStructures = new HashSet<StructureController>();
    HashSet<StructureController> hyperactiveAreaAttackableStructures = new HashSet<StructureController>();

    #endregion

    #region State - Supporting hive

    /// <summary>
    /// Support state lives on the hive itself.
    /// </summary>
    bool isSupported { get { return _Hive.isSupported; } }
    Hive supportingHive { get { return _Hive.supportingHive; } }
    /// <summary>
    /// Cast of the supporter's strategy; null when the cast to HiveSupportAttackStrategy fails.
    /// </summary>
    HiveSupportAttackStrategy supportingHiveAttackStrategy { get { return GetAttackStrategy(supportingHive) as HiveSupportAttackStrategy; } }
    /// <summary>
    /// Tree hive chosen to share the next wave; it may not be supporting yet.
    /// </summary>
    Hive availableSupportingHive;

    #endregion

    #region State - HiveStructurePriority

    public override StructurePriority CreateStructurePriority(EnemySettings enemySettings)
    {
        return CreateDefaultStructurePriority(_Hive, enemySettings);
    }

    #endregion

    #region Debug

    /// <summary>
    /// Appends debug lines. Reading canAttack and canHyperAttack here can refresh the attack area
    /// as a side effect. Alive enemies are shown as spawned minus died.
    /// </summary>
    public override void GetStatsData(StringBuilder text)
    {
        base.GetStatsData(text);

        text.AppendFormat("  State: type {0} | wants to be hyperactive {1} | supported {2}\n",
            attackingType, wantsToBeHyperactive, isSupported);
        text.AppendFormat("  Can: attack {0} | hyperattack {1}\n",
                            canAttack, canHyperAttack);
        text.AppendFormat("  Attack area: target structure {0} | buildings {1}\n",
                            _targetStructure != null, attackAreaBuildings.Count);
        text.AppendFormat("  Hyperactive area: structures {0} | attackable structures {1}\n",
                            hyperactiveAreaStructures.Count, hyperactiveAreaAttackableStructures.Count);

        text.AppendFormat("  Parameters cycle: cycles {0} | first cycle #{1} | last cycle #{2} | start cycle time {3}\n",
            attackingStateCount, firstAttackingWarCycle, lastAttackingWarCycle, attackingStartTime);
        text.AppendFormat("  Parameters wave: wave {0} | enemies {1} | power {2} | power multiplier normal {3} [{4},{5}], hyper {6}\n",
                            attackingStateWaveCount, waveEnemiesCount, wavePower, wavePowerIncreaseMultiplier, minWavePowerIncreaseMultiplier,
                            maxWavePowerIncreaseMultiplier, hyperactiveWavePowerIncreaseMultiplier);
        text.AppendFormat("  Parameters wave damage: target destroyed {0} | any structure damaged {1} | any wave breached {2} | wave breached {3}\n",
                            targetStructureDestroyed, anyStructureDamaged, anyWaveBreached, waveBreached);
        text.AppendFormat("  Parameters wave enemies: spawned {0} | alive {1} | died {2} | spawned + died {3}\n",
                            waveEnemiesSpawned, (waveEnemiesSpawned - waveEnemiesDied), waveEnemiesDied,
                            waveEnemiesSpawnedPlusEnemiesDied);
        text.AppendFormat("  Parameters wave targets: enemies on main {0} | enemies on overrides {1} (overrides #{2}) | last hit enemy towers {3} | attackable towers hitting hive {4}\n",
                            mainTargetEnemies.Count, overrideTargetEnemies.Values.SelectMany(x => x).Count(), overrideTargetEnemies.Count,
                            lastAttackableTowersToHitEnemy.Count(x => x != null), attackableTowersHittingHive.Count);
        text.AppendFormat("  Parameters wave override targets: next spawned + died {0} | skip {1} | skip multiplier ([{2}, {3}]) {4} | override skip modifier {5}\n",
                            nextWaveEnemiesSpawnedPlusDiedOverrideTarget, overrideTargetEnemiesSkip, minOverrideTargetEnemiesSkipMultiplier,
                            maxOverrideTargetEnemiesSkipMultiplier, overrideTargetEnemiesSkipMultiplier, overrideTargetEnemiesSkipModifier);
    }

    protected override void DoDrawGizmos()
    {
    }
    #endregion

    #region Methods - HiveAttackStrategy implementation

    /// <summary>
    /// Subscriptions here are mirrored in DoDeactivate and repeated in OnLoadFinished for an active
    /// strategy. Both areas are then built from the current structures, the attack area unforced so
    /// an existing non-empty one is kept.
    /// </summary>
    protected override void DoActivate()
    {
        _GameLogic.player.structures.landedStructuresStructureAdded += OnLandedStructuresStructureAdded_Handler;
        _GameLogic.player.structures.landedStructuresStructureRemoved += OnLandedStructuresStructureRemoved_Handler;
        _HiveEnemySpawner.spawned += Spawned_Handler;
        _Hive.died += HiveDied_Handler;

        UpdateHyperactiveAreaStructures();
        UpdateAttackArea(false);
    }

    /// <summary>
    /// Unsubscribes and clears per-activation state; clearing the tower set and the hyperactive
    /// area also recomputes wantsToBeHyperactive.
    /// </summary>
    protected override void DoDeactivate()
    {
        _GameLogic.player.structures.landedStructuresStructureAdded -= OnLandedStructuresStructureAdded_Handler;
        _GameLogic.player.structures.landedStructuresStructureRemoved -= OnLandedStructuresStructureRemoved_Handler;
        _HiveEnemySpawner.spawned -= Spawned_Handler;
        _Hive.died -= HiveDied_Handler;

        targetStructureDestroyed = false;
        anyStructureDamaged = false;
        anyWaveBreached = false;
        waveBreached = false;

        ClearAttackArea();
        ClearHyperactiveAreaStructures();
        ClearAttackableTowersHittingHive();
        ClearLastAttackableTowersToHitEnemy();
        ClearCachedClosestBuildings();
    }

    protected override void DoDestroy()
    {
        wantsToBeHyperactiveChanged = null;
    }

    /// <summary>
    /// Refuses to start when the chosen type has nothing to attack. Otherwise it resets the
    /// per-attack flags and runs the first wave, returning whether that wave started.
    /// </summary>
    protected override bool DoStartAttacking()
    {
        if ((attackingType == EAttackingType.Normal && !canAttack) ||
            (attackingType == EAttackingType.Hyperactive && !canHyperAttack))
            return false;

        attackingStateCount++;
        attackingStartTime = (float)_GameLogic.playTime;
        attackingStateWaveCount = 0;
        targetStructureDestroyed = false;
        anyStructureDamaged = false;
        anyWaveBreached = false;

        if (attackingType == EAttackingType.Normal)
        {
            // War cycle numbers here are one above WarCycleCount. A normal attack in the cycle
            // right after the last one extends the run, and any gap starts a new run. Example:
            // last 4 and now 5 keeps first; last 3 and now 5 sets first to 5.
            int currentWarCycle = _Hive.hiveManager.WarCycleCount + 1;
            if (lastAttackingWarCycle == null || lastAttackingWarCycle != currentWarCycle - 1)
                firstAttackingWarCycle = currentWarCycle;

            lastAttackingWarCycle = currentWarCycle;
        }

        // A normal attack without hyperactive wish starts hyperactive power from step 0 if it
        // later turns hyperactive.
        if (attackingType == EAttackingType.Normal && !wantsToBeHyperactive)
            hyperactiveWavePowerIncreaseMultiplier = -1;

        return HandleNextWave(true, attackingCountdown);
    }

    /// <summary>
    /// Releases support, carries the outcome into the next attack, and clears enemy tracking and
    /// any queued wave.
    /// </summary>
    protected override void DoStopAttacking()
    {
        if (isSupported)
            DerequestSupport();

        if (attackingType == EAttackingType.Normal)
        {
            // A destroyed target resets the starting multipliers. An attack that did not destroy
            // it makes the next normal attack start one power step higher and with fewer skipped
            // enemies; HandleNextWave clamps the power step again on its first wave.
            if (targetStructureDestroyed)
            {
                minWavePowerIncreaseMultiplier = 0;
                minOverrideTargetEnemiesSkipMultiplier = 0;
            }
            else
            {
                minWavePowerIncreaseMultiplier++;
                minOverrideTargetEnemiesSkipMultiplier++;
            }

            if (!wantsToBeHyperactive)
                hyperactiveWavePowerIncreaseMultiplier = -1;
        }
        else if (attackingType == EAttackingType.Hyperactive && !wantsToBeHyperactive)
            hyperactiveWavePowerIncreaseMultiplier = -1;

        ResetEnemyCounts();
        UnqueueHandleNextWave();
    }

    protected override void DoStoppedSpawning()
    {
        // If spawning stops early, the expected count shrinks to what actually spawned so deaths
        // can still finish the wave. Example: 10 planned, 7 spawned, 7 already dead queues the
        // next wave now. With no wave active the attack ends.
        if (IsWaveActive)
        {
            if (waveEnemiesSpawned < waveEnemiesCount)
            {
                waveEnemiesCount = waveEnemiesSpawned;

                if (waveEnemiesDied == waveEnemiesCount)
                    TryQueueHandleNextWave();
            }
        }
        else
            StopAttacking();
    }

    /// <summary>
    /// Only enemies of this attack or of its current supporting hive set the damage and breach
    /// flags. Chaos enemies of any hive get a fresh override target on each structure damage report
    /// while this hive is attacking.
    /// </summary>
    public override void StructureDamaged(EnemyController enemy, StructureController structure)
    {
        HiveStructurePriority enemyStructurePriority = enemy.structurePriority as HiveStructurePriority;
        if (IsAttacking && enemyStructurePriority != null)
        {
            if (enemyStructurePriority.attackStrategy != null &&
                (enemyStructurePriority.attackStrategy == this ||
                    (isSupported && enemyStructurePriority.attackStrategy == supportingHiveAttackStrategy)))
            {
                anyStructureDamaged = true;

                if (structure == _targetStructure)
                {
                    waveBreached = true;
                    anyWaveBreached = true;
                }
            }

            if (enemy.enemySettings.attackStrategy == EnemySettings.AttackStrategy.Chaos)
                SetChaosEnemyOverrideTarget(enemy, enemyStructurePriority);
        }
    }

    /// <summary>
    /// Records the tower in the ring buffer: the first three fill it, then entries are overwritten
    /// in turn. Towers that cannot be attacked are ignored.
    /// </summary>
    public override void EnemyDamaged(TowerController tower, EnemyController enemy)
    {
        if (tower != null && enemy != null && tower.CanBeAttacked())
        {
            if (lastAttackableTowersToHitEnemy.Count < MAX_LAST_ATTACKABLE_TOWERS_TO_HIT_ENEMY)
                lastAttackableTowersToHitEnemy.Add(tower);
            else
            {
                if (lastAttackableTowersToHitEnemy.Count <= lastAttackableTowersToHitEnemyIndexer)
                    lastAttackableTowersToHitEnemyIndexer = 0;

                lastAttackableTowersToHitEnemy[lastAttackableTowersToHitEnemyIndexer] = tower;
                lastAttackableTowersToHitEnemyIndexer++;
            }
        }
    }

    /// <summary>
    /// Any hit, even by a null or unattackable tower, extends the hyperactive hold to 10 seconds
    /// from now and makes sure the check coroutine runs.
    /// </summary>
    public override void HiveDamaged(TowerController tower)
    {
        if (tower != null && tower.CanBeAttacked())
            AddToAttackableTowersHittingHive(tower);

        _stayHyperactiveAtLeastUntilTime = (float)GameLogic.instance.playTime + HIVE_HIT_HYPERACTIVE_TIME;
        if (ShouldStayHyperactive())
            StartCheckStayHyperactiveCoroutine();

        if (!wantsToBeHyperactive)
            UpdateWantsToBeHyperactive();
    }

    public override void HiveDestroyed()
    {
        UpdateWantsToBeHyperactive();
    }

    #region Check if Hive should stay hyperactive

    bool ShouldStayHyperactive()
    {
        return (0 < StayHyperactiveTimeLeft());
    }

    /// <summary>
    /// Seconds left of the hold; negative once it has passed, or when the hive was never hit (-1).
    /// </summary>
    float StayHyperactiveTimeLeft()
    {
        return (_stayHyperactiveAtLeastUntilTime - (float)GameLogic.instance.playTime);
    }

    /// <summary>
    /// Only one check coroutine runs. The time left is re-read after each wait, so hits during the
    /// wait extend it without starting another.
    /// </summary>
    void StartCheckStayHyperactiveCoroutine()
    {
        if (_stayAttackedHyperactiveCoroutine == null)
            CoroutineHelper.CheckedStartCoroutine(_Hive, out _stayAttackedHyperactiveCoroutine, CheckStayHyperactiveCoroutine);
    }
    /// <summary>
    /// Example: a hit at 100 holds until 110; another hit at 105 moves it to 115, so after the
    /// first 10-second wait 5 seconds remain and it waits again.
    /// </summary>
    IEnumerator CheckStayHyperactiveCoroutine()
    {
        var timeLeft = StayHyperactiveTimeLeft();

        while (0 < timeLeft)
        {
            yield return new WaitForSeconds(timeLeft);

            // Play time is not trusted during a load or save, so the recheck waits until that
            // finishes.
            while (GameLogic.isLoadingSaving)
                yield return new WaitWhileLoadingSaving();

            timeLeft = StayHyperactiveTimeLeft();
        }

        // Once the hold has expired, wantsToBeHyperactive is recomputed and turns off unless
        // structures or towers still keep it on.
        UpdateWantsToBeHyperactive();
        _stayAttackedHyperactiveCoroutine = null;
    }

    #endregion

    #endregion

    #region Methods - Public interface

    #region Methods - Wave

    /// <summary>
    /// Subscribes to the enemy's death and places it on the main target. Only this hive's enemies
    /// count as spawned, so supporting enemies are targeted but do not extend the wave. A
    /// redirection happens at once when one is due or when there is no target structure;
    /// spawned=true skips the distance check.
    /// </summary>
    void RegisterEnemy(EnemyController enemy)
    {
        enemy.died += OnDied_Handler;

        if (enemy.hive == _Hive)
            waveEnemiesSpawned++;

        mainTargetEnemies.Add(enemy);

        if (nextWaveEnemiesSpawnedPlusDiedOverrideTarget <= waveEnemiesSpawnedPlusEnemiesDied || _targetStructure == null)
            SetMainTargetEnemyToOverrideTarget(mainTargetEnemies.Count - 1, true);
    }

    /// <summary>
    /// Reverses RegisterEnemy. A due redirection picks a random main enemy, and the last death of
    /// this hive's wave tries to queue the next wave.
    /// </summary>
    void DeregisterEnemy(EnemyController enemy)
    {
        enemy.died -= OnDied_Handler;

        if (enemy.hive == _Hive)
            waveEnemiesDied++;

        RemoveEnemyFromTargeting(enemy);

        if (nextWaveEnemiesSpawnedPlusDiedOverrideTarget <= waveEnemiesSpawnedPlusEnemiesDied)
            SetRandomMainTargetEnemyToOverrideTarget();

        if (enemy.hive == _Hive && waveEnemiesDied == waveEnemiesCount)
            TryQueueHandleNextWave();
    }

    void ResetEnemyCounts()
    {
        waveEnemiesCount = 0;
        waveEnemiesSpawned = 0;
        waveEnemiesDied = 0;

        ResetEnemyTargeting();
    }

    /// <summary>
    /// Runs one wave of the current attack; for later waves it first ends the previous wave.
    /// Returns true if a wave started; otherwise it rolls back the hyperactive step and, for later
    /// waves, stops the attack.
    /// </summary>
    bool HandleNextWave(bool firstWave = false, float start = 0)
    {
        if (firstWave)
        {
            attackingStateWaveCount = 1;

            // A supporting hive is picked for the first wave; later waves release any support
            // first and keep the same candidate while it can still start supporting.
            availableSupportingHive = GetHiveForSupport();
        }
        else
        {
            attackingStateWaveCount++;

            EndWave();

            if (isSupported)
                DerequestSupport();

            if (availableSupportingHive == null || !availableSupportingHive.CanStartSupporting())
                availableSupportingHive = GetHiveForSupport();
        }

        float uncappedWavePower = 0;
        bool canTowerSpawnedElite = false;

        // Captured once so this wave's power, delay and elite choice all use one hyperactive
        // decision.
        bool isHyperactiveAttack = wantsAndCanHyperAttack;

        if (attackingType == EAttackingType.Normal)
        {
            if (firstWave)
            {
                // Caps the starting step so start power stays within max. Example: start ratio 0.5
                // and increase ratio 0.25 allow (int)(0.5 / 0.25) = 2 steps.
                minWavePowerIncreaseMultiplier = Mathf.Clamp(minWavePowerIncreaseMultiplier,
                                                                0, (int)((1 - aiHivesSettings.wavePowerStartRatio) / aiHivesSettings.wavePowerIncreaseRatio));
                wavePowerIncreaseMultiplier = minWavePowerIncreaseMultiplier;
                overrideTargetEnemiesSkipMultiplier = minOverrideTargetEnemiesSkipMultiplier;
            }
            else if (!waveBreached)
            {
                wavePowerIncreaseMultiplier = Mathf.Min(wavePowerIncreaseMultiplier + 1, maxWavePowerIncreaseMultiplier);
                overrideTargetEnemiesSkipMultiplier = Mathf.Min(overrideTargetEnemiesSkipMultiplier + 1, maxOverrideTargetEnemiesSkipMultiplier);
            }

            // Example: maxWavePower 1000, start ratio 0.5, increase ratio 0.25 and multiplier 1
            // give 500 + 250 = 750.
            wavePower = (_HiveManager.maxWavePower * aiHivesSettings.wavePowerStartRatio) +
                (_HiveManager.maxWavePower * wavePowerIncreaseMultiplier * aiHivesSettings.wavePowerIncreaseRatio);

            // uncappedWavePower is what power would be if it had grown on every wave. Once it passes
            // maxWavePower the normal attack fails and stops, which bounds how many waves one attack
            // can have.
            uncappedWavePower = (_HiveManager.maxWavePower * aiHivesSettings.wavePowerStartRatio) +
                (_HiveManager.maxWavePower * (attackingStateWaveCount - 1) * aiHivesSettings.wavePowerIncreaseRatio);
            // With the same numbers, wave 3 has uncapped power 1000 and next 1250 > 1000, so it
            // may add an elite; wave 4 has uncapped 1250 and fails below.
            float nextWavePower = uncappedWavePower + (_HiveManager.maxWavePower * aiHivesSettings.wavePowerIncreaseRatio);

            canTowerSpawnedElite = (_HiveManager.maxWavePower < nextWavePower);

            // Example: start skip 6, decrease 2 and multiplier 1 skip 4 enemies between
            // redirections; the result never goes below 0.
            overrideTargetEnemiesSkip = Mathf.Max(0,
                                                    aiHivesSettings.startEnemiesSkipAttackTower
                                                    - (overrideTargetEnemiesSkipMultiplier * aiHivesSettings.decreaseEnemiesSkipAttackTower));

            if (!isHyperactiveAttack)
                hyperactiveWavePowerIncreaseMultiplier = -1;
        }

        // Hyperactive power grows one step per wave from the x start ratio and is capped at the y
        // ratio. Example: max 1000, x 0.3, y 0.8, ratio 0.1: step 0 gives 300, step 6 gives 900
        // capped to 800.
        if (attackingType == EAttackingType.Hyperactive || isHyperactiveAttack)
        {
            hyperactiveWavePowerIncreaseMultiplier += 1;
            wavePower = Mathf.Min((_HiveManager.maxWavePower * aiHivesSettings.minMaxHyperactiveWavePowerStartRatio.x) +
                (_HiveManager.maxWavePower * hyperactiveWavePowerIncreaseMultiplier * aiHivesSettings.hyperactiveWavePowerIncreaseRatio),
                _HiveManager.maxWavePower * aiHivesSettings.minMaxHyperactiveWavePowerStartRatio.y);

            overrideTargetEnemiesSkip = Mathf.Max(0,
                                                    aiHivesSettings.startEnemiesSkipAttackTower
                                                    - (overrideTargetEnemiesSkipMultiplier * aiHivesSettings.decreaseEnemiesSkipAttackTower));
        }

        // Kept before the reset so the attack-area decision below still sees whether the finished
        // wave breached.
        bool _attackingStateWaveBreached = waveBreached;
        waveBreached = false;

        ResetEnemyCounts();

        bool failed = false;

        // A wave fails when a later wave finds the attack already stopped, or the hive is dead. A
        // normal attack also fails with no target, a destroyed target, maxWarTime exceeded or
        // uncapped power past max. A hyperactive attack fails on any wave after the first or
        // without a hyperactive chance.
        if (((!firstWave && !IsAttacking)
            || !_Hive.IsAlive()
            || (attackingType == EAttackingType.Normal && !canAttack)
            || (attackingType == EAttackingType.Normal && targetStructureDestroyed)
            || (attackingType == EAttackingType.Normal && aiHivesSettings.maxWarTime <= (float)_GameLogic.playTime - attackingStartTime)
            || (attackingType == EAttackingType.Normal && _HiveManager.maxWavePower < uncappedWavePower)
            || (attackingType == EAttackingType.Hyperactive && !firstWave)
            || (attackingType == EAttackingType.Hyperactive && !isHyperactiveAttack)
            ))
            failed = true;

        if (!failed)
        {
            bool addOneElite;
            if (attackingType == EAttackingType.Normal && !isHyperactiveAttack)
            {
                // Normal waves wait attackingCountdown before the first and a random pause before
                // later ones. The extra elite comes only on a last wave when no structure has been
                // damaged in this attack.
                start = (firstWave ? start : Random.Range(aiHivesSettings.minMaxWavePauseTimeInSec.x,
                                                            aiHivesSettings.minMaxWavePauseTimeInSec.y));

                addOneElite = (canTowerSpawnedElite && !anyStructureDamaged);
            }
            else
            {
                // Hyperactive waves use a random countdown. While the hit hold lasts, the
                // under-attack elite probability is used; both probabilities are scaled by
                // difficulty.
                start = Random.Range(aiHivesSettings.hyperactiveMinMaxCountdownTime.x, aiHivesSettings.hyperactiveMinMaxCountdownTime.y);

                if (GameLogic.instance.playTime <= _stayHyperactiveAtLeastUntilTime)
                    addOneElite = (Random.value < aiHivesSettings.hyperactiveUnderAttackEliteSpawnProbability
                        * _GameLogic.difficultySettings.HyperactiveUnderAttackEliteSpawn);
                else
                    addOneElite = (Random.value < aiHivesSettings.hyperactiveEliteSpawnProbability
                        * _GameLogic.difficultySettings.HyperactiveEliteSpawn);
            }

            Hive.GenerateWaveParameters param = new Hive.GenerateWaveParameters
            {
                count = aiHivesSettings.maxWaveEnemies,
                targetWavePower = wavePower,
                start = start,
                addOneElite = addOneElite,
            };

            HiveWaveDefinition HiveWaveDefHive;
            HiveWaveDefinition HiveWaveDefAvailableSupportingHive;

            // Without a supporter the whole generated wave is started here, unless the hive has an
            // override definition, which is split by the hive's available enemies. With a
            // supporter the wave is drawn from both hives' unlocked enemies without duplicates and
            // split. The first part is started here and the second goes to the supporter.
            if (availableSupportingHive == null)
            {
                HiveWaveDefinition waveDef = _Hive.GenerateWave(param);
                if (_Hive.HiveWaveDefinitionOverride == null)
                {
                    HiveWaveDefHive = waveDef;
                    HiveWaveDefAvailableSupportingHive = null;
                }
                else
                {
                    waveDef.SplitAndGroup(_Hive.hiveSettings.availableEnemies, out HiveWaveDefHive, out HiveWaveDefAvailableSupportingHive);
                }
            }
            else
            {
                HiveWaveDefinition waveDef = _Hive.GenerateWave(_Hive.unlockedAvailableEnemies.Concat(availableSupportingHive.unlockedAvailableEnemies).Distinct(), param);
                if (_Hive.HiveWaveDefinitionOverride == null)
                {
                    waveDef.SplitAndGroup(_Hive.unlockedAvailableEnemies, out HiveWaveDefHive, out HiveWaveDefAvailableSupportingHive);
                }
                else
                {
                    waveDef.SplitAndGroup(_Hive.hiveSettings.availableEnemies, out HiveWaveDefHive, out HiveWaveDefAvailableSupportingHive);
                }
            }

            if ((HiveWaveDefHive != null && 0 < HiveWaveDefHive.Count) || (HiveWaveDefAvailableSupportingHive != null && 0 < HiveWaveDefAvailableSupportingHive.Count))
            {
                // Rebuilds the area and re-picks the target, unless the last wave breached, in
                // which case the same target is kept.
                if (!_attackingStateWaveBreached)
                    UpdateAttackArea(true);

                // If any support step fails, the support is released and only this hive's part
                // remains.
                if (HiveWaveDefAvailableSupportingHive != null && 0 < HiveWaveDefAvailableSupportingHive.Count)
                {
                    if (RequestSupport(availableSupportingHive))
                    {
                        supportingHiveAttackStrategy.hiveWaveDef = HiveWaveDefAvailableSupportingHive;

                        if (supportingHive.StartAttacking(Hive.AttackingState.Normal, 0))
                        {
                            supportingHiveAttackStrategy.hiveWaveDef = HiveWaveDefAvailableSupportingHive;

                            if (!supportingHiveAttackStrategy.StartSupportWave())
                            {
                                DerequestSupport();
                                HiveWaveDefAvailableSupportingHive = null;
                            }
                        }
                        else
                        {
                            DerequestSupport();
                            HiveWaveDefAvailableSupportingHive = null;
                        }
                    }
                    else
                        HiveWaveDefAvailableSupportingHive = null;
                }

                // Starts when this hive has enemies or a supporter is attacking; after a start,
                // the redirection cadence is computed for the new wave.
                if ((HiveWaveDefHive != null && 0 < HiveWaveDefHive.Count) || isSupported)
                {
                    waveEnemiesCount = HiveWaveDefHive.Count;
                    if (StartWave(HiveWaveDefHive))
                    {
                        UpdateNextEnemiesSpawnedPlusDiedOverrideTarget();
                        return true;
                    }

                    waveEnemiesCount = 0;
                }
            }
        }

        // Undoes the step added above so a wave that never started does not raise hyperactive
        // power.
        if (attackingType == EAttackingType.Hyperactive || isHyperactiveAttack)
            hyperactiveWavePowerIncreaseMultiplier -= 1;

        // A failed first wave only returns false to DoStartAttacking; a failed later wave ends the
        // attack.
        if (!firstWave)
            StopAttacking();

        return false;
    }

    /// <summary>
    /// The next wave waits for both this hive's wave and any support wave to finish, since either
    /// callback can arrive first.
    /// </summary>
    void TryQueueHandleNextWave()
    {
        if (IsWaveActive && waveEnemiesDied == waveEnemiesCount && (!isSupported || supportingHiveAttackStrategy.IsSupportWaveFinished))
            QueueHandleNextWave();
    }

    /// <summary>
    /// Stops any pending coroutine first so at most one is queued.
    /// </summary>
    void QueueHandleNextWave()
    {
        UnqueueHandleNextWave();

        CoroutineHelper.CheckedStartCoroutine(_Hive, out _HandleNextWaveCoroutine, DelayedHandleNextWave);
    }

    void UnqueueHandleNextWave()
    {
        if (_HandleNextWaveCoroutine != null)
        {
            _Hive.StopCoroutine(_HandleNextWaveCoroutine);
            _HandleNextWaveCoroutine = null;
        }
    }

    /// <summary>
    /// Runs the next wave after any load or save. The field is cleared before HandleNextWave so an
    /// UnqueueHandleNextWave reached from inside it finds nothing to stop.
    /// </summary>
    IEnumerator DelayedHandleNextWave()
    {
        while (GameLogic.isLoadingSaving)
        {
            yield return new WaitWhileLoadingSaving();
        }
        _HandleNextWaveCoroutine = null;

        if (IsWaveActive)
            HandleNextWave();
    }

    #endregion

    #region Methods - Manual attack area

    /// <summary>
    /// When inactive a throwaway cache is passed so the stored cache is not changed.
    /// </summary>
    BuildingController GetClosestAttackableBuilding()
    {
        if (IsActive)
            return _Hive.GetClosestStructure<BuildingController>(ref cachedClosestAttackableBuilding, true);
        else
        {
            BuildingController tmpCachedClosestAttackableBuilding = null;
            return _Hive.GetClosestStructure<BuildingController>(ref tmpCachedClosestAttackableBuilding, true);
        }
    }

    void ClearCachedClosestBuildings()
    {
        cachedClosestBuilding = null;
        cachedClosestAttackableBuilding = null;
    }

    /// <summary>
    /// A newly landed building replaces a cached entry only when one exists and the building is
    /// nearer. A removed building that was cached leaves that cache null for the next lookup.
    /// </summary>
    void UpdateCachedClosestBuildings(BuildingController building, bool landed, float distanceToBuilding)
    {
        if (landed)
        {
            if (cachedClosestBuilding != null && building.IsOnGround() && building.IsAlive() &&
                distanceToBuilding < UnitLocator.Distance(position, cachedClosestBuilding.transform.position))
                cachedClosestBuilding = building;

            if (cachedClosestAttackableBuilding != null && building.CanBeAttacked() &&
                distanceToBuilding < UnitLocator.Distance(position, cachedClosestAttackableBuilding.transform.position))
                cachedClosestAttackableBuilding = building;
        }
        else
        {
            if (cachedClosestBuilding == building)
                cachedClosestBuilding = null;

            if (cachedClosestAttackableBuilding == building)
                cachedClosestAttackableBuilding = null;
        }
    }

    void ClearAttackArea()
    {
        attackAreaCenter = null;
        attackAreaBuildings.Clear();
        _targetStructure = null;
    }

    /// <summary>
    /// Unless forced, an existing non-empty area only has its target refreshed. Otherwise the area
    /// is centered on the closest attackable building and refilled by scanning attackAreaRadius
    /// around it, but only when that building's position differs from the current center. With no
    /// attackable building the area is cleared.
    /// </summary>
    void UpdateAttackArea(bool force = false)
    {
        if (!force && attackAreaCenter != null && 0 < attackAreaBuildings.Count)
        {
            UpdateTargetStructure(force);
            return;
        }

        BuildingController closestAttackableBuilding = GetClosestAttackableBuilding();

        if (closestAttackableBuilding != null)
        {
            var position = closestAttackableBuilding.transform.position;
            if (attackAreaCenter != position)
            {
                ClearAttackArea();

                attackAreaCenter = position;

                foreach (var cur in UnitLocator.StructureComponentsInArea<BuildingController>(attackAreaCenter.Value, attackAreaRadius))
                {
                    AddBuildingToAttackArea(cur);
                }
            }

            // force re-picks the target even if the current one can still be attacked.
            UpdateTargetStructure(force);
        }
        else
            ClearAttackArea();
    }

    /// <summary>
    /// Only attackable buildings are added. Buildings whose settings have no entry in buildingDict
    /// get a default BuildingData with weight 1.
    /// </summary>
    void AddBuildingToAttackArea(BuildingController building)
    {
        if (building.CanBeAttacked())
        {
            AIHivesSettings.BuildingData buildingData;
            if (!aiHivesSettings.buildingDict.TryGetValue(building.buildingSettings, out buildingData))
            {
                buildingData = new AIHivesSettings.BuildingData
                {
                    attackWeight = 1,
                    buildingSettings = building.buildingSettings,
                };
            }

            List<BuildingController> list;
            if (!attackAreaBuildings.TryGetValue(buildingData, out list))
            {
                list = new List<BuildingController>();
                attackAreaBuildings.Add(buildingData, list);
            }

            list.Add(building);
        }
    }

    /// <summary>
    /// Looks up the group the same way AddBuildingToAttackArea does. An emptied group is dropped.
    /// An emptied area re-runs UpdateAttackArea to find a new center, while losing only the target
    /// re-picks from what remains.
    /// </summary>
    void RemoveBuildingFromAttackArea(BuildingController building)
    {
        AIHivesSettings.BuildingData buildingData;
        if (!aiHivesSettings.buildingDict.TryGetValue(building.buildingSettings, out buildingData))
        {
            buildingData = new AIHivesSettings.BuildingData
            {
                attackWeight = 1,
                buildingSettings = building.buildingSettings,
            };
        }

        if (attackAreaBuildings.ContainsKey(buildingData))
        {
            List<BuildingController> list = attackAreaBuildings[buildingData];
            list.Remove(building);
            if (list.Count == 0)
                attackAreaBuildings.Remove(buildingData);

            if (attackAreaBuildings.Count == 0)
            {
                _targetStructure = null;

                if (IsActive)
                    UpdateAttackArea();
            }
            else if (building == _targetStructure)
            {
                _targetStructure = null;

                if (IsActive)
                    UpdateTargetStructure();
            }
        }
    }

    /// <summary>
    /// Keeps a still-attackable target unless forced; otherwise draws a new one, which is null for
    /// an empty area.
    /// </summary>
    void UpdateTargetStructure(bool force = false)
    {
        if (attackAreaCenter == null)
        {
            _targetStructure = null;
            return;
        }

        if (!force && _targetStructure != null && _targetStructure.CanBeAttacked())
            return;

        _targetStructure = GetRandomStructureFromAttackArea();
    }

    /// <summary>
    /// Picks a group by cumulative attackWeight in dictionary enumeration order, then a uniform
    /// building inside it. Example: weights 1 and 3 give total 4; a roll of 0 picks the first group
    /// and 1 to 3 the second.
    /// </summary>
    StructureController GetRandomStructureFromAttackArea()
    {
        if (attackAreaCenter != null && 0 < attackAreaBuildings.Count)
        {
            int totalWeight = attackAreaBuildings.Keys.Sum(x => x.attackWeight);

            int weight = Random.Range(0, totalWeight);
            int tmpWeight = 0;

            foreach (var cur in attackAreaBuildings)
            {
                tmpWeight += cur.Key.attackWeight;

                if (weight < tmpWeight)
                    return cur.Value[Random.Range(0, cur.Value.Count)];
            }
        }

        return null;
    }

    #endregion

    #region Methods - Manual wave override target

    /// <summary>
    /// Registers the structure with an empty enemy list if needed. Returns false for an
    /// unattackable structure so callers keep the enemy on the main target.
    /// </summary>
    bool AddStructureToOverrideTargets(StructureController structure)
    {
        if (structure.CanBeAttacked())
        {
            if (!overrideTargetEnemies.ContainsKey(structure))
                overrideTargetEnemies.Add(structure, new List<EnemyController>());

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the structure's enemies to the main target with their override cleared. If there is
    /// no normal target, or in hyperactive mode when the structure was in the hyperactive area and
    /// attackable ones remain there, each returned enemy is tried for a new override at once.
    /// </summary>
    void RemoveStructureFromOverrideTargets(StructureController structure, bool wasInHyperactiveArea)
    {
        List<EnemyController> attackingEnemies;

        if (overrideTargetEnemies.TryGetValue(structure, out attackingEnemies))
        {
            foreach (var cur in attackingEnemies)
            {
                (cur.structurePriority as HiveStructurePriority).overrideTarget = null;
            }

            mainTargetEnemies.AddRange(attackingEnemies);
            overrideTargetEnemies.Remove(structure);

            if (_targetStructure == null || ((attackingType == EAttackingType.Hyperactive || wantsAndCanHyperAttack) && wasInHyperactiveArea && 0 < hyperactiveAreaAttackableStructures.Count))
            {
                // Visits the appended enemies from the list end downward, so a RemoveAt inside the
                // call does not shift unvisited indices. Example: 2 main enemies plus 3 returned
                // give count 5 and visit indices 4, 3, 2.
                int tmpI = mainTargetEnemies.Count;
                for (int i = attackingEnemies.Count, lastI = tmpI - 1; tmpI - 1 - i < lastI; lastI--)
                {
                    SetMainTargetEnemyToOverrideTarget(lastI, false);
                }
            }
        }
    }

    #endregion

    #region Methods - Manual attackable towers hitting hive

    /// <summary>
    /// Clearing a non-empty set restores the skip modifier that AddToAttackableTowersHittingHive
    /// lowered.
    /// </summary>
    void ClearAttackableTowersHittingHive()
    {
        if (attackableTowersHittingHive.Count > 0)
        {
            attackableTowersHittingHive.Clear();
            overrideTargetEnemiesSkipModifier += aiHivesSettings.startEnemiesSkipAttackTower
                - aiHivesSettings.startEnemiesSkipAttackTowerIfHiveUnderAttack;

            UpdateWantsToBeHyperactive();
        }
    }

    /// <summary>
    /// Nulls entries instead of removing them, keeping the ring length; the Any(x != null) checks
    /// then treat the buffer as empty.
    /// </summary>
    void ClearLastAttackableTowersToHitEnemy()
    {
        for (int i = 0; i < lastAttackableTowersToHitEnemy.Count; i++)
        {
            lastAttackableTowersToHitEnemy[i] = null;
        }
    }

    /// <summary>
    /// Each tower is counted once; only the transition from empty to one tower changes the
    /// modifier.
    /// </summary>
    void AddToAttackableTowersHittingHive(TowerController tower)
    {
        if (!attackableTowersHittingHive.Contains(tower))
        {
            attackableTowersHittingHive.Add(tower);

            if (attackableTowersHittingHive.Count == 1)
            {
                // Subtracted once when the first tower is added, and added back only when the
                // set empties, so the two sides stay balanced.
                overrideTargetEnemiesSkipModifier -= aiHivesSettings.startEnemiesSkipAttackTower
                    - aiHivesSettings.startEnemiesSkipAttackTowerIfHiveUnderAttack;
                UpdateWantsToBeHyperactive();
            }
        }
    }

    /// <summary>
    /// Removing the last tower restores the modifier and may end hyperactivity.
    /// </summary>
    void RemoveFromAttackableTowersHittingHive(TowerController tower)
    {
        if (attackableTowersHittingHive.Remove(tower))
        {
            if (attackableTowersHittingHive.Count == 0)
            {
                overrideTargetEnemiesSkipModifier += aiHivesSettings.startEnemiesSkipAttackTower
                    - aiHivesSettings.startEnemiesSkipAttackTowerIfHiveUnderAttack;

                UpdateWantsToBeHyperactive();
            }
        }
    }

    #endregion

    #region Methods - Manual hyperactive area

    /// <summary>
    /// Alerts are hidden only while the hive lives; HiveDied_Handler hides them at death.
    /// </summary>
    void ClearHyperactiveAreaStructures()
    {
        if (_Hive.IsAlive())
        {
            foreach (var cur in hyperactiveAreaStructures)
            {
                cur.HideAlert(cur.structureSettings.commonStructureSettings.hyperactiveAlert, true);
            }
        }

        hyperactiveAreaStructures.Clear();
        hyperactiveAreaAttackableStructures.Clear();

        UpdateWantsToBeHyperactive();
    }

    /// <summary>
    /// Adds every structure the locator finds within hyperactiveRangeRadius; structures already
    /// known are ignored.
    /// </summary>
    void UpdateHyperactiveAreaStructures()
    {
        var structures = UnitLocator.StructureComponentsInArea<StructureController>(position, hyperactiveRangeRadius);
        foreach (var cur in structures)
        {
            AddToHyperactiveAreaStructures(cur);
        }
    }

    /// <summary>
    /// A new structure shows the alert while the hive lives and is also kept as attackable if it
    /// can be attacked now. Every addition recomputes wantsToBeHyperactive.
    /// </summary>
    void AddToHyperactiveAreaStructures(StructureController structure)
    {
        if (!hyperactiveAreaStructures.Contains(structure))
        {
            hyperactiveAreaStructures.Add(structure);

            if (_Hive.IsAlive())
                structure.ShowAlert(structure.structureSettings.commonStructureSettings.hyperactiveAlert, true);

            if (structure.CanBeAttacked())
                hyperactiveAreaAttackableStructures.Add(structure);

            UpdateWantsToBeHyperactive();
        }
    }

    /// <summary>
    /// The result tells the removed-structure handler whether the structure was in the area.
    /// </summary>
    bool RemoveFromHyperactiveAreaStructures(StructureController structure)
    {
        if (hyperactiveAreaStructures.Remove(structure))
        {
            if (_Hive.IsAlive())
                structure.HideAlert(structure.structureSettings.commonStructureSettings.hyperactiveAlert, true);

            hyperactiveAreaAttackableStructures.Remove(structure);

            UpdateWantsToBeHyperactive();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Only a living LairHive wants hyperactivity, and only while structures are in the hyperactive
    /// area, towers are hitting it, or the hit hold lasts. Switching on during an active wave makes
    /// the very next spawn or death redirect an enemy.
    /// </summary>
    void UpdateWantsToBeHyperactive()
    {
        var oldWantsToBeHyperactive = wantsToBeHyperactive;

        wantsToBeHyperactive = (
            (_Hive is LairHive) &&
            _Hive.IsAlive() &&
            (0 < hyperactiveAreaStructures.Count || 0 < attackableTowersHittingHive.Count || ShouldStayHyperactive())
        );

        if (wantsToBeHyperactive && !oldWantsToBeHyperactive && IsWaveActive)
            UpdateNextEnemiesSpawnedPlusDiedOverrideTarget();
    }

    #endregion

    #region Methods - Manual enemies targeting

    /// <summary>
    /// Searches the main list first, then each override list; an override structure whose list
    /// empties is dropped.
    /// </summary>
    void RemoveEnemyFromTargeting(EnemyController enemy)
    {
        if (mainTargetEnemies.Remove(enemy))
            return;

        StructureController overrideTarget = null;
        List<EnemyController> overrideEnemies = null;

        foreach (var cur in overrideTargetEnemies)
        {
            if (cur.Value.Remove(enemy))
            {
                overrideTarget = cur.Key;
                overrideEnemies = cur.Value;
                break;
            }
        }

        if (overrideTarget != null)
        {
            if (overrideEnemies != null && overrideEnemies.Count == 0)
                overrideTargetEnemies.Remove(overrideTarget);

            return;
        }
    }

    /// <summary>
    /// Unsubscribes the died handler from every tracked enemy before clearing, so later deaths of
    /// old enemies do not change the new wave's counts.
    /// </summary>
    void ResetEnemyTargeting()
    {
        nextWaveEnemiesSpawnedPlusDiedOverrideTarget = 0;

        foreach (var cur in mainTargetEnemies)
        {
            cur.died -= OnDied_Handler;
        }

        mainTargetEnemies.Clear();

        foreach (var enemy in overrideTargetEnemies.Values.SelectMany(x => x))
        {
            enemy.died -= OnDied_Handler;
        }

        overrideTargetEnemies.Clear();
    }

    /// <summary>
    /// In hyperactive mode the next enemy event always redirects. Otherwise, once due, the
    /// threshold steps by skip + modifier + 1, at least 1. Example: skip 4 and modifier 0 move it 5
    /// events ahead; modifier -4 moves it 1. A skip of int.MaxValue parks it at int.MaxValue.
    /// </summary>
    void UpdateNextEnemiesSpawnedPlusDiedOverrideTarget()
    {
        if (attackingType == EAttackingType.Hyperactive || wantsAndCanHyperAttack)
            nextWaveEnemiesSpawnedPlusDiedOverrideTarget = waveEnemiesSpawnedPlusEnemiesDied + 1;
        else if (nextWaveEnemiesSpawnedPlusDiedOverrideTarget <= waveEnemiesSpawnedPlusEnemiesDied)
        {
            if (0 <= overrideTargetEnemiesSkip && overrideTargetEnemiesSkip < int.MaxValue)
                nextWaveEnemiesSpawnedPlusDiedOverrideTarget += Mathf.Max(1, overrideTargetEnemiesSkip + overrideTargetEnemiesSkipModifier + 1);
            else
                nextWaveEnemiesSpawnedPlusDiedOverrideTarget = int.MaxValue;
        }
    }

    void SetRandomMainTargetEnemyToOverrideTarget()
    {
        if (0 < mainTargetEnemies.Count)
        {
            var randomIndex = Random.Range(0, mainTargetEnemies.Count);
            SetMainTargetEnemyToOverrideTarget(randomIndex, false);
        }
    }

    /// <summary>
    /// Chooses a nearby attackable hyperactive-area structure, then a nearby tower hitting the
    /// hive, then any attackable attack-area structure. Enemies of this attack or of its supporter
    /// are moved between the main and override lists to match; other chaos enemies only get
    /// overrideTarget set.
    /// </summary>
    void SetChaosEnemyOverrideTarget(EnemyController enemy, HiveStructurePriority enemyStructurePriority)
    {
        var position = enemy.transform.position;

        StructureController overrideTargetStructure = null;
        if (0 < hyperactiveAreaAttackableStructures.Count)
        {
            overrideTargetStructure = hyperactiveAreaAttackableStructures.ElementAt(Random.Range(0, hyperactiveAreaAttackableStructures.Count));
            if (!IsValidOverrideTarget(position, overrideTargetStructure, true))
                overrideTargetStructure = null;
        }
        if (overrideTargetStructure == null && 0 < attackableTowersHittingHive.Count)
        {
            overrideTargetStructure = attackableTowersHittingHive.ElementAt(Random.Range(0, attackableTowersHittingHive.Count));
            if (!IsValidOverrideTarget(position, overrideTargetStructure, true))
                overrideTargetStructure = null;
        }
        if (overrideTargetStructure == null)
        {
            overrideTargetStructure = GetRandomStructureFromAttackArea();
            if (!IsValidOverrideTarget(position, overrideTargetStructure, false))
                overrideTargetStructure = null;
        }

        bool added = false;
        if (enemyStructurePriority.attackStrategy != null &&
            (enemyStructurePriority.attackStrategy == this ||
                (isSupported && enemyStructurePriority.attackStrategy == supportingHiveAttackStrategy)))
        {
            RemoveEnemyFromTargeting(enemy);

            if (overrideTargetStructure != null && AddStructureToOverrideTargets(overrideTargetStructure))
            {
                overrideTargetEnemies[overrideTargetStructure].Add(enemy);
                added = true;
            }

            if (!added)
                mainTargetEnemies.Add(enemy);
        }
        else
            added = (overrideTargetStructure != null);

        if (added)
            enemyStructurePriority.overrideTarget = overrideTargetStructure;
        else
            enemyStructurePriority.overrideTarget = null;
    }

    #endregion

    #region Methods - Manual generic

    bool IsValidOverrideTarget(Vector3 enemyPosition, StructureController structure, bool useDistance)
    {
        return (structure != null && structure.CanBeAttacked() && (!useDistance || IsStructureNear(enemyPosition, structure)));
    }

    /// <summary>
    /// Near means within twice hyperactiveRangeRadius of the enemy, with the structure's radius
    /// also passed to UnitLocator.IsInArea.
    /// </summary>
    bool IsStructureNear(Vector3 position, StructureController structure)
    {
        return UnitLocator.IsInArea(structure.transform.position, structure.radius, position, hyperactiveRangeRadius * 2, false);
    }

    /// <summary>
    /// Tries, in order, a recent tower that hit an enemy, a hyperactive-area structure, a tower
    /// hitting the hive, then an existing override target, each picked at random and kept only if
    /// valid. In hyperactive mode the first source is tried only 66% of the time. Freshly spawned
    /// enemies skip the distance test. On success the enemy moves to the override list and the
    /// cadence advances.
    /// </summary>
    void SetMainTargetEnemyToOverrideTarget(int index, bool spawned)
    {
        if (0 <= index && index < mainTargetEnemies.Count)
        {
            EnemyController enemy = mainTargetEnemies[index];
            var position = enemy.transform.position;

            bool checkDistance = !spawned;
            StructureController overrideTargetStructure = null;
            if (lastAttackableTowersToHitEnemy.Any(x => x != null) &&
                ((attackingType == EAttackingType.Hyperactive || wantsAndCanHyperAttack) ? Random.value < 0.66f : true))
            {
                // The ring may hold nulls; a null pick fails IsValidOverrideTarget and the next
                // source is tried.
                overrideTargetStructure = lastAttackableTowersToHitEnemy[Random.Range(0, lastAttackableTowersToHitEnemy.Count)];
                if (!IsValidOverrideTarget(position, overrideTargetStructure, checkDistance))
                    overrideTargetStructure = null;
            }
            if (overrideTargetStructure == null && 0 < hyperactiveAreaAttackableStructures.Count)
            {
                overrideTargetStructure = hyperactiveAreaAttackableStructures.ElementAt(Random.Range(0, hyperactiveAreaAttackableStructures.Count));
                if (!IsValidOverrideTarget(position, overrideTargetStructure, checkDistance))
                    overrideTargetStructure = null;
            }
            if (overrideTargetStructure == null && 0 < attackableTowersHittingHive.Count)
            {
                overrideTargetStructure = attackableTowersHittingHive.ElementAt(Random.Range(0, attackableTowersHittingHive.Count));
                if (!IsValidOverrideTarget(position, overrideTargetStructure, checkDistance))
                    overrideTargetStructure = null;
            }
            if (overrideTargetStructure == null && 0 < overrideTargetEnemies.Count)
            {
                overrideTargetStructure = overrideTargetEnemies.Keys.ElementAt(Random.Range(0, overrideTargetEnemies.Count));
                if (!IsValidOverrideTarget(position, overrideTargetStructure, checkDistance))
                    overrideTargetStructure = null;
            }

            if (overrideTargetStructure != null && AddStructureToOverrideTargets(overrideTargetStructure))
            {
                mainTargetEnemies.RemoveAt(index);
                overrideTargetEnemies[overrideTargetStructure].Add(enemy);
                (enemy.structurePriority as HiveStructurePriority).overrideTarget = overrideTargetStructure;

                UpdateNextEnemiesSpawnedPlusDiedOverrideTarget();
            }
        }
    }

    #endregion

    #region Methods - Manual supporting hive

    /// <summary>
    /// Looks for a tree hive able to support, in three tiers: ready hives, sleeping on-scene hives,
    /// then sleeping off-scene hives, each nearest first. Each candidate is accepted with
    /// supportSelectProbability, so at 0.5 the nearest able hive is chosen half the time. Returns
    /// null if none is accepted, the probability is 0 or less, or tree hives are hidden.
    /// </summary>
    Hive GetHiveForSupport()
    {
        var supportSelectProbability = aiHivesSettings.supportSelectProbability;
        if (supportSelectProbability <= 0)
            return null;

        if (_HiveManager.treeHivesHidden)
            return null;

        foreach (var cur in _HiveManager.readyHives.OfType<TreeHive>().OrderBy(x => UnitLocator.Distance(position, x.transform.position)))
        {
            if (cur.CanStartSupporting() && Random.value <= supportSelectProbability)
                return cur;
        }

        foreach (var cur in _HiveManager.sleepingHives.OfType<TreeHive>().Where(x => !x.isOffSceneHive).OrderBy(x => UnitLocator.Distance(position, x.transform.position)))
        {
            if (cur.CanStartSupporting() && Random.value <= supportSelectProbability)
                return cur;
        }

        foreach (var cur in _HiveManager.sleepingHives.OfType<TreeHive>().Where(x => x.isOffSceneHive).OrderBy(x => UnitLocator.Distance(position, x.transform.position)))
        {
            if (cur.CanStartSupporting() && Random.value <= supportSelectProbability)
                return cur;
        }

        return null;
    }

    /// <summary>
    /// Switches the candidate to the Support strategy and asks this hive for its support; if either
    /// step does not take, the candidate's old strategy is restored. On success the supporter's
    /// wave-finished and spawn callbacks are routed here.
    /// </summary>
    bool RequestSupport(Hive newSupportingHive)
    {
        if (!isSupported && newSupportingHive != null)
        {
            var oldAttackStrategyType = newSupportingHive.attackStrategyType;
            newSupportingHive.SetAttackStrategy(Hive.AttackStrategyType.Support);

            if (newSupportingHive.attackStrategyType == Hive.AttackStrategyType.Support &&
                _Hive.RequestSupport(newSupportingHive))
            {
                if (supportingHiveAttackStrategy != null)
                {
                    supportingHiveAttackStrategy.OnSupportWaveFinished = OnSupportWaveFinished_Handler;
                    supportingHiveAttackStrategy.OnEnemySpawned = OnEnemySpawned_Handler;

                    return true;
                }
                else
                    DerequestSupport();
            }
            else
            {
                newSupportingHive.SetAttackStrategy(oldAttackStrategyType);
            }
        }

        return false;
    }

    /// <summary>
    /// Unhooks callbacks, stops the supporter spawning and releases it. Its strategy is reset to
    /// None unless it is attacking or destroyed.
    /// </summary>
    void DerequestSupport()
    {
        if (isSupported)
        {
            if (supportingHiveAttackStrategy != null)
            {
                supportingHiveAttackStrategy.OnSupportWaveFinished = null;
                supportingHiveAttackStrategy.OnEnemySpawned = null;
            }

            supportingHive.StopSpawning(false);

            var oldSupportingHive = supportingHive;
            _Hive.DerequestSupport();

            if (oldSupportingHive.state != Hive.State.ActiveAttacking
                && oldSupportingHive.state != Hive.State.DestroyedAttacking
                && oldSupportingHive.state != Hive.State.Destroyed)
                oldSupportingHive.SetAttackStrategy(Hive.AttackStrategyType.None);
        }
    }

    #endregion

    #endregion

    #region Handlers

    void OnLandedStructuresStructureAdded_Handler(PlayerStructures playerStructures, IList<StructureController> structures, StructureController addedStructure, int index)
    {
        // Taking result before structure is added to structures list since UnitLocator
        // will return it and we should not take it into account
        var oldAttackAreaCenter = attackAreaCenter;

        // Value that is used inside UnitLocator.Distance() to look for structures
        var distanceToStructure = Mathf.Max(0, UnitLocator.Distance(position, addedStructure.transform.position) - addedStructure.radius);

        var building = addedStructure as BuildingController;

        // A structure counts for the hyperactive area when its edge, not its center, is within
        // range.
        if (distanceToStructure <= hyperactiveRangeRadius)
        {
            AddToHyperactiveAreaStructures(addedStructure);
        }

        // Update cached closest buildings
        if (building != null)
        {
            UpdateCachedClosestBuildings(building, true, distanceToStructure);
        }

        // When the center moved during this handler, UpdateAttackArea has already rebuilt the area
        // by scanning, so only an unchanged center takes the incremental add. With no area, an
        // active strategy builds one now.
        if (attackAreaCenter != null)
        {
            if (oldAttackAreaCenter == attackAreaCenter && building != null && UnitLocator.IsInArea(attackAreaCenter.Value, attackAreaRadius, building, false))
            {
                AddBuildingToAttackArea(building);
            }
        }
        else if (IsActive)
            UpdateAttackArea();
    }

    void OnLandedStructuresStructureRemoved_Handler(PlayerStructures playerStructures, IList<StructureController> structures, StructureController removedStructure, int index)
    {
        // Taking result before structure is removed from structures list since it will
        // be there if we use the same value to update attack area center
        var oldAttackAreaCenter = attackAreaCenter;

        // Value that is used inside UnitLocator.Distance() to look for structures
        var distanceToStructure = Mathf.Max(0, UnitLocator.Distance(position, removedStructure.transform.position) - removedStructure.radius);

        var building = removedStructure as BuildingController;
        var removedTower = removedStructure as TowerController;

        var wasInHyperactiveArea = false;
        if (distanceToStructure <= hyperactiveRangeRadius)
        {
            wasInHyperactiveArea = RemoveFromHyperactiveAreaStructures(removedStructure);
        }

        // Update cached closest buildings
        if (building != null)
        {
            UpdateCachedClosestBuildings(building, false, distanceToStructure);
        }
        
        // A removed tower leaves both tower sets. RemoveAll shrinks the ring, whose indexer then
        // wraps on the next write.
        if (removedTower != null)
        {
            lastAttackableTowersToHitEnemy.RemoveAll(x => x == removedTower);
            RemoveFromAttackableTowersHittingHive(removedTower);
        }

        // Enemies sent to this structure go back to the main target.
        RemoveStructureFromOverrideTargets(removedStructure, wasInHyperactiveArea);

        // The target counts as destroyed only if this wave had breached it and it died from
        // enemies, environment or maintenance.
        if (IsAttacking &&
            (removedStructure == _targetStructure) && waveBreached && !removedStructure.IsAlive())
        {
            if (removedStructure.reasonOfDeath == StructureController.ReasonOfDeath.Enemy
                || removedStructure.reasonOfDeath == StructureController.ReasonOfDeath.Environment
                || removedStructure.reasonOfDeath == StructureController.ReasonOfDeath.Maintenance)
                targetStructureDestroyed = true;
        }

        // Uses the same unchanged-center check as the added handler before removing the building
        // from the area.
        if (attackAreaCenter != null)
        {
            if (oldAttackAreaCenter == attackAreaCenter && building != null
                && UnitLocator.IsInArea(attackAreaCenter.Value, attackAreaRadius, building, false))
            {
                RemoveBuildingFromAttackArea(building);
            }
        }
    }

    /// <summary>
    /// Only enemies are subscribed to this handler, so the cast recovers the EnemyController.
    /// </summary>
    void OnDied_Handler(IHealth enemyHealth)
    {
        var enemy = enemyHealth as EnemyController;
        DeregisterEnemy(enemy);
    }

    /// <summary>
    /// Ignores callbacks from a strategy that is no longer this hive's supporter.
    /// </summary>
    void OnSupportWaveFinished_Handler(HiveSupportAttackStrategy supportAttackStrategy)
    {
        if (supportingHiveAttackStrategy == supportAttackStrategy)
        {
            TryQueueHandleNextWave();
        }
    }

    /// <summary>
    /// Supporter spawns are tracked for targeting like this hive's own, but RegisterEnemy does not
    /// count them toward the wave.
    /// </summary>
    void OnEnemySpawned_Handler(HiveSupportAttackStrategy supportAttackStrategy, EnemyController enemy)
    {
        RegisterEnemy(enemy);
    }

    void Spawned_Handler(HiveEnemySpawner spawner, EnemyController enemy)
    {
        RegisterEnemy(enemy);
    }

    /// <summary>
    /// Hides alerts at death, since the later clear only hides them while the hive is alive.
    /// </summary>
    void HiveDied_Handler(IHealth health)
    {
        foreach (var cur in hyperactiveAreaStructures)
        {
            cur.HideAlert(cur.structureSettings.commonStructureSettings.hyperactiveAlert, true);
        }
    }

    #endregion

    #region Save/Load - SaveLoadManager.Saveable implementation

    /// <summary>
    /// Nullable values are saved as a has-flag plus a value, and the next-wave coroutine only as
    /// whether it was pending. LoadGame must read the same keys.
    /// </summary>
    public override void SaveGame(ISaveLoadContext ctx)
    {
        base.SaveGame(ctx);

        ctx.Custom("_targetStructure", _targetStructure);
        ctx.Custom("attackingType", attackingType);
        ctx.Custom("attackingCountdown", attackingCountdown);
        ctx.Custom("_wantsToBeHyperactive", _wantsToBeHyperactive);
        ctx.Custom("_Hive", _Hive);
        ctx.Custom("_HiveEnemySpawner", _HiveEnemySpawner);
        ctx.Custom("_HiveManager", _HiveManager);
        ctx.Custom("hasAttackAreaCenter", attackAreaCenter != null);
        if (attackAreaCenter != null)
            ctx.Custom("attackAreaCenter", attackAreaCenter.Value);

        ctx.Custom("attackAreaBuildings", attackAreaBuildings);

        ctx.Custom("cachedClosestBuilding", cachedClosestBuilding);
        ctx.Custom("cachedClosestAttackableBuilding", cachedClosestAttackableBuilding);

        ctx.Custom("hasFirstAttackingWarCycle", firstAttackingWarCycle != null);
        if (firstAttackingWarCycle != null)
            ctx.Custom("firstAttackingWarCycle", firstAttackingWarCycle.Value);

        ctx.Custom("hasLastAttackingWarCycle", lastAttackingWarCycle != null);
        if (lastAttackingWarCycle != null)
            ctx.Custom("lastAttackingWarCycle", lastAttackingWarCycle.Value);

        ctx.Custom("attackingStateCount", attackingStateCount);
        ctx.Custom("attackingStartTime", attackingStartTime);
        ctx.Custom("attackingStateWaveCount", attackingStateWaveCount);
        ctx.Custom("waveEnemiesCount", waveEnemiesCount);
        ctx.Custom("wavePower", wavePower);
        ctx.Custom("wavePowerIncreaseMultiplier", wavePowerIncreaseMultiplier);
        ctx.Custom("minWavePowerIncreaseMultiplier", minWavePowerIncreaseMultiplier);
        ctx.Custom("targetStructureDestroyed", targetStructureDestroyed);
        ctx.Custom("anyStructureDamaged", anyStructureDamaged);
        ctx.Custom("anyWaveBreached", anyWaveBreached);
        ctx.Custom("waveBreached", waveBreached);
        ctx.Custom("hyperactiveWavePowerIncreaseMultiplier", hyperactiveWavePowerIncreaseMultiplier);
        ctx.Custom("waveEnemiesSpawned", waveEnemiesSpawned);
        ctx.Custom("waveEnemiesDied", waveEnemiesDied);
        ctx.Custom("mainTargetEnemies", mainTargetEnemies);
        ctx.Custom("overrideTargetEnemies", overrideTargetEnemies);
        ctx.Custom("overrideTargetEnemiesSkip", overrideTargetEnemiesSkip);
        ctx.Custom("overrideTargetEnemiesSkipMultiplier", overrideTargetEnemiesSkipMultiplier);
        ctx.Custom("minOverrideTargetEnemiesSkipMultiplier", minOverrideTargetEnemiesSkipMultiplier);
        ctx.Custom("overrideTargetEnemiesSkipModifier", overrideTargetEnemiesSkipModifier);
        ctx.Custom("nextWaveEnemiesSpawnedPlusDiedOverrideTarget", nextWaveEnemiesSpawnedPlusDiedOverrideTarget);
        ctx.Custom("lastAttackableTowersToHitEnemy", lastAttackableTowersToHitEnemy);
        ctx.Custom("attackableTowersHittingHive", attackableTowersHittingHive);
        ctx.Custom("hyperactiveAreaStructures", hyperactiveAreaStructures);
        ctx.Custom("hyperactiveAreaAttackableStructures", hyperactiveAreaAttackableStructures);
        ctx.Custom("availableSupportingHive", availableSupportingHive != null ? availableSupportingHive : null);
        ctx.Custom("Has_HandleNextWaveCoroutine", _HandleNextWaveCoroutine != null);
        ctx.Custom("_stayHyperactiveAtLeastUntilTime", _stayHyperactiveAtLeastUntilTime);
    }

    /// <summary>
    /// Restores fields but no event subscriptions; OnLoadFinished adds those. _GameLogic is not
    /// saved and comes from GameLogic.instance. A pending wave is queued again, and its coroutine
    /// waits out the load before running.
    /// </summary>
    public override void LoadGame(ISaveLoadContext ctx)
    {
        base.LoadGame(ctx);

        _targetStructure = ctx.Custom("_targetStructure", _targetStructure) as StructureController;
        attackingType = (EAttackingType)(ctx.Custom("attackingType"));
        attackingCountdown = (float)(ctx.Custom("attackingCountdown"));
        _wantsToBeHyperactive = (bool)(ctx.Custom("_wantsToBeHyperactive"));
        _Hive = ctx.Custom("_Hive", _Hive) as Hive;
        _HiveEnemySpawner = ctx.Custom("_HiveEnemySpawner", _HiveEnemySpawner) as HiveEnemySpawner;
        _HiveManager = ctx.Custom("_HiveManager", _HiveManager) as HiveManager;
        if ((bool)(ctx.Custom("hasAttackAreaCenter")))
            attackAreaCenter = (Vector3)(ctx.Custom("attackAreaCenter"));

        attackAreaBuildings = ctx.Custom("attackAreaBuildings", attackAreaBuildings) as Dictionary<AIHivesSettings.BuildingData, List<BuildingController>>;

        cachedClosestBuilding = ctx.Custom("cachedClosestBuilding", cachedClosestBuilding) as BuildingController;
        cachedClosestAttackableBuilding = ctx.Custom("cachedClosestAttackableBuilding", cachedClosestAttackableBuilding) as BuildingController;

        if ((bool)(ctx.Custom("hasFirstAttackingWarCycle")))
            firstAttackingWarCycle = (int)(ctx.Custom("firstAttackingWarCycle"));

        if ((bool)(ctx.Custom("hasLastAttackingWarCycle")))
            lastAttackingWarCycle = (int)(ctx.Custom("lastAttackingWarCycle"));

        attackingStateCount = (int)(ctx.Custom("attackingStateCount"));
        attackingStartTime = (float)(ctx.Custom("attackingStartTime"));
        attackingStateWaveCount = (int)(ctx.Custom("attackingStateWaveCount"));
        waveEnemiesCount = (int)(ctx.Custom("waveEnemiesCount"));
        wavePower = (float)(ctx.Custom("wavePower"));
        wavePowerIncreaseMultiplier = (int)(ctx.Custom("wavePowerIncreaseMultiplier"));
        minWavePowerIncreaseMultiplier = (int)(ctx.Custom("minWavePowerIncreaseMultiplier"));
        targetStructureDestroyed = (bool)(ctx.Custom("targetStructureDestroyed"));
        anyStructureDamaged = (bool)(ctx.Custom("anyStructureDamaged"));
        anyWaveBreached = (bool)(ctx.Custom("anyWaveBreached"));
        waveBreached = (bool)(ctx.Custom("waveBreached"));
        hyperactiveWavePowerIncreaseMultiplier = (int)(ctx.Custom("hyperactiveWavePowerIncreaseMultiplier"));
        waveEnemiesSpawned = (int)(ctx.Custom("waveEnemiesSpawned"));
        waveEnemiesDied = (int)(ctx.Custom("waveEnemiesDied"));
        mainTargetEnemies = ctx.Custom("mainTargetEnemies", mainTargetEnemies) as List<EnemyController>;
        overrideTargetEnemies = ctx.Custom("overrideTargetEnemies", overrideTargetEnemies) as Dictionary<StructureController, List<EnemyController>>;
        overrideTargetEnemiesSkip = (int)(ctx.Custom("overrideTargetEnemiesSkip"));
        overrideTargetEnemiesSkipMultiplier = (int)(ctx.Custom("overrideTargetEnemiesSkipMultiplier"));
        minOverrideTargetEnemiesSkipMultiplier = (int)(ctx.Custom("minOverrideTargetEnemiesSkipMultiplier"));
        overrideTargetEnemiesSkipModifier = (int)(ctx.Custom("overrideTargetEnemiesSkipModifier"));
        nextWaveEnemiesSpawnedPlusDiedOverrideTarget = (int)(ctx.Custom("nextWaveEnemiesSpawnedPlusDiedOverrideTarget"));
        lastAttackableTowersToHitEnemy = ctx.Custom("lastAttackableTowersToHitEnemy", lastAttackableTowersToHitEnemy) as List<TowerController>;
        attackableTowersHittingHive = ctx.Custom("attackableTowersHittingHive", attackableTowersHittingHive) as HashSet<TowerController>;
        hyperactiveAreaStructures = ctx.Custom("hyperactiveAreaStructures", hyperactiveAreaStructures) as HashSet<StructureController>;
        hyperactiveAreaAttackableStructures = ctx.Custom("hyperactiveAreaAttackableStructures", hyperactiveAreaAttackableStructures) as HashSet<StructureController>;
        availableSupportingHive = ctx.Custom("availableSupportingHive", availableSupportingHive) as Hive;

        if ((bool)ctx.Custom("Has_HandleNextWaveCoroutine"))
            QueueHandleNextWave();

        _stayHyperactiveAtLeastUntilTime = (float)ctx.Custom("_stayHyperactiveAtLeastUntilTime");

        _GameLogic = GameLogic.instance;
    }

    /// <summary>
    /// Reattaches what LoadGame cannot: the activation subscriptions if active, died handlers on
    /// all tracked enemies, support callbacks, the hold check coroutine, the minimap animation and
    /// the hyperactive alerts.
    /// </summary>
    public override void OnLoadFinished()
    {
        base.OnLoadFinished();

        if (IsActive)
        {
            _GameLogic.player.structures.landedStructuresStructureAdded += OnLandedStructuresStructureAdded_Handler;
            _GameLogic.player.structures.landedStructuresStructureRemoved += OnLandedStructuresStructureRemoved_Handler;
            _HiveEnemySpawner.spawned += Spawned_Handler;
            _Hive.died += HiveDied_Handler;
        }

        foreach (var cur in mainTargetEnemies)
        {
            cur.died += OnDied_Handler;
        }

        foreach (var enemy in overrideTargetEnemies.Values.SelectMany(x => x))
        {
            enemy.died += OnDied_Handler;
        }

        if (isSupported && supportingHiveAttackStrategy != null)
        {
            supportingHiveAttackStrategy.OnSupportWaveFinished = OnSupportWaveFinished_Handler;
            supportingHiveAttackStrategy.OnEnemySpawned = OnEnemySpawned_Handler;
        }

        if (ShouldStayHyperactive())
            StartCheckStayHyperactiveCoroutine();

        if (_wantsToBeHyperactive)
            _Hive.AnimateMinimapIcon();

        if (_Hive.IsAlive())
        {
            foreach (var cur in hyperactiveAreaStructures)
            {
                cur.ShowAlert(cur.structureSettings.commonStructureSettings.hyperactiveAlert, true);
            }
        }
    }

    #endregion
}
