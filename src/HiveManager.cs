/*
 * Runs the hives found in the scene through a repeating peace and war cycle and a separate final
 * battle. Each hive reports its state changes through events; Hive_stateChangedFromTo keeps the
 * per-state and per-attacking-state sets current, and the selection methods read those sets to
 * decide which lair hives wake, activate, attack or turn hyperactive. Timing runs on coroutines:
 * StartWarAfter ends peace, TryWakeUpNextHiveCoroutine wakes sleeping lairs, and a 30-second loop
 * refreshes wave-power limits taken from the player's population and structure capacity. Init must
 * run before any other call; after a load, LoadGame restores the sets and flags and OnLoadFinished
 * reattaches wave-status handlers and restarts the timers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Extensions.System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the hive registry, the peace/war/final-battle state machine and the final-battle enemy
/// budgets. Hives are registered in AddHive and unregistered in
/// Hive_destroyedAndWaveStatusNotActive, and every set below is kept in step by the hive event
/// handlers.
/// </summary>
[DisallowMultipleComponent]
public class HiveManager : MonoBehaviour, ISaveLoad {
    /// <summary>
    /// Starts true so the first TryShowingTreeHivesToGame call can reveal the tree hives once an
    /// enemy type they can spawn is unlocked.
    /// </summary>
    private bool _treeHivesHidden = true;
    private bool _aiHivesEnabled = true;
    /// <summary>
    /// Holds the wave statuses of hives whose waves are currently active;
    /// Hive_waveStatus_activeChanged adds and removes them, and TryStartPeace reads its active and
    /// allHyperactive flags to decide when a war can end.
    /// </summary>
    private WarStatus _warStatus = new WarStatus();
    /// <summary>
    /// AddHive puts each new hive into exactly one of these two sets, depending on isOffSceneHive;
    /// allHives is their concatenation.
    /// </summary>
    private HashSet<Hive> _onSceneHives = new HashSet<Hive>();
    private HashSet<Hive> _offSceneHives = new HashSet<Hive>();
    /// <summary>
    /// One bucket per hive state, moved between by Hive_stateChangedFromTo. Lookups use the
    /// indexer, so each state a hive can enter needs a key here or the lookup throws.
    /// </summary>
    private Dictionary<Hive.State, HashSet<Hive>> _hivesInState = new Dictionary<Hive.State, HashSet<Hive>> {
        { Hive.State.Sleeping, new HashSet<Hive>() },
        { Hive.State.Ready, new HashSet<Hive>() },
        { Hive.State.ActiveIdle, new HashSet<Hive>() },
        { Hive.State.ActiveAttacking, new HashSet<Hive>() },
        { Hive.State.DestroyedAttacking, new HashSet<Hive>() },
        { Hive.State.Destroyed, new HashSet<Hive>() },
    };
    /// <summary>
    /// Holds only hives that are ActiveAttacking or DestroyedAttacking, grouped by their attacking
    /// state; TryStartPeace waits for the Normal bucket to empty before returning to peace.
    /// </summary>
    private Dictionary<Hive.AttackingState, HashSet<Hive>> _attackingHivesInAttackingState = new Dictionary<Hive.AttackingState, HashSet<Hive>> {
        { Hive.AttackingState.Normal, new HashSet<Hive>() },
        { Hive.AttackingState.Hyperactive, new HashSet<Hive>() },
        { Hive.AttackingState.FinalBattle, new HashSet<Hive>() },
    };
    /// <summary>
    /// Lair hives chosen to attack in the current or next war; UpdateWarHives replaces the list,
    /// and hives leave it when they drop out of the active states or go hyperactive.
    /// </summary>
    private List<Hive> _warHives = new List<Hive>();
    /// <summary>
    /// Filled and emptied by Hive_wantsToBeHyperactiveChanged; UpdateHyperactiveHives picks its
    /// promotion candidates from here.
    /// </summary>
    private HashSet<Hive> _wantsToBeHyperactiveHives = new HashSet<Hive>();
    /// <summary>
    /// One entry per enemy in aiHivesSettings.enemyList, built by InitEnemyWaveData and looked up
    /// through GetEnemyWaveData.
    /// </summary>
    private Dictionary<EnemySettings, EnemyWaveData> _enemyWaveDatas = new Dictionary<EnemySettings, EnemyWaveData>();
    /// <summary>
    /// While true, FinalBattleRequestLairEnemies hands out lair enemies; it is switched off when
    /// the pool runs low and back on when enough enemies are returned.
    /// </summary>
    private bool finalBattleGiveLairEnemies = true;
	/// <summary>
	/// In-game time at which peace should end; -1 means no war is pending, and OnLoadFinished
	/// restarts the war timer only for values of zero or more.
	/// </summary>
	private double startWarIngameTime = -1;
    /// <summary>
    /// Final-battle budgets: remaining lair and tree enemies, and how many elite requests remain
    /// until the next one is granted. Set in DoStartFinalBattle and zeroed in DoStopFinalBattle.
    /// </summary>
    private int finalBattleAvailableLairEnemies;
    private int finalBattleAvailableTreeEnemies;
    private int finalBattleNextEliteEnemy;
    public event Action<Hive, Hive.State> hiveStateChanged;
    public event Action<Hive> OnHiveDestroyed;
    public IEnumerable<Hive> onSceneHives { get { return _onSceneHives; } }
    public IEnumerable<Hive> offSceneHives { get { return _offSceneHives; } }
    /// <summary>
    /// Evaluated lazily on each enumeration, so it reflects the two sets at the time of iteration,
    /// including sets replaced by LoadGame.
    /// </summary>
    public IEnumerable<Hive> allHives { get { return _onSceneHives.Concat(_offSceneHives); } }
    public IEnumerable<Hive> sleepingHives { get { return _hivesInState[Hive.State.Sleeping]; } }
    public IEnumerable<Hive> readyHives { get { return _hivesInState[Hive.State.Ready]; } }
    public IEnumerable<Hive> activeIdleHives { get { return _hivesInState[Hive.State.ActiveIdle]; } }
    public IEnumerable<Hive> activeAttackingHives { get { return _hivesInState[Hive.State.ActiveAttacking]; } }
    public IEnumerable<Hive> destroyedAttackingHives { get { return _hivesInState[Hive.State.DestroyedAttacking]; } }
    public int destroyedLairCount { get; private set; }
    public int destroyedHiveCount { get; private set; }
    /// <summary>
    /// Both wave-power values only grow while playing: UpdateMaxWavePower keeps the larger of the
    /// stored and new value, and only LoadGame sets them otherwise.
    /// </summary>
    public float maxWavePowerRatio { get; private set; }
    public float maxWavePower { get; private set; }
    /// <summary>
    /// Only grows while playing, up to aiHivesSettings.maxActiveHives; UpdateWarHives may lower the
    /// count used for a single war without touching this value.
    /// </summary>
    public int maxWarHives { get; private set; }
    public float maxAttackingHyperactiveHives { get; private set; }
    public int maxFinalBattleLairActiveHives { get { return aiHivesFinalBattleSubsettings.lairActiveHives; } }
    public int maxFinalBattleTreeActiveHives { get { return aiHivesFinalBattleSubsettings.treeActiveHives; } }
    public IWarStatus warStatus { get { return _warStatus; } }
    /// <summary>
    /// Pushes a changed value down to every registered hive; setting the same value again does
    /// nothing.
    /// </summary>
    public bool ShowFullWaveInfo {
        get { return _ShowFullWaveInfo; }
        set {
            if (_ShowFullWaveInfo != value) {
                _ShowFullWaveInfo = value;

                foreach (var hive in allHives) {
                    hive.ShowFullWaveInfo = value;
                }
            }
        }
    }
    private bool _ShowFullWaveInfo;

    /// <summary>
    /// Countdown of war starts left until UpdateWarHives temporarily lowers the number of war
    /// hives; redrawn at random each time it reaches zero.
    /// </summary>
    private int _cyclesToReduceWarHives;
    /// <summary>
    /// Scales the strongest unlocked enemy's combat strength when computing the wave-power cap;
    /// used both in UpdateMaxWavePower and in the stats text, so both stay in step.
    /// </summary>
    private const float COMBAT_STREGTH_MULTIPLIER = 0.5f;

    /// <summary>
    /// The setter raises OnTreeHivesHiddenChanged on every assignment, so callers assign only when
    /// the value actually changes.
    /// </summary>
    public bool treeHivesHidden {
        get { return _treeHivesHidden; }
        private set {
            _treeHivesHidden = value;
            if (OnTreeHivesHiddenChanged != null) {
                OnTreeHivesHiddenChanged(this, treeHivesHidden);
            }
        }
    }
    public event Action<HiveManager, bool> OnTreeHivesHiddenChanged;
    public GameSettings gameSettings { get; private set; }
    public AIHivesSettings aiHivesSettings { get; private set; }
    public AIHivesFinalBattleSubsettings aiHivesFinalBattleSubsettings { get { return aiHivesSettings.finalBattleSubsettings; } }
    public NavigationManager navigationManager { get; private set; }
    public EnemyManager enemyManager { get; private set; }
    /// <summary>
    /// Turning the AI back on rebuilds a fresh peace through ResetPeaceState; turning it off stops
    /// any final battle, makes hives not ready and cancels the war timer.
    /// </summary>
    public bool aiHivesEnabled {
        get { return _aiHivesEnabled; }
        set {
            if (_aiHivesEnabled != value) {
                _aiHivesEnabled = value;
                if (_aiHivesEnabled) {
                    ResetPeaceState();
                } else {
                    AllHivesDisableAI();
                }
            }
        }
    }
    /// <summary>
    /// Read by StartWar: when set, no hive is sent to attack and StartWar falls back to a forced
    /// new peace.
    /// </summary>
    public bool skipWar { get; set; }
    #region Final Battle
    public bool finalBattleInProgress { get { return state == State.FinalBattle; } }
    /// <summary>
    /// Ends any war in progress before switching state: hives are made not ready, war hives
    /// cleared, limits refreshed and the war timer cancelled. The budgets are then filled to their
    /// maximums, and lairs and tree hives that are not destroyed get the final-battle strategies
    /// before the first attackers are chosen.
    /// </summary>
    private void DoStartFinalBattle() {
        if (aiHivesEnabled && state != State.FinalBattle) {
            AllHivesMakeNotReady();
            ClearWarHives();
            UpdateAIRelatedProperties();
            CoroutineHelper.StopCoroutine(this, ref _StartWarAfterCoroutine);
            startWarIngameTime = -1;

			SetState(State.FinalBattle);
            // Snapshot of the player's structure count at the moment the final battle begins,
            // exposed through finalBattleStartStructuresCount.
            finalBattleStartStructuresCount = gameLogic.player.structures.structuresCount;
            finalBattleGiveLairEnemies = true;
            finalBattleAvailableLairEnemies = (int)aiHivesFinalBattleSubsettings.lairEnemiesRange.y;
            finalBattleAvailableTreeEnemies = aiHivesFinalBattleSubsettings.treeMaxEnemies;
            // Integer Random.Range excludes its upper bound, so adding one makes the draw
            // inclusive: with spawnNextElite (3, 5) the counter starts at 3, 4 or 5.
            finalBattleNextEliteEnemy = UnityEngine.Random.Range((int)aiHivesFinalBattleSubsettings.spawnNextElite.x, (int)aiHivesFinalBattleSubsettings.spawnNextElite.y + 1);
            foreach (var hive in allHives.Where(x => x.state != Hive.State.Destroyed)) {
                if (hive is LairHive) {
                    hive.SetAttackStrategy(Hive.AttackStrategyType.FinalBattle);
                } else if (hive is TreeHive) {
                    hive.SetAttackStrategy(Hive.AttackStrategyType.FinalBattleRandom);
                }
            }
            UpdateFinalBattleHives();
        }
    }
    public void StartFinalBattle() {
        this.DoStartFinalBattle();
    }
    /// <summary>
    /// Does nothing outside the final battle; otherwise a fresh peace is set up and every
    /// final-battle budget is zeroed, so later requests get nothing until the next start.
    /// </summary>
    private void DoStopFinalBattle() {
        if (state == State.FinalBattle) {
            ResetPeaceState();
            finalBattleStartStructuresCount = 0;
            finalBattleGiveLairEnemies = true;
            finalBattleAvailableLairEnemies = 0;
            finalBattleAvailableTreeEnemies = 0;
            finalBattleNextEliteEnemy = 0;
        }
    }
    public void StopFinalBattle() {
        this.DoStopFinalBattle();
    }
    public int finalBattleStartStructuresCount { get; private set; }
    /// <summary>
    /// Grants at most the remaining pool and stops granting once the pool drops to the range width
    /// and to the lower wave bound. Example with lairEnemiesRange (10, 30) and
    /// lairMinMaxWaveEnemies.x 5: a full pool of 30 minus a request of 8 leaves 22, above the width
    /// 20, so granting continues; after further requests leave 4, 4 is at most 20 and at most 5, so
    /// later requests return 0 until enough is returned.
    /// </summary>
    public int FinalBattleRequestLairEnemies(int num) {
        if (finalBattleGiveLairEnemies) {
            int ret = Mathf.Min(finalBattleAvailableLairEnemies, num);
            finalBattleAvailableLairEnemies -= ret;
            if (finalBattleAvailableLairEnemies <= aiHivesFinalBattleSubsettings.lairEnemiesRange.y - aiHivesFinalBattleSubsettings.lairEnemiesRange.x) {
                if (finalBattleAvailableLairEnemies <= aiHivesFinalBattleSubsettings.lairMinMaxWaveEnemies.x) {
                    finalBattleGiveLairEnemies = false;
                }
            }
            return ret;
        } else {
            return 0;
        }
    }
    /// <summary>
    /// Returned enemies are capped at lairEnemiesRange.y. With range (10, 30), granting resumes
    /// once the pool is back to at least 20, the range width.
    /// </summary>
    public void FinalBattleReturnLairEnemies(int num) {
        finalBattleAvailableLairEnemies = Mathf.Min(finalBattleAvailableLairEnemies + num, (int)aiHivesFinalBattleSubsettings.lairEnemiesRange.y);
        if (aiHivesFinalBattleSubsettings.lairEnemiesRange.y - aiHivesFinalBattleSubsettings.lairEnemiesRange.x <= finalBattleAvailableLairEnemies) {
            finalBattleGiveLairEnemies = true;
        }
    }
    /// <summary>
    /// The tree pool has no on/off switch: a request simply gets whatever is left, down to 0.
    /// </summary>
    public int FinalBattleRequestTreeEnemies(int num) {
        int ret = Mathf.Min(finalBattleAvailableTreeEnemies, num);
        finalBattleAvailableTreeEnemies -= ret;
        return ret;
    }
    /// <summary>
    /// Returns are capped at treeMaxEnemies so the pool cannot grow past its starting size.
    /// </summary>
    public void FinalBattleReturnTreeEnemies(int num) {
        finalBattleAvailableTreeEnemies = Mathf.Min(finalBattleAvailableTreeEnemies + num, aiHivesFinalBattleSubsettings.treeMaxEnemies);
    }
    /// <summary>
    /// Each call counts down; the call that brings the counter to zero or below gets an elite and
    /// redraws the counter. With a draw of 4, the fourth call returns true.
    /// </summary>
    public bool FinalBattleRequestEliteEnemy() {
        finalBattleNextEliteEnemy--;
        if (finalBattleNextEliteEnemy <= 0) {
            finalBattleNextEliteEnemy = UnityEngine.Random.Range((int)aiHivesFinalBattleSubsettings.spawnNextElite.x, (int)aiHivesFinalBattleSubsettings.spawnNextElite.y + 1);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Undoes one countdown step of FinalBattleRequestEliteEnemy.
    /// </summary>
    public void FinalBattleDerequestEliteEnemy() {
        finalBattleNextEliteEnemy++;
    }
    #endregion
    /// <summary>
    /// Hives currently holding an activation, including destroyed hives whose wave is still
    /// running.
    /// </summary>
    private IEnumerable<Hive> activeHives { get { return _hivesInState[Hive.State.ActiveIdle].Concat(_hivesInState[Hive.State.ActiveAttacking]).Concat(_hivesInState[Hive.State.DestroyedAttacking]); } }
    /// <summary>
    /// Hives awake near the player: Ready plus the two live active states; destroyed attackers are
    /// not counted.
    /// </summary>
    private IEnumerable<Hive> readyAndActiveHives { get { return _hivesInState[Hive.State.Ready].Concat(_hivesInState[Hive.State.ActiveIdle]).Concat(_hivesInState[Hive.State.ActiveAttacking]); } }
    private int warHivesCount { get { return _warHives.Count(); } }
    private int attackingHyperactiveHivesCount { get { return _attackingHivesInAttackingState[Hive.AttackingState.Hyperactive].Count; } }
    /// <summary>
    /// Starts as Start in Awake and changes only through SetState, or directly in LoadGame.
    /// </summary>
    public State state { get; private set; }
    public enum State {
        Start,
        Peace,
        War,
        FinalBattle,
    }
    public int WarCycleCount {
        get {
            return _warCycleCount;
        }
    }
    private int _warCycleCount;
    /// <summary>
    /// Play time after which GetNewWarHivesByWeights drops one kept war hive at random;
    /// UpdateNextTimeSwitch pushes it forward by a random interval.
    /// </summary>
    private float _nextRandomTimeSwitch;
    private ColorPool colorPool;
    /// <summary>
    /// Play time of the last state change, set in SetState.
    /// </summary>
    private double stateStartTime;
    /// <summary>
    /// One-shot peace duration from ForceNextPeaceTime, used and cleared by the next StartPeace.
    /// </summary>
    private float? _overridePeaceTime;
    /// <summary>
    /// The running coroutine enumerators are kept so CoroutineHelper can stop or restart each timer
    /// without starting a second copy; SaveGame stores only whether each is pending.
    /// </summary>
    private IEnumerator _StartWarAfterCoroutine;
    private IEnumerator _UpdateHyperactiveHivesCoroutine;
    private IEnumerator _UpdateFinalBattleHivesCoroutine;
    /// <summary>
    /// Play time at which TryWakeUpNextHiveCoroutine next tries to wake a lair.
    /// </summary>
    private float _TryWakeUpNextHiveTime;
    private IEnumerator _TryWakeUpNextHiveCoroutine;

    /// <summary>
    /// Lets Init call Awake itself; the flag keeps a second call from resetting state back to Start
    /// after Init has moved it on.
    /// </summary>
    private bool awaked = false;
    /// <summary>
    /// Hives that reported themselves through HiveLoaded during a load, finished in OnLoadFinished
    /// and then cleared.
    /// </summary>
    private List<Hive> _loadedHives;
    /// <summary>
    /// Wave data read from the save, merged into the freshly built entries in OnLoadFinished.
    /// </summary>
    private Dictionary<EnemySettings, EnemyWaveData> _loadedEnemyWaveDatas;

    private void Awake() {
        if (awaked) {
            return;
        }
        awaked = true;

        state = State.Start;
    }
    #region Public
    /// <summary>
    /// Wires dependencies and registers each Hive in the scene. On a new game it also builds the
    /// colour pool before hives are initialised, since AddHive passes it to each hive, hides lairs
    /// unless the level is a debug level, hides tree hives, computes the first limits and starts
    /// the cycle. When loading, those steps are skipped and the saved state comes from LoadGame.
    /// Wave data is built in both cases.
    /// </summary>
    public void Init(bool gameLoading, GameSettings gameSettings, GameLogic gameLogic, NavigationManager navigationManager, EnemyManager enemyManager) {
        Awake();

        this.gameSettings = gameSettings;
        this.aiHivesSettings = gameSettings.aiHives;
        this.gameLogic = gameLogic;
        this.navigationManager = navigationManager;
        this.enemyManager = enemyManager;

        // When loading, colorPool stays unset here; LoadGame restores it and OnLoadFinished hands
        // it to each hive.
        if (!gameLoading) {
            if (gameSettings.hive != null) {
                colorPool = new ColorPool(gameSettings.hive.availableColors);
                colorPool.saturationMinMax = gameSettings.hive.generatedColorSaturationMinMax;
                colorPool.valueMinMax = gameSettings.hive.generatedColorValueMinMax;
                colorPool.alphaMinMax = gameSettings.hive.generatedColorAlphaMinMax;
            } else {
                colorPool = new ColorPool();
            }
        }

        // Every Hive component found in the scene is registered, with its settings looked up by
        // its object name.
        var _hives = FindObjectsOfType<Hive>();
        foreach (var hive in _hives) {
            AddHive(gameLoading, hive, gameSettings.Hive(hive.name));
        }

        // Read once from settings here; nothing else in the shown code changes it.
        maxAttackingHyperactiveHives = aiHivesSettings.hyperactiveMaxHives;

        if (!gameLoading) {
            // Inclusive draw of the first countdown: with
            // temprorarilyDecreaseActiveHivesAfterCycles (3, 5) it is 3, 4 or 5.
            _cyclesToReduceWarHives = UnityEngine.Random.Range((int)aiHivesSettings.temprorarilyDecreaseActiveHivesAfterCycles.x, (int)(aiHivesSettings.temprorarilyDecreaseActiveHivesAfterCycles.y + 1));
            if (!gameLogic.gameLevelData.levelDebug) {
                HideLairHives();
            }
            HideTreeHivesFromGame();
            // Computed before InitEnemyWaveData, so the loop over wave data is empty at this
            // point; each EnemyWaveData built afterwards reads maxWavePowerRatio already set here.
            UpdateAIRelatedProperties();
            // May only subscribe to HQ events if the HQ is missing or not yet landed; the cycle
            // then starts from those handlers.
            TryStartPeaceWarCycle();
        }

        // Built on both paths so the settings-based entries exist; saved unlock ratios are merged
        // into them later by OnLoadFinished.
        InitEnemyWaveData();
        var treeHiveSettings = gameSettings.Hive("Hive_Tree");
        if (treeHiveSettings != null) {
            treeHivesSettingsAvailableEnemies = treeHiveSettings.availableEnemies;
            // Tree hives are shown right away if one of their enemy types is already unlocked;
            // otherwise OnEnemyTypeUnlocked_Handler retries on each unlock.
            TryShowingTreeHivesToGame();
        }
        enemyManager.OnEnemyTypeUnlocked += OnEnemyTypeUnlocked_Handler;
    }
    /// <summary>
    /// These three filter by each hive's own state field rather than by the buckets, and are
    /// evaluated lazily.
    /// </summary>
    public IEnumerable<Hive> AllHivesWithState(Hive.State state) {
        return allHives.Where(hive => hive.state == state);
    }
    public IEnumerable<Hive> OnSceneHivesWithState(Hive.State state) {
        return _onSceneHives.Where(hive => hive.state == state);
    }
    public IEnumerable<Hive> OffSceneHivesWithState(Hive.State state) {
        return _offSceneHives.Where(hive => hive.state == state);
    }
    /// <summary>
    /// Ignored while the AI is disabled. Passing null cancels any stored override.
    /// </summary>
    public void ForceNextPeaceTime(float? time = null) {
        if (aiHivesEnabled) {
            if (time.HasValue) {
                if (state == State.Peace) {
                    _overridePeaceTime = null;

                    // During peace the new time applies to the countdown, which is restarted with
                    // it. Otherwise it is stored for the next peace.
                    startWarIngameTime = gameLogic.playTime + time.Value;
                    CoroutineHelper.CheckedStopAndStartCoroutine(this, ref _StartWarAfterCoroutine, StartWarAfter);
                } else {
                    _overridePeaceTime = time;
                }
            } else {
                _overridePeaceTime = null;
            }
        }
    }
    /// <summary>
    /// Stops every attacking hive, including destroyed ones still attacking. The list is copied
    /// first because StopAttacking changes hive state, which moves the hive between the buckets
    /// being enumerated.
    /// </summary>
    public void ForceStopWar() {
        if (aiHivesEnabled && state == State.War) {
            foreach (var hive in activeAttackingHives.Concat(destroyedAttackingHives).ToList()) {
                hive.StopAttacking();
            }
        }
    }
    /// <summary>
    /// Cancels the pending war timer and starts the war at once; does nothing unless the cycle is
    /// in peace with the AI enabled.
    /// </summary>
    public void ForceStartWar() {
        if (aiHivesEnabled && state == State.Peace) {
            CoroutineHelper.StopCoroutine(this, ref _StartWarAfterCoroutine);

			startWarIngameTime = gameLogic.playTime;
			StartWar();
        }
    }
    /// <summary>
    /// Returns null for an enemy that has no entry, since TryGetValue leaves the out value at its
    /// default.
    /// </summary>
    public IEnemyWaveData GetEnemyWaveData(EnemySettings enemySetting) {
        EnemyWaveData enemyMinMaxWaveScaling;
        _enemyWaveDatas.TryGetValue(enemySetting, out enemyMinMaxWaveScaling);
        return enemyMinMaxWaveScaling;
    }
    /// <summary>
    /// Appends a multi-line status report. The current wave-power cap is computed here without
    /// being stored, so it can be compared with the stored maximum.
    /// </summary>
    public void GetStatsData(StringBuilder text) {
        float maxWavePowerCurrent = enemyManager.maxUnlockedEnemyTypeCombatStrength * COMBAT_STREGTH_MULTIPLIER * aiHivesSettings.maxWaveEnemies;
        text.AppendFormat("AI: Enabled {0}, Skip War {1}, force next peace time: {2}\n", _aiHivesEnabled, skipWar, !_overridePeaceTime.HasValue ? "/" : _overridePeaceTime.Value.ToString());
        text.AppendFormat("State: {0} (Time to war {1}) | cycle #{2} | tree hives hidden {3} | time to try wake up hive {4} [{5}, {6}] | time to switch hive {7}\n",
            state, state == State.Peace ? (int)(startWarIngameTime - gameLogic.playTime) : 0, _warCycleCount, _treeHivesHidden,
            Mathf.Max(0, (int)(_TryWakeUpNextHiveTime - gameLogic.playTime)), aiHivesSettings.minMaxTryNextHiveWakeUp.x, aiHivesSettings.minMaxTryNextHiveWakeUp.y, Mathf.Max(0, (int)(_nextRandomTimeSwitch - gameLogic.playTime)));
        text.AppendFormat("Limits: wave power {0} (max: {1}, ratio: {2}) | active hives {3} | final battle lairs {4} | final battle trees {5} \n",
            maxWavePower, maxWavePowerCurrent, maxWavePowerRatio, maxWarHives, maxFinalBattleLairActiveHives, maxFinalBattleTreeActiveHives);
        text.AppendFormat("Hives: all {0} | on {1} | off {2} | sleep {3} | ready {4} | active idle {5} | active attacking {6} | destroyed attacking {7} | (supporting {8})\n",
            _onSceneHives.Count + _offSceneHives.Count, _onSceneHives.Count, _offSceneHives.Count, _hivesInState[Hive.State.Sleeping].Count, _hivesInState[Hive.State.Ready].Count, _hivesInState[Hive.State.ActiveIdle].Count, _hivesInState[Hive.State.ActiveAttacking].Count, _hivesInState[Hive.State.DestroyedAttacking].Count,
            activeHives.Where(x => x is LairHive).Count() - warHivesCount);
        text.AppendFormat("Hives (max: {0}, cycles to reduction: {1}): war {2} | wants hyperactive {3} | is hyperactive (max: {4}) {5}\n",
            maxWarHives, _cyclesToReduceWarHives, warHivesCount, _wantsToBeHyperactiveHives.Count, maxAttackingHyperactiveHives, attackingHyperactiveHivesCount);
        // Lists unlocked enemies with their current max wave count, four per line, sorted by
        // settings name.
        for (int i = 0; i < enemyManager.unlockedEnemyCount; i += 4) {
            text.AppendFormat("Available Enemies ({0}-{1}): {2}\n", i + 1, Mathf.Min(i + 4, enemyManager.unlockedEnemyCount),
                string.Join(", ",
                    _enemyWaveDatas.Values.Where(x => x.unlockedMaxWavePowerRatio.HasValue).OrderBy(x => x.enemyData.enemySettings.name).Skip(i).Take(4).Select(x => string.Format("{0} {1}", x.enemyData.enemySettings.name, x.currentMaxWaveCount)).ToArray()));
        }
        // Shows used rather than remaining enemies: each maximum minus what is left in its pool.
        if (state == State.FinalBattle) {
            text.AppendFormat("Final battle enemies: lair {0} (range: [{1},{2}], give {3}, elite next: {4}) | tree {5} (max: {6})\n",
                aiHivesFinalBattleSubsettings.lairEnemiesRange.y - finalBattleAvailableLairEnemies,
                aiHivesFinalBattleSubsettings.lairEnemiesRange.x,
                aiHivesFinalBattleSubsettings.lairEnemiesRange.y,
                finalBattleGiveLairEnemies,
                finalBattleNextEliteEnemy,
                aiHivesFinalBattleSubsettings.treeMaxEnemies - finalBattleAvailableTreeEnemies,
                aiHivesFinalBattleSubsettings.treeMaxEnemies);
        }
    }
    #endregion
    /// <summary>
    /// Subscribes to the hive's events on both paths, because loaded hives still need state
    /// tracking. Bucket, scene-set and strategy setup happen only on a new game; a load restores
    /// them from the save, and OnLoadFinished adds the wave-status subscription then.
    /// </summary>
    private void AddHive(bool gameLoading, Hive hive, HiveSettings settings) {
        hive.Init(gameLoading, gameLogic, this, navigationManager, enemyManager, settings, aiHivesSettings, colorPool, gameLogic.difficultySettings);
        hive.stateChangedFromTo += Hive_stateChangedFromTo;
        hive.attackingStateChangedFromTo += Hive_attackingStateChangedFromTo;
        hive.wantsToBeHyperactiveChanged += Hive_wantsToBeHyperactiveChanged;
        hive.destroyedAndWaveStatusNotActive += Hive_destroyedAndWaveStatusNotActive;

        if (!gameLoading) {
            hive.waveStatus.activeChanged += Hive_waveStatus_activeChanged;
            _hivesInState[Hive.State.Sleeping].Add(hive);
            if (!hive.isOffSceneHive) {
                _onSceneHives.Add(hive);
                // On-scene lairs attack normally; on-scene tree hives get no strategy until a
                // final battle; off-scene hives are hidden and get none.
                if (hive is LairHive) {
                    hive.SetAttackStrategy(Hive.AttackStrategyType.Normal);
                } else if (hive is TreeHive) {
                    hive.SetAttackStrategy(Hive.AttackStrategyType.None);
                }
            } else {
                _offSceneHives.Add(hive);
                hive.HideFromGame();
                hive.SetAttackStrategy(Hive.AttackStrategyType.None);
            }
        }
    }
    /// <summary>
    /// Ignores a change to the same state. Play time is recorded for each real change; the war
    /// cycle count rises only on a War to Peace change, and entering or leaving the final battle
    /// raises OnFinalBattleInProgressChanged.
    /// </summary>
    private void SetState(State state) {
        if (this.state != state) {
            var oldState = this.state;

            stateStartTime = gameLogic.playTime;
            this.state = state;
            if (oldState == State.War && state == State.Peace) {
                _warCycleCount++;
                AchievementManager.instance.SetAmount(EAchievement.StillHere, _warCycleCount);
            }

            if (oldState == State.FinalBattle || state == State.FinalBattle) {
                if (OnFinalBattleInProgressChanged != null) {
                    OnFinalBattleInProgressChanged(this, finalBattleInProgress);
                }
            }
        }
    }
    /// <summary>
    /// Runs only from Start. On a debug level the cycle starts at once; otherwise it waits for an
    /// HQ that is on the ground, then clears non-tree hives around it, shows the lairs and starts
    /// the interval loop, peace and both timers.
    /// </summary>
    private void TryStartPeaceWarCycle() {
        if (state == State.Start) {
            if (gameLogic.gameLevelData.levelDebug) {
                StartCoroutine(UpdateAIRelatedPropertiesOnInterval());
                StartPeace();
                UpdateNextTimeSwitch();
                UpdateTryWakeUpNextHiveTime();
            } else {
                var hq = gameLogic.player.structures.hq;
                // Each handler unsubscribes itself and calls back here, so the checks run again
                // once the HQ exists or lands.
                if (hq == null) {
                    gameLogic.player.structures.hqChanged += hqChanged_Handler;
                } else if (!hq.IsOnGround()) {
                    hq.isOnGroundChanged += HQ_isOnGroundChanged_Handler;
                } else {
                    ClearHivesInArea(hq.transform.position, aiHivesSettings.clearHivesAroundHQRadius);
                    ShowLairHives();
                    StartCoroutine(UpdateAIRelatedPropertiesOnInterval());
                    StartPeace();
                    UpdateNextTimeSwitch();
                    UpdateTryWakeUpNextHiveTime();
                }
            }
        }
    }
    /// <summary>
    /// A hive is destroyed only if it lies completely inside the circle: its centre must be within
    /// radius minus its own radius. With radius 50 and a hive radius of 5, the centre must be 45 or
    /// closer.
    /// </summary>
    private void ClearHivesInArea(Vector3 source, float radius) {
        foreach (var hive in _onSceneHives.Where(x => !(x is TreeHive)).ToList()) {
            if (UnitLocator.Distance(source, hive.transform.position) <= radius - hive.radius) {
                hive.ForcedDestroy();
            }
        }
    }
    /// <summary>
    /// Only lairs are hidden and shown here; tree hives are handled in the Tree Hives region.
    /// </summary>
    private void HideLairHives() {
        foreach (var hive in _onSceneHives) {
            if (hive is LairHive) {
                hive.Hide();
            }
        }
    }
    private void ShowLairHives() {
        foreach (var hive in _onSceneHives) {
            if (hive is LairHive) {
                hive.Show();
            }
        }
    }
    /// <summary>
    /// Returns early when already in peace unless forced, so forcing is what restarts the timer.
    /// The peace length is a random draw from minMaxPeaceTime, or the stored override, which is
    /// used once and cleared.
    /// </summary>
    private void StartPeace(bool force = false) {
        if (force || state != State.Peace) {
            SetState(State.Peace);
            if (!_overridePeaceTime.HasValue) {
                startWarIngameTime = UnityEngine.Random.Range(aiHivesSettings.minMaxPeaceTime.x, aiHivesSettings.minMaxPeaceTime.y) + gameLogic.playTime;
            } else {
                startWarIngameTime = gameLogic.playTime + _overridePeaceTime.Value;
                _overridePeaceTime = null;
            }
            
            CoroutineHelper.CheckedStopAndStartCoroutine(this, ref _StartWarAfterCoroutine, StartWarAfter);
        }
    }
    /// <summary>
    /// Refreshes limits, hyperactive hives and the war-hive choice before entering War. Each war
    /// hive still ActiveIdle is started with a countdown that grows by a random delay only after a
    /// hive really begins attacking, so their starts are staggered. If none starts, or the AI is
    /// off or war is skipped, a fresh forced peace begins instead.
    /// </summary>
    private void StartWar() {
        if (state == State.Peace) {
            bool warStarted = false;
            if (aiHivesEnabled && !skipWar) {
                UpdateAIRelatedProperties();
                UpdateHyperactiveHives();
                UpdateWarHives();
                SetState(State.War);
                float countdown = aiHivesSettings.countdownTime;
                foreach (var hive in _warHives) {
                    if (hive.state == Hive.State.ActiveIdle) {
                        hive.SetAttackStrategy(Hive.AttackStrategyType.Normal);
                        hive.StartAttacking(Hive.AttackingState.Normal, countdown);
                        // StartAttacking may leave the hive in ActiveIdle, so the state is checked
                        // before counting the war as started.
                        if (hive.state == Hive.State.ActiveAttacking) {
                            countdown += UnityEngine.Random.Range(aiHivesSettings.minMaxStartNextHiveDelayTime.x, aiHivesSettings.minMaxStartNextHiveDelayTime.y);
                            warStarted = true;
                        }
                    }
                }
            }
            if (!warStarted) {
                StartPeace(true);
            }
        }
    }
    /// <summary>
    /// WaitForSeconds may wake before play time reaches the target, and loading or saving can
    /// interrupt, so the loop re-checks the target after each wait.
    /// </summary>
    private IEnumerator StartWarAfter() {
        while (startWarIngameTime > gameLogic.playTime) {
            yield return new WaitForSeconds((float) (startWarIngameTime - gameLogic.playTime));
            if (GameLogic.isLoadingSaving) {
                yield return new WaitWhileLoadingSaving();
            }
        }
        StartWar();
    }
    /// <summary>
    /// Stops a final battle first so the ready-state cleanup below is not undone by final-battle
    /// handling.
    /// </summary>
    private void AllHivesDisableAI() {
        DoStopFinalBattle();
        AllHivesMakeNotReady();
        CoroutineHelper.StopCoroutine(this, ref _StartWarAfterCoroutine);
        startWarIngameTime = -1;
    }
    /// <summary>
    /// Returns every hive to a peacetime setup. Attacks are stopped and idle active hives
    /// deactivated, then each live on-scene hive is tried for Ready when the nearest structure's
    /// edge is within its activation radius, and made not ready otherwise. Off-scene hives are made
    /// not ready. Peace is restarted, forced when already in peace so the war timer is redrawn, and
    /// both the wake-up timer and hyperactive update are queued.
    /// </summary>
    private void ResetPeaceState() {
        AllHivesStopAttacking();
        ClearWarHives();
        CoroutineHelper.StopCoroutine(this, ref _StartWarAfterCoroutine);
        startWarIngameTime = -1;
        // Copied to a list because Deactivate changes state and so modifies the bucket being
        // enumerated.
        foreach (var hive in _hivesInState[Hive.State.ActiveIdle].ToList()) {
            hive.Deactivate();
        }
        foreach (var hive in _onSceneHives.Where(x => x.state != Hive.State.Destroyed)) {
            var closestStructure = hive.GetClosestStructure<StructureController>();
            // Distance from the hive centre to the structure's edge, never below zero; with no
            // structure it is infinite so the hive is made not ready. Example: 30 units to the
            // centre of a structure of radius 10 gives 20, so a hive with activation radius 25 is
            // tried for Ready.
            float distanceFromHiveToStructureEnclosingRadius = closestStructure == null ? float.PositiveInfinity : Mathf.Max(0f, UnitLocator.Distance(hive.transform.position, closestStructure.transform.position) - closestStructure.radius);
            if (distanceFromHiveToStructureEnclosingRadius <= hive.activationRangeRadius) {
                hive.TryMakeHiveReady();
            } else {
                hive.MakeHiveNotReady();
            }
            if (hive is LairHive) {
                hive.SetAttackStrategy(Hive.AttackStrategyType.Normal);
            } else if (hive is TreeHive) {
                hive.SetAttackStrategy(Hive.AttackStrategyType.None);
            }
        }
        foreach (var hive in _offSceneHives) {
            hive.MakeHiveNotReady();
            hive.SetAttackStrategy(Hive.AttackStrategyType.None);
        }
        StartPeace(force: state == State.Peace);
        UpdateTryWakeUpNextHiveTime();
        QueueUpdateHyperactiveHives();
    }
    /// <summary>
    /// Includes destroyed hives whose attack is still running; the list copy guards against state
    /// changes during the loop.
    /// </summary>
    private void AllHivesStopAttacking() {
        var attackingHives = _hivesInState[Hive.State.ActiveAttacking].Concat(_hivesInState[Hive.State.DestroyedAttacking]).ToList();
        foreach (var hive in attackingHives) {
            hive.StopAttacking();
        }
    }
    /// <summary>
    /// Destroyed attackers only stop attacking; live attacking and idle hives are deactivated.
    /// </summary>
    private void AllHivesDeactivate() {
        foreach (var hive in _hivesInState[Hive.State.DestroyedAttacking].ToList()) {
            hive.StopAttacking();
        }
        var attacking = _hivesInState[Hive.State.ActiveAttacking].Concat(_hivesInState[Hive.State.ActiveIdle]).ToList();
        foreach (var hive in attacking) {
            hive.Deactivate();
        }
    }
    /// <summary>
    /// Stops destroyed attackers, then makes Ready, idle and attacking hives not ready; used when
    /// the AI is turned off and before a final battle.
    /// </summary>
    private void AllHivesMakeNotReady() {
        foreach (var hive in _hivesInState[Hive.State.DestroyedAttacking].ToList()) {
            hive.StopAttacking();
        }
        var attacking = _hivesInState[Hive.State.ActiveAttacking].Concat(_hivesInState[Hive.State.ActiveIdle]).Concat(_hivesInState[Hive.State.Ready]).ToList();
        foreach (var hive in attacking) {
            hive.MakeHiveNotReady();
        }
    }
    private void ClearWarHives() {
        _warHives.Clear();
    }
    /// <summary>
    /// Takes whichever of population and structure capacity is closer to its target, clamps it to
    /// 0..1, maps it through wavePowerCurve and clamps the result to at least 0.01. Example:
    /// population 50 of 200 gives 0.25, capacity 30 of 60 gives 0.5, so the curve is read at 0.5.
    /// </summary>
    private float CalculateCurrentMaxWavePowerRatio() {
        float rulerMaxLevelPopulationRatio = (float)gameLogic.player.resources.population/gameLogic.player.resources.populationTarget;
        float rulerMaxLevelStructureRatio = (float)gameLogic.player.structures.StructuresCapacity/gameLogic.player.structures.StructuresCapacityLimitOnMaxLevel;
        return Mathf.Clamp(aiHivesSettings.wavePowerCurve.Evaluate(Mathf.Clamp01(Mathf.Max(rulerMaxLevelPopulationRatio, rulerMaxLevelStructureRatio))), .01f, 1);
    }
    /// <summary>
    /// Wave power is the strongest unlocked enemy's combat strength times the multiplier times
    /// maxWaveEnemies times the ratio, but a lower result does not replace a higher stored one.
    /// </summary>
    private void UpdateMaxWavePower(float ratio) {
        maxWavePowerRatio = Mathf.Max(maxWavePowerRatio, ratio);
        maxWavePower = Mathf.Max(maxWavePower, enemyManager.maxUnlockedEnemyTypeCombatStrength * COMBAT_STREGTH_MULTIPLIER * aiHivesSettings.maxWaveEnemies * ratio);
    }
    /// <summary>
    /// Counts how many ascending thresholds in increaseActiveHivesRatios the ratio reaches,
    /// starting from 1. With thresholds (0.2, 0.5, 0.8) and a ratio of 0.6 that gives 3, kept no
    /// lower than before and no higher than maxActiveHives.
    /// </summary>
    private void UpdateMaxWarHives(float ratio) {
        int newMaxWarHives = 1;
        foreach (var minimalRatioForNextActiveHive in aiHivesSettings.increaseActiveHivesRatios) {
            if (ratio < minimalRatioForNextActiveHive) {
                break;
            }
            newMaxWarHives++;
        }
        maxWarHives = Mathf.Min(aiHivesSettings.maxActiveHives, Mathf.Max(maxWarHives, newMaxWarHives));
    }
    /// <summary>
    /// Refreshes the shared limits first so each enemy's wave count is derived from the new
    /// maxWavePowerRatio.
    /// </summary>
    private void UpdateAIRelatedProperties() {
        float ratio = CalculateCurrentMaxWavePowerRatio();
        UpdateMaxWarHives(ratio);
        UpdateMaxWavePower(ratio);
        foreach (var enemyData in _enemyWaveDatas.Values) {
            enemyData.UpdateAIRelatedProperties();
        }
    }
    /// <summary>
    /// Wakes at most one sleeping lair per call, and only in peace or war.
    /// </summary>
    private void TryWakeUpNextHive() {
        if (!aiHivesEnabled) {            
            return;
        }
        if (state == State.Peace || state == State.War) {
            int ready = readyAndActiveHives.Where(x => x is LairHive).Count();
            int readyGoal = maxWarHives + aiHivesSettings.tryWakeUpHivesOverWarHives;
            // Wakes a hive when fewer lairs are ready or active than maxWarHives plus the wake-up
            // surplus, or when one of the nearest half of that goal, rounded up, among living
            // lairs is still asleep. With a goal of 3, the two lairs closest to the centre of
            // landed structures are checked.
            if (ready < readyGoal
                || _onSceneHives.Where(x => x is LairHive && x.IsAlive()).OrderBy(x => (UnitLocator.Location(x.transform.position) - gameLogic.player.structures.CenterOfLandedStructures).sqrMagnitude).Take(Mathf.CeilToInt((maxWarHives + aiHivesSettings.tryWakeUpHivesOverWarHives) / 2f)).Any(x => x.state == Hive.State.Sleeping)) {
                // Tries the nearest sleeping on-scene lairs first. A hive that stays Sleeping
                // after TryMakeHiveReady gets MakeHiveNotReady before the next is tried; the first
                // hive that leaves Sleeping ends the call. Off-scene lairs are tried only if every
                // on-scene one stayed asleep.
                var suspendedOnSceneHivesByDistance = _hivesInState[Hive.State.Sleeping].Where(x => x is LairHive && !x.isOffSceneHive).OrderBy(x => (UnitLocator.Location(x.transform.position) - gameLogic.player.structures.CenterOfLandedStructures).sqrMagnitude).ToList();
                foreach (var hive in suspendedOnSceneHivesByDistance) {
                    hive.TryMakeHiveReady();
                    if (hive.state != Hive.State.Sleeping) {
                        return;
                    }
                    hive.MakeHiveNotReady();
                }
                var suspendedOffSceneHivesByDistance = _hivesInState[Hive.State.Sleeping].Where(x => x is LairHive && x.isOffSceneHive).OrderBy(x => (UnitLocator.Location(x.transform.position) - gameLogic.player.structures.CenterOfLandedStructures).sqrMagnitude).ToList();
                foreach (var hive in suspendedOffSceneHivesByDistance) {
                    hive.TryMakeHiveReady();
                    if (hive.state != Hive.State.Sleeping) {
                        return;
                    }
                    hive.MakeHiveNotReady();
                }
            }
        }
    }
    /// <summary>
    /// Chooses the war hives for the coming war; it runs only in peace, called from StartWar before
    /// the state changes.
    /// </summary>
    private void UpdateWarHives() {
        if (!aiHivesEnabled) {
            return;
        }
        if (state == State.Peace) {
            var newMaxActiveHives = maxWarHives;
            // When the countdown runs out, one weighted draw lowers this war's hive count by the
            // index of the chosen weight plus one, but not below 1. With weights (3, 1) a draw of
            // 2 picks index 0, so 3 war hives become 2. If the count comes out unchanged, for
            // example when maxWarHives is already 1, it is set to 1.
            if (_cyclesToReduceWarHives <= 0) {
                _cyclesToReduceWarHives = UnityEngine.Random.Range((int)aiHivesSettings.temprorarilyDecreaseActiveHivesAfterCycles.x, (int)(aiHivesSettings.temprorarilyDecreaseActiveHivesAfterCycles.y + 1));
                var weightsSum = aiHivesSettings.temporarilyDecreaseActiveHivesWeights.Sum();
                var weight = UnityEngine.Random.Range(0, weightsSum);
                for (int i = 0; i < aiHivesSettings.temporarilyDecreaseActiveHivesWeights.Length; i++) {
                    weight -= aiHivesSettings.temporarilyDecreaseActiveHivesWeights[i];
                    if (weight <= 0) {
                        newMaxActiveHives = Mathf.Max(1, newMaxActiveHives - (i + 1));
                        break;
                    }
                }
                if (newMaxActiveHives == maxWarHives) {
                    newMaxActiveHives = 1;
                }
            } else {
                _cyclesToReduceWarHives--;
            }

            // allHivesAreActive is set once at least one off-scene lair has left Sleeping. If none
            // has and there are too few live on-scene lairs for this war, every off-scene lair is
            // made ready with the normal strategy and may then be picked.
            var suspendedOffSceneLairHives = _offSceneHives.Where(x => x is LairHive);
            bool allHivesAreActive = suspendedOffSceneLairHives.Any(x => x.state != Hive.State.Sleeping);
            if (!allHivesAreActive) {
                var availableOnSceneHivesCount = _onSceneHives.Where(x => x is LairHive && x.state != Hive.State.Destroyed && x.state != Hive.State.DestroyedAttacking).Count();
                if (availableOnSceneHivesCount < newMaxActiveHives) {
                    foreach (var hive in _offSceneHives.Where(x => x is LairHive)) {
                        hive.MakeHiveReady();
                        hive.SetAttackStrategy(Hive.AttackStrategyType.Normal);
                    }
                    allHivesAreActive = true;
                }
            }
            // Hives from the old war list that are not picked again are deactivated before the
            // list is replaced.
            var newWarHives = GetNewWarHivesByWeights(newMaxActiveHives, allHivesAreActive);
            bool otherHive(Hive x) { return !newWarHives.Contains(x); }
            var outdatedWarHives = _warHives.Where(otherHive).ToArray();
            foreach (var hive in outdatedWarHives) {
                hive.Deactivate();
            }
                
            _warHives.Clear();
            _warHives.AddRange(newWarHives);
        }
    }
    /// <summary>
    /// Keeps or drops the current war hives by their switch values, then fills the free slots from
    /// a pool of the nearest activatable lairs, scoring each by distance and by angular spread
    /// around the player's base. Hives dropped this round and off-scene hives are penalised, and
    /// the highest score wins each slot.
    /// </summary>
    private List<Hive> GetNewWarHivesByWeights(int maxWarHives, bool useOffSceneHives) {
        var newWarHives = new List<Hive>();
        var newWarHivesDeactivated = new List<Hive>();
        var allActivatableHives = _hivesInState[Hive.State.Ready].Concat(_hivesInState[Hive.State.ActiveIdle]).Where(x => x is LairHive && x.canAttack);
        // The pool holds maxWarHives plus activeHivesPoolSizeOverActiveHives lairs; with 2 and 3,
        // the 5 nearest. When off-scene hives are allowed, on-scene distances are capped and
        // off-scene ones offset above that cap, so every on-scene lair sorts ahead of every
        // off-scene one.
        var activatableHivesByDistance = (!useOffSceneHives
            ? allActivatableHives.OrderBy(x => x.distanceToClosestAttackableBuilding).Take(maxWarHives + aiHivesSettings.activeHivesPoolSizeOverActiveHives)
            : allActivatableHives.OrderBy(x => x.isOffSceneHive ? 100000 + x.distanceToClosestAttackableBuilding : Mathf.Min(x.distanceToClosestAttackableBuilding, 50000)).Take(maxWarHives + aiHivesSettings.activeHivesPoolSizeOverActiveHives)).ToList();

        // The lower distance bound is at least the largest activation radius in the hive settings,
        // raised to the first pooled hive's distance when that is larger, and reset to the radius
        // if that distance is infinite.
        var maxHiveActivationRangeRadius = gameSettings.Hives().Max(x => x.activationRangeRadius);
        var tooFarAwayDistanceLowerBound = maxHiveActivationRangeRadius;
        var firstFurthestActivatableHive = activatableHivesByDistance.FirstOrDefault();
        if (firstFurthestActivatableHive != null) {
            tooFarAwayDistanceLowerBound = Mathf.Max(firstFurthestActivatableHive.distanceToClosestAttackableBuilding, tooFarAwayDistanceLowerBound);
        }
        if (tooFarAwayDistanceLowerBound == float.PositiveInfinity) {
            tooFarAwayDistanceLowerBound = maxHiveActivationRangeRadius;
        }

        // keep the active hives
        foreach (var activeHive in _warHives) {
            // The switch value is changed on a local and assigned back to the hive afterwards.
            var aiData = activeHive.aiData;

            // A hive at least the tooFarAway ratio times the lower bound from any attackable
            // building drops to 0 and leaves. Otherwise the value falls by one over a random cycle
            // count each war, unless its target structure was destroyed. Example: a new war hive
            // starts at 1, and a draw of 3 cycles takes 1/3 per war, so it leaves after three
            // wars.
            if (tooFarAwayDistanceLowerBound * aiHivesSettings.tooFarAwayToClosestLairDistanceRatio <= activeHive.distanceToClosestAttackableBuilding) {
                aiData.switchValue = 0;
            } else {
                if (activeHive.TargetStructureDestroyed != true) {
                    if (activeHive.WaveBreached == true) {
                        aiData.switchValue -= 1.0f/UnityEngine.Random.Range(aiHivesSettings.minMaxBreachedSwitchCycles.x, aiHivesSettings.minMaxBreachedSwitchCycles.y);
                    } else {
                        aiData.switchValue -= 1.0f/UnityEngine.Random.Range(aiHivesSettings.minMaxNotBreachedSwitchCycles.x, aiHivesSettings.minMaxNotBreachedSwitchCycles.y);
                    }
                }
            }

            activeHive.aiData = aiData;
            if (0 < aiData.switchValue) {
                newWarHives.Add(activeHive);
            } else {
                newWarHivesDeactivated.Add(activeHive);
            }
        }

        // If more hives were kept than this war allows, random ones are moved to the dropped list
        // until the count fits.
        while (maxWarHives < newWarHives.Count && newWarHives.Any()) {
            var randomIndex = UnityEngine.Random.Range(0, newWarHives.Count);
            newWarHivesDeactivated.Add(newWarHives[randomIndex]);
            newWarHives.RemoveAt(randomIndex);
        }

        // Once the switch time has passed, one kept hive is dropped at random and the next switch
        // time is pushed forward.
        if (_nextRandomTimeSwitch <= gameLogic.playTime && newWarHives.Any()) {
            UpdateNextTimeSwitch();
            // take out 1 by random
            var randomIndex = UnityEngine.Random.Range(0, newWarHives.Count);
            newWarHivesDeactivated.Add(newWarHives[randomIndex]);
            newWarHives.RemoveAt(randomIndex);
        }

        // Distance weights run from just under 1 at the lower bound down to 0 at the upper bound,
        // and go negative beyond it, reaching -1 one range further out. Example with a lower bound
        // of 40 and ratio 2: the upper bound is 80, a hive at 60 scores 1 - 20/40 = 0.5, scaled to
        // 0.4995 plus up to 0.001 of noise, and a hive at 100 scores (80 - 100)/40 = -0.5.
        if (newWarHives.Count < maxWarHives) {
            var weightedCandidates = new List<WarHiveCandidateByWeight>();
            var tooFarAwayDistanceUpperBound = tooFarAwayDistanceLowerBound * aiHivesSettings.tooFarAwayToClosestLairDistanceRatio;
            var tooFarAwayDistanceRange = tooFarAwayDistanceUpperBound - tooFarAwayDistanceLowerBound;

            bool HiveIsNotAlreadyWarHive(Hive x) { return !newWarHives.Contains(x); }
            foreach (var candidate in activatableHivesByDistance.Where(HiveIsNotAlreadyWarHive)) {
                WarHiveCandidateByWeight wc = new WarHiveCandidateByWeight() { hive = candidate, weight = 0, minAngleToWarHives = 0 };
                float distanceWeight;
                float candidateDistance = candidate.distanceToClosestAttackableBuilding;
                if (tooFarAwayDistanceUpperBound <= candidateDistance) {
                    distanceWeight = Mathf.Clamp((tooFarAwayDistanceUpperBound - candidateDistance)/tooFarAwayDistanceRange, -1, 0);
                } else {
                    distanceWeight = 1 - Mathf.Clamp01((candidateDistance - tooFarAwayDistanceLowerBound)/tooFarAwayDistanceRange);
                }
                // Positive weights are scaled below 0.999 and given a tiny random offset, so
                // nearly equal hives are ordered by chance rather than by list position.
                if (0 < distanceWeight) {
                    distanceWeight = Mathf.Lerp(0, 0.999f, distanceWeight);
                    distanceWeight += UnityEngine.Random.Range(0.0f, 0.001f);
                }
                wc.distanceWeight = distanceWeight;
                wc.angle = GetHiveAngle(candidate);
                weightedCandidates.Add(wc);
            }

            // Each pass picks one winner, so the angle scores are recomputed against the hives
            // chosen so far.
            while (newWarHives.Count < maxWarHives && 0 < weightedCandidates.Count) {
                // Each candidate's smallest angular gap to a chosen war hive is normalised across
                // candidates: with gaps 20, 60 and 100 degrees the normalised values are 0, 0.5
                // and 1. With hiveToHiveAngleFactor 0.5 that becomes a multiplier from 0.5 to 1,
                // so well-separated hives keep more of their distance weight.
                if (0 < newWarHives.Count) {
                    float minAngleToWarHives = 180f;
                    float maxAngleToWarHives = 0f;
                    for (int i = 0; i < weightedCandidates.Count; i++) {
                        WarHiveCandidateByWeight candidate = weightedCandidates[i];
                        float minCandidateAngleToWarHives = 180f;
                        foreach (var warHive in newWarHives) {
                            float warHiveAngle = GetHiveAngle(warHive);
                            float angleDistance = Mathf.Abs(Mathf.DeltaAngle(candidate.angle, warHiveAngle));
                            if (angleDistance < minCandidateAngleToWarHives) {
                                minCandidateAngleToWarHives = angleDistance;
                            }
                        }
                        candidate.minAngleToWarHives = minCandidateAngleToWarHives;
                        weightedCandidates[i] = candidate;
                        if (minCandidateAngleToWarHives < minAngleToWarHives) {
                            minAngleToWarHives = minCandidateAngleToWarHives;
                        }
                        if (maxAngleToWarHives < minCandidateAngleToWarHives) {
                            maxAngleToWarHives = minCandidateAngleToWarHives;
                        }
                    }
                    var distance = maxAngleToWarHives - minAngleToWarHives;
                    if (distance <= 0) {
                        distance = 1;
                    }
                    float hiveToHiveAngleFactor = aiHivesSettings.hiveToHiveAngleFactor;
                    var minAddWeightForPenalty = (1.0f/hiveToHiveAngleFactor) - 1;
                    for (int i = 0; i < weightedCandidates.Count; i++) {
                        var weightedCandidate = weightedCandidates[i];
                        var weight = Mathf.Clamp01((weightedCandidate.minAngleToWarHives - minAngleToWarHives)/distance);
                        // For negative distance weights the angle score is inverted, so a
                        // well-separated far hive gets the smaller multiplier and ends up closer
                        // to zero, which ranks it higher.
                        if (0 < weightedCandidate.distanceWeight) {
                            weight = (weight + minAddWeightForPenalty) * hiveToHiveAngleFactor;
                        } else {
                            weight = (1 - weight + minAddWeightForPenalty) * hiveToHiveAngleFactor;
                        }
                        weightedCandidate.weight = weightedCandidate.distanceWeight * weight;
                        weightedCandidates[i] = weightedCandidate;
                    }
                } else {
                    for (int i = 0; i < weightedCandidates.Count; i++) {
                        WarHiveCandidateByWeight candidate = weightedCandidates[i];
                        candidate.weight = candidate.distanceWeight;
                        weightedCandidates[i] = candidate;
                    }
                }
                // Any non-positive score is flattened to -1, then hives dropped this round lose 1
                // more and off-scene hives 3 more, so they are chosen only when nothing better
                // remains.
                for (int i = 0; i < weightedCandidates.Count; i++) {
                    WarHiveCandidateByWeight candidate = weightedCandidates[i];
                    if (candidate.weight <= 0) {
                        candidate.weight = -1;
                    }
                    if (newWarHivesDeactivated.Contains(candidate.hive)) {
                        candidate.weight -= 1;
                    }
                    if (candidate.hive.isOffSceneHive) {
                        candidate.weight -= 3;
                    }
                    weightedCandidates[i] = candidate;
                }

                // The highest score wins; ties go to the earliest entry, which is the nearest
                // because candidates keep the pool's distance order.
                int winner = 0;
                {
                    var maxWeight = weightedCandidates[0].weight;
                    for (int winning = 1; winning < weightedCandidates.Count(); winning++) {
                        var weight = weightedCandidates[winning].weight;
                        if (maxWeight < weight) {
                            maxWeight = weight;
                            winner = winning;
                        }
                    }
                    var winningCandidate = weightedCandidates[winner];
                    // The winner is added only if activation left it ActiveIdle, and starts with a
                    // switch value of 1. It is removed from the candidates either way, so a hive
                    // that fails to activate is not retried.
                    winningCandidate.hive.Activate();
                    if (winningCandidate.hive.state == Hive.State.ActiveIdle && !newWarHives.Contains(winningCandidate.hive)) {
                        newWarHives.Add(winningCandidate.hive);
                        var aiData = winningCandidate.hive.aiData;
                        aiData.switchValue = 1;
                        winningCandidate.hive.aiData = aiData;
                    }
                    weightedCandidates.RemoveAt(winner);
                }
            }
		}
        return newWarHives;
    }
    /// <summary>
    /// Alternative selector that scores candidates by distance and attack history instead of by
    /// angle, with a random acceptance pass followed by a fill pass.
    /// </summary>
    private List<Hive> GetNewWarHivesByWeights2(int maxWarHives) {
        var newWarHives = new List<Hive>();
        var weightedCandidates = new List<WarHiveCandidateByWeight2>();
        var candidates = _hivesInState[Hive.State.Ready].Concat(_hivesInState[Hive.State.ActiveIdle]).Where(x => x is LairHive && x.canAttack);

        #region Initial weight calculation

        // The closest candidate's distance becomes the zero point of the distance score.
        var tooCloseDistance = float.PositiveInfinity;
        var maxHiveActivationRangeRadius = gameSettings.Hives().Max(x => x.activationRangeRadius);
        foreach (var candidate in candidates) {
            float distanceToClosestAttackableBuilding = candidate.distanceToClosestAttackableBuilding;
            if (distanceToClosestAttackableBuilding < tooCloseDistance) {
                tooCloseDistance = distanceToClosestAttackableBuilding;
            }
        }
        var weightMultiplier = maxHiveActivationRangeRadius * 2;
        foreach (var candidate in candidates) {
            WarHiveCandidateByWeight2 wc = new WarHiveCandidateByWeight2() { hive = candidate };

            float weight = 0;

            int? firstAttackingWarCycle = candidate.FirstAttackingWarCycle;
            int? lastAttackingWarCycle = candidate.LastAttackingWarCycle;
            bool? anyStructureDamaged = candidate.AnyStructureDamaged;
            bool? anyWaveBreached = candidate.AnyWaveBreached;
            bool? targetStructureDestroyed = candidate.TargetStructureDestroyed;

            // Lerp clamps its factor, so the closest candidate scores 0.5 and one that is twice
            // the largest activation radius farther scores 0.
            weight += Mathf.Lerp(0, 0.5f, (1 - (candidate.distanceToClosestAttackableBuilding - tooCloseDistance) / weightMultiplier));
            // A hive that attacked in the current war cycle gains 0.2 minus 0.15 per cycle since
            // it first attacked, floored at zero; after two cycles that is 0.2 - 0.3, so the total
            // is clamped to 0.
            if (lastAttackingWarCycle != null && lastAttackingWarCycle == _warCycleCount && firstAttackingWarCycle != null) {
                var attackingCyclesInJob = _warCycleCount - (int)firstAttackingWarCycle;
                weight += 0.2f - attackingCyclesInJob * 0.15f;
                weight = Mathf.Max(0, weight);
                wc.wasAttackingLastWarCycle = true;
            } else {
                wc.wasAttackingLastWarCycle = false;
            }
            if (anyStructureDamaged != null && anyStructureDamaged.Value) {
                weight += 0.05f;
            }
            if (anyWaveBreached != null && anyWaveBreached.Value) {
                weight += 0.1f;
            }
            if (targetStructureDestroyed != null && targetStructureDestroyed.Value) {
                weight += 0.15f;
            }
            // The -2 drives an off-scene hive's clamped weight to 0 unless its other terms exceed
            // 2, which the bonuses above cannot reach.
            if (candidate.isOffSceneHive) {
                weight -= 2f;
            }
            weight = Mathf.Clamp01(weight);
            wc.weight = weight;
            candidate.debug_weight = weight;
            weightedCandidates.Add(wc);
        }

        #endregion

        // Hives that attacked in the current cycle come first, then the rest by descending weight.
        weightedCandidates.Sort((a, b) => {
            if (a.wasAttackingLastWarCycle && !b.wasAttackingLastWarCycle) {
                return -1;
            } else if (!a.wasAttackingLastWarCycle && b.wasAttackingLastWarCycle) {
                return 1;
            } else {
                return b.weight.CompareTo(a.weight);
            }
        });
        // Each candidate is activated with a probability equal to its weight, so a weight of 0 is
        // accepted only if the random draw is exactly 0.
        foreach (var weightedCandidate in weightedCandidates) {
            if (newWarHives.Count >= maxWarHives) {
                break;
            }
            var luck = UnityEngine.Random.value;
            if (luck <= weightedCandidate.weight) {
                weightedCandidate.hive.Activate();
                if (weightedCandidate.hive.state == Hive.State.ActiveIdle && !newWarHives.Contains(weightedCandidate.hive)) {
                    newWarHives.Add(weightedCandidate.hive);
                }
            }
        }
        // If the random pass left slots empty, the remaining candidates are activated in weight
        // order regardless of chance.
        if (newWarHives.Count < maxWarHives && newWarHives.Count < weightedCandidates.Count) {
            weightedCandidates.Sort((a, b) => b.weight.CompareTo(a.weight));
            foreach (var weightedCandidate in weightedCandidates) {
                if (newWarHives.Count >= maxWarHives) {
                    break;
                }
                if (newWarHives.Contains(weightedCandidate.hive)) {
                    continue;
                }
                weightedCandidate.hive.Activate();
                if (weightedCandidate.hive.state == Hive.State.ActiveIdle && !newWarHives.Contains(weightedCandidate.hive)) {
                    newWarHives.Add(weightedCandidate.hive);
                }
            }
        }

        return newWarHives;
    }
    /// <summary>
    /// Per-candidate scratch data for GetNewWarHivesByWeights; as a struct it is copied out of the
    /// list, changed and written back by index.
    /// </summary>
    private struct WarHiveCandidateByWeight {
        public Hive hive;
        public float distanceWeight;
        public float weight;
        public float angle;
        public float minAngleToWarHives;
    }
    /// <summary>
    /// Scratch data for GetNewWarHivesByWeights2, sorted by the attacked-last-cycle flag and then
    /// by weight.
    /// </summary>
    private struct WarHiveCandidateByWeight2 {
        public Hive hive;
        public float weight;
        public bool wasAttackingLastWarCycle;
    }
    /// <summary>
    /// Scratch data for choosing final-battle lairs; sqrDistance is the squared distance to the
    /// centre of landed structures.
    /// </summary>
    private struct FinalBattleHiveCandidateByDistanceAndAngle {
        public Hive hive;
        public float sqrDistance;
        public float distanceWeight;
        public float weight;
        public float angle;
        public float minAngleToFinalBattleHives;
    }
    /// <summary>
    /// Bearing of the hive around the centre of landed structures, in degrees clockwise from up:
    /// (1, 0) gives 90 and (-1, 0) gives 270. A hive exactly at the centre is treated as lying
    /// along (1, 1).
    /// </summary>
    private float GetHiveAngle(Hive hive) {
        var direction = UnitLocator.Location(hive.worldPosition) - gameLogic.player.structures.CenterOfLandedStructures;
        if (direction == Vector2.zero) {
            direction = Vector2.one;
        }
        direction.Normalize();
        var partialAngle = UnityEngine.Vector2.Angle(Vector2.up, direction);
        if (direction.x < 0f) {
            partialAngle = 360f - partialAngle;
        }
        return partialAngle;
    }
    /// <summary>
    /// Promotes hives that want to be hyperactive into hyperactive attacks, up to
    /// maxAttackingHyperactiveHives. Idle hives still in the Hyperactive attacking state that no
    /// longer want it are deactivated first. ActiveIdle candidates are tried before Ready ones,
    /// each group in random order.
    /// </summary>
    private void UpdateHyperactiveHives() {
        if (!aiHivesEnabled) {
            return;
        }
        if (state == State.Peace || state == State.War) {
            var attackingHyperactiveWarHivesToDeactivate = _hivesInState[Hive.State.ActiveIdle].Where(x => x.attackingState == Hive.AttackingState.Hyperactive && !x.wantsToBeHyperactive).ToArray();
            foreach (var hive in attackingHyperactiveWarHivesToDeactivate) {
                hive.Deactivate();
            }
            if (attackingHyperactiveHivesCount < maxAttackingHyperactiveHives && _wantsToBeHyperactiveHives.Count > 0) {
                var candidates = _wantsToBeHyperactiveHives.Where(x => x is LairHive && !x.isOffSceneHive && x.state == Hive.State.ActiveIdle).ToList();
                candidates.Shuffle();
                foreach (var hive in candidates) {
                    if (attackingHyperactiveHivesCount >= maxAttackingHyperactiveHives) {
                        break;
                    }
                    if (!hive.canHyperAttack) {
                        continue;
                    }
                    // Earlier StartAttacking calls raise state events that can change other hives,
                    // so each candidate's state is checked again.
                    if (hive.state != Hive.State.ActiveIdle) {
                        continue;
                    }
                    hive.SetAttackStrategy(Hive.AttackStrategyType.Normal);
                    hive.StartAttacking(Hive.AttackingState.Hyperactive, UnityEngine.Random.Range(aiHivesSettings.hyperactiveMinMaxCountdownTime.x, aiHivesSettings.hyperactiveMinMaxCountdownTime.y));
                    // A war hive that turns hyperactive no longer counts toward the war slots.
                    if (hive.state == Hive.State.ActiveAttacking) {
                        _warHives.Remove(hive);
                    }
                }
            }
            if (attackingHyperactiveHivesCount < maxAttackingHyperactiveHives && _wantsToBeHyperactiveHives.Count > 0) {
                var candidates = _wantsToBeHyperactiveHives.Where(x => x is LairHive && !x.isOffSceneHive && x.state == Hive.State.Ready).ToList();
                candidates.Shuffle();
                foreach (var hive in candidates) {
                    if (attackingHyperactiveHivesCount >= maxAttackingHyperactiveHives) {
                        break;
                    }
                    if (!hive.canHyperAttack) {
                        continue;
                    }
                    if (hive.state != Hive.State.Ready) {
                        continue;
                    }
                    // A Ready hive must be activated before it can attack; if the attack does not
                    // start it is deactivated again.
                    hive.Activate();
                    hive.SetAttackStrategy(Hive.AttackStrategyType.Normal);
                    var ok = hive.StartAttacking(Hive.AttackingState.Hyperactive, UnityEngine.Random.Range(aiHivesSettings.hyperactiveMinMaxCountdownTime.x, aiHivesSettings.hyperactiveMinMaxCountdownTime.y));
                    if (!ok) {
                        hive.Deactivate();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Clears idle and ready hives, then tops up lair attackers chosen by distance and angle and
    /// tree attackers chosen by distance. Each kind starts from the same base countdown, so lair
    /// and tree starts are staggered independently.
    /// </summary>
    private void UpdateFinalBattleHives() {
        if (!aiHivesEnabled) {
            return;
        }
        if (state == State.FinalBattle) {
            var attacking = activeIdleHives.Concat(readyHives).ToList();
            foreach (var hive in attacking) {
                hive.MakeHiveNotReady();
            }
            var centerOfLandedStructures = gameLogic.player.structures.CenterOfLandedStructures;
            float countdown = aiHivesFinalBattleSubsettings.countdownTime;
            UpdateFinalBattleHivesByDistanceAndAngle<LairHive>(ref countdown, centerOfLandedStructures, maxFinalBattleLairActiveHives);
            countdown = aiHivesFinalBattleSubsettings.countdownTime;
            UpdateFinalBattleHivesByDistance<TreeHive>(ref countdown, centerOfLandedStructures, maxFinalBattleTreeActiveHives);
        }
    }
    /// <summary>
    /// Wakes the nearest sleeping hives of type T that have unlocked enemies, making each ready,
    /// active and attacking, until the count of active hives of that type reaches the limit. A hive
    /// whose attack does not start is made not ready again and does not count.
    /// </summary>
    private void UpdateFinalBattleHivesByDistance<T>(ref float countdown, Vector2 centerOfLandedStructures, int maxAttackingHives) where T : Hive {
        int currentAttackingHives = activeHives.OfType<T>().Count();
        if (currentAttackingHives < maxAttackingHives) { // do not compute, if we do not need to emerge new hives
            var candidates = sleepingHives.OfType<T>().OrderBy(x => (UnitLocator.Location(x.transform.position)-centerOfLandedStructures).sqrMagnitude);
            foreach (var candidate in candidates) {
                if (currentAttackingHives >= maxAttackingHives) {
                    break;
                }
                if (candidate.unlockedAvailableEnemies.Any()) {
                    bool ok = false;
                    candidate.MakeHiveReady();
                    candidate.Activate();
                    if (candidate.state == Hive.State.ActiveIdle) {
                        ok = candidate.StartAttacking(Hive.AttackingState.FinalBattle, countdown);
                    }
                    if (ok) {
                        currentAttackingHives++;
                        countdown += UnityEngine.Random.Range(aiHivesFinalBattleSubsettings.minMaxStartNextHiveDelayTime.x, aiHivesFinalBattleSubsettings.minMaxStartNextHiveDelayTime.y);
                    } else {
                        candidate.MakeHiveNotReady();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Same top-up as the distance version, but each slot goes to the sleeping hive with the best
    /// product of a distance weight and an angle weight relative to every active hive of any type.
    /// </summary>
    private void UpdateFinalBattleHivesByDistanceAndAngle<T>(ref float countdown, Vector2 centerOfLandedStructures, int maxAttackingHives) where T : Hive {
        int currentAttackingHives = activeHives.OfType<T>().Count();
        if (currentAttackingHives < maxAttackingHives) { // do not compute, if we do not need to emerge new hives
            var candidates = sleepingHives.OfType<T>();
            if (candidates.Any()) {
                if (currentAttackingHives < maxAttackingHives) { // do not compute, if we do not need to emerge new hives
                    var candidatesWithDistanceToMainHive = new List<FinalBattleHiveCandidateByDistanceAndAngle>();
                    // Works in squared distances. The lower bound is the nearest candidate's
                    // squared distance, but never below the largest activation radius squared; the
                    // upper bound is the farthest candidate's, but never below that square.
                    var maxGoodRadius = gameSettings.Hives().Max(x => x.activationRangeRadius);
                    var tooFarAwayDistanceLowerBound = float.PositiveInfinity;
                    var tooFarAwayDistanceUpperBound = maxGoodRadius * maxGoodRadius;
                    foreach (var candidate in candidates) {
                        var candidateLocation = UnitLocator.Location(candidate.worldPosition);
                        var candidateSqrDistance = (candidateLocation - centerOfLandedStructures).sqrMagnitude;
                        if (candidateSqrDistance < tooFarAwayDistanceLowerBound) {
                            tooFarAwayDistanceLowerBound = Mathf.Max(candidateSqrDistance, (maxGoodRadius*maxGoodRadius));
                        }
                        if (tooFarAwayDistanceUpperBound < candidateSqrDistance) {
                            tooFarAwayDistanceUpperBound = candidateSqrDistance;
                        }
                        FinalBattleHiveCandidateByDistanceAndAngle distanceWeightedCandidateEnemy = new FinalBattleHiveCandidateByDistanceAndAngle() { hive = candidate, sqrDistance = candidateSqrDistance, distanceWeight = 0, weight = 0, minAngleToFinalBattleHives = 0 };
                        distanceWeightedCandidateEnemy.angle = GetHiveAngle(candidate);
                        candidatesWithDistanceToMainHive.Add(distanceWeightedCandidateEnemy);
                    }

                    // Candidates inside the lower bound weigh 1 and the farthest weighs 0. Example
                    // with a largest radius of 10 and squared distances 64, 400 and 900: the
                    // bounds are 100 and 900, so the weights are 1, 0.625 and 0.
                    var distanceRange = tooFarAwayDistanceUpperBound - tooFarAwayDistanceLowerBound;
                    if (distanceRange <= 0) {
                        distanceRange = 1;
                    }
                    for (int i = 0; i < candidatesWithDistanceToMainHive.Count; i++) {
                        var candidate = candidatesWithDistanceToMainHive[i];
                        var candidateSqrDistance = candidate.sqrDistance;
                        float distanceWeight = 1 - Mathf.Clamp01((candidateSqrDistance - tooFarAwayDistanceLowerBound)/distanceRange);
                        candidate.distanceWeight = distanceWeight;
                        candidatesWithDistanceToMainHive[i] = candidate;
                    }

                    while (currentAttackingHives < maxAttackingHives && 0 < candidatesWithDistanceToMainHive.Count) {
                        // activeHives is read again on every pass, so hives started in earlier
                        // passes count toward the angular spread.
                        if (activeHives.Any()) {
                            float minAngleToActiveHives = 180f;
                            float maxAngleToActiveHives = 0f;
                            for (int i = 0; i < candidatesWithDistanceToMainHive.Count; i++) {
                                var candidate = candidatesWithDistanceToMainHive[i];
                                var minCandidateAngleToActiveHives = 180f;
                                foreach (var warHive in activeHives) {
                                    float warHiveAngle = GetHiveAngle(warHive);
                                    float angleDistance = Mathf.Abs(Mathf.DeltaAngle(candidate.angle, warHiveAngle));
                                    if (angleDistance < minCandidateAngleToActiveHives) {
                                        minCandidateAngleToActiveHives = angleDistance;
                                    }
                                }
                                candidate.minAngleToFinalBattleHives = minCandidateAngleToActiveHives;
                                candidatesWithDistanceToMainHive[i] = candidate;
                                if (minCandidateAngleToActiveHives < minAngleToActiveHives) {
                                    minAngleToActiveHives = minCandidateAngleToActiveHives;
                                }
                                if (maxAngleToActiveHives < minCandidateAngleToActiveHives) {
                                    maxAngleToActiveHives = minCandidateAngleToActiveHives;
                                }
                            }
                            var angleRange = maxAngleToActiveHives - minAngleToActiveHives;
                            if (angleRange <= 0) {
                                angleRange = 1;
                            }
                            float hiveToHiveAngleFactor = aiHivesFinalBattleSubsettings.hiveToHiveAngleFactor;
                            var minAddWeightForPenalty = (1.0f/hiveToHiveAngleFactor) - 1;
                            for (int i = 0; i < candidatesWithDistanceToMainHive.Count; i++) {
                                var candidate = candidatesWithDistanceToMainHive[i];
                                // Unlike the war selection there is no inversion for negative
                                // weights, since these distance weights stay in 0..1.
                                var weight = Mathf.Clamp01((candidate.minAngleToFinalBattleHives - minAngleToActiveHives)/angleRange);
                                weight = (weight + minAddWeightForPenalty) * hiveToHiveAngleFactor;
                                candidate.weight = candidate.distanceWeight * weight;
                                candidatesWithDistanceToMainHive[i] = candidate;
                            }
                        } else {
                            for (int i = 0; i < candidatesWithDistanceToMainHive.Count; i++) {
                                var candidate = candidatesWithDistanceToMainHive[i];
                                candidate.weight = candidate.distanceWeight;
                                candidatesWithDistanceToMainHive[i] = candidate;
                            }
                        }

                        // Highest weight wins, ties going to the earliest entry; the winner is
                        // removed whether or not it starts, so the loop always ends.
                        int winnerIndex = 0;
                        {
                            var maxWeight = candidatesWithDistanceToMainHive[0].weight;
                            for (int winning = 1; winning < candidatesWithDistanceToMainHive.Count(); winning++) {
                                var weight = candidatesWithDistanceToMainHive[winning].weight;
                                if (maxWeight < weight) {
                                    maxWeight = weight;
                                    winnerIndex = winning;
                                }
                            }
                            var candidate = candidatesWithDistanceToMainHive[winnerIndex];
                            var hive = candidate.hive;
                            // Hives without unlocked enemies are skipped without using a slot.
                            if (hive.unlockedAvailableEnemies.Any()) {
                                bool ok = false;
                                hive.MakeHiveReady();
                                hive.Activate();
                                if (hive.state == Hive.State.ActiveIdle) {
                                    ok = hive.StartAttacking(Hive.AttackingState.FinalBattle, countdown);
                                }
                                if (ok) {
                                    currentAttackingHives++;
                                    countdown += UnityEngine.Random.Range(aiHivesFinalBattleSubsettings.minMaxStartNextHiveDelayTime.x, aiHivesFinalBattleSubsettings.minMaxStartNextHiveDelayTime.y);
                                } else {
                                    hive.MakeHiveNotReady();
                                }
                            }
                            candidatesWithDistanceToMainHive.RemoveAt(winnerIndex);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Both queue methods restart a pending update rather than adding a second one, so many hive
    /// events in one frame lead to one update.
    /// </summary>
    private void QueueUpdateHyperactiveHives() {
        CoroutineHelper.CheckedStopAndStartCoroutine(this, ref _UpdateHyperactiveHivesCoroutine, DelayedUpdateHyperactiveHives);
    }
    private void QueueUpdateFinalBattleHives() {
        CoroutineHelper.CheckedStopAndStartCoroutine(this, ref _UpdateFinalBattleHivesCoroutine, DelayedUpdateFinalBattleHives);
    }
    /// <summary>
    /// Waits out any load or save and clears its own handle before running, so an update queued
    /// during the run starts a new coroutine.
    /// </summary>
    private IEnumerator DelayedUpdateHyperactiveHives() {
        while (GameLogic.isLoadingSaving) {
            yield return new WaitWhileLoadingSaving();
        }
        _UpdateHyperactiveHivesCoroutine = null;
        UpdateHyperactiveHives();
    }
    private IEnumerator DelayedUpdateFinalBattleHives() {
        while (GameLogic.isLoadingSaving) {
            yield return new WaitWhileLoadingSaving();
        }
        _UpdateFinalBattleHivesCoroutine = null;
        UpdateFinalBattleHives();
    }
    /// <summary>
    /// Every 30 seconds during peace or war: in peace with hyperactive attackers present the full
    /// limits are refreshed, otherwise only the wave-power maximum. The loop ends only if loading
    /// or saving is in progress when its outer condition is checked; OnLoadFinished starts a new
    /// loop.
    /// </summary>
    private IEnumerator UpdateAIRelatedPropertiesOnInterval() {
        while (!GameLogic.isLoadingSaving) {
            yield return new WaitForSeconds(30f);
            while (GameLogic.isLoadingSaving) {
                yield return new WaitWhileLoadingSaving();
            }
            if (state == State.Peace || state == State.War) {
                if (state == State.Peace && attackingHyperactiveHivesCount > 0) {
                    UpdateAIRelatedProperties();
                } else {
                    var ratio = CalculateCurrentMaxWavePowerRatio();
                    UpdateMaxWavePower(ratio);
                }
            }
        }
    }
    /// <summary>
    /// Adds to the previous target rather than to the current play time, so a target far in the
    /// past can stay past after one step.
    /// </summary>
    private void UpdateNextTimeSwitch() {
        _nextRandomTimeSwitch += UnityEngine.Random.Range(aiHivesSettings.minMaxTimeSwitch.x, aiHivesSettings.minMaxTimeSwitch.y);
    }
    /// <summary>
    /// A time of zero or more is used as given, as LoadGame does with the saved time; a negative
    /// value draws a new one. Outside peace and war the timer is stopped.
    /// </summary>
    private void UpdateTryWakeUpNextHiveTime(float time = -1) {
        if (state == State.Peace || state == State.War) {
            var ratio = CalculateCurrentMaxWavePowerRatio();
            // make sure it is at least up to date regarding active hives
            UpdateMaxWarHives(ratio);
            if (0 <= time) {
                _TryWakeUpNextHiveTime = time;
            } else {
                _TryWakeUpNextHiveTime = GetTryWakeupNextHiveTime();
            }
            CoroutineHelper.CheckedStopAndStartCoroutine(this, ref _TryWakeUpNextHiveCoroutine, TryWakeUpNextHiveCoroutine);
        } else {
            CoroutineHelper.StopCoroutine(this, ref _TryWakeUpNextHiveCoroutine);
        }
    }
    /// <summary>
    /// Waits at least one second even when the target time has passed.
    /// </summary>
    private IEnumerator TryWakeUpNextHiveCoroutine() {
        float neededWait = Mathf.Max(1, _TryWakeUpNextHiveTime - (float)gameLogic.playTime);
        yield return new WaitForSeconds(neededWait);
        while (GameLogic.isLoadingSaving) {
            yield return new WaitWhileLoadingSaving();
        }
        float ratio = CalculateCurrentMaxWavePowerRatio();
        UpdateMaxWarHives(ratio);
        // The handle is cleared before waking a hive. If that wake-up rescheduled the timer
        // through Hive_stateChangedFromTo, the handle is set again and no second schedule is made
        // here.
        _TryWakeUpNextHiveCoroutine = null;
        TryWakeUpNextHive();
        if (_TryWakeUpNextHiveCoroutine == null) {
            UpdateTryWakeUpNextHiveTime();
        }
    }
    /// <summary>
    /// Spreads wake-ups across minMaxTryNextHiveWakeUp: the more lairs already awake, the later the
    /// next try. Example with a goal of 3 and range (60, 140): the step is 80/4 = 20, so with one
    /// lair awake the next try comes 80 to 100 seconds from now.
    /// </summary>
    private float GetTryWakeupNextHiveTime() {
        var readyHivesSoFar = maxWarHives + aiHivesSettings.tryWakeUpHivesOverWarHives;
        var hivesWithLairsCount = Mathf.Min(readyHivesSoFar, readyAndActiveHives.Where(x => x is LairHive).Count());
        var timespan = (aiHivesSettings.minMaxTryNextHiveWakeUp.y - aiHivesSettings.minMaxTryNextHiveWakeUp.x)/(readyHivesSoFar + 1);
        var fromNow = aiHivesSettings.minMaxTryNextHiveWakeUp.x + hivesWithLairsCount*timespan;
        return (float)gameLogic.playTime + fromNow + UnityEngine.Random.Range(0, timespan);
    }
    #region Tree Hives
    /// <summary>
    /// Enemy types the tree hive settings can spawn; set in Init only when tree hive settings
    /// exist.
    /// </summary>
    private IEnumerable<EnemySettings> treeHivesSettingsAvailableEnemies;

    private void HideTreeHivesFromGame() {
        foreach (var hive in _onSceneHives.OfType<TreeHive>()) {
            hive.HideFromGame();
        }

        if (!treeHivesHidden) {
			treeHivesHidden = true;
        }
    }
    /// <summary>
    /// Shows every on-scene tree hive once any enemy type they can spawn is unlocked and reports
    /// whether they are visible; once shown they stay shown here.
    /// </summary>
    private bool TryShowingTreeHivesToGame() {
        if (treeHivesHidden) {
			if (treeHivesSettingsAvailableEnemies.Where(x => (enemyManager.unlockedEnemyTypes.Contains(x))).Any()) {
				foreach (var hive in _onSceneHives.OfType<TreeHive>()) {
					hive.ShowToGame();
				}

				treeHivesHidden = false;

				return true;
			}
            return false;
        } else {
            return true;
        }
    }
    #endregion
    #region Wave statuses
    /// <summary>
    /// Moves the hive between state buckets, then handles side effects: rescheduling wake-ups,
    /// counting destruction, leaving the war list, keeping the attacking buckets and forwarding
    /// hiveStateChanged. Finally peace is checked for during war, or a hyperactive or final-battle
    /// update is queued.
    /// </summary>
    private void Hive_stateChangedFromTo(Hive hive, Hive.State oldState, Hive.State newState) {
        _hivesInState[oldState].Remove(hive);
        _hivesInState[newState].Add(hive);

        if (oldState == Hive.State.Sleeping && newState == Hive.State.Ready && hive is LairHive) {
            UpdateTryWakeUpNextHiveTime();
        }

        // A destruction is counted once: entering DestroyedAttacking counts, and Destroyed counts
        // only when not reached from DestroyedAttacking. Tree hives raise destroyedHiveCount;
        // other hives raise destroyedLairCount and reschedule wake-ups.
        if (newState == Hive.State.DestroyedAttacking || (newState == Hive.State.Destroyed && oldState != Hive.State.DestroyedAttacking)) {
            if (hive is TreeHive) {
                destroyedHiveCount++;

                if (OnHiveDestroyed != null) {
                    OnHiveDestroyed(hive);
                }
            } else {
                UpdateTryWakeUpNextHiveTime();

                destroyedLairCount++;

                if (OnHiveDestroyed != null) {
                    OnHiveDestroyed(hive);
                }
            }
        }

        // A hive leaves the war list only when it drops out of all three active states.
        if (oldState == Hive.State.ActiveIdle || oldState == Hive.State.ActiveAttacking || oldState == Hive.State.DestroyedAttacking) {
            if (newState != Hive.State.ActiveIdle && newState != Hive.State.ActiveAttacking && newState != Hive.State.DestroyedAttacking) {
                _warHives.Remove(hive);
            }
        }
        // A hive joins its attacking-state bucket on entering an attacking state and leaves it on
        // exiting; moves between the two attacking states do not count as a change.
        bool attackingStateRelevantChange = false;
        if (oldState != Hive.State.ActiveAttacking && oldState != Hive.State.DestroyedAttacking) {
            if (newState == Hive.State.ActiveAttacking || newState == Hive.State.DestroyedAttacking) {
                _attackingHivesInAttackingState[hive.attackingState].Add(hive);
                attackingStateRelevantChange = true;
            }
        } else if (oldState == Hive.State.ActiveAttacking || oldState == Hive.State.DestroyedAttacking) {
            if (newState != Hive.State.ActiveAttacking && newState != Hive.State.DestroyedAttacking) {
                _attackingHivesInAttackingState[hive.attackingState].Remove(hive);
                attackingStateRelevantChange = true;
            }
        }

        if (hiveStateChanged != null) {
            hiveStateChanged(hive, newState);
        }

        // Only a change in the attacking buckets can end a war; state changes that free or idle
        // hives may allow new hyperactive or final-battle attackers.
        if (state == State.Peace || state == State.War) {
            if (state == State.War) {
                if (attackingStateRelevantChange) {
                    TryStartPeace();
                }
            }
            if (newState == Hive.State.Sleeping || newState == Hive.State.Ready || newState == Hive.State.ActiveIdle || newState == Hive.State.Destroyed) {
                QueueUpdateHyperactiveHives();
            }
        } else if (state == State.FinalBattle) {
            if (newState == Hive.State.ActiveIdle || newState == Hive.State.Destroyed) {
                QueueUpdateFinalBattleHives();
            }
        }
    }
    /// <summary>
    /// Only attacking hives are tracked in the attacking buckets, so changes on other hives are
    /// ignored.
    /// </summary>
    private void Hive_attackingStateChangedFromTo(Hive hive, Hive.AttackingState oldAttackingState, Hive.AttackingState newAttackingState) {
        if (hive.state == Hive.State.ActiveAttacking || hive.state == Hive.State.DestroyedAttacking) {
            _attackingHivesInAttackingState[oldAttackingState].Remove(hive);
            _attackingHivesInAttackingState[newAttackingState].Add(hive);
        }
    }
    private void Hive_wantsToBeHyperactiveChanged(Hive hive, bool wantsToBeHyperactive) {
        if (wantsToBeHyperactive) {
            _wantsToBeHyperactiveHives.Add(hive);
            QueueUpdateHyperactiveHives();
        } else {
            _wantsToBeHyperactiveHives.Remove(hive);
        }
    }
    /// <summary>
    /// Removes the hive from every set and event subscription for good, then gives the war a chance
    /// to end or queues a replacement attacker.
    /// </summary>
    private void Hive_destroyedAndWaveStatusNotActive(Hive hive) {
        foreach (var s in _attackingHivesInAttackingState.Values) {
            s.Remove(hive);
        }
        foreach (var s in _hivesInState.Values) {
            s.Remove(hive);
        }
        _wantsToBeHyperactiveHives.Remove(hive);
        _onSceneHives.Remove(hive);
        _offSceneHives.Remove(hive);
        hive.stateChangedFromTo -= Hive_stateChangedFromTo;
        hive.attackingStateChangedFromTo -= Hive_attackingStateChangedFromTo;
        hive.wantsToBeHyperactiveChanged -= Hive_wantsToBeHyperactiveChanged;
        hive.destroyedAndWaveStatusNotActive -= Hive_destroyedAndWaveStatusNotActive;
        if (hive.waveStatus!=null) {
            hive.waveStatus.activeChanged -= Hive_waveStatus_activeChanged;
        }

        if (state == State.Peace || state == State.War) {
            if (state == State.War) {
                TryStartPeace();
            }
            QueueUpdateHyperactiveHives();
        } else if (state == State.FinalBattle) {
            QueueUpdateFinalBattleHives();
        }
    }
    /// <summary>
    /// Peace returns only when no wave is active or every active wave is hyperactive, and no hive
    /// is attacking in the Normal state.
    /// </summary>
    private void TryStartPeace() {
        if (state == State.War) {
            if (!_warStatus.active || _warStatus.allHyperactive) {
                if (!_attackingHivesInAttackingState[Hive.AttackingState.Normal].Any()) {
                    StartPeace();
                }
            }
        }
    }
    public bool IsWarStatusActive {
        get { return _warStatus.active; }
    }
    /// <summary>
    /// Keeps _warStatus in step with each hive's wave, then checks whether the war can end.
    /// </summary>
    private void Hive_waveStatus_activeChanged(IHiveWaveStatus hiveWaveStatus, bool hiveWaveStatusActive) {
        if (hiveWaveStatusActive) {
            _warStatus.Add(hiveWaveStatus);
        } else {
            _warStatus.Remove(hiveWaveStatus);
        }

        if (!_warStatus.active || _warStatus.allHyperactive) {
            TryStartPeace();
        }
    }
    /// <summary>
    /// Records the wave-power ratio at unlock time for that enemy, then retries showing the tree
    /// hives.
    /// </summary>
    private void OnEnemyTypeUnlocked_Handler(EnemyManager enemyManager, EnemySettings enemySettings) {
        EnemyWaveData enemyWaveData;
        if (_enemyWaveDatas.TryGetValue(enemySettings, out enemyWaveData)) {
            enemyWaveData.Unlock();
        }

        TryShowingTreeHivesToGame();
    }
    #endregion
    #region StructureController related
    /// <summary>
    /// Both handlers unsubscribe themselves before retrying, so each fires at most once per
    /// subscription.
    /// </summary>
    private void hqChanged_Handler(PlayerStructures playerStructures, HQController hq) {
        gameLogic.player.structures.hqChanged -= hqChanged_Handler;
        TryStartPeaceWarCycle();
    }
    private void HQ_isOnGroundChanged_Handler(StructureController hq) {
        hq.isOnGroundChanged -= HQ_isOnGroundChanged_Handler;
        TryStartPeaceWarCycle();
    }
    #endregion
    #region Wave Intensity Calculation
    /// <summary>
    /// Per-enemy wave sizing. The movement values come from the enemy's speed and acceleration at
    /// construction; the maximum wave count grows with the manager's maxWavePowerRatio once the
    /// enemy is unlocked. The parameterless constructor leaves hiveManager unset and is used for
    /// loaded entries, which only supply their unlock ratio.
    /// </summary>
    private class EnemyWaveData : IEnemyWaveData, ISaveLoad {
        private HiveManager hiveManager;

        public EnemyWaveData() {

        }
        public EnemyWaveData(HiveManager hiveManager, AIHivesSettings.EnemyData enemyData) {
            this.hiveManager = hiveManager;
            this.enemyData = enemyData;

            // Time and distance needed to reach full speed from rest: v/a and v²/2a. With speed 4
            // and acceleration 2 that is 2 seconds and 4 units.
            timeToMaxSpeed = enemyData.enemySettings.speed/enemyData.enemySettings.acceleration;
            distanceToMaxSpeed = 0.5f*enemyData.enemySettings.speed*timeToMaxSpeed;

            // Equals -v²/2a, so distance after t seconds at full speed is speed times t plus this
            // offset. With speed 4 and acceleration 2, after 5 seconds that is 20 - 4 = 16, the
            // same as 4 units while accelerating plus 3 seconds at 4.
            offsetForConstantSpeed = (-0.5f * enemyData.enemySettings.speed * enemyData.enemySettings.speed/enemyData.enemySettings.acceleration);

            // An enemy unlocked from the start records a ratio of 0; others keep a wave count of 0
            // until Unlock.
            if (hiveManager.enemyManager.unlockedEnemyTypes.Contains(enemyData.enemySettings)) {
                Unlock(0);
            } else {
                currentMaxWaveCount = 0;
            }
        }
        #region IEnemyWaveData
        public AIHivesSettings.EnemyData enemyData { get; private set; }
        public float? unlockedMaxWavePowerRatio { get; private set; }
        public int currentMaxWaveCount { get; private set; }
        public float timeToMaxSpeed { get; private set;}
        public float distanceToMaxSpeed { get; private set;}
        public float offsetForConstantSpeed { get; private set;}
        #endregion
        /// <summary>
        /// Without an argument the manager's current maxWavePowerRatio is recorded, so relative
        /// wave counts start at their minimum.
        /// </summary>
        public void Unlock(float? ratio = null) {
            if (ratio.HasValue) {
                unlockedMaxWavePowerRatio = ratio;
            } else {
                unlockedMaxWavePowerRatio = hiveManager.maxWavePowerRatio;
            }
            UpdateAIRelatedProperties();
        }
        /// <summary>
        /// Locked enemies keep their count. When waveCountRelativeToUnlock is set, the count is
        /// measured only on the ratio growth since unlock: unlocked at 0.4 with the maximum now 0.7
        /// gives 0.3/0.6 = 0.5, and minMaxWaveCount (2, 10) gives 6. Lerp clamps its factor to
        /// 0..1.
        /// </summary>
        public void UpdateAIRelatedProperties() {
            if (unlockedMaxWavePowerRatio != null) {
                float usedPowerRatio;
                if (enemyData.waveCountRelativeToUnlock) {
                    usedPowerRatio = (hiveManager.maxWavePowerRatio-unlockedMaxWavePowerRatio.Value)/(1-unlockedMaxWavePowerRatio.Value);
                } else {
                    usedPowerRatio = hiveManager.maxWavePowerRatio;
                }
                currentMaxWaveCount = Mathf.RoundToInt(Mathf.Lerp(enemyData.minMaxWaveCount.x, enemyData.minMaxWaveCount.y, usedPowerRatio));
            }
        }

        /// <summary>
        /// Only the unlock ratio is saved; everything else is rebuilt from settings.
        /// </summary>
        public void SaveGame(ISaveLoadContext ctx) {
            if (SaveLoadUtils.SaveMaybe(unlockedMaxWavePowerRatio!=null, ctx, "unlockedMaxWavePowerRatio")) {
                ctx.Custom("unlockedMaxWavePowerRatio", unlockedMaxWavePowerRatio.Value);
            }
        }

        public void LoadGame(ISaveLoadContext ctx) {
            if (SaveLoadUtils.LoadMaybe(ctx, "unlockedMaxWavePowerRatio")) {
                unlockedMaxWavePowerRatio = (float)ctx.Custom("unlockedMaxWavePowerRatio");
            }
        }

        /// <summary>
        /// Copies the saved unlock ratio into the entry built from settings and recomputes its wave
        /// count.
        /// </summary>
        public void OnLoadFinished(EnemyWaveData loadedEnemyWaveData) {
            this.unlockedMaxWavePowerRatio = loadedEnemyWaveData.unlockedMaxWavePowerRatio;
            UpdateAIRelatedProperties();
        }
    }
    /// <summary>
    /// Read-only view of a wave-data entry handed out through GetEnemyWaveData.
    /// </summary>
    public interface IEnemyWaveData {
        AIHivesSettings.EnemyData enemyData { get; }
        float? unlockedMaxWavePowerRatio { get; }
        int currentMaxWaveCount { get; }

        float timeToMaxSpeed { get; }
        float distanceToMaxSpeed { get; }
        float offsetForConstantSpeed { get; }
    }
    /// <summary>
    /// Adding a duplicate enemySettings key to the dictionary throws, so each settings object may
    /// appear once in enemyList.
    /// </summary>
    private void InitEnemyWaveData() {
        foreach (var enemyData in aiHivesSettings.enemyList) {
            var enemyWaveData = new EnemyWaveData(this, enemyData);
            _enemyWaveDatas.Add(enemyData.enemySettings, enemyWaveData);
        }
    }
    #endregion
    #region ISaveLoad
    /// <summary>
    /// Writes counters, limits, state, timers and the hive collections. Coroutines are saved as
    /// flags saying whether each was pending, and the peace override is written only together with
    /// a presence flag.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx) {
        ctx.Custom("destroyedLairCount", destroyedLairCount);
        ctx.Custom("destroyedHiveCount", destroyedHiveCount);
        ctx.Custom("maxWavePowerRatio", maxWavePowerRatio);
        ctx.Custom("maxWavePower", maxWavePower);
        ctx.Custom("maxActiveHives", maxWarHives);
        ctx.Custom("_cyclesToReduceWarHives", _cyclesToReduceWarHives);
        ctx.Custom("_treeHivesHidden", _treeHivesHidden);
        ctx.Custom("_warStatus", _warStatus);
        ctx.Custom("_warHives", _warHives);
        ctx.Custom("_onSceneHives", _onSceneHives);
        ctx.Custom("_offSceneHives", _offSceneHives);
        ctx.Custom("_hivesInState", _hivesInState);
        ctx.Custom("_attackingHivesInAttackingState", _attackingHivesInAttackingState);
        ctx.Custom("_wantsToBeHyperactiveHives", _wantsToBeHyperactiveHives);
        ctx.Custom("finalBattleStartStructuresCount", finalBattleStartStructuresCount);
        ctx.Custom("finalBattleGiveLairEnemies", finalBattleGiveLairEnemies);
        ctx.Custom("finalBattleAvailableLairEnemies", finalBattleAvailableLairEnemies);
        ctx.Custom("finalBattleAvailableTreeEnemies", finalBattleAvailableTreeEnemies);
        ctx.Custom("finalBattleNextEliteEnemy", finalBattleNextEliteEnemy);
        ctx.Custom("_nextRandomTimeSwitch", _nextRandomTimeSwitch);
        ctx.Custom("state", state);
        ctx.Custom("_warCycleCount", _warCycleCount);
        ctx.Custom("startWarIngameTime", startWarIngameTime);
        ctx.Custom("colorPool", colorPool);
        // LoadGame restarts each pending coroutine from scratch using these flags.
        ctx.Custom("_UpdateHyperactiveHivesCoroutine", (_UpdateHyperactiveHivesCoroutine!=null));
        ctx.Custom("_UpdateFinalBattleHivesCoroutine", (_UpdateFinalBattleHivesCoroutine!=null));
        ctx.Custom("_enemyWaveDatas", _enemyWaveDatas);
        ctx.Custom("_TryWakeUpNextHiveTime", _TryWakeUpNextHiveTime);
        ctx.Custom("_TryWakeUpNextHiveCoroutine", (_TryWakeUpNextHiveCoroutine!=null));

        ctx.Custom("hasValue_overridePeaceTime", _overridePeaceTime != null);
        if (_overridePeaceTime != null) {
            ctx.Custom("_overridePeaceTime", _overridePeaceTime);
        }
    }
    /// <summary>
    /// Restores state in the same keys SaveGame writes. The loaded collections replace those made
    /// by the field initializers; reads with a second argument pass the current value along. The
    /// colour pool's generated-colour ranges are reapplied from current settings.
    /// </summary>
    public void LoadGame(ISaveLoadContext ctx) {
        destroyedLairCount = (int)ctx.Custom("destroyedLairCount");
        destroyedHiveCount = (int)ctx.Custom("destroyedHiveCount");
        maxWavePowerRatio = (float)ctx.Custom("maxWavePowerRatio");
        maxWavePower = (float)ctx.Custom("maxWavePower");
        maxWarHives = (int)ctx.Custom("maxActiveHives");
        _cyclesToReduceWarHives = (int)ctx.Custom("_cyclesToReduceWarHives");
        _treeHivesHidden = (bool)ctx.Custom("_treeHivesHidden");
        _warStatus = (WarStatus)ctx.Custom("_warStatus", _warStatus);
        _warHives = (List<Hive>)ctx.Custom("_warHives", _warHives);
        _onSceneHives = (HashSet<Hive>)ctx.Custom("_onSceneHives", _onSceneHives);
        _offSceneHives = (HashSet<Hive>)ctx.Custom("_offSceneHives", _offSceneHives);
        _hivesInState = (Dictionary<Hive.State, HashSet<Hive>>)ctx.Custom("_hivesInState", _hivesInState);
        _attackingHivesInAttackingState = (Dictionary<Hive.AttackingState, HashSet<Hive>>)ctx.Custom("_attackingHivesInAttackingState", _attackingHivesInAttackingState);
        _wantsToBeHyperactiveHives = (HashSet<Hive>)ctx.Custom("_wantsToBeHyperactiveHives", _wantsToBeHyperactiveHives);
        finalBattleStartStructuresCount = (int)ctx.Custom("finalBattleStartStructuresCount");
        finalBattleGiveLairEnemies = (bool)ctx.Custom("finalBattleGiveLairEnemies");
        finalBattleAvailableLairEnemies = (int)ctx.Custom("finalBattleAvailableLairEnemies");
        finalBattleAvailableTreeEnemies = (int)ctx.Custom("finalBattleAvailableTreeEnemies");
        finalBattleNextEliteEnemy = (int)ctx.Custom("finalBattleNextEliteEnemy");
        _nextRandomTimeSwitch = (float)ctx.Custom("_nextRandomTimeSwitch");
        state = (HiveManager.State)ctx.Custom("state");
        _warCycleCount = (int)ctx.Custom("_warCycleCount");
        startWarIngameTime = (double)ctx.Custom("startWarIngameTime");
        colorPool = (ColorPool)ctx.Custom("colorPool", colorPool);
        if (gameSettings.hive != null) {
            colorPool.saturationMinMax = gameSettings.hive.generatedColorSaturationMinMax;
            colorPool.valueMinMax = gameSettings.hive.generatedColorValueMinMax;
            colorPool.alphaMinMax = gameSettings.hive.generatedColorAlphaMinMax;
        }

        // The peace override is read only when the context version is 6 or higher; otherwise the
        // field keeps its current value.
        if (ctx.Version >= 6) {
            if ((bool)ctx.Custom("hasValue_overridePeaceTime")) {
                _overridePeaceTime = (float)ctx.Custom("_overridePeaceTime");
            }
        }

        if ((bool)ctx.Custom("_UpdateHyperactiveHivesCoroutine")) {
            CoroutineHelper.CheckedStartCoroutine(this, out _UpdateHyperactiveHivesCoroutine, DelayedUpdateHyperactiveHives);
        }
        if ((bool)ctx.Custom("_UpdateFinalBattleHivesCoroutine")) {
            CoroutineHelper.CheckedStartCoroutine(this, out _UpdateFinalBattleHivesCoroutine, DelayedUpdateFinalBattleHives);
        }
        // Kept aside until OnLoadFinished, when the entries built by InitEnemyWaveData exist to
        // receive it.
        _loadedEnemyWaveDatas = (Dictionary<EnemySettings, EnemyWaveData>)ctx.Custom("_enemyWaveDatas");
        _TryWakeUpNextHiveTime = (float)ctx.Custom("_TryWakeUpNextHiveTime", _TryWakeUpNextHiveTime);
        // Restarts the wake-up timer at the saved time rather than drawing a new one.
        if ((bool)ctx.Custom("_TryWakeUpNextHiveCoroutine")) {
            UpdateTryWakeUpNextHiveTime(_TryWakeUpNextHiveTime);
        }
    }
    /// <summary>
    /// Finishes a load once all objects are restored: merges saved wave data, shows tree hives if
    /// allowed, restarts the war timer when one is pending, and finishes each hive. Hives
    /// registered through HiveLoaded and hives in the restored sets are combined without
    /// duplicates, and each gets the wave-status subscription that AddHive skips when loading, plus
    /// the colour pool.
    /// </summary>
    public void OnLoadFinished() {
        if (_loadedEnemyWaveDatas != null) {
            foreach (var enemyWaveData in _loadedEnemyWaveDatas) {
                EnemyWaveData localEnemyWaveData;
                if (_enemyWaveDatas.TryGetValue(enemyWaveData.Key, out localEnemyWaveData)) {
                    localEnemyWaveData.OnLoadFinished(enemyWaveData.Value);
                }
            }
            _loadedEnemyWaveDatas = null;
        }
        TryShowingTreeHivesToGame();
        if (0 <= startWarIngameTime) {
            CoroutineHelper.CheckedStopAndStartCoroutine(this, ref _StartWarAfterCoroutine, StartWarAfter);
        }
        if (_loadedHives == null) {
            _loadedHives = new List<Hive>();
        }
        foreach (var hive in _loadedHives.Union(allHives)) {
            if (hive.waveStatus != null) {
                hive.waveStatus.activeChanged += Hive_waveStatus_activeChanged;
            }
            hive.OnLoadFinished(colorPool);
        }
        _loadedHives = null;
        // Starts the 30-second limits loop that a new game starts in TryStartPeaceWarCycle.
        StartCoroutine(UpdateAIRelatedPropertiesOnInterval());
        _warStatus.OnLoadFinished();
    }
    /// <summary>
    /// Called by hives during a load so OnLoadFinished can finish them even if they are not in the
    /// restored sets.
    /// </summary>
    public void HiveLoaded(Hive hive) {
        if (_loadedHives == null) {
            _loadedHives = new List<Hive>();
        }
        _loadedHives.Add(hive);
    }
    #endregion
    /// <summary>
    /// Set in Init; most methods read the player, play time and level data through it, so none may
    /// run before Init.
    /// </summary>
    private GameLogic gameLogic;
    /// <summary>
    /// Raised by SetState on entering or leaving the final battle, with the new value of
    /// finalBattleInProgress.
    /// </summary>
    public event Action<HiveManager, bool> OnFinalBattleInProgressChanged;
}
