/*
 * Extends the selecting handler for a selected print building. It draws the building's rally point
 * as an effect plus a pooled line, and lets the player move that point through a util held in a
 * shared context. OnEnable builds the effect, takes the line pool and subscribes to the building's
 * ground and selection events, and OnDisable undoes these. While the shared selectingRallyPoint
 * flag is set, Update and ProcessInput route input to the rally util. When that util reports
 * Disable, the marker and line are redrawn from the building's current rally point.
 */
using UnityEngine;

public class UISceneInputHandlerSelectingPrintBuilding : UISceneInputHandlerSelecting, IUISceneInputHandlerPrintBuilding
{
    /// <summary>
    /// Created in OnEnable and set to null in OnDisable, so it is only valid between the two.
    /// </summary>
    private EffectController rallyPointEffectController;
    /// <summary>
    /// Null while no line is out; ShowRallyLine takes one from _linePool on demand and
    /// HideRallyLine returns it.
    /// </summary>
    private LineRenderer _rallyPointLine;
	private Pool _linePool;

    public UISceneInputHandlerSelectingPrintBuilding(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, UISceneInputHandlerRallyPointSharedContext context) : base(ui, si, actionPlaceholderManager)
    {
        sharedContext = context;
    }

    public bool selectingRallyPoint
    {
        get { return sharedContext.selectingRallyPoint; }
        set
        {
            if (value != sharedContext.selectingRallyPoint)
            {
                sharedContext.selectingRallyPoint = value;

                if (sharedContext.selectingRallyPoint)
                {
                    sharedContext.utilMovingRallyPoint.OnEnable(printBuilding);
                }
                else
                {
                    sharedContext.utilMovingRallyPoint.OnDisable();
                }
            }
        }
    }

    protected BuildingPrintControllerBase printBuilding
    {
        get { return userInterface.selectedStructure as BuildingPrintControllerBase; }
    }

    protected UISceneInputHandlerRallyPointSharedContext sharedContext { get; private set; }

    public bool isRallyPointAssignmentEffectSet
    {
        get
        {
            return sharedContext.utilMovingRallyPoint.isRallyPointAssignmentEffectSet;
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        if (sharedContext.selectingRallyPoint)
            sharedContext.utilMovingRallyPoint.OnEnable(printBuilding);

        // From here on printBuilding is used directly, so a print building must be selected when
        // this handler is enabled.
        _linePool = PoolManager.instance.GetPool(printBuilding.gameObject.scene, printBuilding.printSettings.rallyPointLine.gameObject);

        rallyPointEffectController = new EffectController(printBuilding.gameObject, printBuilding.printSettings.rallyPointEffect);

        if (printBuilding.RallyPoint != null)
        {
            rallyPointEffectController.Show();
            rallyPointEffectController.effect.transform.position = printBuilding.RallyPoint.Value;
            ShowRallyLine();
        }

        // Each OnEnable subscribes again; OnDisable unsubscribes, and the handlers unsubscribe
        // themselves when the building is deselected.
        printBuilding.isOnGroundChanged += IsOnGroundChanged_Handler;
        printBuilding.isSelectedChanged += IsSelectedChanged_Handler;
    }

    public override void OnDisable()
    {
        if (sharedContext.selectingRallyPoint)
        {
            sharedContext.selectingRallyPoint = false;
            sharedContext.utilMovingRallyPoint.OnDisable();
        }

        // HideRallyLine copes with no line being out, which happens when ShowRallyLine declined to
        // draw one.
        if (rallyPointEffectController.isShown)
        {
            rallyPointEffectController.Hide();
            HideRallyLine();
        }

        rallyPointEffectController = null;

        // The selection may already have changed, making printBuilding null; in that case
        // IsSelectedChanged_Handler has done the unsubscribing on deselect.
        if (printBuilding != null)
        {
            printBuilding.isOnGroundChanged -= IsOnGroundChanged_Handler;
            printBuilding.isSelectedChanged -= IsSelectedChanged_Handler;
        }

        base.OnDisable();

        _linePool = null;
    }

    public override ModeChange Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
    {
        if (printBuilding == null)
        {
            return new ModeChange(UISceneInput.Mode.Selecting);
        }
        else if (sharedContext.selectingRallyPoint)
        {
            utilPointer.ClearUnit();

            sharedContext.utilMovingRallyPoint.Update(pointerInsideScene, uiSceneInputInfo);

            return ModeChange.none;
        }
        else
            return base.Update(pointerInsideScene, uiSceneInputInfo);
    }

    public override ModeChange ProcessInput(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
    {
        if (sharedContext.selectingRallyPoint)
        {
            DisableDraggingAndRadialMenuPC();

            switch (sharedContext.utilMovingRallyPoint.ProcessInput(pointerInsideScene, uiSceneInputInfo))
            {
                case UISceneInputUtilMovingRallyPoint.ProcessInputAction.None:
                    return ModeChange.none;
                case UISceneInputUtilMovingRallyPoint.ProcessInputAction.Disable:
                    sharedContext.selectingRallyPoint = false;
                    sharedContext.utilMovingRallyPoint.OnDisable();

                    // Placement may have set, moved or cleared the rally point, so the marker and
                    // line are brought back in line with it.
                    if (printBuilding.RallyPoint != null)
                    {
                        if (!rallyPointEffectController.isShown)
                        {
                            rallyPointEffectController.Show();
                        }
                        rallyPointEffectController.effect.transform.position = printBuilding.RallyPoint.Value;
                        ShowRallyLine();
                    }
                    else if (rallyPointEffectController.isShown)
                    {
                        rallyPointEffectController.Hide();
                        HideRallyLine();
                    }

                    return ModeChange.none;
            }

            return ModeChange.none;
        }
        else
            return base.ProcessInput(pointerInsideScene, uiSceneInputInfo);
    }

    private void ShowRallyLine()
    {
		var rallyPosition = (Vector3)printBuilding.RallyPoint;
        var printBuildingPosition = printBuilding.transform.position;

        // No line is drawn when the rally point is within the configured distance of the building
        // or the building is off the ground, and any line already out goes back to the pool.
        if (Vector3.Distance(rallyPosition, printBuildingPosition) < printBuilding.printSettings.distanceFromBuildingWhenLineIsDrown || !printBuilding.IsOnGround())
        {
            HideRallyLine();
            return;
        }

        if (_rallyPointLine == null)
        {
            _rallyPointLine = _linePool.TakeInactiveInstance().GetComponent<LineRenderer>();
		}

        // The direction is flattened to the ground plane and the start is pushed out by the
        // building's radius. E.g. building (0,5,0), rally (10,0,0), radius 2: direction (1,0,0),
        // start (2,5,0).
        var lineDirection = rallyPosition - printBuildingPosition;
        lineDirection.y = 0;
        lineDirection = lineDirection.normalized;

        printBuildingPosition = printBuildingPosition + lineDirection * printBuilding.radius;

        // The configured start and end offsets are given in a frame facing +Z and are rotated to
        // follow the line's direction before being added.
        var rotationAroundLine = Quaternion.FromToRotation(Vector3.forward, lineDirection);
        rallyPosition = rallyPosition + rotationAroundLine * printBuilding.printSettings.rallyLineEndOffset;
        printBuildingPosition = printBuildingPosition + rotationAroundLine * printBuilding.printSettings.rallyLineStartOffset;

        _rallyPointLine.SetPositions(new Vector3[] { printBuildingPosition, rallyPosition });

        _rallyPointLine.gameObject.SetActive(true);
    }

    private void HideRallyLine()
    {
        if (_rallyPointLine != null)
        {
			_linePool.ReturnInstance(_rallyPointLine.gameObject);

            _rallyPointLine = null;
        }
    }

    /// <summary>
    /// On landing the line is redrawn if a rally point exists, still subject to ShowRallyLine's
    /// distance check; otherwise it returns to the pool.
    /// </summary>
    private void IsOnGroundChanged_Handler(StructureController structure)
    {
        if (printBuilding.IsOnGround())
        {
            if (printBuilding.RallyPoint != null)
            {
				ShowRallyLine();
			}
        }
        else
            HideRallyLine();
    }

    /// <summary>
    /// On deselect the handler unsubscribes from both events of that structure, so subscriptions do
    /// not pile up across selections.
    /// </summary>
    private void IsSelectedChanged_Handler(IUnit structure, bool isSelected)
    {
        if (!isSelected)
        {
            structure.isSelectedChanged -= IsSelectedChanged_Handler;
            ((StructureController)structure).isOnGroundChanged -= IsOnGroundChanged_Handler;
        }
    }
}
