/*
 * Moving handler for a prison that can switch into deploying its trap, with the deploy flag and
 * trap util kept in a shared context. While the flag is set, Update and ProcessInput go to the
 * trap util instead of the base moving logic, and the moving visuals stay off. Turning deployment
 * off through deployingPrisonTrap queues a return to selecting mode for the next normal Update.
 * Unlike the obliterator and print-building handlers, enabling resumes an active deployment, and
 * disabling ends it.
 */
using UnityEngine;

#region Context

public class UISceneInputHandlerPrisonSharedContext
{
	public bool isDeployingPrisonTrap;

	public UISceneInputHandlerPrisonSharedContext(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager)
	{
		utilMovingPrisonTrap = new UISceneInputUtilMovingPrisonTrap(ui, si, actionPlaceholderManager);
	}

	public UISceneInputUtilMovingPrisonTrap utilMovingPrisonTrap { get; private set; }
}

#endregion

public class UISceneInputHandlerMovingPrison : UISceneInputHandlerMoving, IUISceneInputHandlerPrison
{
	/// <summary>
	/// Set when trap deployment is switched off. It is reset on enable and disable, so it only
	/// affects the current activation.
	/// </summary>
	private bool queueChangeToSelectingMode;

	public UISceneInputHandlerMovingPrison(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, bool relocating, UISceneInputHandlerPrisonSharedContext context) : base(ui, si, actionPlaceholderManager, relocating)
	{
		sharedContext = context;
	}

#region Monobehaviour

	public override void OnEnable()
	{
		base.OnEnable();

		queueChangeToSelectingMode = false;

		if (sharedContext.isDeployingPrisonTrap)
		{
			// Resumes a deployment left on in the shared context, using the current prison's trap.
			sharedContext.utilMovingPrisonTrap.OnEnable(prison.trap);
		}
	}

	public override void OnDisable()
	{
		queueChangeToSelectingMode = false;

		if (sharedContext.isDeployingPrisonTrap)
		{
			sharedContext.isDeployingPrisonTrap = false;
			sharedContext.utilMovingPrisonTrap.OnDisable();
		}

		base.OnDisable();
	}

	public override UISceneInputHandler.ModeChange Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{
		// A structure that is not a PrisonController ends this mode at once.
		if (prison == null)
		{
			return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);
		}

		if (sharedContext.isDeployingPrisonTrap)
		{
			// Make sure things like sfx and unit under point are remains off/null
			utilPointer.DisableHighlighting();
			utilMoving.DisablePointerDestination();
			utilMoving.DisableSectorHighlighting();
			utilMoving.DisableHiveRangesHighlighting();

			sharedContext.utilMovingPrisonTrap.Update(pointerInsideScene, uiSceneInputInfo);
			// While deploying, unitUnderPointer reflects the trap util's target rather than the
			// moving pointer's.
			unitUnderPointer = sharedContext.utilMovingPrisonTrap.unitUnderPointer;

			return UISceneInputHandler.ModeChange.none;
		}

		// Restores the moving visuals that the deployment branch switched off.
		utilPointer.DisableHighlighting();
		utilMoving.EnablePointerDestination();
		utilMoving.EnableSectorHighlighting();
		utilMoving.EnableHiveRangesHighlighting();

		// Check if needs to get back to selection mode (pri deployment)
		if (queueChangeToSelectingMode)
		{
			return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);
		}

		return base.Update(pointerInsideScene, uiSceneInputInfo);
	}

	public override UISceneInputHandler.ModeChange ProcessInput(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{
		if (sharedContext.isDeployingPrisonTrap)
		{
			// Only a Disable result leaves for selecting mode. While deploying, no input reaches
			// the base handler.
			switch (sharedContext.utilMovingPrisonTrap.ProcessInput(pointerInsideScene, uiSceneInputInfo.mouseHit, uiSceneInputInfo.mouseTerrainHit))
			{
				case UISceneInputUtilMovingPrisonTrap.ProcessInputAction.None:
					return UISceneInputHandler.ModeChange.none;

				case UISceneInputUtilMovingPrisonTrap.ProcessInputAction.Disable:
					return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);

				default:
					return UISceneInputHandler.ModeChange.none;
			}
		}

		return base.ProcessInput(pointerInsideScene, uiSceneInputInfo);
	}

#endregion

#region Public properties

	public bool deployingPrisonTrap
	{
		get { return sharedContext.isDeployingPrisonTrap; }
		set
		{
			if (value != sharedContext.isDeployingPrisonTrap)
			{
				sharedContext.isDeployingPrisonTrap = value;
				if (sharedContext.isDeployingPrisonTrap)
				{
					// Turning deployment on enables the trap util at once. Turning it off disables
					// the util and queues the return to selecting mode.
					sharedContext.utilMovingPrisonTrap.OnEnable(prison.trap);
				}
				else
				{
					sharedContext.utilMovingPrisonTrap.OnDisable();
					queueChangeToSelectingMode = true;
				}
			}
		}
	}

	protected PrisonController prison
	{
		get
		{ 
			return (structure as PrisonController);
		}
	}
#endregion

#region Private members

	protected UISceneInputHandlerPrisonSharedContext sharedContext { get; private set; }

#endregion
}
