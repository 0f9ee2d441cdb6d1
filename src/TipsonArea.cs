using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The circle around an Air-influence structure in which ambient Tipson walkers roam. While
/// spawning it keeps between the manager's minimum and maximum number of walkers: a populated area
/// (restored from a save) places them at once, otherwise they teleport in one at a time. Now and
/// then one teleports out and back in somewhere else in the area. Despawning teleports them all
/// out within the despawn time; Destroy does the same and then gives the area back to the manager.
/// </summary>
public class TipsonArea : MonoBehaviour
{
    private TipsonManager _manager;
    private float _areaRadius;
    private bool _populated;

    /// <summary>
    /// Walkers that belong to the area, walking or teleporting.
    /// </summary>
    private readonly List<TipsonController> _tipsons = new List<TipsonController>();
    /// <summary>
    /// Walkers waiting to teleport out, with the area time at which they go.
    /// </summary>
    private readonly Dictionary<TipsonController, float> _scheduledTeleportOuts = new Dictionary<TipsonController, float>();
    /// <summary>
    /// Walkers teleporting out only to teleport back in elsewhere in the area.
    /// </summary>
    private readonly HashSet<TipsonController> _relocating = new HashSet<TipsonController>();
    /// <summary>
    /// Relocating walkers that have teleported out and come back in on the next update.
    /// </summary>
    private readonly List<TipsonController> _teleportBackIn = new List<TipsonController>();

    private bool _spawning;
    private bool _destroying;
    private int _targetCount;
    private float _time;
    private float _nextSpawnTime;
    private float _nextRelocateTime;

    public float areaRadius { get { return _areaRadius; } }

    /// <summary>
    /// Resets the area (it comes from a pool) at the position with the radius. It neither spawns
    /// nor despawns until told to.
    /// </summary>
    public void Init(TipsonManager manager, Vector3 position, float radius, bool populated)
    {
        _manager = manager;
        transform.position = position;
        _areaRadius = Mathf.Max(0f, radius);
        _populated = populated;

        _tipsons.Clear();
        _scheduledTeleportOuts.Clear();
        _relocating.Clear();
        _teleportBackIn.Clear();
        _spawning = false;
        _destroying = false;
        _time = 0f;

        // The number of walkers is picked once per area, within the manager's range.
        _targetCount = Random.Range(manager.minTipsonsPerArea, manager.maxTipsonsPerArea + 1);
        _nextSpawnTime = manager.tipsonsAreaTipsonSpawnTime;
        _nextRelocateTime = NextRelocateDelay();
    }

    /// <summary>
    /// Starts (or resumes) keeping walkers in the area. A populated area fills up at once, without
    /// the teleport effect; later walkers teleport in every spawn time.
    /// </summary>
    public void Spawn()
    {
        if (_destroying || _manager == null)
        {
            return;
        }
        _spawning = true;

        // Walkers on their way out stay.
        foreach (TipsonController tipson in _tipsons)
        {
            _scheduledTeleportOuts.Remove(tipson);
        }

        if (_populated)
        {
            _populated = false;
            while (_tipsons.Count < _targetCount)
            {
                TipsonController tipson = TakeTipson();
                if (tipson == null)
                {
                    break;
                }
                tipson.Spawn(RandomPositionInArea());
            }
        }
        _nextSpawnTime = _time + _manager.tipsonsAreaTipsonSpawnTime;
    }

    /// <summary>
    /// Stops spawning; every walker teleports out at a random moment within the despawn time.
    /// </summary>
    public void Despawn()
    {
        _spawning = false;
        if (_manager == null)
        {
            return;
        }

        // A populated area that never spawned has nobody to send away, and will not fill up at
        // once later either.
        _populated = false;
        foreach (TipsonController tipson in _tipsons)
        {
            if (!_scheduledTeleportOuts.ContainsKey(tipson) && !tipson.isTeleportingOut)
            {
                _scheduledTeleportOuts.Add(tipson, _time + Random.value * _manager.tipsonsAreaTipsonDespawnTime);
            }
        }
        _relocating.Clear();
    }

    /// <summary>
    /// Sends every walker away (teleporting out) and returns the area to the manager once the last
    /// one is gone.
    /// </summary>
    public void Destroy()
    {
        _destroying = true;
        _spawning = false;
        _relocating.Clear();
        _scheduledTeleportOuts.Clear();

        foreach (TipsonController tipson in _tipsons.ToArray())
        {
            if (tipson == null)
            {
                _tipsons.Remove(tipson);
            }
            else
            {
                tipson.TeleportOut();
            }
        }
        ReturnIfEmpty();
    }

    /// <summary>
    /// Removes every walker at once, without effects, and returns the area to the manager.
    /// </summary>
    public void ForceDestroy()
    {
        _destroying = true;
        _spawning = false;
        _relocating.Clear();
        _scheduledTeleportOuts.Clear();

        foreach (TipsonController tipson in _tipsons.ToArray())
        {
            if (tipson != null)
            {
                tipson.Despawn();
                if (_manager != null)
                {
                    _manager.ReturnTipson(tipson);
                }
            }
        }
        _tipsons.Clear();
        _teleportBackIn.Clear();
        ReturnIfEmpty();
    }

    /// <summary>
    /// Called by a walker when its teleport-out has finished. A relocating walker comes back in
    /// elsewhere in the area; the others go back to the manager.
    /// </summary>
    public void TipsonTeleportedOut(TipsonController tipson)
    {
        if (_relocating.Remove(tipson) && _spawning && !_destroying)
        {
            // The walker lets go of its area right after this call, so it is sent back in on
            // the next update.
            _teleportBackIn.Add(tipson);
            return;
        }

        _tipsons.Remove(tipson);
        _scheduledTeleportOuts.Remove(tipson);
        if (_manager != null)
        {
            _manager.ReturnTipson(tipson);
        }
        ReturnIfEmpty();
    }

    private void Update()
    {
        if (GameLogic.isLoadingSaving || _manager == null)
        {
            return;
        }
        _time += Time.deltaTime;

        UpdateScheduledTeleportOuts();
        UpdateTeleportBackIn();

        if (!_spawning || _destroying)
        {
            return;
        }

        if (_tipsons.Count < _targetCount && _time >= _nextSpawnTime)
        {
            _nextSpawnTime = _time + _manager.tipsonsAreaTipsonSpawnTime;
            TipsonController tipson = TakeTipson();
            if (tipson != null)
            {
                tipson.TeleportIn(RandomPositionInArea());
            }
        }

        if (_time >= _nextRelocateTime)
        {
            _nextRelocateTime = _time + NextRelocateDelay();
            RelocateRandomTipson();
        }
    }

    private void UpdateScheduledTeleportOuts()
    {
        if (_scheduledTeleportOuts.Count == 0)
        {
            return;
        }
        List<TipsonController> due = new List<TipsonController>();
        foreach (KeyValuePair<TipsonController, float> pair in _scheduledTeleportOuts)
        {
            if (pair.Value <= _time)
            {
                due.Add(pair.Key);
            }
        }
        foreach (TipsonController tipson in due)
        {
            _scheduledTeleportOuts.Remove(tipson);
            if (tipson == null)
            {
                _tipsons.Remove(tipson);
                continue;
            }
            tipson.TeleportOut();
        }
    }

    /// <summary>
    /// Relocated walkers come back in at a new place, unless the area stopped spawning meanwhile:
    /// then they go back to the manager.
    /// </summary>
    private void UpdateTeleportBackIn()
    {
        if (_teleportBackIn.Count == 0)
        {
            return;
        }
        TipsonController[] waiting = _teleportBackIn.ToArray();
        _teleportBackIn.Clear();
        foreach (TipsonController tipson in waiting)
        {
            if (tipson == null)
            {
                _tipsons.Remove(tipson);
            }
            else if (_spawning && !_destroying)
            {
                tipson.InitInArea(this);
                tipson.TeleportIn(RandomPositionInArea());
            }
            else
            {
                _tipsons.Remove(tipson);
                _manager.ReturnTipson(tipson);
            }
        }
        ReturnIfEmpty();
    }

    /// <summary>
    /// Picks a walker that is walking about (not arriving, leaving or relocating) and teleports it
    /// to another place in the area.
    /// </summary>
    private void RelocateRandomTipson()
    {
        List<TipsonController> candidates = new List<TipsonController>();
        foreach (TipsonController tipson in _tipsons)
        {
            if (tipson != null && tipson.enabled && !tipson.isTeleportingOut && !_relocating.Contains(tipson) && !_scheduledTeleportOuts.ContainsKey(tipson))
            {
                candidates.Add(tipson);
            }
        }
        if (candidates.Count == 0)
        {
            return;
        }
        TipsonController chosen = candidates[Random.Range(0, candidates.Count)];
        _relocating.Add(chosen);
        chosen.TeleportOut();
    }

    private TipsonController TakeTipson()
    {
        TipsonController tipson = _manager.TakeTipson();
        if (tipson != null)
        {
            tipson.InitInArea(this);
            _tipsons.Add(tipson);
        }
        return tipson;
    }

    private float NextRelocateDelay()
    {
        if (_manager == null)
        {
            return float.MaxValue;
        }
        return Random.Range((float)_manager.tipsonsAreaTipsonRandomMinTeleportTime, (float)_manager.tipsonsAreaTipsonRandomMaxTeleportTime);
    }

    /// <summary>
    /// A random point of the circle, put on the ground NavMesh.
    /// </summary>
    private Vector3 RandomPositionInArea()
    {
        Vector2 offset = Random.insideUnitCircle * _areaRadius;
        Vector3 position = transform.position + new Vector3(offset.x, 0f, offset.y);
        if (_manager != null && _manager.navigationManager != null)
        {
            position = _manager.navigationManager.GetGroundNavMeshPoint(position);
        }
        return position;
    }

    private void ReturnIfEmpty()
    {
        if (_destroying && _tipsons.Count == 0 && _manager != null)
        {
            TipsonManager manager = _manager;
            _manager = null;
            manager.TipsonAreaDestroyed(this);
        }
    }
}
