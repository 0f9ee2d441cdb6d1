/*
 * Drives the action bar shown when one structure or a group of structures is selected. Buttons and
 * keyboard shortcuts both end in the public Trigger methods, which forward to whichever
 * IStructureMode object _mode points at. SetUnit picks the mode. Each mode subscribes to its
 * unit's OnActionStatesChanged and to UISceneInput.OnRelocateFailed, so RefreshButtonStates can
 * repaint the buttons from an ActState array indexed by StructureController.EAction. Each frame
 * the active mode polls the shortcuts and asks its unit to recompute its states. The Report
 * methods turn failed actions into localized warning boxes, and SetInputControl registers a cancel
 * callback with UIManager while relocating or picking a rally point.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;

using StructureActionState = StructureController.ActState;

/// <summary>
/// Holds one instance of each mode, created in Awake, and switches _mode between them; both modes
/// call back into this class for button repainting, failure reports and cancel-control
/// registration.
/// </summary>
public class UIStructureActions : UIUnitControlBlock
{
 #region Mode
 //##########################################################################
 private interface IStructureMode
 {
   /// <summary>
   /// Called by the outer Update every frame unless a save or load is running; implementations poll
   /// shortcuts and then refresh their unit's action states.
   /// </summary>
   void Update();
   void TriggerRelocate();
   void TriggerRepair();
   void TriggerRepairAll();
   void TriggerStopRepairAll();
   void TriggerUpgradeTower();
   void TriggerFocusOnMeteorImpact();
   void TriggerFocusOnTrap();
   void TriggerResume();
   void TriggerPause();
   void TriggerResumePause();
   void TriggerDockTrap();
   void TriggerFocusOnRallyPoint();
   void TriggerSetRallyPoint();
   /// <summary>
   /// Two generic slots whose meaning each implementation chooses from the structure's type.
   /// </summary>
   void TriggerAction1();
   void TriggerAction2();
   void TriggerSelfDestruct();
 }
 
 //##########################################################################
 private class SingleStructure : IStructureMode
 {
  #region Public Section
  //-------------------------------------------------------------------------
  public SingleStructure( UIStructureActions uiStructureActions )
  {
   // The back reference lets this nested class reach the outer class's private members, such as
   // the Report methods and the buttons.
   this.uiStructureActions = uiStructureActions;
  } // CTOR
  //-------------------------------------------------------------------------
  private UIManager userInterface => uiStructureActions.userInterface;
  //-------------------------------------------------------------------------
  public void SetStructure( StructureController newStructure )
  {
   // Re-selecting the same structure does nothing, so handlers are never subscribed twice and no
   // refresh is forced.
   if ( newStructure != structure )
   {
    // The block tracks the structure only with MainLogic.KeyboardInput; otherwise it records the
    // new value and hides its own GameObject, even when a structure was passed.
    if ( MainLogic.KeyboardInput )
    {
     if ( structure != null )
     {
      // Handlers are detached from the old structure before the field is overwritten, because
      // after the assignment nothing would reference it for unsubscribing.
      userInterface.UISceneInput.OnRelocateFailed   -= OnRelocateFailed_Handler;
      structure.OnActionStatesChanged            -= RefreshButtonStates_Handler;
     }
     structure = newStructure;
     if ( structure != null )
     {
      userInterface.UISceneInput.OnRelocateFailed   += OnRelocateFailed_Handler;
      structure.OnActionStatesChanged            += RefreshButtonStates_Handler;

      // A RepairController gets RefreshActionStates while every other type gets UpdateStates;
      // Update repeats the same split each frame.
      if ( structure is RepairController )
      {
       structure.RefreshActionStates();
      }
      else
      {
       structure.UpdateStates();
      }
     }
     // Forces an immediate repaint instead of waiting for OnActionStatesChanged; when the new
     // structure is null the handler does nothing, so the buttons keep their last states.
     RefreshButtonStates_Handler();
    }
    else
    {
     structure = newStructure;
     uiStructureActions.gameObject.SetActive( false );
    }
   }
  } // SetStructure
  //-------------------------------------------------------------------------
  public void Update()
  {
   // With no structure selected, no shortcut is read and the keys for this bar are ignored.
   if ( structure == null )
   {
    return;
   }
   #region Keyboard input
   // Each binding is tested on its own rather than in an else chain, so two bindings pressed in
   // the same frame both fire, in the order listed here.
   if ( InputManager.anyKeyDown && UIManager.instance.ShortcutsEnabled )
   {
    if ( InputManager.GetKeyBindingDown( EKeyBinding.Relocate ) )
    {
     TriggerRelocate();
    }
    if ( InputManager.GetKeyBindingDown( EKeyBinding.Repair ) )
    {
     TriggerRepair();
    }
    if ( InputManager.GetKeyBindingDown( EKeyBinding.SelfDestruct ) )
    {
     TriggerSelfDestruct();
    }
    if ( InputManager.GetKeyBindingDown( EKeyBinding.RepairAll ) )
    {
     TriggerRepairAll();
    }
    if ( InputManager.GetKeyBindingDown( EKeyBinding.UpgradeTower ) )
    {
     TriggerUpgradeTower();
    }
    if ( InputManager.GetKeyBindingDown( EKeyBinding.FocusOnMeteoriteImpact ) )
    {
     TriggerFocusOnMeteorImpact();
    }
    // TrapperSwitch is the binding that toggles trap selection on a prison.
    if ( InputManager.GetKeyBindingDown( EKeyBinding.TrapperSwitch ) )
    {
     TriggerFocusOnTrap();
    }
    if ( InputManager.GetKeyBindingDown( EKeyBinding.StopRepairAll ) )
    {
     TriggerStopRepairAll();
    }
    if ( InputManager.GetKeyBindingDown( EKeyBinding.ResumePause ) )
    {
     TriggerResumePause();
    }
    if ( InputManager.GetKeyBindingDown( EKeyBinding.DockTrap ) )
    {
     TriggerDockTrap();
    }
    if ( InputManager.GetKeyBindingDown( EKeyBinding.FocusOnRallyPoint ) )
    {
     TriggerFocusOnRallyPoint();
    }
    if ( InputManager.GetKeyBindingDown( EKeyBinding.SetRallyPoint ) )
    {
     TriggerSetRallyPoint();
    }
   }
   #endregion Keyboard input
   // After the shortcut handlers have run, the structure's states are recomputed every frame, so
   // the buttons follow state changes that happen without a click.
   if ( structure != null )
   {
    if ( structure is RepairController )
    {
     structure.RefreshActionStates();
    }
    else
    {
     structure.UpdateStates();
    }
   }
  } // Update
  //-------------------------------------------------------------------------
  public void TriggerRelocate()
  {
   // Click on relocate button (available or not) = toggle switch relocation on/off
   if ( userInterface.mode == UISceneInput.Mode.Relocating )
   {
    // A second press while Relocating leaves relocation by returning to Selecting, and the refresh
    // lets the button show the change.
    userInterface.mode = UISceneInput.Mode.Selecting;
    structure.RefreshActionStates();
   }
   else
   if ( structure is PrisonController && ( structure as PrisonController ).IsTrapSelected )
   {
    // While the prison's trap is selected, the relocate action moves the trap instead of the
    // building by calling the UIPrison relocate-trap handler; when the trap cannot deploy, the
    // press is ignored without a warning.
    if ( ( structure as PrisonController ).CanDeployTrap() )
    {
     UIManager.instance.UIUnitControlManager.GetComponentInChildren<UIPrison>().btnRelocatePrisonTrap_onClick();
    }
   }
   else
   {
    // A zero reason means no blocking flag is set; CanLift() must also pass before Relocating
    // starts, and if it fails the press is silently ignored.
    StructureController.ECanLiftReason ec = structure.CanLiftReason();
    if ( ec == 0 )
    {
     if ( structure.CanLift() )
     {
      userInterface.mode = UISceneInput.Mode.Relocating;
      structure.RefreshActionStates();
     }
    }
    else
    {
     // messageKey is null here, so only the flag messages in ReportRelocateFailed can appear.
     uiStructureActions.ReportRelocateFailed( ec, null );
    }
   }
  } // TriggerRelocate
  //-------------------------------------------------------------------------
  public void TriggerRepair()
  {
   // Repair works as a toggle: a structure already being repaired gets a stop request, with no
   // reason check.
   if ( structure.isBeingRepaired )
   {
    structure.RequestStopRepair();
   }
   else
   {
    // Zero means nothing blocks the repair; any non-zero value goes to ReportRepairFailed, which
    // shows only the first flag it recognises.
    StructureController.ECanBeRepairedReason ec = structure.CanBeRepairedReason();
    if ( ec == 0 )
    {
     structure.RequestStartRepair();
    }
    else
    {
     uiStructureActions.ReportRepairFailed(ec);
    }
   }
  } // TriggerRepair
  //-------------------------------------------------------------------------
  public void TriggerRepairAll()
  {
   // On any type other than RepairController this does nothing and shows no warning.
   if ( structure is RepairController )
   {
    // ReportRepairAllFailed returns true when it has shown a warning, so StartRepairAll runs only
    // when the structure is operational and the resource test passed.
    if ( !uiStructureActions.ReportRepairAllFailed( structure ) )
    {
     ( structure as RepairController ).StartRepairAll();
    }
   }
  } // TriggerRepairAll
  //-------------------------------------------------------------------------
  public void TriggerStopRepairAll()
  {
   if ( structure is RepairController )
   {
    ( structure as RepairController ).StopRepairAll();
   }
  } // TriggerStopRepairAll
  //-------------------------------------------------------------------------
  public void TriggerUpgradeTower()
  {
   // The key does nothing while the sliding block is away from its start position, so a repeated
   // press does not call SlideIn again.
   if ( structure is TowerController && uiStructureActions.uiSlidingBlock.UIPanelSlider.IsAtStartPosition )
   {
    // The reason flags are tested one at a time in the order below, and the first match wins. A
    // value with both MaxLevelReached and MissingResources shows the max-level warning and does
    // not open the panel. A non-zero value that matches none of the four shows nothing.
    TowerController.ECanUpgradeReason ec = ( structure as TowerController ).CanUpgradeReason();
    if ( ec == 0 )
    {
     uiStructureActions.uiSlidingBlock.SlideIn();
    }
    else
    if ( (ec & TowerController.ECanUpgradeReason.MaxLevelReached) == TowerController.ECanUpgradeReason.MaxLevelReached )
    {
     UIManager.instance.ShowWarningBox( WarningType.UnitControl, ScriptLocalization.Get( "Dialog/MaxTowerLevel" ) );
    }
    else
    if ( (ec & TowerController.ECanUpgradeReason.UpgradeLocked) == TowerController.ECanUpgradeReason.UpgradeLocked )
    {
     UIManager.instance.ShowWarningBox( WarningType.UnitControl, ScriptLocalization.Get( "Dialog/NeedUpgradeResearch" ) );
    }
    else
    if ( (ec & TowerController.ECanUpgradeReason.IsNotOperational) == TowerController.ECanUpgradeReason.IsNotOperational )
    {
     UIManager.instance.ShowWarningBox( WarningType.UnitControl, ScriptLocalization.Get("Dialog/TowerInoperative") );
    }
    else
    if ( (ec & TowerController.ECanUpgradeReason.MissingResources) == TowerController.ECanUpgradeReason.MissingResources)
    {
     // Just show panel, it will notify that there is no resources to perform the upgrade
     // and disable upgrade button.
     uiStructureActions.uiSlidingBlock.SlideIn();
    }
   }
  } // TriggerUpgradeTower
  //-------------------------------------------------------------------------
  public void TriggerFocusOnMeteorImpact() 
  {
   if ( structure is CometDetectorController )
   {
    // When no meteor alert countdown is shown, the player gets a warning; otherwise the camera
    // moves only if an approximate impact point exists.
    if ( !GameLogic.instance.MeteorManager.AlertCountdownShow )
    {
     UIManager.instance.ShowWarningBox( WarningType.UnitControl, ScriptLocalization.Get( "Dialog/NoMeteorDetected" ) );
    }
    else
    {
     Vector3? position = GameLogic.instance.MeteorManager.ApproximateImpact;
     if ( position != null )
     {
      GameLogic.instance.mainCamera.SetPointOfInterestPosition( (Vector3)position );
     }
    }
   }
  } // TriggerFocusOnMeteorImpact
  //-------------------------------------------------------------------------
  public void TriggerFocusOnTrap() 
  {
   if ( structure is PrisonController )
   {
    // Trap selection is toggled from Selecting mode, so an active Relocating mode is cancelled
    // first.
    if ( UIManager.instance.mode != UISceneInput.Mode.Selecting )
    {
     UIManager.instance.mode = UISceneInput.Mode.Selecting;
    }
    PrisonController prison = structure as PrisonController;
    // TriggerRelocate reads this flag: while it is true, the relocate action deploys the trap.
    prison.IsTrapSelected = !prison.IsTrapSelected;
   }
  } // TriggerFocusOnTrap
  //-----------------------------------------------------------------------
  public void TriggerResume()
  { 
   // A mine that cannot mine ignores both Resume and Pause; every other structure passes this
   // guard, but only mines, research and portals react below.
   if ( ! (structure is MineController) || (structure as MineController ).canMine )
   {
    if ( structure is MineController )
    {
     (structure as MineController ).EnableMining();
    }
    else
    if ( structure is ResearchController )
    {
     // Research uses a toggle for both Resume and Pause, so the caller must choose the action that
     // matches the current state, as TriggerResumePause does through ActionStates.
     GameLogic.instance.ResearchManager.ToggleResearchPause();
    }
    else
    if ( structure is PortalController )
    {
     // A portal resumes construction only when its next stage is researched; otherwise a warning
     // is shown.
     if ( ( structure as PortalController).IsNextStageResearched() )
     {
      ( structure as PortalController).EnableConstruction();
     }
     else
     {
      UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/PortalPartNeedsResearch"));
     }
    }
   }
  } // TriggerResume
  //-----------------------------------------------------------------------
  public void TriggerPause() 
  {
   // Same guard and type dispatch as TriggerResume, calling the disabling counterpart for mines
   // and portals.
   if ( ! (structure is MineController ) || (structure as MineController ).canMine )
   {
    if ( structure is MineController )
    {
     (structure as MineController ).DisableMining();
    }
    else
    if ( structure is ResearchController )
    {
     GameLogic.instance.ResearchManager.ToggleResearchPause();
    }
    else
    if ( structure is PortalController )
    {
     (structure as PortalController).DisableConstruction();
    }
   }
  } // TriggerPause
  //-----------------------------------------------------------------------
  public void TriggerResumePause()
  {
   if ( !( structure is MineController ) || ( structure as MineController ).canMine )
   {
    // ActionStates is indexed by EAction cast to int, and Resume is checked first. With Resume
    // Enabled the key resumes; with Resume not Enabled and Pause Enabled it pauses; if neither is
    // Enabled the key does nothing.
    if ( structure.ActionStates [ (int)StructureController.EAction.Resume ] == StructureController.ActState.Enabled )
    {
     TriggerResume();
    }
    else
    if ( structure.ActionStates[ (int)StructureController.EAction.Pause ] == StructureController.ActState.Enabled )
    {
     TriggerPause();
    }
   }
  } // TriggerResumePause
  //-----------------------------------------------------------------------
  public void TriggerDockTrap()
  {
   if ( structure is PrisonController )
   {
    // An inoperative prison is reported before the docked check, so a prison that is both
    // inoperative and docked shows only the inoperative warning.
    if ( !structure.isOperational )
    {
     UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/DockInoperative"));
    }
    else
    if ( (structure as PrisonController).isTrapDocked )
    {
     UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/DockDocked"));
    }
    else
    {
     (structure as PrisonController).DockTrap();
    }
   }
  } // TriggerDockTrap
  //-----------------------------------------------------------------------
  public void TriggerFocusOnRallyPoint()
  {
   if ( structure is BuildingPrintControllerBase )
   {
    // RallyPoint is nullable; with no point set, the camera stays where it is.
    Vector3? position = (structure as BuildingPrintControllerBase).RallyPoint;
    if ( position != null )
    {
     GameLogic.instance.mainCamera.SetPointOfInterestPosition( (Vector3)(structure as BuildingPrintControllerBase).RallyPoint );
    }
   }
  } // TriggerFocusOnRallyPoint
  //-----------------------------------------------------------------------
  public void TriggerSetRallyPoint()
  {
   if ( structure is BuildingPrintControllerBase )
   {
    // Toggles rally-point picking on the scene input handler, then registers or removes
    // RallyPointControl as the cancel callback to match, so Cancel or controller ButtonB can end
    // picking.
    uiStructureActions.printBuildingInputHandler.selectingRallyPoint = !uiStructureActions.printBuildingInputHandler.selectingRallyPoint;
    uiStructureActions.SetInputControl( uiStructureActions.RallyPointControl, uiStructureActions.printBuildingInputHandler.selectingRallyPoint );
    // Asks the structure to recompute its action states so the buttons can reflect the toggle.
    structure.RefreshActionStates();
   }
  } // TriggerSetRallyPoint
  //-----------------------------------------------------------------------
  public void TriggerAction1()
  {
   // The first type test that matches chooses the action, so the order of these branches decides
   // what a structure matching several of the types gets.
   if ( structure is RepairController )
   {
    TriggerRepairAll();
   }
   else
   if ( structure is BuildingPrintControllerBase )
   {
    TriggerSetRallyPoint();
   }
   else
   if ( structure is TowerController )
   {
    TriggerUpgradeTower();
   }
   else
   if ( structure is CometDetectorController )
   {
    TriggerFocusOnMeteorImpact();
   }
   else
   if ( structure is PrisonController )
   {
    TriggerFocusOnTrap();
   }
  } // TriggerAction1
  //-----------------------------------------------------------------------
  public void TriggerAction2()
  {
   if ( structure is RepairController )
   {
    TriggerStopRepairAll();
   }
   else
   if ( structure is BuildingPrintControllerBase )
   {
    TriggerFocusOnRallyPoint();
   }
   else
   if ( structure is PrisonController )
   {
    TriggerDockTrap();
   }
   else
   if ( ! ( structure is MineController ) || ( structure as MineController ).canMine )
   {
    // Falls back to the resume/pause toggle for any other structure, except a mine that cannot
    // mine.
    TriggerResumePause();
   }
  } // TriggerAction2
  //-------------------------------------------------------------------------
  public void TriggerSelfDestruct()
  {
   // The dialog only asks; destruction happens in ConfirmSelfDestroy when the player confirms.
   UIManager.instance.ShowMessageBox(
    WarningType.SelfDestroy,
    ScriptLocalization.Get( "Dialog/ConfirmSelfDestroy" ),
    ScriptLocalization.Get("Dialog/Confirm"),
    ScriptLocalization.Get("Dialog/Cancel"),
    ConfirmSelfDestroy
   );
  } // TriggerSelfDestruct
  //-----------------------------------------------------------------------
  private void ConfirmSelfDestroy( bool ok )
  {
   if ( ok )
   {
    // The callback reads the structure field when the answer arrives, so it destroys whatever
    // structure is selected at that moment, and does nothing if the selection was cleared while
    // the dialog was open.
    if ( structure != null )
    {
     structure.SelfDestroy();
    }
   }
  }
  //-------------------------------------------------------------------------
  private void RefreshButtonStates_Handler()
  {
   if ( structure != null )
   {
    // Passes whether the structure is a BuildingPrintControllerBase, so RefreshButtonStates syncs
    // the rally-point cancel control only for structures that have a rally point.
    uiStructureActions.RefreshButtonStates( structure.ActionStates, structure is BuildingPrintControllerBase );
   }
  } // RefreshButtonStates_Handler
  //-------------------------------------------------------------------------
  private void OnRelocateFailed_Handler( UISceneInput sceneInput, UISceneInputHandler sceneInputHandler, string messageKey )
  {
   if ( structure != null )
   {
    // Raised by UISceneInput when a relocation fails. The structure's current lift reason takes
    // priority, and messageKey is shown only when none of the flags tested in ReportRelocateFailed
    // is set.
    StructureController.ECanLiftReason reason = structure.CanLiftReason();
    uiStructureActions.ReportRelocateFailed( reason, messageKey );
   }
   else
   {
    // With no structure to ask, ECanLiftReason.Yes is passed as the reason, so the message comes
    // from messageKey unless Yes carries one of the tested flags.
    uiStructureActions.ReportRelocateFailed( StructureController.ECanLiftReason.Yes, messageKey );
   }
  } // OnRelocateFailed_Handler
  //-------------------------------------------------------------------------
  #endregion Public Section
  //-------------------------------------------------------------------------
  UIStructureActions uiStructureActions;
  /// <summary>
  /// Null when nothing is selected; Update returns early on null, and the event handlers and
  /// ConfirmSelfDestroy check for it.
  /// </summary>
  StructureController structure;
 }
 //##########################################################################
 private class MultipleStructures : IStructureMode
 {
  #region Public Section
  //-------------------------------------------------------------------------
  public MultipleStructures( UIStructureActions uiStructureActions )
  {
   // Same back reference as in SingleStructure.
   this.uiStructureActions = uiStructureActions;
  } // CTOR
  //-------------------------------------------------------------------------
  public bool isActive => multipleStructures != null;
  //-------------------------------------------------------------------------
  private UIManager userInterface => uiStructureActions.userInterface;
  //-------------------------------------------------------------------------
  public void SetMultipleStructures( MultipleStructuresUnit newMultipleStructures )
  {
   // Same change check and KeyboardInput split as SingleStructure.SetStructure.
   if ( multipleStructures != newMultipleStructures )
   {
    if ( MainLogic.KeyboardInput )
    {
     if ( multipleStructures != null )
     {
      userInterface.UISceneInput.OnRelocateFailed-= OnRelocateFailed_Handler;
      multipleStructures.OnActionStatesChanged  -= RefreshButtonStates_Handler;
      // Dereference balances the Reference taken when this unit was assigned in the branch below.
      multipleStructures.Dereference();
     }
     multipleStructures = newMultipleStructures;
     if ( multipleStructures != null )
     {
      multipleStructures.Reference();
      userInterface.UISceneInput.OnRelocateFailed+= OnRelocateFailed_Handler;
      multipleStructures.OnActionStatesChanged += RefreshButtonStates_Handler;
      // Computes the merged states right away, so the repaint on the next line has current data.
      multipleStructures.RefreshActionStatesOrUpdateStates();
     }
     // Called directly with the field because the handler takes the unit as its argument, matching
     // OnActionStatesChanged; with a null field it does nothing.
     RefreshButtonStates_Handler( multipleStructures );
    }
    else
    {
     // Without keyboard input, the unit is stored without Reference or subscriptions, and the
     // block hides itself.
     multipleStructures = newMultipleStructures;
     uiStructureActions.gameObject.SetActive( false );
    }
   }
  } // SetMultipleStructures
  //-------------------------------------------------------------------------
  public void Update()
  {
   if ( multipleStructures == null )
   {
    return;
   }
   #region Keyboard input
   // For a group, only the relocate, repair, self destruct, repair-all, stop-repair-all and
   // resume/pause shortcuts are read; the type-specific keys are ignored.
   if ( InputManager.anyKeyDown && UIManager.instance.ShortcutsEnabled )
   {
    if ( InputManager.GetKeyBindingDown( EKeyBinding.Relocate ) )
    {
     TriggerRelocate();
    }
    if ( InputManager.GetKeyBindingDown( EKeyBinding.Repair ) )
    {
     TriggerRepair();
    }
    if ( InputManager.GetKeyBindingDown( EKeyBinding.SelfDestruct ) )
    {
     TriggerSelfDestruct();
    }
    if (InputManager.GetKeyBindingDown(EKeyBinding.RepairAll))
    {
     TriggerRepairAll();
    }
    if (InputManager.GetKeyBindingDown(EKeyBinding.StopRepairAll))
    {
     TriggerStopRepairAll();
    } 
    if ( InputManager.GetKeyBindingDown( EKeyBinding.ResumePause ) )
    {
     TriggerResumePause();
    }  
   }
   #endregion Keyboard input
   // structures may cease to function and need updating
   multipleStructures.RefreshActionStatesOrUpdateStates();
  } // Update
  //-------------------------------------------------------------------------
  public void TriggerRelocate()
  {
   if ( userInterface.mode == UISceneInput.Mode.Relocating )
   {
    userInterface.mode = UISceneInput.Mode.Selecting;
    multipleStructures.RefreshActionStates();
   }
   else
   {
    // Group actions read mergedActionStates, one state per EAction for the whole group. When
    // relocation is Disabled, only the first structure's lift reason is reported; any other merged
    // state enters Relocating.
    if ( multipleStructures.mergedActionStates[ (int)StructureController.EAction.Relocate ] == StructureActionState.Disabled )
    {
     if ( 0 < multipleStructures.structures.Count ) // should always be true
     {
      StructureController.ECanLiftReason ec = multipleStructures.structures[0].CanLiftReason();
      uiStructureActions.ReportRelocateFailed( ec, null );
     }
    }
    else
    {
     userInterface.mode = UISceneInput.Mode.Relocating;
     multipleStructures.RefreshActionStates();
    }
   }
  } // TriggerRelocate
  //-------------------------------------------------------------------------
  public void TriggerRepair()
  {
   // Disabled reports the first structure's repair reason, Enabled starts repair on all structures
   // and Active stops it on all; any other state leaves the press unused.
   StructureActionState stateRepair = multipleStructures.mergedActionStates[ (int)StructureController.EAction.Repair ];
   if ( stateRepair == StructureActionState.Disabled )
   {
    if ( 0 < multipleStructures.structures.Count ) // should always be true
    {
     StructureController.ECanBeRepairedReason ec = multipleStructures.structures [ 0 ].CanBeRepairedReason();
     uiStructureActions.ReportRepairFailed( ec );
    }
   }
   else
   if ( stateRepair == StructureActionState.Enabled )
   {
    multipleStructures.RequestStartRepairAllStructures();
   }
   else
   if ( stateRepair == StructureActionState.Active )
   {
    multipleStructures.RequestStopRepairAllStructures();
   }
  } // TriggerRepair
  //-------------------------------------------------------------------------
  public void TriggerRepairAll()
  {
   // Disabled reports through the first structure; the bool result is ignored because nothing else
   // follows in that branch.
   StructureActionState actionState = multipleStructures.mergedActionStates[ (int)StructureController.EAction.RepairAll ];
   if ( actionState == StructureActionState.Disabled )
   {
    if ( 0 < multipleStructures.structures.Count ) // should always be true
    {
	  uiStructureActions.ReportRepairAllFailed( multipleStructures.structures[ 0 ] );
    }
   }
   else
   if ( actionState == StructureActionState.Enabled )
   {
    if ( 0 < multipleStructures.structures.Count ) // should always be true
    {
	  StructureController structure = multipleStructures.structures[ 0 ];
	  // Only the first structure's player is checked for resources. On failure, the forced report
	  // skips the operational check and goes straight to the missing-resources warning.
	  if ( structure.player.resources.usableResources.AAndBBiggerOrEqual( 1.0f ) )
	  {
	   multipleStructures.StartRepairAllAllStructures();
	  }
	  else
	  {
	   uiStructureActions.ReportRepairAllFailed( multipleStructures.structures[ 0 ], forceMissingResources : true );
	  }
	 }
   }
  } // TriggerRepairAll
  //-------------------------------------------------------------------------
  public void TriggerStopRepairAll()
  {
   StructureActionState actionState = multipleStructures.mergedActionStates[ (int)StructureController.EAction.StopRepairAll ];
   // Stop-repair-all acts only when its merged state is Enabled; any other state gives no
   // feedback.
   if ( actionState == StructureActionState.Enabled )
   {
    multipleStructures.StopRepairAllAllStructures();
   }
  } // TriggerStopRepairAll
  //-------------------------------------------------------------------------
  public void TriggerUpgradeTower() { } // Not implemented with multiple structures
  public void TriggerFocusOnMeteorImpact() { } // Not implemented with multiple structures
  public void TriggerFocusOnTrap() { } // Not implemented with multiple structures
  public void TriggerResume()
  {
   // For a group, Resume calls EnableMinigAllStructures and Pause calls
   // DisableMiningAllStructures, each only when its merged state is Enabled.
   StructureActionState stateResume = multipleStructures.mergedActionStates[ (int)StructureController.EAction.Resume ];
   if ( stateResume == StructureActionState.Enabled )
   {
    multipleStructures.EnableMinigAllStructures();
   }
  } // TriggerResume
  //-----------------------------------------------------------------------
  public void TriggerPause() 
  {
   StructureActionState statePause = multipleStructures.mergedActionStates[ (int)StructureController.EAction.Pause ];
   if ( statePause == StructureActionState.Enabled )
   {
    multipleStructures.DisableMiningAllStructures();
   }
  } // TriggerPause
  public void TriggerResumePause()
  {
   // Same priority as in single mode: Resume is tried first, and Pause only when Resume is not
   // Enabled.
   if ( multipleStructures.mergedActionStates[ (int)StructureController.EAction.Resume ] == StructureActionState.Enabled )
   {
    TriggerResume();
   }
   else
   if ( multipleStructures.mergedActionStates[ (int)StructureController.EAction.Pause ] == StructureActionState.Enabled )
   {
    TriggerPause();
   }
  } // TriggerResumePause
  public void TriggerDockTrap() { } // Not implemented with multiple structures
  public void TriggerFocusOnRallyPoint() { } // Not implemented with multiple structures
  public void TriggerSetRallyPoint() { } // Not implemented with multiple structures
  public void TriggerAction1() { } // Not implemented with multiple structures
  public void TriggerAction2() { } // Not implemented with multiple structures
  //-------------------------------------------------------------------------
  public void TriggerSelfDestruct()
  {
   // Uses its own confirmation text, and the callback destroys every structure in whatever group
   // is held when the player confirms.
   UIManager.instance.ShowMessageBox(
    WarningType.SelfDestroy,
    ScriptLocalization.Get( "Dialog/ConfirmMultiDestroy" ),
    ScriptLocalization.Get( "Dialog/Confirm" ),
    ScriptLocalization.Get( "Dialog/Cancel" ),
    ConfirmSelfDestroy
   );
  } // TriggerSelfDestruct
  //-----------------------------------------------------------------------
  private void ConfirmSelfDestroy( bool ok )
  {
   if ( ok )
   {
    if ( multipleStructures != null )
    {
     multipleStructures.SelfDestroyAllStructures();
    }
   }
  }
  //-------------------------------------------------------------------------
  private void RefreshButtonStates_Handler( MultipleStructuresUnit multipleStructures )
  {
   if ( multipleStructures != null )
   {
    // usingRallyPoint is false because groups have no rally-point actions, so RefreshButtonStates
    // leaves the rally-point cancel control alone.
    uiStructureActions.RefreshButtonStates( multipleStructures.mergedActionStates, false );
   }
  } // RefreshButtonStates_Handler
  //-------------------------------------------------------------------------
  private void OnRelocateFailed_Handler( UISceneInput sceneInput, UISceneInputHandler sceneInputHandler, string messageKey)
  {
   // A group reports the lift reason of its selectedStructure, not of structures[0] as
   // TriggerRelocate does.
   if ( multipleStructures != null && multipleStructures.selectedStructure != null )
   {
    StructureController.ECanLiftReason reason = multipleStructures.selectedStructure.CanLiftReason();
    uiStructureActions.ReportRelocateFailed( reason, messageKey );
   }
   else
   {
    uiStructureActions.ReportRelocateFailed( StructureController.ECanLiftReason.Yes, messageKey );
   }
  } // OnRelocateFailed_Handler
  //-------------------------------------------------------------------------
  #endregion Public Section
  //-------------------------------------------------------------------------
  UIStructureActions uiStructureActions;
  /// <summary>
  /// Held with a Reference while set under keyboard input; isActive reports whether it is non-null.
  /// </summary>
  MultipleStructuresUnit multipleStructures;
 }
 //##########################################################################
 #endregion Mode
 
 //-------------------------------------------------------------------------
 [SerializeField]
 UISlidingBlock uiSlidingBlock;
 //-------------------------------------------------------------------------
 [Header( "All structures" )]
 
  //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltRelocate;
 /// <summary>
 /// Each action has a Tooltip, a Button and an Image set in the Inspector; Awake pairs the Button
 /// and Image into a UIStructureAction, and OnEnable rebuilds the Tooltip text.
 /// </summary>
 [SerializeField]
 Button           btnRelocate;
 [SerializeField]
 Image            imgRedRelocate;
 //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltRepair;
 [SerializeField]
 Button           btnRepair;
 [SerializeField]
 Image            imgRedRepair;
 //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltSelfDestruct;
 [SerializeField]
 Button              btnSelfDestruct;
 [SerializeField]
 Image            imgRedSelfDestruct;
 //-------------------------------------------------------------------------
 [Header( "Towers" )]
 //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltUpgrade;
 [SerializeField]
 Button              btnUpgrade;
 [SerializeField]
 Image            imgRedUpgrade;
 //-------------------------------------------------------------------------
 [Header( "Repair" )]
 //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltRepairAll;
 [SerializeField]
 Button           btnRepairAll;
 [SerializeField]
 Image            imgRedRepairAll;
 //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltStopRepairAll;
 [SerializeField]
 Button              btnStopRepairAll;
 [SerializeField]
 Image            imgRedStopRepairAll;
 //-------------------------------------------------------------------------
 [Header( "Meteor detector" )]
 //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltFocusCameraOnMeteor;
 [SerializeField]
 Button              btnFocusCameraOnMeteor;
 [SerializeField]
 Image            imgRedFocusCameraOnMeteor;
 //-------------------------------------------------------------------------
 [Header( "Prison" )]
 //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltFocusCameraOnTrap;
 [SerializeField]
 Button              btnFocusCameraOnTrap;
 [SerializeField]
 Image            imgRedFocusCameraOnTrap;
 //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltDockPrisonTrap;
 [SerializeField]
 Button              btnDockPrisonTrap;
 [SerializeField]
 Image            imgRedDockPrisonTrap;
 //-------------------------------------------------------------------------
 [Header( "Mine, Research, Portal" )]
 //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltPause;
 /// <summary>
 /// Pause and Resume are separate buttons but share the ResumePause key binding, as their tooltips
 /// in OnEnable show.
 /// </summary>
 [SerializeField]
 Button           btnPause;
 [SerializeField]
 Image            imgRedPause;
 //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltResume;
 [SerializeField]
 Button           btnResume;
 [SerializeField]
 Image            imgRedResume;
 //-------------------------------------------------------------------------
 [Header( "Printers" )]
 //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltSetRallyPoint;
 /// <summary>
 /// These back the SetRallyPoint and GoToRallyPoint action slots used by
 /// BuildingPrintControllerBase structures.
 /// </summary>
 [SerializeField]
 Button           btnSetRallyPoint;
 [SerializeField]
 Image            imgRedSetRallyPoint;
 //-------------------------------------------------------------------------
 [SerializeField]
 Tooltip          tltGoToRallyPoint;
 [SerializeField]
 Button           btnGoToRallyPoint;
 [SerializeField]
 Image            imgRedGoToRallyPoint    ;

 /// <summary>
 /// After Awake, _mode points at one of the two instances below; it starts on _singleStructure and
 /// only SetUnit switches it.
 /// </summary>
 IStructureMode _mode;
 SingleStructure _singleStructure;
 MultipleStructures _multipleStructures;

 /// <summary>
 /// The scene input handler seen as a print-building handler; the rally-point picking flag lives
 /// there, not on the structure.
 /// </summary>
 private IUISceneInputHandlerPrintBuilding printBuildingInputHandler => userInterface.sceneInputHandler as IUISceneInputHandlerPrintBuilding;

 /// <summary>
 /// The cancel callback currently registered with UIManager, or null; SetInputControl keeps at most
 /// one registered at a time.
 /// </summary>
 Action _registeredAction;

 /// <summary>
 /// One entry per EAction, indexed by the enum's int value so it lines up with the ActState arrays
 /// passed to RefreshButtonStates.
 /// </summary>
 UIStructureAction[] actionButtons;

 //--------------------------------------------------------------------------
 void Awake()
 {
  // Both modes live as long as the component, and switching reuses them instead of allocating.
  _singleStructure= new SingleStructure( this );
  _multipleStructures = new MultipleStructures( this );
  _mode = _singleStructure;
  // Set action buttons for structures.
  // Order matters, and must conform to the order of enums used to index StructureController.ActionStates
  actionButtons= new UIStructureAction[ (int)StructureController.EAction.Count ];
  // Every button starts Hidden; the real states arrive through RefreshButtonStates.
  actionButtons[ (int)StructureController.EAction.Relocate     ] = new UIStructureAction( imgRedRelocate,      btnRelocate,      StructureActionState.Hidden, btnRelocate_OnClick );
  actionButtons[ (int)StructureController.EAction.Repair       ] = new UIStructureAction( imgRedRepair,        btnRepair,        StructureActionState.Hidden, btnRepair_OnClick );
  actionButtons[ (int)StructureController.EAction.Upgrade      ] = new UIStructureAction( imgRedUpgrade,       btnUpgrade,       StructureActionState.Hidden, btnUpgrade_OnClick );
  actionButtons[ (int)StructureController.EAction.RepairAll    ] = new UIStructureAction( imgRedRepairAll,     btnRepairAll,     StructureActionState.Hidden, btnRepairAll_OnClick );
  actionButtons[ (int)StructureController.EAction.StopRepairAll] = new UIStructureAction( imgRedStopRepairAll, btnStopRepairAll, StructureActionState.Hidden, btnStopRepairAll_OnClick );
  actionButtons[ (int)StructureController.EAction.FocusOnMeteor] = new UIStructureAction( imgRedFocusCameraOnMeteor, btnFocusCameraOnMeteor, StructureActionState.Hidden, btnFocusCameraOnMeteor_OnClick );
  actionButtons[ (int)StructureController.EAction.FocusOnTrap  ] = new UIStructureAction( imgRedFocusCameraOnTrap, btnFocusCameraOnTrap, StructureActionState.Hidden, btnFocusCameraOnTrap_OnClick );
  actionButtons[ (int)StructureController.EAction.DockPrisonTrap] = new UIStructureAction( imgRedDockPrisonTrap, btnDockPrisonTrap, StructureActionState.Hidden, btnDockPrisonTrap_OnClick );
  actionButtons[ (int)StructureController.EAction.Pause        ] = new UIStructureAction( imgRedPause,         btnPause,         StructureActionState.Hidden, btnPause_OnClick );
  actionButtons[ (int)StructureController.EAction.Resume       ] = new UIStructureAction( imgRedResume,        btnResume,        StructureActionState.Hidden, btnResume_OnClick );
  actionButtons[ (int)StructureController.EAction.SetRallyPoint] = new UIStructureAction( imgRedSetRallyPoint,  btnSetRallyPoint,  StructureActionState.Hidden, btnSetRallyPoint_OnClick );
  actionButtons[ (int)StructureController.EAction.GoToRallyPoint] = new UIStructureAction( imgRedGoToRallyPoint,   btnGoToRallyPoint,   StructureActionState.Hidden, btnGoToRallyPoint_OnClick );
  actionButtons[ (int)StructureController.EAction.SelfDestruct]= new UIStructureAction( imgRedSelfDestruct,   btnSelfDestruct,   StructureActionState.Hidden, btnSelfDestruct_OnClick );
 }
 
 //-------------------------------------------------------------------------
 void OnEnable()
 {
  // Tooltips are rebuilt each time the block is enabled, so a key rebinding shows the next time it
  // appears; the same StringBuilder is passed to every StringFromKeyBinding call.
  StringBuilder stringBuilder = new StringBuilder();
  // Only the relocate tooltip adds a third line, the localized ZappCost text.
  tltRelocate.localizedString         = string.Format( "{0} [{1}]\n{2}", ScriptLocalization.Get("Buttons/Relocate"), InputManager.StringFromKeyBinding( stringBuilder, EKeyBinding.Relocate ), ScriptLocalization.Get("ZappCost"));
  tltRepair.localizedString           = string.Format( "{0} [{1}]", ScriptLocalization.Get("Buttons/Repair"),   InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.Repair ) );
  tltSelfDestruct.localizedString     = string.Format( "{0} [{1}]", ScriptLocalization.Get("Buttons/SelfDestruct"), InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.SelfDestruct ) );
  tltUpgrade.localizedString          = string.Format( "{0} [{1}]", ScriptLocalization.Get("Buttons/Upgrade"),  InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.UpgradeTower ) );
  tltRepairAll.localizedString        = string.Format( "{0} [{1}]", ScriptLocalization.Get("Buttons/RepairAll"), InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.RepairAll ) );
  tltStopRepairAll.localizedString    = string.Format( "{0} [{1}]", ScriptLocalization.Get("Buttons/StopRepairAll"),InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.StopRepairAll ) );
  tltFocusCameraOnMeteor.localizedString=string.Format( "{0} [{1}]", ScriptLocalization.Get("Buttons/FocusOnImpact"),InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.FocusOnMeteoriteImpact ) );
  tltFocusCameraOnTrap.localizedString= string.Format( "{0} [{1}]", ScriptLocalization.Get("Buttons/TrapperSwitch"), InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.TrapperSwitch ) );
  tltDockPrisonTrap.localizedString   = string.Format( "{0} [{1}]", ScriptLocalization.Get("Buttons/ReturnTrap" ), InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.DockTrap ) );
  // Pause and Resume both show the ResumePause binding.
  tltPause.localizedString            = string.Format( "{0} [{1}]", ScriptLocalization.Get("Buttons/Pause"),    InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.ResumePause ) );
  tltResume.localizedString           = string.Format( "{0} [{1}]", ScriptLocalization.Get("Buttons/Resume"),   InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.ResumePause ) );
  tltSetRallyPoint.localizedString    = string.Format( "{0} [{1}]", ScriptLocalization.Get("Controls/SetRallyPoint" ), InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.SetRallyPoint  ) );
  tltGoToRallyPoint.localizedString   = string.Format( "{0} [{1}]", ScriptLocalization.Get("Controls/FocusOnRallyPoint" ),  InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.FocusOnRallyPoint ) );
 }
 //-------------------------------------------------------------------------
 void OnDisable()
 {
  // SetInputControl removes only the callback that is actually registered, so these two calls
  // remove at most one of them.
  SetInputControl( RallyPointControl, false );
  SetInputControl( RelocateControl, false );
 }
 //-------------------------------------------------------------------------
 public override void SetUnit( IUnit unit ) // base class override
 {
  // A StructureController selects single mode and a MultipleStructuresUnit selects group mode;
  // anything else clears both and falls back to single mode. The mode being left is cleared first,
  // so its subscriptions are removed before the other mode subscribes.
  if ( unit is StructureController )
  {
   if ( _mode == _multipleStructures )
   {
    _multipleStructures.SetMultipleStructures( null );
   }
   _singleStructure.SetStructure( unit as StructureController );
   _mode = _singleStructure;
  }
  else
  if ( unit is MultipleStructuresUnit )
  {
   if ( _mode == _singleStructure )
   {
    _singleStructure.SetStructure( null );
   }
   _multipleStructures.SetMultipleStructures( unit as MultipleStructuresUnit );
   _mode = _multipleStructures;
  }
  else
  {
   // Clearing a mode that is already empty does nothing, because both setters return early when
   // the value does not change.
   _singleStructure.SetStructure( null );
   _multipleStructures.SetMultipleStructures( null );
   _mode = _singleStructure;
  }
 } // SetUnit
 
 //-------------------------------------------------------------------------
 void Update()
 {
  // No polling or state refresh runs while a game is loading or saving.
  if ( GameLogic.isLoadingSaving )
  {
   return;
  }
  _mode.Update();
 }
 //-------------------------------------------------------------------------
 #region Button Actions
 //-------------------------------------------------------------------------
 public void TriggerRelocate()
 {
  // The button handlers below call these public entry points; each forwards to the active mode,
  // which decides what the action means for a single structure or a group.
  _mode.TriggerRelocate();
 }
 //-------------------------------------------------------------------------
 public void TriggerRepair()
 {
  _mode.TriggerRepair();
 }
 //-------------------------------------------------------------------------
 public void TriggerRepairAll()
 {
  _mode.TriggerRepairAll();
 }
 //-------------------------------------------------------------------------
 public void TriggerUpgradeTower()
 {
  // In group mode this and the other type-specific triggers are empty methods.
  _mode.TriggerUpgradeTower();
 }
 //-------------------------------------------------------------------------
 public void TriggerFocusOnMeteorImpact() 
 {
  _mode.TriggerFocusOnMeteorImpact();
 } // TriggerFocusOnMeteorImpact
 //-------------------------------------------------------------------------
 public void TriggerFocusOnTrap() 
 {
  _mode.TriggerFocusOnTrap();
 } // TriggerFocusOnTrap
 //-----------------------------------------------------------------------
 public void TriggerStopRepairAll()
 {
  _mode.TriggerStopRepairAll();
 }
 //-----------------------------------------------------------------------
 public void TriggerResume()
 {
  _mode.TriggerResume();
 }
 //-----------------------------------------------------------------------
 public void TriggerPause() 
 {
  _mode.TriggerPause();
 }
 //-----------------------------------------------------------------------
 public void TriggerResumePause()
 {
  _mode.TriggerResumePause();
 }
 //-----------------------------------------------------------------------
 public void TriggerDockTrap()
 {
  _mode.TriggerDockTrap();
 }
 //-----------------------------------------------------------------------
 public void TriggerFocusOnRallyPoint()
 {
  _mode.TriggerFocusOnRallyPoint();
 }
 //-----------------------------------------------------------------------
 public void TriggerSetRallyPoint()
 {
  _mode.TriggerSetRallyPoint();
 }
 //-----------------------------------------------------------------------
 public void TriggerAction1()
 {
  _mode.TriggerAction1();
 }
 //-----------------------------------------------------------------------
 public void TriggerAction2()
 {
  _mode.TriggerAction2();
 }
 //-------------------------------------------------------------------------
 public void TriggerSelfDestruct()
 {
  _mode.TriggerSelfDestruct();
 } // TriggerSelfDestruct
 //-----------------------------------------------------------------------
 #endregion Button Actions
 
 //-------------------------------------------------------------------------
 #region CancelControls
 //-------------------------------------------------------------------------
 void RelocateControl()
 {
  // Registered through SetInputControl while Relocating. Cancel or controller ButtonB re-enters
  // TriggerRelocate, which returns to Selecting because the mode is still Relocating.
  if ( InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonB") )
  {
   btnRelocate_OnClick();
  }
 }
 //-------------------------------------------------------------------------
 void RallyPointControl()
 {
  // Registered while rally-point picking is on; the press turns picking off through
  // TriggerSetRallyPoint.
  if ( InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonB") )
  {
   btnSetRallyPoint_OnClick();
  }
 }
 //-------------------------------------------------------------------------
 void SetInputControl( Action action, bool setControl )
 {
  if ( setControl )
  {
   // Delegates compare equal when their target and method match, so a new delegate built from the
   // same method counts as already registered. Example: with RelocateControl registered,
   // SetInputControl(RallyPointControl, true) removes RelocateControl and adds RallyPointControl.
   if ( _registeredAction != action )
   {
    if ( _registeredAction != null )
    {
     UIManager.SubmitCancelControlRemove( _registeredAction );
    }
    UIManager.SubmitCancelControlAdd( action );
    _registeredAction = action;
   }
  }
  else
  {
   // Removal happens only when this exact callback is the registered one;
   // SetInputControl(RelocateControl, false) while RallyPointControl is registered changes
   // nothing.
   if ( _registeredAction == action )
   {
    UIManager.SubmitCancelControlRemove( action );
    _registeredAction = null;
   }
  }
 }
 #endregion CancelControls
 //-------------------------------------------------------------------------
 #region Report action failure
 //-------------------------------------------------------------------------
 void ReportRelocateFailed( StructureController.ECanLiftReason reason, string messageKey )
 {
  // Flags are tested in a fixed priority, and the first set one shows its warning and returns.
  // Example: a reason with both IsHQ and MissingResources shows only RelocateHQ and does not blink
  // the resource display.
  if ( (reason & StructureController.ECanLiftReason.IsHQ) == StructureController.ECanLiftReason.IsHQ )
  {
   UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/RelocateHQ"));
   return;
  }
  if ( (reason & StructureController.ECanLiftReason.StructureDamaged) == StructureController.ECanLiftReason.StructureDamaged )
  {
   UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/TooDamagedToLift"));
   return;
  }
  if ( (reason & StructureController.ECanLiftReason.IsPrinting) == StructureController.ECanLiftReason.IsPrinting )
  {
   UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/RelocatePrinting"));
   return;
  }
  if ( (reason & StructureController.ECanLiftReason.MaxFlyingStructuresLimitReached) == StructureController.ECanLiftReason.MaxFlyingStructuresLimitReached )
  {
   UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/RelocateAtMax"));
   return;
  }
  if ( (reason & StructureController.ECanLiftReason.MissingResources) == StructureController.ECanLiftReason.MissingResources )
  {
   UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/NotEnoughResourcesToLift"));
   // Besides the warning, the resource display blinks UsableResourceC.
   UIManager.instance.UIResourcesManager.StartBlink( GameResources.UsableResourceType.UsableResourceC );
   return;
  }
  if ( (reason & StructureController.ECanLiftReason.IsDeploying) == StructureController.ECanLiftReason.IsDeploying )
  {
   UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/RelocateDeploying"));
   return;
  }
  if ( (reason & StructureController.ECanLiftReason.PortalConstructionStarted) == StructureController.ECanLiftReason.PortalConstructionStarted )
  {
   UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/RelocateBuiltPortal"));
   return;
  }
  if ( (reason & StructureController.ECanLiftReason.IsRecycling) == StructureController.ECanLiftReason.IsRecycling )
  {
   UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/RelocateRecycling"));
   return;
  }
  if ( ( reason & StructureController.ECanLiftReason.IsUpgrading ) == StructureController.ECanLiftReason.IsUpgrading )
  {
   UIManager.instance.ShowWarningBox( WarningType.UnitControl, ScriptLocalization.Get( "Dialog/RelocateUpgradingStructure" ) );
   return;
  }
  // messageKey is the last resort, used only when no known flag is set; with no flag and no key,
  // nothing is shown.
  if ( !string.IsNullOrEmpty( messageKey ) )
  {
   UIManager.instance.ShowWarningBox( WarningType.UnitControl, ScriptLocalization.Get( messageKey ) );
   return;
  }
 } // ReportRelocateFailed
 //-------------------------------------------------------------------------
 void ReportRepairFailed( StructureController.ECanBeRepairedReason reason )
 {
  // Same first-match rule as ReportRelocateFailed; each flag maps to one dialog key, and a reason
  // with none of the four flags produces no warning.
  if ( ( reason & StructureController.ECanBeRepairedReason.IsDamaged ) == StructureController.ECanBeRepairedReason.IsDamaged )
  {
   UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/FixFull"));
   return;
  }
  if ( ( reason & StructureController.ECanBeRepairedReason.IsOnGround ) == StructureController.ECanBeRepairedReason.IsOnGround )
  {
   UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/FixFlying"));
   return;
  }
  if ( ( reason & StructureController.ECanBeRepairedReason.IsInRangeOfRepair ) == StructureController.ECanBeRepairedReason.IsInRangeOfRepair )
  {
   UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/FixOutOfRange"));
   return;
  }
  if ( ( reason & StructureController.ECanBeRepairedReason.MissingResources ) == StructureController.ECanBeRepairedReason.MissingResources )
  {
   UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/MissingResources") );
   return;
  }

 } // ReportRepairFailed
 //-------------------------------------------------------------------------
 bool ReportRepairAllFailed( StructureController structure, bool forceMissingResources = false )
 {
  // Returns true when a warning was shown, or silently when the structure is not a
  // RepairController; it returns false only when repair-all may go ahead. forceMissingResources
  // skips both the type check and the operational check and always shows MissingResources.
  if ( forceMissingResources || structure is RepairController )
  {
   if ( !forceMissingResources && !structure.isOperational )
   {
    UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/StructureInoperative"));
    return true;
   }
   
   // Example: an operational RepairController whose usable resources fail AAndBBiggerOrEqual(1.0f)
   // shows MissingResources and returns true.
   if ( forceMissingResources || !structure.player.resources.usableResources.AAndBBiggerOrEqual( 1.0f ) )
   {
    UIManager.instance.ShowWarningBox( WarningType.UnitControl, ScriptLocalization.Get( "Dialog/MissingResources" ) );
    return true;
   }
   
   return false;
  }
  return true;
 } // ReportRepairAllFailed
 //-------------------------------------------------------------------------
 #endregion Report action failure
 //-------------------------------------------------------------------------
 void RefreshButtonStates( StructureController.ActState [] ActionStates, bool usingRallyPoint )
 {
  // A null states array leaves the buttons and cancel controls unchanged.
  if ( ActionStates == null )
  {
   return;
  }

  // The rally-point sync runs first, so if both are on, the relocation sync then replaces it. When
  // relocation is off, the relocate call leaves a registered rally-point callback in place.
  if ( usingRallyPoint )
  {
   SetInputControl( RallyPointControl, printBuildingInputHandler.selectingRallyPoint );
  }
  SetInputControl( RelocateControl, userInterface.mode == UISceneInput.Mode.Relocating );

  // Runs over every EAction up to Count, so ActionStates must have at least that many entries.
  for ( int iAction = 0; iAction < (int)StructureController.EAction.Count; iAction++ )
  {
   // Without keyboard input, every button is hidden whatever states the unit reports.
   if ( MainLogic.KeyboardInput )
   {
    actionButtons[iAction].SetState( ActionStates[ iAction ] );
   }
   else
   {
    actionButtons[iAction].SetState( StructureController.ActState.Hidden );
   }
  }
 } // RefreshButtonStates
 //-------------------------------------------------------------------------
 #region Button Handlers
 //-------------------------------------------------------------------------
 void btnRelocate_OnClick()
 {
  // Awake wires these handlers into UIStructureAction; each reuses a public trigger, so a click
  // and its keyboard shortcut take the same path.
  TriggerRelocate();
 }
 //-------------------------------------------------------------------------
 void btnRepair_OnClick()
 {
  TriggerRepair();
 } 
 //-------------------------------------------------------------------------
 void btnUpgrade_OnClick()
 {
  TriggerUpgradeTower();
 }
 //-------------------------------------------------------------------------
 void btnRepairAll_OnClick()
 {
  TriggerRepairAll();
 }
 //-------------------------------------------------------------------------
 void btnStopRepairAll_OnClick()
 {
  TriggerStopRepairAll();
 } 
 //-------------------------------------------------------------------------
 void btnFocusCameraOnTrap_OnClick()
 {
  TriggerFocusOnTrap();
 }
 //-------------------------------------------------------------------------
 void btnFocusCameraOnMeteor_OnClick()
 {
  TriggerFocusOnMeteorImpact();
 }
 //-------------------------------------------------------------------------
 void btnDockPrisonTrap_OnClick()
 {
  TriggerDockTrap();
 }
 //-------------------------------------------------------------------------
 void btnPause_OnClick()
 {
  TriggerPause();
 }
 //-------------------------------------------------------------------------
 void btnResume_OnClick()
 {
  TriggerResume();
 }
 //-------------------------------------------------------------------------
 void btnSetRallyPoint_OnClick()
 {
  TriggerSetRallyPoint();
 }
 //-------------------------------------------------------------------------
 void btnGoToRallyPoint_OnClick()
 {
  // The GoToRallyPoint button maps to the focus-on-rally-point trigger.
  TriggerFocusOnRallyPoint();
 }
 //-------------------------------------------------------------------------
 void btnSelfDestruct_OnClick()
 {
  TriggerSelfDestruct();
 } 
 //-------------------------------------------------------------------------
#endregion Button Handlers
//-------------------------------------------------------------------------
}
