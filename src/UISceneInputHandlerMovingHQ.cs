/*
 * Specializes the moving handler for the HQ. It adds a second moving utility aimed at the ground
 * directly below the HQ, plus a "relocate yes" marker placed there while deploying. It also takes
 * a pooled pointer that shows the HQ's pending destination, and a tooltip for sector resources
 * under the pointer. While the HQ is deploying, deselecting and changing mode are disabled, and
 * during the Intro game state all pointer visuals are hidden. OnEnable must run after the base
 * sets the structure, and OnDisable does its cleanup before the base clears it.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISceneInputHandlerMovingHQ : UISceneInputHandlerMovingPrintBuilding
{
    /// <summary>
    /// Last resource shown in the tooltip, compared each frame so the tooltip is only reissued on
    /// change.
    /// </summary>
    private SectorResource sectorResourceUnderPointer;
    private GameObject relocateYesActionInstanceContainer;

    public UISceneInputHandlerMovingHQ(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, bool relocating, UISceneInputHandlerRallyPointSharedContext context)
        : base(ui, si, actionPlaceholderManager, relocating, context)
    {
        this.canDeselect   = false;
        this.canChangeMode = false;

        var sectorManager = GameLogic.instanceExists ? GameLogic.instance.sectorManager           : null;
        var pointerPool   = sceneInput.gameSettings  ? sceneInput.gameSettings.structure.pointerDestinationPool : null;

        // Hive ranges are not highlighted for the HQ's pointer target.
        this.utilMoving.DisableHiveRangesHighlighting();

        this.utilMovingUnderHQ = new UISceneInputUtilMoving(ui.gameSettings, sectorManager, pointerPool);
        // The under-HQ rotation preview starts hidden; UpdateEffects turns it on only in one
        // deploying case.
        this.utilMovingUnderHQ.showRotation = false;
        this.utilMovingUnderHQ.EnableSectorHighlighting();
        this.utilMovingUnderHQ.EnablePointerDestination();
    }

    protected HQController hq { get { return this.structure as HQController; } }

    protected UISceneInputUtilMoving utilMovingUnderHQ { get; private set; }

    protected UIPointerMoveDestination pointerDestination { get; private set; }

    public override void OnEnable()
    {
        base.OnEnable();

        this.utilPointer.actionPlaceholderPositionOverride = null;
        // A deploying HQ cannot be deselected, and right click cannot leave the mode.
        this.canDeselect   = !this.hq.isDeploying;
        this.canChangeMode = !this.hq.isDeploying;

        this.utilMovingUnderHQ.SetMover(this.structure);

        // The marker is built once while deploying and parented outside the UI transform. It
        // starts inactive, and its child is raised by the off-unit action offset.
        if (this.hq.isDeploying && (this.relocateYesActionInstanceContainer == null))
        {
            this.relocateYesActionInstanceContainer = new GameObject("PointerActionUnderHQ");
            this.relocateYesActionInstanceContainer.transform.SetParent(this.userInterface.transform.parent,
                false);
            this.relocateYesActionInstanceContainer.SetActive(false);
            if (this.relocateYesActionPrefab)
            {
                var instance = GameObject.Instantiate(this.relocateYesActionPrefab);
                instance.transform.SetParent(this.relocateYesActionInstanceContainer.transform, false);
                instance.transform.localPosition = new Vector3(0.0f,
                    this.userInterface.gameSettings.unit.offUnitActionVerticalOffset,
                    0.0f);
            }
        }

        // A pooled destination pointer is taken once, and only when the structure's settings
        // provide a pool.
        if(pointerDestination == null)
        {
            if(this.structure.structureSettings.commonStructureSettings.pointerDestinationPool != null)
            {
                var instanceObj = this.structure.structureSettings.commonStructureSettings.pointerDestinationPool.TakeInstance();
                this.pointerDestination = instanceObj.GetComponent<UIPointerMoveDestination>();
                this.pointerDestination.SetMover(this.structure);
            }
        }

    }

    public override void OnDisable()
    {
        if (this.sectorResourceUnderPointer != null)
        {
            this.sectorResourceUnderPointer = null;
        }

        if (this.relocateYesActionInstanceContainer != null)
        {
            GameObject.Destroy(this.relocateYesActionInstanceContainer);
            this.relocateYesActionInstanceContainer = null;
        }

        HideRelocateYesAction();

        this.utilMovingUnderHQ.ClearMover();
        this.utilMovingUnderHQ.ClearHiveRanges();
        this.utilMovingUnderHQ.ClearSectors();

        if(this.pointerDestination != null)
        {
            // The pointer is reactivated before going back to the pool, because UpdateUtils may
            // have deactivated it.
            this.pointerDestination.gameObject.SetActive(true);
            this.pointerDestination.SetMover(null);
            this.structure.structureSettings.commonStructureSettings.pointerDestinationPool.ReturnInstance(this.pointerDestination.gameObject);
            this.pointerDestination = null;
        }
        this.utilPointer.actionPlaceholderPositionOverride = null;

        // The base call comes last because it nulls structure, which the pool return above still
        // needs.
        base.OnDisable();
    }

    public override UISceneInputHandler.ModeChange Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
    {
        // A grounded or landing HQ ends the mode at once.
        if (this.structure.IsOnGround() || this.structure.IsLanding())
        {
            return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);
        }

        // The check above has already returned for grounded or landing HQs, so this branch always
        // requests Moving. It skips base.Update, so the per-frame utility work only runs when not
        // relocating.
        if (this.relocating)
        {
            if (this.structure.IsOnGround() || this.structure.IsLanding())
            {
                return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);
            }
            else
            {
                return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Moving);
            }
        }
        else
        {
            return base.Update(pointerInsideScene, uiSceneInputInfo);
        }
    }

    protected override void UpdateUtils(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
    {
        // While deploying, Intro forces the mouse hit to the terrain hit. Otherwise the action
        // placeholder is pinned to the terrain point: the mouse's with keyboard input, or the
        // controller's.
        if (this.hq.isDeploying)
        {
            if (GameLogic.instance.gameState == GameLogic.GameState.Intro)
            {
                uiSceneInputInfo.mouseHit = uiSceneInputInfo.mouseTerrainHit;
            }
            else if (uiSceneInputInfo.keyboardInput)
            {
                this.utilPointer.actionPlaceholderPositionOverride = uiSceneInputInfo.mouseTerrainHit.point;
            }
            else
            {
                this.utilPointer.actionPlaceholderPositionOverride = uiSceneInputInfo.controllerTerrainPosition;
            }
        }

        var res = this.utilPointer.unitUnderPointer as SectorResource;
        if (res != sectorResourceUnderPointer)
        {
            this.sectorResourceUnderPointer = res;

            if (this.sectorResourceUnderPointer != null)
            {
                this.userInterface.ShowResourceTooltip(this.sectorResourceUnderPointer.transform,
                    this.sectorResourceUnderPointer.resourceSettings.localizedName, this.sectorResourceUnderPointer.GetResourceCount());
            }
            else
            {
                this.userInterface.HideResourceTooltip();
            }
        }

        // If there is no sector resource under the pointer, disable the highlight
        if (this.sectorResourceUnderPointer == null)
        {
            this.utilPointer.DisableHighlighting();
        }

        else
        {
            this.utilPointer.EnableHighlighting();
        }

        

        // After the pointer updates, a downward ray of up to 100 units from the HQ, triggers
        // included, replaces the hit data. This makes the second utility target the ground
        // directly beneath the HQ, with pointer and relocation flags forced true.
        base.UpdateUtils(pointerInsideScene, uiSceneInputInfo);
        // Raycast to determine the position under the HQ
        RaycastHit hit;
        Physics.Raycast(this.hq.transform.position, Vector3.down, out hit, 100.0f, sceneInput.terrainMask, QueryTriggerInteraction.Collide);
        if (hit.collider != null)
        {
            uiSceneInputInfo.mouseHit = hit;
            uiSceneInputInfo.controllerTerrainPosition = hit.point;
        }
        this.utilMovingUnderHQ.UpdateHitPoint(true, uiSceneInputInfo, sceneInput.terrainLayerMask);

        this.utilMovingUnderHQ.Update(true, true,
            (IMover mover, Vector3 position, out Vector3 movePosition) =>
            {
                return (mover as StructureController).CanMoveTo(position, out movePosition);
            },
            (IMover mover, Vector3 position, out Vector3 landPosition, out bool overlappingMover, out bool overlappingLandDestination, IList<IMover> overlappingMovers, IList<MoveDestination> overlappingLandDestinations) =>
            {
                return (mover as StructureController).CanLand(position, out landPosition, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);
            },
            (IMover mover, Quaternion desiredLandRotation) =>
            {
                var structure = mover as StructureController;

                if(structure.destination == null && structure.destinationRotation !=null)
                    return structure.destinationRotation.Value;

                return structure.transform.rotation;
            });
        
        //Only update the destination when landing or sitting at destination and keep the pointer available.
        if (this.pointerDestination != null && this.hq.destination.HasValue && GameLogic.instance.gameState != GameLogic.GameState.Intro)
        {
            this.pointerDestination.gameObject.SetActive(true);
            var canLand = false;

            List<IMover> overlappingMovers = new List<IMover>();
            List<MoveDestination> overlappingLandDestinations = new List<MoveDestination>();

            if (!hq.landAtDestination)
            {
                Vector3 landPosition;
                bool overlappingMover;
                bool overlappingLandDestination;
                canLand = hq.CanLand(hq.destination.Value, out landPosition,
                    out overlappingMover, out overlappingLandDestination,
                    overlappingMovers, overlappingLandDestinations);
            }

            this.pointerDestination.UpdateState(false, true, canLand, canLand, hq.destination.Value, hq.destinationRotation, overlappingMovers, overlappingLandDestinations);
            this.pointerDestination.ShowRotation(hq.destinationRotation);
        }
        else if (this.pointerDestination != null) {
            this.pointerDestination.gameObject.SetActive(false);
        }

        if (this.hq.isDeploying)
        {
            // Turns a hovering deploying HQ toward its pending rotation. DeltaAngle gives the
            // signed shortest difference: current 350 and desired 10 give 20. At a speed of 90 and
            // a frame time of 0.02 the step is 1.8, which is below 20, so RotateClockwise runs.
            // Turning stops once one frame's step covers the remaining angle.
            if(!this.hq.destination.HasValue && this.hq.destinationRotation.HasValue
                && this.hq.IsFlying() && this.hq.CanLand() && this.hq.CanRotate())
            {
                var current = this.hq.transform.rotation;
                var desired = this.hq.destinationRotation.Value;

                var currentY = current.eulerAngles.y;
                var desiredY = desired.eulerAngles.y;
                var angle = Mathf.DeltaAngle(currentY, desiredY);

                if (hq.structureSettings.rotationAngularSpeed * Time.deltaTime < Mathf.Abs(angle))
                {
                    if (angle > 0.0f)
                    {
                        this.hq.RotateClockwise();
                    }
                    else
                    {
                        this.hq.RotateCounterclockwise();
                    }
                }
            }
        }
    }

    protected override void UpdateEffects(bool pointerInsideScene, RaycastHit hit, RaycastHit hitTerrain)
    {
        // Only the Intro phase while deploying suppresses the marker.
        var canRelocate = true;

        if (this.hq.isDeploying)
        {
            // do not show anything on intro phase
            if (GameLogic.instance.gameState == GameLogic.GameState.Intro)
            {
                this.utilPointer.DisableHighlighting();
                this.utilPointer.DisableActionPlaceholder();
                this.utilMoving.DisablePointerDestination();
                this.utilMoving.DisableSectorHighlighting();
                this.utilMovingUnderHQ.DisablePointerDestination();
                this.utilMovingUnderHQ.DisableSectorHighlighting();

                canRelocate = false;
            }
            else
            {
                this.utilPointer.EnableActionPlaceholder();
                this.utilMoving.EnablePointerDestination();
                this.utilMoving.EnableSectorHighlighting();
                this.utilMovingUnderHQ.EnablePointerDestination();
                this.utilMovingUnderHQ.EnableSectorHighlighting();
            }
        }

        base.UpdateEffects(pointerInsideScene, hit, hitTerrain);

        var showRelocateYesAction = false;

        // The marker follows the landable spot under the HQ even when hidden, and is shown only if
        // relocation is allowed.
        if (this.utilMovingUnderHQ.targetPosition.HasValue)
        {
            if (this.utilMovingUnderHQ.canLand)
            {
                UpdateRelocateYesAction(this.utilMovingUnderHQ.targetPosition.Value);
                if (canRelocate)
                {
                    ShowRelocateYesAction();
                    showRelocateYesAction = true;
                }
                else
                {
                    HideRelocateYesAction();
                }
            }
            else
            {
                HideRelocateYesAction();
            }
        }
        else
        {
            HideRelocateYesAction();
        }

        if(this.hq.isDeploying)
        {
            // The rotation preview appears only while deploying with no destination, a pending
            // rotation and a visible marker.
            if(!this.hq.destination.HasValue && this.hq.destinationRotation.HasValue && showRelocateYesAction)
                this.utilMovingUnderHQ.showRotation = true;
            else
                this.utilMovingUnderHQ.showRotation = false;
        }
    }

    /// <summary>
    /// Does nothing when no marker exists, which is the case when OnEnable ran while the HQ was not
    /// deploying.
    /// </summary>
    private void ShowRelocateYesAction()
    {
        if (this.relocateYesActionInstanceContainer != null)
        {
            this.relocateYesActionInstanceContainer.SetActive(true);
        }
    }

    private void HideRelocateYesAction()
    {
        if (this.relocateYesActionInstanceContainer != null)
        {
            this.relocateYesActionInstanceContainer.SetActive(false);
        }
    }

    private void UpdateRelocateYesAction(Vector3 position)
    {
        if (this.relocateYesActionInstanceContainer != null)
        {
            this.relocateYesActionInstanceContainer.transform.position = position;
        }
    }

    protected override bool IgnoreUnit(IUnit otherUnit)
    {
        // Treats null and every unit except a sector resource as ignorable, so only resources
        // count under the pointer.
        return otherUnit == null || !otherUnit.IsSectorResource();
    }
}
