/*
 * Moving handler for a print building. It keeps a rally-point selection flag and a rally-point
 * util in a shared context, using the same pattern as the obliterator's missile deployment.
 * Enabling cancels any rally-point selection still active. While selectingRallyPoint is true,
 * Update returns selecting mode in place of the base update.
 */
using UnityEngine;

#region Context

/// <summary>
/// Holds one rally-point util and its flag, shared by every handler built with this context.
/// </summary>
public class UISceneInputHandlerRallyPointSharedContext
{
	public bool selectingRallyPoint;

	public UISceneInputHandlerRallyPointSharedContext(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager)
	{
		utilMovingRallyPoint = new UISceneInputUtilMovingRallyPoint(ui, si, actionPlaceholderManager);
	}

	public UISceneInputUtilMovingRallyPoint utilMovingRallyPoint { get; private set; }
}

#endregion

public class UISceneInputHandlerMovingPrintBuilding : UISceneInputHandlerMoving, IUISceneInputHandlerPrintBuilding
{
	public UISceneInputHandlerMovingPrintBuilding(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, bool relocating, UISceneInputHandlerRallyPointSharedContext context) : base(ui, si, actionPlaceholderManager, relocating)
	{
		sharedContext = context;
	}

#region Monobehaviour

	public override void OnEnable()
	{
		if (sharedContext.selectingRallyPoint)
		{
			// Clears the field directly, bypassing the setter, so enabling never requests a mode
			// change.
			sharedContext.selectingRallyPoint = false;
			sharedContext.utilMovingRallyPoint.OnDisable();
		}

		base.OnEnable();
	}

	public override void OnDisable()
	{
		base.OnDisable();
	}

	public override UISceneInputHandler.ModeChange Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{
		return !selectingRallyPoint ? base.Update(pointerInsideScene, uiSceneInputInfo) : new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);
	}

#endregion

#region Properties

	public bool selectingRallyPoint
	{
		get { return sharedContext.selectingRallyPoint; }
		set
		{
			// Setting true switches the scene input to selecting mode. Setting false, or repeating
			// the current value, changes no mode.
			if (value != sharedContext.selectingRallyPoint)
			{
				sharedContext.selectingRallyPoint = value;
				if (sharedContext.selectingRallyPoint)
				{
					// To avoid going back into moving mode when left click down, we go to selecting mode
					sceneInput.mode = UISceneInput.Mode.Selecting;
				}
			}
		}
	}

	protected BuildingPrintControllerBase printBuilding
	{
		get
		{ 
			// Null when the structure is not a BuildingPrintControllerBase.
			return (structure as BuildingPrintControllerBase);
		}
	}

#endregion

#region Private members

	protected UISceneInputHandlerRallyPointSharedContext sharedContext { get; private set; }

#endregion
}
