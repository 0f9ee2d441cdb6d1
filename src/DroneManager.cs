using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The drones of one owner (the HQ, a drone tower): creates one drone per dock from the drone
/// settings' pool, keeps the list of targets the owner's attack range reports, and sends the drones
/// out to those targets, spread over them, or home to their docks. Drones stay docked until
/// UndockDrones; DockDrones calls them back. dronesDocked tells whether every drone sits on its
/// dock, and dronesDockedChanged reports each change of it.
/// </summary>
public class DroneManager : MonoBehaviour, ISaveLoad
{
    [Header("Docks")]
    [Tooltip("One drone is created for each dock; without docks a single drone docks on this object.")]
    [SerializeField]
    private Transform[] _docks;
    [Tooltip("Parent of the drones while they fly; empty for the detached attachments container.")]
    [SerializeField]
    private Transform _flyParent;

    /// <summary>
    /// Interval of the target checks made after a load, while the heuristics are on.
    /// </summary>
    private const float HEURISTICS_UPDATE_INTERVAL = 0.5f;

    private DroneSettings _settings;
    private NavigationManager _navigationManager;
    private IUnit _owner;

    private List<Drone> _drones = new List<Drone>();
    private List<ITargetable> _targets = new List<ITargetable>();

    /// <summary>
    /// Set by DockDrones, cleared by UndockDrones: while set no drone is sent out.
    /// </summary>
    private bool _dockRequested = true;
    private bool _dronesDocked = true;
    private int _level;

    /// <summary>
    /// The target each drone last reported as handled. It is not given back to that drone while
    /// other targets remain, so a drone that can't deal with a target does not bounce on it.
    /// Forgotten when the target list changes.
    /// </summary>
    private Dictionary<Drone, ITargetable> _lastHandled = new Dictionary<Drone, ITargetable>();

    private bool _dispatching;
    private bool _dispatchAgain;

    private Func<ITargetable, bool> _heuristicsIsValidTarget;
    private HashSet<ITargetable> _heuristicsPhysicsDetected;
    private float _timeToNextHeuristicsUpdate;

    public event Action<bool> dronesDockedChanged;

    /// <summary>
    /// Raised with the victims the bullets of these drones hit.
    /// </summary>
    public event Action<IEnumerable<IHealth>> victimsHit;

    public IEnumerable<Drone> drones { get { return _drones; } }

    /// <summary>
    /// The targets inside the owner's attack range, in the order they came in.
    /// </summary>
    public IReadOnlyList<ITargetable> targets { get { return _targets; } }

    /// <summary>
    /// True when every live drone sits on its dock (also when there are no drones).
    /// </summary>
    public bool dronesDocked { get { return _dronesDocked; } }

    /// <summary>
    /// After a load the attack range may not report the saved targets again. While this is set, a
    /// saved target is kept only while it is alive and either reported again by the attack range or
    /// valid by this test; the heuristics end once the target list is empty.
    /// </summary>
    public Func<ITargetable, bool> heuristicsIsValidTarget {
        set {
            _heuristicsIsValidTarget = value;
            if (value != null) {
                _heuristicsPhysicsDetected = new HashSet<ITargetable>();
                _timeToNextHeuristicsUpdate = HEURISTICS_UPDATE_INTERVAL;
            } else {
                _heuristicsPhysicsDetected = null;
            }
        }
    }

    /// <summary>
    /// Called for each target the heuristics drop, so the owner can unhook it.
    /// </summary>
    public Action<ITargetable> heuristicsTargetRemoved { private get; set; }

    private bool useHeuristics { get { return _heuristicsIsValidTarget != null; } }

    #region Init

    public void Init(DroneSettings settings, NavigationManager navigationManager) {
        _settings = settings;
        _navigationManager = navigationManager;
    }

    /// <summary>
    /// Creates one docked drone per dock for the owner, at the current drone level. create tells
    /// whether the drones make their highlighters now (CreateDroneHighlighters makes them later).
    /// Drones made before are destroyed first.
    /// </summary>
    public void CreateDrones(IUnit owner, bool create) {
        _owner = owner;
        if (_drones.Count > 0) {
            DestroyDrones();
        }
        if (_settings == null || _settings.prefab == null) {
            return;
        }

        int dockCount = DockCount();
        for (int i = 0; i < dockCount; ++i) {
            var drone = CreateDrone(Dock(i), create);
            if (drone != null) {
                _drones.Add(drone);
            }
        }
        RefreshDronesDocked(false);
    }

    private Drone CreateDrone(Transform dock, bool createHighlighter) {
        var instance = _settings.pool.TakeInactiveInstance();
        if (instance == null) {
            return null;
        }
        var drone = instance.GetComponent<Drone>();
        if (drone == null) {
            Debug.LogErrorFormat("DroneManager: the prefab {0} of {1} has no Drone component", _settings.prefab.name, _settings.name);
            Destroy(instance);
            return null;
        }

        drone.Init(false, _settings, _navigationManager);
        drone.InitOwner(false, _owner, _flyParent, dock, createHighlighter);
        drone.SetLevel(_level);
        Subscribe(drone);
        // Activated only once it is docked and hooked up, so its own activation sees its owner.
        instance.SetActive(true);
        return drone;
    }

    private int DockCount() {
        return (_docks != null && _docks.Length > 0) ? _docks.Length : 1;
    }

    /// <summary>
    /// The dock of the drone with the given index; drones beyond the docks (or a missing dock)
    /// dock on this object.
    /// </summary>
    private Transform Dock(int index) {
        if (_docks != null && index < _docks.Length && _docks[index] != null) {
            return _docks[index];
        }
        return transform;
    }

    private void Subscribe(Drone drone) {
        drone.isDockedChanged -= Drone_isDockedChanged;
        drone.targetHandled -= Drone_targetHandled;
        drone.isDockedChanged += Drone_isDockedChanged;
        drone.targetHandled += Drone_targetHandled;
    }

    private void Unsubscribe(Drone drone) {
        drone.isDockedChanged -= Drone_isDockedChanged;
        drone.targetHandled -= Drone_targetHandled;
    }

    /// <summary>
    /// Destroys every drone (each plays its death and goes back to the pool). With no drones left
    /// dronesDocked reads true; no event is raised, as the owner is going away.
    /// </summary>
    public void DestroyDrones() {
        var dronesToDestroy = _drones.ToArray();
        _drones.Clear();
        _lastHandled.Clear();
        foreach (var drone in dronesToDestroy) {
            if (drone != null) {
                Unsubscribe(drone);
                if (drone.isAlive) {
                    drone.Destroy();
                }
            }
        }
        _dronesDocked = true;
    }

    /// <summary>
    /// The owner has been printed: so have its drones.
    /// </summary>
    public void DronesPrinted() {
        foreach (var drone in _drones) {
            if (IsLive(drone)) {
                drone.Printed();
            }
        }
    }

    public void CreateDroneHighlighters() {
        foreach (var drone in _drones) {
            if (IsLive(drone)) {
                drone.CreateHighlighter();
            }
        }
    }

    /// <summary>
    /// The drones follow the owner's level (each drone clamps it to its own levels).
    /// </summary>
    public void SetDronesLevel(int level) {
        _level = Mathf.Max(0, level);
        foreach (var drone in _drones) {
            if (IsLive(drone)) {
                drone.SetLevel(_level);
            }
        }
    }

    #endregion

    #region Docking

    /// <summary>
    /// Calls every drone back to its dock and keeps them there until UndockDrones.
    /// </summary>
    public void DockDrones() {
        _dockRequested = true;
        DispatchDrones();
    }

    /// <summary>
    /// Lets the drones out to the targets.
    /// </summary>
    public void UndockDrones() {
        _dockRequested = false;
        DispatchDrones();
    }

    private void Drone_isDockedChanged(Drone drone, bool isDocked) {
        RefreshDronesDocked(true);
    }

    private void RefreshDronesDocked(bool raiseEvent) {
        bool allDocked = true;
        foreach (var drone in _drones) {
            if (IsLive(drone) && !drone.isDocked) {
                allDocked = false;
                break;
            }
        }
        if (allDocked != _dronesDocked) {
            _dronesDocked = allDocked;
            if (raiseEvent && dronesDockedChanged != null) {
                dronesDockedChanged(allDocked);
            }
        }
    }

    #endregion

    #region Targets

    /// <summary>
    /// Adds a target that entered the owner's attack range. Returns false when it was already
    /// there (or is null).
    /// </summary>
    public bool AddTarget(ITargetable target) {
        if (IsGone(target)) {
            return false;
        }
        if (useHeuristics) {
            _heuristicsPhysicsDetected.Add(target);
        }
        if (_targets.Contains(target)) {
            return false;
        }
        _targets.Add(target);
        _lastHandled.Clear();
        DispatchDrones();
        return true;
    }

    /// <summary>
    /// Removes a target that left the attack range or died. Returns false when it was not there.
    /// Drones that were on it get another target or go home.
    /// </summary>
    public bool RemoveTarget(ITargetable target) {
        if (useHeuristics) {
            _heuristicsPhysicsDetected.Remove(target);
        }
        if (!_targets.Remove(target)) {
            return false;
        }
        ForgetHandled(target);
        if (_targets.Count == 0) {
            EndHeuristics();
        }
        DispatchDrones();
        return true;
    }

    public void ClearTargets() {
        _targets.Clear();
        _lastHandled.Clear();
        EndHeuristics();
        DispatchDrones();
    }

    /// <summary>
    /// Gives each drone a target again: drones keep a target that is still in the list, the others
    /// go to the targets fewest drones are on (and drones move over from crowded targets), or home
    /// when there is none or the drones are docked.
    /// </summary>
    public void UpdateDroneTargets() {
        DispatchDrones();
    }

    /// <summary>
    /// Entry for the bullets of these drones: reports the victims they hit to the owner.
    /// </summary>
    public void HandleVictimsHit(IEnumerable<IHealth> victims) {
        if (victimsHit != null) {
            victimsHit(victims);
        }
    }

    /// <summary>
    /// A drone is done with its target (it died, or the drone can't deal with it). The drone gets
    /// the next one, not the same one again while there are others.
    /// </summary>
    private void Drone_targetHandled(Drone drone, ITargetable target) {
        if (target != null) {
            _lastHandled[drone] = target;
        }
        DispatchDrones();
    }

    private void ForgetHandled(ITargetable target) {
        List<Drone> forget = null;
        foreach (var item in _lastHandled) {
            if (item.Value == target) {
                if (forget == null) {
                    forget = new List<Drone>();
                }
                forget.Add(item.Key);
            }
        }
        if (forget != null) {
            foreach (var drone in forget) {
                _lastHandled.Remove(drone);
            }
        }
    }

    /// <summary>
    /// Setting a drone's target can make it report a handled target at once; such reports made
    /// during the pass run the pass again afterwards instead of nesting (at most a few times).
    /// </summary>
    private void DispatchDrones() {
        if (_dispatching) {
            _dispatchAgain = true;
            return;
        }
        _dispatching = true;
        try {
            int passes = 0;
            do {
                _dispatchAgain = false;
                DispatchDronesPass();
                passes++;
            } while (_dispatchAgain && passes < 4);
        } finally {
            _dispatching = false;
            _dispatchAgain = false;
        }
    }

    private void DispatchDronesPass() {
        var liveDrones = new List<Drone>();
        foreach (var drone in _drones) {
            if (IsLive(drone)) {
                liveDrones.Add(drone);
            }
        }

        var validTargets = new List<ITargetable>();
        if (!_dockRequested) {
            foreach (var target in _targets) {
                if (!IsGone(target) && target.IsAlive()) {
                    validTargets.Add(target);
                }
            }
        }

        if (validTargets.Count == 0) {
            foreach (var drone in liveDrones) {
                drone.SetTarget(null);
            }
            return;
        }

        // Drones already on a valid target stay on it; the count of drones per target spreads the
        // others.
        var dronesOnTarget = new Dictionary<ITargetable, int>();
        foreach (var target in validTargets) {
            dronesOnTarget[target] = 0;
        }
        var freeDrones = new List<Drone>();
        foreach (var drone in liveDrones) {
            int count;
            if (drone.target != null && dronesOnTarget.TryGetValue(drone.target, out count)) {
                dronesOnTarget[drone.target] = count + 1;
            } else {
                freeDrones.Add(drone);
            }
        }

        foreach (var drone in freeDrones) {
            ITargetable lastHandled;
            _lastHandled.TryGetValue(drone, out lastHandled);

            ITargetable best = null;
            int bestCount = int.MaxValue;
            foreach (var target in validTargets) {
                if (target == lastHandled) {
                    continue;
                }
                int count = dronesOnTarget[target];
                if (count < bestCount) {
                    best = target;
                    bestCount = count;
                }
            }

            if (best != null) {
                dronesOnTarget[best] = bestCount + 1;
            }
            drone.SetTarget(best);
        }

        Rebalance(liveDrones, validTargets, dronesOnTarget);
    }

    /// <summary>
    /// While one target has two drones more than another (a new target came in while all drones
    /// were busy), a drone of the busiest target moves over to the least served one. For example
    /// 3 drones on A and 0 on a new B become 2 and 1.
    /// </summary>
    private void Rebalance(List<Drone> liveDrones, List<ITargetable> validTargets, Dictionary<ITargetable, int> dronesOnTarget) {
        for (int moves = 0; moves < liveDrones.Count; ++moves) {
            ITargetable busiest = null, leastServed = null;
            foreach (var target in validTargets) {
                if (busiest == null || dronesOnTarget[target] > dronesOnTarget[busiest]) {
                    busiest = target;
                }
                if (leastServed == null || dronesOnTarget[target] < dronesOnTarget[leastServed]) {
                    leastServed = target;
                }
            }
            if (busiest == null || dronesOnTarget[busiest] - dronesOnTarget[leastServed] <= 1) {
                return;
            }

            Drone mover = null;
            foreach (var drone in liveDrones) {
                if (drone.target == busiest) {
                    ITargetable lastHandled;
                    if (!_lastHandled.TryGetValue(drone, out lastHandled) || lastHandled != leastServed) {
                        mover = drone;
                    }
                }
            }
            if (mover == null) {
                return;
            }
            dronesOnTarget[busiest]--;
            dronesOnTarget[leastServed]++;
            mover.SetTarget(leastServed);
        }
    }

    private void Update() {
        if (GameLogic.isLoadingSaving) {
            return;
        }
        if (useHeuristics) {
            _timeToNextHeuristicsUpdate -= Time.deltaTime;
            if (_timeToNextHeuristicsUpdate <= 0f) {
                _timeToNextHeuristicsUpdate = HEURISTICS_UPDATE_INTERVAL;
                HeuristicsUpdate();
            }
        }
    }

    /// <summary>
    /// Drops the saved targets that died, went away, or are neither reported by the attack range
    /// nor valid by the owner's test.
    /// </summary>
    private void HeuristicsUpdate() {
        bool removed = false;
        for (int ix = _targets.Count - 1; 0 <= ix; --ix) {
            var target = _targets[ix];
            if (IsGone(target)) {
                _targets.RemoveAt(ix);
                removed = true;
                continue;
            }
            if (!target.IsAlive() || (!_heuristicsPhysicsDetected.Contains(target) && !_heuristicsIsValidTarget(target))) {
                _targets.RemoveAt(ix);
                ForgetHandled(target);
                removed = true;
                if (heuristicsTargetRemoved != null) {
                    heuristicsTargetRemoved(target);
                }
            }
        }

        // Once the list is empty, the attack range's enter and exit reports alone keep it current.
        if (_targets.Count == 0) {
            EndHeuristics();
        }
        if (removed) {
            DispatchDrones();
        }
    }

    private void EndHeuristics() {
        _heuristicsIsValidTarget = null;
        _heuristicsPhysicsDetected = null;
        heuristicsTargetRemoved = null;
    }

    #endregion

    #region Helpers

    private static bool IsLive(Drone drone) {
        return drone != null && drone.isAlive;
    }

    /// <summary>
    /// Null, or a Unity object that has been destroyed.
    /// </summary>
    private static bool IsGone(object obj) {
        if (obj == null) {
            return true;
        }
        var unityObject = obj as UnityEngine.Object;
        return !ReferenceEquals(unityObject, null) && unityObject == null;
    }

    #endregion

    #region ISaveLoad

    public void SaveGame(ISaveLoadContext ctx) {
        ctx.Custom("_dockRequested", _dockRequested);
        ctx.Custom("_level", _level);
        ctx.Custom("_drones", _drones);
        ctx.Custom("_targets", _targets);
    }

    /// <summary>
    /// The drones are restored by the save from their own records; OnLoadFinished hands them back
    /// to the owner.
    /// </summary>
    public void LoadGame(ISaveLoadContext ctx) {
        _dockRequested = (bool)ctx.Custom("_dockRequested");
        _level = (int)ctx.Custom("_level");
        _drones = (List<Drone>)ctx.Custom("_drones", _drones) ?? new List<Drone>();
        _targets = (List<ITargetable>)ctx.Custom("_targets", _targets) ?? new List<ITargetable>();
        _lastHandled.Clear();
    }

    /// <summary>
    /// Called by the owner once the game is loaded: the saved drones get their owner and docks back
    /// (create: whether they make their highlighters now) and are hooked up again. The drones finish
    /// their own loading afterwards, in the static OnLoadFinished.
    /// </summary>
    public void OnLoadFinished(IUnit owner, bool create) {
        _owner = owner;
        // Drones saved dead are not handed back; they go away in their own OnLoadFinished.
        _drones.RemoveAll(drone => drone == null || !drone.isAlive);
        _targets.RemoveAll(target => IsGone(target));
        for (int i = 0; i < _drones.Count; ++i) {
            var drone = _drones[i];
            drone.InitOwner(true, owner, _flyParent, Dock(i), create);
            Subscribe(drone);
        }
        RefreshDronesDocked(false);
    }

    static List<Drone> _loadedDrones;

    /// <summary>
    /// Must be called before any GetLoadingInstance call of a load.
    /// </summary>
    public static void OnLoadStarted() {
        _loadedDrones = new List<Drone>();
    }

    /// <summary>
    /// Builds a saved drone's object from its settings name (inactive, from the settings' pool)
    /// and initialises it for loading; it is kept so the static OnLoadFinished can finish it.
    /// </summary>
    public static GameObject GetLoadingInstance(SaveLoadContextManager ctx, GameSettings gameSettings, NavigationManager navigationManager) {
        var droneSettings = gameSettings.Drone(ctx.ObjectData.PrefabName);
        if (droneSettings == null || droneSettings.prefab == null) {
            return null;
        }

        var instance = droneSettings.pool.TakeInactiveInstance();
        if (instance == null) {
            return null;
        }
        var drone = instance.GetComponent<Drone>();
        if (drone == null) {
            Destroy(instance);
            return null;
        }

        drone.Init(true, droneSettings, navigationManager);
        if (_loadedDrones == null) {
            _loadedDrones = new List<Drone>();
        }
        _loadedDrones.Add(drone);
        return instance;
    }

    /// <summary>
    /// Finishes the loading of every drone built by GetLoadingInstance, after their owners have
    /// taken them back.
    /// </summary>
    public static void OnLoadFinished() {
        if (_loadedDrones != null) {
            foreach (var drone in _loadedDrones) {
                if (drone != null) {
                    drone.OnLoadFinished();
                }
            }
        }

        // Cleared so a later load starts from an empty list.
        _loadedDrones = null;
    }

    #endregion
}
