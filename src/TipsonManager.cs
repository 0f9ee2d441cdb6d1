/*
 * Owns the pools for ambient characters and areas, and keeps one TipsonArea per structure.
 * AddTipsonArea takes an area from a pool built on a hidden runtime prefab, initialises it, then
 * spawns or despawns it according to the global spawning flag. RemoveTipsonArea unkeys the area
 * and destroys it, and TipsonAreaDestroyed later hands it back to its pool. TakeTipson caps how
 * many characters are out at once and prefers ones given back through ReturnTipson over new pool
 * instances. Init must run before use, because it builds both pools and sets the per-area limits;
 * inspector values are clamped once in Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TipsonManager : MonoBehaviour
{
    // AREAS

    public int minTipsonsPerArea { get; private set; }

    /// <summary>
    /// These runtime limits come from SetMinMaxTipsonsPerArea and are kept apart from the
    /// serialized defaults they can be reset to.
    /// </summary>
    public int maxTipsonsPerArea { get; private set; }

    public float avgTipsonsPerArea
    {
        get
        {
            // This uses float division, so min 5 and max 10 give 7.5.
            return (minTipsonsPerArea + maxTipsonsPerArea) / 2f;
        }
    }

    #region Tipsons count

    [Header("Tipsons count")]

    [SerializeField]
    private int _minTipsonsPerArea = 5;

    [SerializeField]
    private int _maxTipsonsPerArea = 10;

    [SerializeField]
    private float _tipsonToStructureRatio = 1f;

    /// <summary>
    /// Caps how many characters can be out at once across all areas, as enforced in TakeTipson;
    /// Awake raises it to at least the per-area max.
    /// </summary>
    [SerializeField]
    private int _maxTipsonsAll = 100;

    public int maxTipsonsAll
    {
        get
        {
            return _maxTipsonsAll;
        }
    }

    public float tipsonToStructureRatio
    {
        get
        {
            return _tipsonToStructureRatio;
        }
    }

    #endregion

    #region Tipsons spawning

    [Header("Tipsons spawning")]

    [SerializeField]
    private int _tipsonsAreaTipsonSpawnTime = 30;

    [SerializeField]
    private int _tipsonsAreaTipsonDespawnTime = 5;

    [SerializeField]
    private int _tipsonsAreaTipsonRandomMinTeleportTime = 10;

    /// <summary>
    /// Awake keeps this no lower than the min teleport time.
    /// </summary>
    [SerializeField]
    private int _tipsonsAreaTipsonRandomMaxTeleportTime = 20;

    public int tipsonsAreaTipsonSpawnTime
    {
        get
        {
            return _tipsonsAreaTipsonSpawnTime;
        }
    }

    public int tipsonsAreaTipsonDespawnTime
    {
        get
        {
            return _tipsonsAreaTipsonDespawnTime;
        }
    }

    public int tipsonsAreaTipsonRandomMinTeleportTime
    {
        get
        {
            return _tipsonsAreaTipsonRandomMinTeleportTime;
        }
    }

    public int tipsonsAreaTipsonRandomMaxTeleportTime
    {
        get
        {
            return _tipsonsAreaTipsonRandomMaxTeleportTime;
        }
    }

    #endregion

    #region Pools

    private GameObject tipsonAreaPrefab;

    /// <summary>
    /// Both pools come from PoolManager in Init. tipsonPool stays null without settings, and then
    /// TakeTipson returns null and ReturnTipson does nothing.
    /// </summary>
    private Pool tipsonAreaPool;

    private Pool tipsonPool;

    /// <summary>
    /// Counts characters handed out and not yet returned; TakeTipson compares it with
    /// maxTipsonsAll.
    /// </summary>
    private int takenTipsonsCount = 0;

    #endregion

    /// <summary>
    /// One area per structure. RemoveTipsonArea drops the key before destroying the area.
    /// </summary>
    private Dictionary<StructureController, TipsonArea> structuresTipsonAreas = new Dictionary<StructureController, TipsonArea>();

    /// <summary>
    /// Holds every live area, including ones already unkeyed, until TipsonAreaDestroyed removes it.
    /// </summary>
    private HashSet<TipsonArea> tipsonAreas = new HashSet<TipsonArea>();

    /// <summary>
    /// Returned characters stay active, parked at the destroy position, and are reused last-in
    /// first-out before any new pool instance.
    /// </summary>
    private Stack<TipsonController> activeTipsonPool = new Stack<TipsonController>();

    public TipsonSettings tipsonSettings { get; private set; }

    public bool spawning { get; private set; }
    
    public NavigationManager navigationManager { get; private set; }

    private bool awaked;

    new private void Awake()
    {
        if (awaked)
            return;

        awaked = true;

        // Clamp order matters: the max follows the clamped min, and the global cap follows the
        // clamped max. For example, min -3, max 2 and cap 1 become 0, 2 and 2.
        _minTipsonsPerArea = Mathf.Max(0, _minTipsonsPerArea);
        _maxTipsonsPerArea = Mathf.Max(_minTipsonsPerArea, _maxTipsonsPerArea);

        _maxTipsonsAll = Mathf.Max(_maxTipsonsPerArea, _maxTipsonsAll);
        _tipsonToStructureRatio = Mathf.Max(0, _tipsonToStructureRatio);

        _tipsonsAreaTipsonSpawnTime = Mathf.Max(0, _tipsonsAreaTipsonSpawnTime);
        _tipsonsAreaTipsonDespawnTime = Mathf.Max(0, _tipsonsAreaTipsonDespawnTime);
        _tipsonsAreaTipsonRandomMinTeleportTime = Mathf.Max(0, _tipsonsAreaTipsonRandomMinTeleportTime);
        _tipsonsAreaTipsonRandomMaxTeleportTime = Mathf.Max(_tipsonsAreaTipsonRandomMinTeleportTime, _tipsonsAreaTipsonRandomMaxTeleportTime);
    }

    public void Init(GameSettings gameSettings, NavigationManager navigationManager)
    {
        Awake();

        this.navigationManager = navigationManager;

        tipsonSettings = gameSettings.tipson;
        // The area pool is keyed by this scene and by a prefab built at runtime.
        tipsonAreaPool = PoolManager.instance.GetPool(gameObject.scene, CreateTipsonAreaPrefab());

        if (tipsonSettings != null)
        {
            tipsonPool = PoolManager.instance.GetPool(gameObject.scene, tipsonSettings.prefab);
        }

        SetMinMaxTipsonsPerArea(_minTipsonsPerArea, _maxTipsonsPerArea);

        // Spawning starts switched on, so areas added from now on spawn right away.
        spawning = true;
    }

    void OnDisable()
    {
        // Areas are torn down only when this component alone is disabled. If the GameObject is
        // inactive in the hierarchy, the method returns.
        if (!gameObject.activeInHierarchy)
            return;

        // The loop continues only while each ForceDestroy shrinks the set, so an area that stays
        // in it ends the loop instead of spinning. last starts at count + 1 so the first pass
        // always runs.
        int last = tipsonAreas.Count + 1;
        while (tipsonAreas.Count > 0 && tipsonAreas.Count < last)
        {
            last = tipsonAreas.Count;
            tipsonAreas.First().ForceDestroy();
        }
    }

    void OnDestroy()
    {
        // Destroys the hidden template from CreateTipsonAreaPrefab, which DontDestroyOnLoad would
        // otherwise keep across scene loads.
        if (tipsonAreaPrefab != null)
        {
            Destroy(tipsonAreaPrefab);
            tipsonAreaPrefab = null;
        }
    }

    #region API

    /// <summary>
    /// Set min and max Tipsons per area.
    /// </summary>
    public void SetMinMaxTipsonsPerArea(int min, int max)
    {
        minTipsonsPerArea = Mathf.Max(0, min);
        // The max never falls below the given min, so min 8 and max 3 give 8 and 8.
        maxTipsonsPerArea = Mathf.Max(min, max);
    }

    /// <summary>
    /// Resets min and max Tipsons per area to initial values.
    /// </summary>
    public void ResetMinMaxTipsonsPerArea()
    {
        SetMinMaxTipsonsPerArea(_minTipsonsPerArea, _maxTipsonsPerArea);
    }

    public void EnableSpawning()
    {
        // Does nothing when spawning is already on; only areas keyed by a structure are told to
        // spawn.
        if (!spawning)
        {
            spawning = true;

            foreach (TipsonArea tipsonArea in structuresTipsonAreas.Values)
            {
                tipsonArea.Spawn();
            }
        }
    }

    public void DisableSpawning()
    {
        if (spawning)
        {
            spawning = false;

            foreach (TipsonArea tipsonArea in structuresTipsonAreas.Values)
            {
                tipsonArea.Despawn();
            }
        }
    }
    #endregion

    public TipsonController TakeTipson()
    {
        TipsonController tipson = null;

        // Returns null when there is no character pool or when maxTipsonsAll characters are
        // already out.
        if (tipsonPool != null && takenTipsonsCount < maxTipsonsAll)
        {
            takenTipsonsCount++;

            if (activeTipsonPool.Count == 0)
            {
                tipson = tipsonPool.TakeInactiveInstance().GetComponent<TipsonController>();

                if (tipson != null)
                {
                    // New instances are inactive, so Init runs before SetActive(true) and forces
                    // the controller's Awake.
                    tipson.Init(navigationManager, tipsonSettings);

                    tipson.gameObject.SetActive(true);
                }
            }
            else
            {
                // A reused character is not reinitialised here; it keeps whatever state it was
                // returned in.
                tipson = activeTipsonPool.Pop();
            }
        }

        return tipson;
    }

    public void ReturnTipson(TipsonController tipson)
    {
        if (tipsonPool != null)
        {
            takenTipsonsCount--;

            // The character is not deactivated or returned to the pool. It is only moved out of
            // the way and kept for TakeTipson.
            tipson.transform.position = WorldUtils.UNIT_DESTROY_POSITION;

            activeTipsonPool.Push(tipson);
        }
    }

    public void AddTipsonArea(StructureController structure, float radius, bool populated)
    {
        // A negative radius becomes 0.
        radius = Mathf.Max(0, radius);

        if (tipsonAreaPool != null && structure != null)
        {
            TipsonArea tipsonArea = tipsonAreaPool.TakeInstance().GetComponent<TipsonArea>();

            if (tipsonArea != null)
            {
                tipsonArea.Init(this, structure.transform.position, radius, populated);

                if (spawning)
                {
                    tipsonArea.Spawn();
                }
                else
                {
                    tipsonArea.Despawn();
                }

                // If the structure already has an area, Dictionary.Add throws here.
                structuresTipsonAreas.Add(structure, tipsonArea);
                tipsonAreas.Add(tipsonArea);
            }
        }
    }

    public void RemoveTipsonArea(StructureController structure)
    {
        TipsonArea tipsonArea;

        if (tipsonAreaPool != null && structure != null && structuresTipsonAreas.TryGetValue(structure, out tipsonArea))
        {
            // The key is dropped first; the area stays in tipsonAreas until TipsonAreaDestroyed
            // runs.
            structuresTipsonAreas.Remove(structure);

            tipsonArea.Destroy();
        }
    }

    public void TipsonAreaDestroyed(TipsonArea tipsonArea)
    {
        // HashSet.Remove returns false for unknown or repeated calls, so an area goes back to the
        // pool at most once.
        if (tipsonAreaPool != null && tipsonAreas.Remove(tipsonArea))
        {
            tipsonAreaPool.ReturnInstance(tipsonArea.gameObject);
        }
    }

    public IEnumerable<TipsonArea> GetNearbyTipsonAreas(Vector3 position, float radius)
    {
        // The query is lazy: distances are evaluated as the caller enumerates, and changing
        // tipsonAreas during that enumeration throws.
        return tipsonAreas.Where(x => UnitLocator.Distance(position, x.transform.position) <= radius);
    }

    private GameObject CreateTipsonAreaPrefab()
    {
        // The template is built inactive and hidden, so it never runs itself, and it carries only
        // a TipsonArea component.
        tipsonAreaPrefab = new GameObject("TipsonArea");
        tipsonAreaPrefab.hideFlags = HideFlags.HideInHierarchy;
        tipsonAreaPrefab.SetActive(false);
        tipsonAreaPrefab.AddComponent<TipsonArea>();

        GameObject.DontDestroyOnLoad(tipsonAreaPrefab);

        return tipsonAreaPrefab;
    }
}
