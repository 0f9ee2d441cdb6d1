/*
 * Moving handler for an obliterator. It keeps a missile-deployment flag and a missile util in a
 * context object given at construction, which any handler built with the same context shares.
 * Enabling cancels a deployment still in progress. While deployingMissile is true, Update returns
 * selecting mode instead of running the base update.
 */
using UnityEngine;

#region Context

/// <summary>
/// Holds the deployment flag and a single missile util, created once with the context.
/// </summary>
public class UISceneInputHandlerObliteratorSharedContext
{
	public bool isDeployingMissile;

	public UISceneInputHandlerObliteratorSharedContext(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager)
	{
		utilMovingObliteratorMissile = new UISceneInputUtilMovingObliteratorMissile(ui, si, actionPlaceholderManager);
	}

	public UISceneInputUtilMovingObliteratorMissile utilMovingObliteratorMissile { get; private set; }
}

#endregion

public class UISceneInputHandlerMovingObliterator : UISceneInputHandlerMoving, IUISceneInputHandlerObliterator
{
	public UISceneInputHandlerMovingObliterator(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, bool relocating, UISceneInputHandlerObliteratorSharedContext context) : base(ui, si, actionPlaceholderManager, relocating)
	{
		sharedContext = context;
	}

#region Monobehaviour

	public override void OnEnable()
	{
		if (sharedContext.isDeployingMissile)
		{
			// Writes the field directly instead of using the deployingMissile setter, so enabling
			// never requests a mode change.
			sharedContext.isDeployingMissile = false;
			sharedContext.utilMovingObliteratorMissile.OnDisable();
		}

		base.OnEnable();
	}

	public override void OnDisable()
	{
		base.OnDisable();
	}

	public override UISceneInputHandler.ModeChange Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{	
		return !deployingMissile ? base.Update(pointerInsideScene, uiSceneInputInfo) : new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);
	}

#endregion

#region Properties

	public bool deployingMissile
	{
		get { return sharedContext.isDeployingMissile; }
		set
		{
			// Only a real change has an effect. Turning deployment on forces selecting mode;
			// turning it off only updates the flag.
			if (value != sharedContext.isDeployingMissile)
			{
				sharedContext.isDeployingMissile = value;
				if (sharedContext.isDeployingMissile)
				{
					// To avoid going back into moving mode when left click down, we go to selecting mode
					sceneInput.mode = UISceneInput.Mode.Selecting;
				}
			}
		}
	}

	protected ObliteratorController obliterator
	{
		get
		{ 
			// Null when the structure is not an ObliteratorController.
			return (structure as ObliteratorController);
		}
	}
#endregion

#region Private members

	protected UISceneInputHandlerObliteratorSharedContext sharedContext { get; private set; }

#endregion
}
