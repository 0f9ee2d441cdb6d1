/*
 * Runs a waste building that produces resources only once it is upgraded through the
 * GunkVatUpgrade research and while it is operational. The ResourceProducer component does the
 * producing. This controller starts and stops it and toggles the production effect when the
 * producer changes state while the building is visible. Production state is saved, and restarted
 * after loading instead of being worked out again.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(ResourceProducer))]
public class WasteController : BuildingController
{
    [Header("Resource production")]
    public UnityEngine.Events.UnityEvent onResourceProductionShow; 
    public UnityEngine.Events.UnityEvent onResourceProductionHide;

    public event Action<WasteController, bool> OnIsUpgradedChanged = delegate { };

    private ResourceProducer resourceProducer;
    public WasteSubsettings wasteSubsettings { get; private set; }

    /// <summary>
    /// Both conditions are required. An upgraded building that loses operational status stops
    /// producing, and a non-upgraded building never produces.
    /// </summary>
    public bool canProduceResources { get { return IsUpgraded && isOperational; } }
    public bool isProducingResources { get { return resourceProducer.isProducing; } }
    public UsableResources usableResourcesProductionPerSecond { get { return resourceProducer.usableResourcesProductionPerSecond; } }
    public bool IsUpgraded { get; private set; }

    protected override void Awake()
    {
        if (awaked)
        {
            return;
        }

        base.Awake();

        // Subscribes to the producer so the production effect follows its on and off changes.
        resourceProducer = GetComponent<ResourceProducer>();
        if (resourceProducer != null)
		{
			resourceProducer.isProducingChanged += ResourceProducer_onIsProducingChanged;
		}
    }

    public override void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted)
    {
        base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);

        // The settings must carry a WasteSubsettings, because its production rate is copied into
        // the producer just below.
        wasteSubsettings = settings.GetComponent<WasteSubsettings>();

		if (resourceProducer != null)
		{
            resourceProducer.Init(player.resources);
            resourceProducer.usableResourcesProductionPerSecond = wasteSubsettings.usableResourcesProductionPerSecond;
		}

        // On a new build, the upgrade happens at once if the research is done, or a handler waits
        // for it. When loading, the handler is registered in DoOnLoadFinished instead.
        if (!gameLoading)
        {
            if (player.researchManager.IsResearchComplete(EResearch.GunkVatUpgrade))
            {
                Upgrade();
            }
            else
            {
                player.researchManager.RegisterOnResearchCompletedHandler(EResearch.GunkVatUpgrade, ResearchManager_OnResearchCompleted);
            }
        }

        // Starts with the production effect hidden; the producer's change event or the visibility
        // callbacks show it later.
        if (onResourceProductionHide != null)
        {
            onResourceProductionHide.Invoke();
        }
    }

    /// <summary>
    /// Acts only on the first call, so the research handler and the direct call cannot raise
    /// OnIsUpgradedChanged twice.
    /// </summary>
    public void Upgrade()
    {
        if (!IsUpgraded)
        {
            IsUpgraded = true;
            OnIsUpgradedChanged(this, IsUpgraded);
            if (canProduceResources)
            {
                StartProducingResources();
            }
        }
    }

    protected void StartProducingResources()
    {
        // Guards against double starts and also checks canProduceResources itself, so callers such
        // as DoOnLoadFinished cannot start an idle or unpowered building.
        if (!resourceProducer.isProducing && canProduceResources)
        {
			resourceProducer.StartProducing();
		}
	}

	protected void StopProducingResources()
	{
		if (resourceProducer.isProducing)
		{
			resourceProducer.StopProducing();
		}
	}

    /// <summary>
    /// Regaining operational status starts production only if the building is upgraded; losing it
    /// always stops production.
    /// </summary>
    protected override void OnIsOperationalChanged(bool isOperational)
	{
		base.OnIsOperationalChanged(isOperational);
        if (isOperational)
        {
            if (canProduceResources)
            {
                StartProducingResources();
            }
        }
        else
        {
            StopProducingResources();
        }

	}

    protected override void OnDied()
    {
        // Removes the research handler before the building is destroyed; this runs even if the
        // handler was never registered.
        player.researchManager.DeregisterOnResearchCompletedHandler(EResearch.GunkVatUpgrade, ResearchManager_OnResearchCompleted);
        base.OnDied();
    }

    protected override void OnRendererBecameVisible()
    {
        base.OnRendererBecameVisible();
        
        // The effect is shown on becoming visible only if production is running; the invisible
        // callback hides it the same way.
        if (isProducingResources && onResourceProductionShow != null)
        {
            onResourceProductionShow.Invoke();
        }
    }

    protected override void OnRendererBecameInvisible()
    {
        base.OnRendererBecameInvisible();

        if (isProducingResources && onResourceProductionHide != null)
        {
            onResourceProductionHide.Invoke();
        }
    }

    private void ResearchManager_OnResearchCompleted(EResearch research)
    {
        if (research == EResearch.GunkVatUpgrade)
        {
            Upgrade();
        }
    }

    private void ResourceProducer_onIsProducingChanged(bool isProducing)
    {
        // While off-screen, changes in production do not touch the effect; the visibility
        // callbacks sync it when the renderer becomes visible again.
        if (rendererEvents.isVisible)
        {
            if (isProducing)
            {
                if (onResourceProductionShow != null)
                {
                    onResourceProductionShow.Invoke();
                }
            }
            else
            {
                if (onResourceProductionHide != null) {
                    onResourceProductionHide.Invoke();
                }
            }
        }
    }

    protected override void DoSaveGame(ISaveLoadContext ctx)
    {
        base.DoSaveGame(ctx);

        ctx.Custom("IsUpgraded", IsUpgraded);
        // The live production flag is saved so it can be restored after loading instead of being
        // derived from the current state.
        ctx.Custom("isProducingResources", isProducingResources);
    }

    /// <summary>
    /// Holds the loaded production flag between DoLoadGame and DoOnLoadFinished.
    /// </summary>
    bool _loadedIsProducingResources = false;

    protected override void DoLoadGame(ISaveLoadContext ctx)
    {
        base.DoLoadGame(ctx);

        IsUpgraded = (bool)ctx.Custom("IsUpgraded");
        // Needs to be saved and called here, otherwise the rate would not
        // be restored correctly to it's previous value, but re-calculated
        // to the new value based on the structure state
        _loadedIsProducingResources = (bool)ctx.Custom("isProducingResources");
    }

    protected override void DoOnLoadFinished()
    {
        // Runs before base.DoOnLoadFinished. StartProducingResources still needs IsUpgraded and
        // operational status at this point, or no production starts.
        if(_loadedIsProducingResources) {
            StartProducingResources();
        }
        
        base.DoOnLoadFinished();

        // A building loaded without the upgrade starts listening for the research here, mirroring
        // the new-build path in Init.
        if (!IsUpgraded)
        {
            player.researchManager.RegisterOnResearchCompletedHandler(EResearch.GunkVatUpgrade, ResearchManager_OnResearchCompleted);
        }
    }
}
