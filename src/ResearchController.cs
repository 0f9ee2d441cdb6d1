/*
 * Shows or hides a "researching" visual through two UnityEvents, based on the global research
 * manager's state, this building's operational state and its renderer's visibility. Whenever
 * operational state changes, it passes the count of operational structures sharing these settings
 * to the research manager as the research speed. While operational, it subscribes to research
 * manager events. Each handler re-evaluates the same show condition, and RefreshActionStates sets
 * the Pause and Resume buttons. On load the subscriptions are rebuilt in DoOnLoadFinished.
 */
using UnityEngine;
using UnityEngine.Events;

public class ResearchController : BuildingController
{
    [Header("Research events")]
    [SerializeField]
    private UnityEvent onShowResearching;
    [SerializeField]
    private UnityEvent onHideResearching;

    /// <summary>
    /// True while onShowResearching has been the last event invoked, so show and hide are not
    /// repeated.
    /// </summary>
    private bool _researchingShown;

    /// <summary>
    /// With no current research, both buttons are hidden; otherwise exactly one of Pause or Resume
    /// is enabled, depending on whether the manager is paused.
    /// </summary>
    public override void RefreshActionStates()
    {
        if (GameLogic.instance.ResearchManager.CurrentResearch == null)
        {
            actionStates[(int)BuildingAction.Pause] = StructureController.ActState.Hidden;
            actionStates[(int)BuildingAction.Resume] = StructureController.ActState.Hidden;
        }
        else
        {
            if (!GameLogic.instance.ResearchManager.managerPaused)
            {
                actionStates[(int)BuildingAction.Pause] = StructureController.ActState.Enabled;
                actionStates[(int)BuildingAction.Resume] = StructureController.ActState.Hidden;
            }
            else
            {
                actionStates[(int)BuildingAction.Pause] = StructureController.ActState.Hidden;
                actionStates[(int)BuildingAction.Resume] = StructureController.ActState.Enabled;
            }
        }

        base.RefreshActionStates();
    }

    public override void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted)
    {
        // The flag is cleared and the hide event is invoked before base.Init, so the visual starts
        // hidden whatever its scene state was.
        _researchingShown = false;
        if (onHideResearching != null)
            onHideResearching.Invoke();

        base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);
    }

    protected override void OnIsOperationalChanged(bool isOperational)
    {
        base.OnIsOperationalChanged(isOperational);

        // Recounts operational structures with the same settings on every change, so research
        // speed follows how many such buildings are working.
        var operationalLibraryCount = GameLogic.instance.player.structures.GetOperationalStructuresCount(structureSettings);
        ResearchManager researchManager = GameLogic.instance.ResearchManager;
        researchManager.UpdateResearchSpeed(operationalLibraryCount);

        // Subscriptions are added when the building becomes operational and removed when it stops.
        // Each += here has a matching -= in the else branch.
        if (isOperational)
        {
            researchManager.OnResearchPauseChanged += ResearchManager_OnResearchPauseChanged;
            researchManager.OnResearchStarted += ResearchManager_OnResearchStarted;
            researchManager.OnResearchCanceled += ResearchManager_OnResearchCanceled;
            researchManager.OnResearched += ResearchManager_OnResearched;
            researchManager.OnPausedInsufficientResourcesChanged += ResearchManager_OnPausedInsufficientResourcesChanged;
            RefreshShowResearching();

            researchManager.OnActionStatesChanged += RefreshActionStates;
            RefreshActionStates();
        }
        else
        {
            researchManager.OnResearchPauseChanged -= ResearchManager_OnResearchPauseChanged;
            researchManager.OnResearchStarted -= ResearchManager_OnResearchStarted;
            researchManager.OnResearchCanceled -= ResearchManager_OnResearchCanceled;
            researchManager.OnResearched -= ResearchManager_OnResearched;
            researchManager.OnPausedInsufficientResourcesChanged -= ResearchManager_OnPausedInsufficientResourcesChanged;
            // Runs while isOperational is false, so it always hides the visual.
            RefreshShowResearching();

            researchManager.OnActionStatesChanged -= RefreshActionStates;
        }
    }

    void RefreshShowResearching()
    {
        ResearchManager researchManager = GameLogic.instance.ResearchManager;
        // The visual shows only while operational, with a current research that is neither paused
        // nor paused for lack of resources.
        if (isOperational && researchManager.CurrentResearch != null && !researchManager.managerPaused && !researchManager.pausedInsufficientResources)
            ShowResearching();
        else
            HideResearching();
    }

    void ShowResearching()
    {
        // Nothing is shown while the renderer is invisible; OnRendererBecameVisible shows it later
        // if the condition still holds.
        if (rendererEvents.isVisible && !_researchingShown)
        {
            _researchingShown = true;
            if (onShowResearching != null)
                onShowResearching.Invoke();
        }
    }

    void HideResearching()
    {
        if (_researchingShown)
        {
            _researchingShown = false;
            if (onHideResearching != null)
                onHideResearching.Invoke();
        }
    }

    protected override void OnRendererBecameVisible()
    {
        base.OnRendererBecameVisible();

        ResearchManager researchManager = GameLogic.instance.ResearchManager;
        // Uses the same condition as RefreshShowResearching, applied once the renderer can be
        // seen.
        if (isOperational && researchManager.CurrentResearch != null && !researchManager.managerPaused && !researchManager.pausedInsufficientResources)
        {
            _researchingShown = true;
            if (onShowResearching != null)
                onShowResearching.Invoke();
        }
    }

    protected override void OnRendererBecameInvisible()
    {
        base.OnRendererBecameInvisible();

        // Hiding when the renderer leaves view lets OnRendererBecameVisible show the visual again
        // on return.
        if (_researchingShown)
        {
            _researchingShown = false;
            if (onHideResearching != null)
                onHideResearching.Invoke();
        }
    }

    /// <summary>
    /// Each research manager handler ignores its argument and re-evaluates the show condition.
    /// </summary>
    void ResearchManager_OnResearched(ResearchNode researchNode)
    {
        RefreshShowResearching();
    }

    void ResearchManager_OnResearchCanceled(ResearchNode researchNode)
    {
        RefreshShowResearching();
    }

    void ResearchManager_OnResearchStarted(ResearchNode researchNode)
    {
        RefreshShowResearching();
    }

    void ResearchManager_OnResearchPauseChanged(bool paused)
    {
        RefreshShowResearching();
    }

    void ResearchManager_OnPausedInsufficientResourcesChanged(bool paused)
    {
        RefreshShowResearching();
    }

    protected override void DoOnLoadFinished()
    {
        base.DoOnLoadFinished();

        ResearchManager researchManager = GameLogic.instance.ResearchManager;
        // Rebuilds the research manager subscriptions for a loaded operational building. The
        // refresh below runs either way, so the visual matches the loaded state.
        if (isOperational)
        {
            researchManager.OnResearchPauseChanged += ResearchManager_OnResearchPauseChanged;
            researchManager.OnResearchStarted += ResearchManager_OnResearchStarted;
            researchManager.OnResearchCanceled += ResearchManager_OnResearchCanceled;
            researchManager.OnResearched += ResearchManager_OnResearched;
            researchManager.OnPausedInsufficientResourcesChanged += ResearchManager_OnPausedInsufficientResourcesChanged;

            researchManager.OnActionStatesChanged += RefreshActionStates;
        }

        RefreshShowResearching();
    }
}
