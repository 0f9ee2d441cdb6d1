/*
 * Runs a residential building whose look grows with its population. It wraps a PopulationProducer,
 * re-raises the producer's population, cap and rate events with itself as sender, and maps the
 * population onto five visual stages. Awake wires the producer's events, and Init snapshots
 * materials, copies the hologram materials and derives the stage thresholds from the producer's
 * maximum. Every population change runs MultipleCribRefresh, which steps RefreshCribState until
 * the stage stops changing; each step swaps part parents, collider shape, materials, shadows and
 * health-effect markers, then moves the action anchor. A final-battle flag from GameLogic freezes
 * and unfreezes production, and save/load keeps population and the frozen flag, applying them only
 * in DoOnLoadFinished.
 */
using System;
using Extensions.System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Awake fetches the required PopulationProducer once into populationProducer, and nearly every
/// member then goes through it.
/// </summary>
[RequireComponent(typeof(PopulationProducer))]
public class ResidentialController : BuildingController
{
    /// <summary>
    /// Raised from OnPopulationChanged_Handler with the new population, after the stage and the
    /// alert have been refreshed.
    /// </summary>
    public event Action<ResidentialController, int> populationChanged;
    /// <summary>
    /// This and the next event are re-raised from the producer's events of the same names by
    /// lambdas in Awake, which replace the producer with this controller as sender.
    /// </summary>
    public event Action<ResidentialController, int> maxPopulationChanged;
    public event Action<ResidentialController, float> populationProductionPerMinuteChanged;

    /// <summary>
    /// One collider serves all three parts: its center and height switch between the part settings
    /// as the stage changes. It is disabled during Init and enabled again once placement or loading
    /// finishes.
    /// </summary>
    [SerializeField]
    CapsuleCollider _resizableCollider;

    /// <summary>
    /// Part 1 collider center, applied in Init and again when the stage drops from Part2Hologram
    /// back to Part1.
    /// </summary>
    [SerializeField]
    Vector3 _part1ColliderCenter = Vector3.zero;

    [Header("Part 1")]
    [Tooltip("Parent of ui interaction, colliders and shadows.")]
    [SerializeField]
    GameObject _Part1Parent;
    [SerializeField]
    float _part1ColliderHeight;

    [Header("Part 2")]
    [Tooltip("Parent of ui interaction, colliders and shadows.")]
    [SerializeField]
    GameObject _Part2Parent;
    [SerializeField]
    float _part2ColliderHeight;
    [SerializeField]
    Vector3 _part2ColliderCenter = Vector3.zero;
    [SerializeField]
    [Tooltip("Offset for part's 2 health bar and inoperative sign.")]
    Vector3 _Part2ActionOffset = Vector3.zero;
    [SerializeField]
    Renderer[] _Part2RendererArray;
    [SerializeField]
    Renderer _Part2Shadow;
    [SerializeField]
    Material _Part2HologramMaterial;
    /// <summary>
    /// Filled in Init with each Part 2 renderer's authored shared material, index for index, so the
    /// solid stage can restore what the hologram copy replaced.
    /// </summary>
    Material[] _Part2MaterialArray;

    [Header("Part 3")]
    [Tooltip("Parent of ui interaction, colliders and shadows.")]
    [SerializeField]
    GameObject _Part3Parent;
    [SerializeField]
    float _part3ColliderHeight;
    [SerializeField]
    Vector3 _part3ColliderCenter = Vector3.zero;
    [SerializeField]
    [Tooltip("Offset for part's 3 health bar and inoperative sign.")]
    Vector3 _Part3ActionOffset = Vector3.zero;
    [SerializeField]
    Renderer[] _Part3RendererArray;
    [SerializeField]
    Renderer _Part3Shadow;
    [SerializeField]
    Material _Part3HologramMaterial;
    Material[] _Part3MaterialArray;

    PopulationProducer populationProducer;

    /// <summary>
    /// Stages in growth order. RefreshCribState moves only to a neighbouring stage, and makes at
    /// most one move per call.
    /// </summary>
    enum ECribState
    {
        Part1,
        Part2Hologram,
        Part2,
        Part3Hologram,
        Part3
    }

    /// <summary>
    /// Population levels at which the stages change, set in Init to 30%, 50%, 80% and 100% of
    /// maxPossiblePopulation and truncated to int. A maximum of 100 gives 30, 50, 80 and 100; a
    /// maximum of 7 gives 2, 3, 5 and 7.
    /// </summary>
    int part2HologramThreshold;
    int part2Threshold;
    int part3HologramThreshold;
    int part3Threshold;

    ECribState CribState = ECribState.Part1;

    /// <summary>
    /// Shader property ID for "_Fade", resolved in Init and written by SetMaterialAlpha on the
    /// hologram copies.
    /// </summary>
    int _fadeID = 0;

    /// <summary>
    /// Vertical gap between the action anchor and the top of the bounds, measured in Init.
    /// UpdateActionsPosition reapplies it so the anchor keeps that gap as parts change.
    /// </summary>
    float _actionsPositionToBoundsVerticalOffset;

    #region OVERRIDES

    protected override void Awake()
    {
        // A repeated call returns here, so the producer's events are not subscribed a second time.
        if (awaked)
        {
            return;
        }

        base.Awake();

        populationProducer = GetComponent<PopulationProducer>();

        if (populationProducer != null)
        {
            populationProducer.populationChanged += OnPopulationChanged_Handler;
            // Unlike OnPopulationChanged_Handler, these lambdas cannot be removed by reference
            // later; their only job is to swap the sender.
            populationProducer.maxPopulationChanged +=
                (PopulationProducer producer, int value) =>
                {
                    if (maxPopulationChanged != null)
                    {
                        maxPopulationChanged(this, value);
                    }
                };
            populationProducer.populationProductionPerMinuteChanged +=
                (PopulationProducer producer, float value) =>
                {
                    if (populationProductionPerMinuteChanged != null)
                    {
                        populationProductionPerMinuteChanged(this, value);
                    }
                };
        }
    }

    public override void Init(
        bool gameLoading, Player player, NavigationManager navigationManager,
        SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted)
    {
        // The collider stays disabled through base.Init. The non-loading branch below enables it,
        // while a loaded building waits for DoOnLoadFinished.
        _resizableCollider.enabled = false;

        base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);

        // Taken right after base.Init, before any stage change has altered the collider or the
        // anchor.
        _actionsPositionToBoundsVerticalOffset =
            actionsPosition.y - bounds.max.y;
            
        // The Part 2 and Part 3 shadows appear only when their stage turns solid.
        _Part2Shadow.gameObject.SetActive(false);
        _Part3Shadow.gameObject.SetActive(false);

        if( _Part2RendererArray != null )
        {
            // Snapshot of the authored materials. RefreshCribState overwrites sharedMaterial with
            // the hologram copy and needs these to put the originals back.
            _Part2MaterialArray =
                new Material[_Part2RendererArray.Length];

            for (int i = 0;
                 i < _Part2RendererArray.Length; i++ )
            {
                _Part2MaterialArray[i] = 
                    _Part2RendererArray[i].sharedMaterial;
            }
        }

        if (_Part3RendererArray != null)
        {
            _Part3MaterialArray =
                new Material[_Part3RendererArray.Length];

            for (int i = 0;
                 i < _Part3RendererArray.Length; i++)
            {
                _Part3MaterialArray[i] =
                    _Part3RendererArray[i].sharedMaterial;
            }
        }

        if (populationProducer != null)
        {
            // The producer is initialised first because its maxPossiblePopulation feeds the
            // thresholds below.
            populationProducer.Init(
                player.resources,
                settings.GetComponent<PopulationProducerSubsettings>());

            part2HologramThreshold = (int)(populationProducer.maxPossiblePopulation * 0.3f);
            part2Threshold = (int)(populationProducer.maxPossiblePopulation * 0.5f);
            part3HologramThreshold = (int)(populationProducer.maxPossiblePopulation * 0.8f);
            part3Threshold = populationProducer.maxPossiblePopulation;
        }

        if (_Part2HologramMaterial != null)
        {
            // Each building gets its own hologram material copy, so fading it leaves the shared
            // asset and other buildings untouched; OnDied destroys these copies.
            _Part2HologramMaterial = new Material(_Part2HologramMaterial);
        }

        if (_Part3HologramMaterial != null)
        {
            _Part3HologramMaterial = new Material(_Part3HologramMaterial);
        }

        _fadeID = Shader.PropertyToID("_Fade");

        // Only a freshly placed building enables the collider and subscribes to the final-battle
        // event here. A loaded one does both in DoOnLoadFinished.
        if (!gameLoading)
        {
            _resizableCollider.center = _part1ColliderCenter;
            _resizableCollider.height = _part1ColliderHeight;
            _resizableCollider.enabled = true;

            GameLogic.instance.OnFinalBattleInProgressChanged += OnFinalBattleInProgressChanged_Handler;
        }
        else
        {
            _resizableCollider.center = _part1ColliderCenter;
            _resizableCollider.height = _part1ColliderHeight;
        }

    }

    bool IsInTipsonsDyingAlert()
    {
        // && binds tighter than ||, so this is true when production is not frozen and either the
        // building is overpopulated, or it is not breeding while it is on the ground or still
        // holds people.
        return
            !isProductionFrozen &&
            (!isBreeding && (IsOnGround() || 0 < population) || isOverpopulated);
    }

    void RefreshTipsonsDyingAlert()
    {
        RefreshAlert(
            structureSettings.commonStructureSettings.residentialTipsonsDyingAlert,
            IsInTipsonsDyingAlert(),
            false);
    }

    protected override void OnStructureMoverIsOnGroundChanged()
    {
        // Production is recalculated from the current influences only on landing; leaving the
        // ground changes nothing here.
        if (IsOnGround())
        {
            populationProducer.UpdateProduction(influencesIn);
        }

        base.OnStructureMoverIsOnGroundChanged();
    }

    protected override void OnStructureInfluencesInfluencesInChanged()
    {
        base.OnStructureInfluencesInfluencesInChanged();

        // The alert is refreshed after UpdateProduction, so it reads the producer's state as
        // recomputed from these influences.
        populationProducer.UpdateProduction(influencesIn);

        RefreshTipsonsDyingAlert();
    }

    protected override void OnDied()
    {
        // Unsubscribes first, so a dead building is no longer frozen or unfrozen by the final
        // battle.
        GameLogic.instance.OnFinalBattleInProgressChanged -= OnFinalBattleInProgressChanged_Handler;

        // An empty influence set is passed to clear production. KillAll is skipped while
        // production is frozen.
        populationProducer.UpdateProduction(IEnumerableExtensions.Empty<StructureInfluenceIn>());

        if (!isProductionFrozen)
        {
            populationProducer.KillAll();
        }

        // Destroys the per-instance hologram copies made in Init.
        if (_Part2HologramMaterial != null)
        {
            Destroy(_Part2HologramMaterial);
        }

        if (_Part3HologramMaterial != null)
        {
            Destroy(_Part3HologramMaterial);
        }

        _resizableCollider.enabled = false;

        _Part1Parent.SetActive(false);
        _Part2Parent.SetActive(false);
        _Part3Parent.SetActive(false);

        base.OnDied();
    }

    #endregion

    #region PROPERTIES

    /// <summary>
    /// These properties read straight from the producer; the controller keeps no population state
    /// of its own.
    /// </summary>
    public int population
    {
        get { return populationProducer.population; }
    }

    public int maxPopulation
    {
        get { return populationProducer.maxPopulation; }
    }

    public int PopulationBeforeDestroyed
    {
        get { return populationProducer.PopulationBeforeDestroyed; }
    }

    public bool isBreeding
    {
        get { return populationProducer.isBreeding; }
    }

    public bool isOverpopulated
    {
        get { return populationProducer.isOverpopulated; }
    }

    public bool isProductionFrozen
    {
        get { return populationProducer.isFrozen; }
    }

    public float populationProductionPerMinute
    {
        get { return populationProducer.populationProductionPerMinute; }
    }

    public PopulationProducerSubsettings populationProducerSettings
    {
        get { return populationProducer.settings; }
    }

    #endregion

    #region PRIVATE

    /// <summary>
    /// Freezing and unfreezing both refresh the alert, because the alert is suppressed while
    /// production is frozen.
    /// </summary>
    void FreezePopulationProduction()
    {
        populationProducer.FreezeProduction();

        RefreshTipsonsDyingAlert();
    }

    void UnfreezePopulationProduction()
    {
        populationProducer.UnfreezeProduction();

        RefreshTipsonsDyingAlert();
    }

    void OnPopulationChanged_Handler(PopulationProducer Producer, int population)
    {
        // The stage and alert are updated before listeners are told, so populationChanged handlers
        // already see the new stage.
        MultipleCribRefresh(population);

        RefreshTipsonsDyingAlert();

        if (populationChanged != null)
        {
            populationChanged(this, population);
        }
    }

    /// <summary>
    /// During a hologram stage, the alpha passed is the progress between that stage's two
    /// thresholds. With thresholds 30 and 50, a population of 40 gives (40-30)/(50-30) = 0.5.
    /// </summary>
    void RefreshCribState(int population)
    {
        switch (CribState)
        {
            case ECribState.Part1:

                if (part2HologramThreshold <= population)
                {
                    CribState = ECribState.Part2Hologram;

                    // The Part 2 renderers turn on with the hologram copy, faded to the current
                    // progress. The collider, the parent and the anchor then switch from part 1 to
                    // part 2.
                    for (int i = 0; i < _Part2RendererArray.Length; i++)
                    {
                        _Part2RendererArray[i].gameObject.SetActive(true);

                        _Part2RendererArray[i].sharedMaterial = _Part2HologramMaterial;
                        SetMaterialAlpha(_Part2HologramMaterial, (population - part2HologramThreshold) / (float)(part2Threshold - part2HologramThreshold));
                    }

                    _resizableCollider.center = _part2ColliderCenter;
                    _resizableCollider.height = _part2ColliderHeight;

                    _Part1Parent.SetActive(false);
                    _Part2Parent.SetActive(true);

                    UpdateActionsPosition();
                }

                break;

            case ECribState.Part2Hologram:

                // Reaching part2Threshold makes part 2 solid: the saved materials return, its
                // shadow shows, and AddHealthEffects brings its renderers into the health effects.
                if (part2Threshold <= population)
                {
                    CribState = ECribState.Part2;

                    for (int i = 0; i < _Part2RendererArray.Length; i++)
                    {
                        _Part2RendererArray[i].sharedMaterial = _Part2MaterialArray[i];
                    }

                    _Part2Shadow.gameObject.SetActive(true);
                    AddHealthEffects(_Part2RendererArray);
                }
                // Part2 -> Part1
                else if (population < part2HologramThreshold)
                {
                    CribState = ECribState.Part1;

                    for (int i = 0; i < _Part2RendererArray.Length; i++)
                    {
                        _Part2RendererArray[i].gameObject.SetActive(false);
                    }

                    _resizableCollider.center = _part1ColliderCenter;
                    _resizableCollider.height = _part1ColliderHeight;

                    _Part1Parent.SetActive(true);
                    _Part2Parent.SetActive(false);

                    UpdateActionsPosition();
                }
                else
                {
                    // Still between the two thresholds, so only the fade is updated.
                    SetMaterialAlpha(_Part2HologramMaterial, (population - part2HologramThreshold) / (float)(part2Threshold - part2HologramThreshold));
                }

                break;

            case ECribState.Part2:

                // Part 2 -> Part3
                if (part3HologramThreshold <= population)
                {
                    CribState = ECribState.Part3Hologram;

                    for (int i = 0; i < _Part3RendererArray.Length; i++)
                    {
                        _Part3RendererArray[i].gameObject.SetActive(true);
                        _Part3RendererArray[i].sharedMaterial = _Part3HologramMaterial;
                        SetMaterialAlpha(_Part3HologramMaterial, (population - part3HologramThreshold) / (float)(part3Threshold - part3HologramThreshold));
                    }

                    _resizableCollider.center = _part3ColliderCenter;
                    _resizableCollider.height = _part3ColliderHeight;

                    _Part2Parent.SetActive(false);
                    _Part3Parent.SetActive(true);

                    UpdateActionsPosition();
                }
                else if (population < part2Threshold)
                {
                    // Dropping below part2Threshold turns part 2 back into a hologram: materials
                    // swap to the copy, the shadow hides and RemoveHealthEffects runs. Between
                    // part2Threshold and part3HologramThreshold, the Part2 stage does no work at
                    // all.
                    CribState = ECribState.Part2Hologram;

                    for (int i = 0; i < _Part2RendererArray.Length; i++)
                    {
                        _Part2RendererArray[i].sharedMaterial = _Part2HologramMaterial;
                        SetMaterialAlpha(_Part2HologramMaterial, (population - part2HologramThreshold) / (float)(part2Threshold - part2HologramThreshold));
                    }

                    _Part2Shadow.gameObject.SetActive(false);
                    RemoveHealthEffects(_Part2RendererArray);
                }

                break;

            case ECribState.Part3Hologram:

                // Part3Hologram -> Part3
                if (part3Threshold <= population)
                {
                    CribState = ECribState.Part3;

                    for (int i = 0; i < _Part3RendererArray.Length; i++)
                    {
                        _Part3RendererArray[i].sharedMaterial = _Part3MaterialArray[i];
                    }

                    _Part3Shadow.gameObject.SetActive(true);
                    AddHealthEffects(_Part3RendererArray);
                }
                // Part3 -> Part2
                else if (population < part3HologramThreshold)
                {
                    // Below part3HologramThreshold, the Part 3 renderers are hidden and the
                    // collider, parents and anchor return to part 2.
                    CribState = ECribState.Part2;

                    for (int i = 0; i < _Part3RendererArray.Length; i++)
                    {
                        _Part3RendererArray[i].gameObject.SetActive(false);
                    }

                    _resizableCollider.center = _part2ColliderCenter;
                    _resizableCollider.height = _part2ColliderHeight;

                    _Part2Parent.SetActive(true);
                    _Part3Parent.SetActive(false);

                    UpdateActionsPosition();
                }
                else
                {
                    SetMaterialAlpha(_Part3HologramMaterial, (population - part3HologramThreshold) / (float)(part3Threshold - part3HologramThreshold));
                }

                break;

            case ECribState.Part3:

                // Part3 -> Part3Hologram
                if (population < part3Threshold)
                {
                    // Any drop below the maximum turns part 3 back into a fading hologram.
                    CribState = ECribState.Part3Hologram;

                    for (int i = 0; i < _Part3RendererArray.Length; i++)
                    {
                        _Part3RendererArray[i].sharedMaterial = _Part3HologramMaterial;
                        SetMaterialAlpha(_Part3HologramMaterial, (population - part3HologramThreshold) / (float)(part3Threshold - part3HologramThreshold));
                    }

                    _Part3Shadow.gameObject.SetActive(false);
                    RemoveHealthEffects(_Part3RendererArray);
                }

                break;
        }
    }

    void SetMaterialAlpha(Material Mat, float alpha)
    {
        // Out-of-range values are ignored, not clamped. They occur when one change runs several
        // transitions: jumping from 0 to 90 with thresholds 30 and 50 gives (90-30)/20 = 3 on
        // entering Part2Hologram, so that write is skipped.
        if (alpha < 0 || alpha > 1)
        {
            return;
        }

        Mat.SetFloat(_fadeID, alpha);
    }

    void MultipleCribRefresh(int population)
    {
        // Five passes cover the four transitions from Part1 to Part3 plus one pass that finds no
        // change. With thresholds 30, 50, 80 and 100, a jump from 0 to 90 goes Part1 to
        // Part2Hologram, to Part2, then to Part3Hologram with alpha 0.5; the fourth pass leaves
        // the stage as it is and ends the loop.
        int maxStates = 5;

        for (int i = 0; i < maxStates; i++)
        {
            var state = CribState;

            RefreshCribState(population);

            if (state == CribState)
            {
                break;
            }
        }
    }

    void UpdateActionsPosition()
    {
        float additiveHeight;

        // The hologram and solid stages of a part share that part's offset, so the anchor moves as
        // soon as the hologram first appears.
        switch (CribState)
        {
            case ECribState.Part1:
                additiveHeight = 0;
                break;

            case ECribState.Part2Hologram:
            case ECribState.Part2:
                additiveHeight = _Part2ActionOffset.y;
                break;

            case ECribState.Part3Hologram:
            case ECribState.Part3:
                additiveHeight = _Part3ActionOffset.y;
                break;

            default:
                additiveHeight = 0;
                break;
        }

        // Example: a gap of 0.5 from Init and a Part 2 offset y of 1 put the anchor 1.5 above the
        // top of localBounds.
        actionsPositionLocalY = localBounds.max.y + _actionsPositionToBoundsVerticalOffset + additiveHeight;
    }

    void AddHealthEffects(Renderer[] RendererArray)
    {
        // Remembers which effects were showing and hides them before the renderers' materials
        // change, then shows the same effects again so they are reapplied to the new set.
        bool lowHPShown = lowHealthEffectShown;
        bool midHPShown = midHealthEffectShown;

        // Clear materials of health effects.
        if (lowHPShown)
        {
            HideLowHealth();
        }

        if (midHPShown)
        {
            HideMidHealth();
        }

        for (int i = 0; i < RendererArray.Length; i++)
        {
            // Solid renderers have the no-low and no-mid health materials removed, the reverse of
            // what RemoveHealthEffects adds.
            RemoveNoLowHealthMaterial(RendererArray[i]);
            RemoveNoMidHealthMaterial(RendererArray[i]);
        }

        if (lowHPShown)
        {
            ShowLowHealth();
        }

        if (midHPShown)
        {
            ShowMidHealth();
        }
    }

    void RemoveHealthEffects(Renderer[] RendererArray)
    {
        bool lowHPShown = lowHealthEffectShown;
        bool midHPShown = midHealthEffectShown;

        // Clear materials of health effects.
        if (lowHPShown)
        {
            HideLowHealth();
        }

        if (midHPShown)
        {
            HideMidHealth();
        }

        for( int i = 0; i < RendererArray.Length; i++ )
        {
            // Hologram renderers get the no-low and no-mid health materials while the effects are
            // hidden.
            AddNoLowHealthMaterial(RendererArray[i]);
            AddNoMidHealthMaterial(RendererArray[i]);
        }

        if (lowHPShown)
        {
            ShowLowHealth();
        }

        if (midHPShown)
        {
            ShowMidHealth();
        }
    }

    void OnFinalBattleInProgressChanged_Handler(
        GameLogic gameLogic, bool inProgress)
    {
        // Production is frozen for as long as the final battle runs, and unfrozen when it ends.
        if (inProgress)
        {
            FreezePopulationProduction();
        }
        else
        {
            UnfreezePopulationProduction();
        }
    }

    #endregion

    #region SAVE_LOAD

    protected override void DoSaveGame(ISaveLoadContext ctx)
    {
        base.DoSaveGame(ctx);

        // Only population and the frozen flag are saved. Stage, thresholds and materials are
        // rebuilt from them on load.
        ctx.Custom("population", population);
        ctx.Custom("isFrozen", populationProducer.isFrozen);
    }

    int _loadedPopulation;
    bool _loadedIsFrozen;

    protected override void DoLoadGame(ISaveLoadContext ctx)
    {
        base.DoLoadGame(ctx);

        // Kept in fields and applied to the producer in DoOnLoadFinished.
        _loadedPopulation = (int)ctx.Custom("population");
        _loadedIsFrozen = (bool)ctx.Custom("isFrozen");
    }

    protected override void DoOnLoadFinished()
    {
        // Order matters here. Producer state comes first, then production from the influences.
        // MultipleCribRefresh then rebuilds the stage from Part1, taking up to all four steps,
        // before the collider is enabled with the matching shape.
        populationProducer.InitProperties(_loadedPopulation, _loadedIsFrozen);
        populationProducer.UpdateProduction(influencesIn);
        MultipleCribRefresh(population);
        _resizableCollider.enabled = true;

        base.DoOnLoadFinished();

        // Placed after base.DoOnLoadFinished so the anchor uses the rebuilt stage.
        UpdateActionsPosition();

        // This is the subscription Init skipped while loading. The alert is refreshed afterwards
        // so it reflects the loaded frozen state.
        GameLogic.instance.OnFinalBattleInProgressChanged += OnFinalBattleInProgressChanged_Handler;

        RefreshTipsonsDyingAlert();
    }

    #endregion
}
