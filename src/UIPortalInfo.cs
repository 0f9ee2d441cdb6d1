/*
 * Shows the construction and activation progress of a selected portal, one full-screen view at a
 * time. Update runs every frame and checks the portal's conditions in a fixed order: construction,
 * per-part resource collection, population, creature capture and activation, so the first unmet
 * one decides the state. SetState switches views only when the state changes, and SetActiveView
 * keeps at most one view shown. SetUnit swaps the portal and moves three event subscriptions,
 * which push construction cost and timer, countdown and resource-shortage warnings without waiting
 * for Update.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using I2.Loc;
using TMPro;

public class UIPortalInfo : UIUnitControlBlock
{
    /// <summary>
    /// Localized stage label; Update fills its "{[NUM]}" placeholder with the current part number.
    /// </summary>
    string StageX { get {
    return ScriptLocalization.Get( "UnitControl/StageX" );
}    }

    /// <summary>
    /// Each value except Uninitialized maps to one view in SetState; Population and Capture share
    /// the condition-missing view and differ only in the waiting text.
    /// </summary>
    enum PState
    {
        Uninitialized,
        Construction,
        Mining,
        Population,
        Capture,
        Ready,
        Countdown,
    }

    // ----------
    // "Views" are the major UI screens you see when the Portal is constructing or activating.
    // These Views follow a predetermined order.  
    // First you build all the parts, then you mine all the resources, 
    // then you wait for the population or capture quotas to be fulfilled, then you "Initiate Portal",
    // and then there's a countdown until the portal is active and you can go in.

    [Header("Views")]
    [SerializeField]
    private RectTransform rctConstructionView;

    [SerializeField]
    private RectTransform rctCollectableResourcesMissingView;

    [SerializeField]
    private RectTransform rctConditionMissingView;

    [SerializeField]
    private RectTransform rctInitiatePortalView;

    [SerializeField]
    private RectTransform rctCountdown;

    // ----------
    // construction view
    [Header("Construction view")]
    [SerializeField]
    private TextMeshProUGUI txtStage;
    [SerializeField]
    private TextMeshProUGUI txtPartName;
    [SerializeField]
    private TextMeshProUGUI txtConstructionTimer;
    [SerializeField]
    private Slider sliProgress;
    [SerializeField]
    private UIUsableResources constructionResources;
    [SerializeField]
    private UIBlink blnkOmnifoam;       // blinks red when we can't construct in the area with the player's current Omnifoam supply
    [SerializeField]
    private UIBlink blnkMulticrete;     // blinks red when we can't construct in the area with the player's current Multicrete supply

    // ----------
    // collactable resources missing view
    [Header("Collectable resources missing view")]
    [SerializeField]
    private UIPortalStageColumn portalStageColumnA;
    [SerializeField]
    private UIPortalStageColumn portalStageColumnB;
    [SerializeField]
    private UIPortalStageColumn portalStageColumnC;
    [SerializeField]
    private UIPortalStageColumn portalStageColumnD;

    // ----------
    // condition missing view
    [Header("Condition missing view")]
    [SerializeField]
    private TextMeshProUGUI txtWaiting;
    [SerializeField]
    private TextMeshProUGUI txtCurrent;
    [SerializeField]
    private TextMeshProUGUI txtTarget;
    [SerializeField]
    private Slider sliMissing;

    // ----------
    // initiate portal view
    [Header("Initiate portal view")]
    [SerializeField]
    private Button btnInitiatePortal;    

    // ----------
    private PortalController portal;

    // ----------
    // countdown view
    [Header("Countdown view")]
    [SerializeField]
    private TextMeshProUGUI txtTimer;

    // ----------
    // state
    PState _state = PState.Uninitialized;
    /// <summary>
    /// Part index whose stage label was last written. Starting at -1 makes the first construction
    /// frame write the label, as long as the portal doesn't itself report -1.
    /// </summary>
    int _constructedIdx = -1;

    void Awake()
    {
        if( btnInitiatePortal != null )
        {
            btnInitiatePortal.onClick.AddListener( btnInitiatePortal_onClick );
        }

        // Hides all five views until SetUnit supplies a portal and Update picks a state.
        SetActiveView( null );
    }

    void Update()
    {
        // Skips the frame while a save is being loaded or written, and while no portal is
        // selected.
        if( GameLogic.isLoadingSaving )
        {
            return;
        }

        if( portal == null )
        {
            return;
        }

        // The branches are checked in order, so only the first unfinished phase is shown. For
        // example, a portal whose construction is done but whose part is still short of resources
        // stays in Mining even if the population target is met.
        if( !portal.constructionFinished )
        {
            SetState( PState.Construction );

            // The stage label and part name change only when a new part starts; the progress
            // values in between arrive through OnConstructionUpdated.
            if( _constructedIdx != portal.constructingPartIndex )
            {
                _constructedIdx = portal.constructingPartIndex;

                // Shows the number of the part being built: with 2 parts built, "{[NUM]}" becomes
                // "3/4".
                txtStage.text = StageX.Replace( "{[NUM]}", string.Format( "{0}/4", 1+portal.partsConstructed ) );
                txtPartName.text = portal.partSettings.localizedName;

                RefreshConstructionProgress( portal );
            }
        }
        else if( !portal.areAllStagesActive )
        {
            SetState( PState.Mining );

            // Each part has a column chosen by its collectable resource type; parts with no
            // settings or no matching column are skipped.
            for( int i=0; i<portal.partsCount; ++i )
            {
                UIPortalStageColumn column = GetStageColumn( portal.GetPartSettings(i) );
                if( column == null )
                {
                    continue;
                }

                bool isPartActivated = portal.IsPartActivated(i);
                // The active flags are written only when they differ, so the panels aren't toggled
                // every frame; the resource panel is always the opposite of the active panel.
                if( column.pnlActive.activeSelf != isPartActivated )
                { column.pnlActive.SetActive( isPartActivated ); }

                if( column.pnlResource.activeSelf == isPartActivated )
                { column.pnlResource.SetActive( !isPartActivated ); }

                if( !isPartActivated )
                {
                    float collected, target;
                    portal.GetPartResources( i, out collected, out target );

                    // Amounts are truncated to whole numbers before they are compared and printed.
                    // So 12.7 of 40 prints as an orange "12" followed by "/40", while 40.3 of 40
                    // prints as a plain "40/40".
                    if( (int)collected < (int)target )
                    {
                        column.txtCollectableResource.text = string.Format( "<material=\"Gidole Orange Standard\">{0}</material>/{1}", (int)collected, (int)target );
                    }
                    else
                    {
                        column.txtCollectableResource.text = string.Format( "{0}/{1}", (int)collected, (int)target );                        
                    }                            
                }
            }
        }
        else if( !portal.isPopulationTargetReached || !portal.isCreatureCaptureComplete )
        {
            float current = 0;
            float target = 0;

            // Population is checked first, so the capture counts appear only after the population
            // target is reached.
            if( portal.isPopulationTargetReached )
            {
                SetState( PState.Capture );
                current = GameLogic.instance.player.CreatureCapture.TotalCreatureCaptureCount;
                target = GameLogic.instance.player.CreatureCapture.TotalCreatureCaptureGoal;
            }
            else
            {
                SetState( PState.Population );
                portal.GetPopulation( out current, out target );
            }

            // The maximum is set before the value because the slider clamps its value to its
            // current range.
            sliMissing.maxValue = target;
            sliMissing.value = current;
            // N0 prints with group separators and no decimals, so 1234.6 shows as "1,235" in an
            // English culture.
            txtCurrent.text = current.ToString("N0");
            txtTarget.text = string.Format( "/{0:N0}", target );
        }
        else if( !portal.isPortalActive )
        {
            SetState( PState.Ready );

            // The button's enabled state is refreshed every frame from CanActivatePortal.
            btnInitiatePortal.interactable = portal.CanActivatePortal();

            // On a controller, the Y button fires the same click handler, but only while the
            // button is enabled, keyboard input isn't in use and no radial menu is open.
            if( btnInitiatePortal.interactable               && 
               !MainLogic.KeyboardInput                      &&
               !RadialMenuCon.isAnyRadialMenuShown           &&
                InputManager.GetControllerButtonDown("ButtonY"))
            {
                btnInitiatePortal.onClick.Invoke();
            }
        }
        else
        {
            // In Countdown the timer text is updated by the OnActiveCountdownUpdated event, not
            // here.
            SetState( PState.Countdown );
        }
    }

    public override void SetUnit( IUnit unit )
    {
        // Handlers are removed from the previous portal first, so it no longer writes into this
        // panel and reselecting it doesn't register them twice.
        if( portal != null )
        {
            portal.OnPausedInsufficientResourcesChanged -= OnPausedInsufficientResourcesChanged;
            portal.OnActiveCountdownUpdated -= RefreshCountdown;
            portal.OnConstructionUpdated -= RefreshConstructionProgress;
        }

        portal = unit as PortalController;

        if( portal == null )
        {
            // Hides all views before resetting the state, since SetState has no view for
            // Uninitialized.
            SetActiveView( null );
            SetState( PState.Uninitialized );
        }
        else
        {
            portal.OnPausedInsufficientResourcesChanged += OnPausedInsufficientResourcesChanged;
            portal.OnActiveCountdownUpdated += RefreshCountdown;
            portal.OnConstructionUpdated += RefreshConstructionProgress;

            // Events only report changes, so the current shortage flags for both resources are
            // applied once here.
            OnPausedInsufficientResourcesChanged( GameResources.ResourceType.UsableResourceA, portal.pausedInsufficientResourceA );
            OnPausedInsufficientResourcesChanged( GameResources.ResourceType.UsableResourceB, portal.pausedInsufficientResourceB );
            // Calls Update directly so the right view and values appear at once rather than on the
            // next frame.
            Update();
            RefreshConstructionProgress( portal );
        }
    }

    private void SetState( PState state )
    {
        // Returning on an unchanged state keeps Update's per-frame calls from switching views
        // again and reloading the localized text.
        if( _state == state )
        {
            return;
        }

        _state = state;

        switch( _state )
        {
            case PState.Construction:
            {
                SetActiveView( rctConstructionView );
            } break;
            case PState.Mining:
            {
                SetActiveView( rctCollectableResourcesMissingView );
            } break;
            case PState.Population:
            {
                SetActiveView( rctConditionMissingView );
                txtWaiting.text = ScriptLocalization.Get( "UnitControl/WaitingForPop" );
            } break;
            case PState.Capture:
            {
                SetActiveView( rctConditionMissingView );
                txtWaiting.text = ScriptLocalization.Get( "UnitControl/WaitingForCapture" );
            } break;
            case PState.Ready:
            {
                SetActiveView( rctInitiatePortalView );
            } break;
            case PState.Countdown:
            {
                SetActiveView( rctCountdown );
                // Fills the timer as soon as Countdown starts, before the first countdown event
                // arrives.
                RefreshCountdown( portal );
            } break;
        }
    }

    private void RefreshCountdown( PortalController pc )
    {
        txtTimer.text = pc.activeCountdown.SecondsToDigitime();
    }

    private void RefreshConstructionProgress( PortalController pc )
    {
        constructionResources.SetUsableResources( pc.partConstructionCostLeft );

        // The time left is cut to whole seconds before formatting, so 12.8 becomes 12.
        int timeLeft = (int)portal.partConstructionTimeLeft;
        txtConstructionTimer.text = timeLeft.SecondsToDigitime();
        
        sliProgress.value = portal.partConstructionRatioDone;
    }

    private void OnPausedInsufficientResourcesChanged( GameResources.ResourceType resType, bool paused )
    {
        TextMeshProUGUI text = null;
        UIBlink blink = null;

        // Resource A uses the Omnifoam blink; any other resource type is treated as B and uses the
        // Multicrete blink.
        if( resType == GameResources.ResourceType.UsableResourceA )
        {
            text = constructionResources.txtUsableResourceA;
            blink = blnkOmnifoam;
        }
        else
        {
            text = constructionResources.txtUsableResourceB;
            blink = blnkMulticrete;
        }

        // While construction is paused for lack of this resource, its amount turns red and blinks;
        // otherwise it returns to the blue glow.
        if( paused )
        {
            text.SetFontMaterial( UIManager.instance.matRed );
            blink.enabled = true;
        }
        else
        {
            text.SetFontMaterial( UIManager.instance.matBlueGlow );
            blink.enabled = false;
        }
    }

    private UIPortalStageColumn GetStageColumn( PortalSettings.Part partSettings )
    {
        if( partSettings == null )
        {
            return null;
        }

        // Maps the part's collectable resource type to one of the four columns; any other type
        // gives null.
        switch( partSettings.resourceType )
        {
            case GameResources.CollectableResourceType.CollectableResourceA:
            { return portalStageColumnA; }
            case GameResources.CollectableResourceType.CollectableResourceB:
            { return portalStageColumnB; }
            case GameResources.CollectableResourceType.CollectableResourceC:
            { return portalStageColumnC; }
            case GameResources.CollectableResourceType.CollectableResourceD:
            { return portalStageColumnD; }
        }

        return null;
    }

    private void SetActiveView( RectTransform activeView )
    {
        // If the wanted view is already shown, nothing changes; this relies on the call that
        // showed it having hidden the others. A null argument hides all five.
        if( activeView != null   &&  
            activeView.gameObject.activeSelf )
        {
            return;
        }

        rctConstructionView.gameObject.SetActive( rctConstructionView == activeView );
        rctCollectableResourcesMissingView.gameObject.SetActive( rctCollectableResourcesMissingView == activeView );
        rctConditionMissingView.gameObject.SetActive( rctConditionMissingView == activeView );
        rctInitiatePortalView.gameObject.SetActive( rctInitiatePortalView == activeView );
        rctCountdown.gameObject.SetActive( rctCountdown == activeView );
    }

    private void btnInitiatePortal_onClick()
    {
        // Activates only when the portal isn't already active.
        if( !portal.isPortalActive )
        {
            portal.ActivatePortal();
        }
    }
}
