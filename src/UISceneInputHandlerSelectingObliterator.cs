/*
 * Extends the selecting handler so that, with an obliterator selected, the player can deploy its
 * missile. The deploying flag lives in a shared context, and the setter, OnEnable, OnDisable and
 * ProcessInput start or stop the context's missile util to match it. While deploying, Update and
 * ProcessInput hand the frame to that util instead of running base selection. Update asks for
 * plain Selecting mode once the selection is no longer an obliterator.
 */
using UnityEngine;

public class UISceneInputHandlerSelectingObliterator : UISceneInputHandlerSelecting, IUISceneInputHandlerObliterator
{
    public UISceneInputHandlerSelectingObliterator(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, UISceneInputHandlerObliteratorSharedContext context) : base(ui, si, actionPlaceholderManager)
    {
        sharedContext = context;
    }

    /// <summary>
    /// Only a real change of value starts or stops the missile util, so setting the same value
    /// again is harmless.
    /// </summary>
    public bool deployingMissile
    {
        get { return sharedContext.isDeployingMissile; }
		set
        {
            if (value != sharedContext.isDeployingMissile)
            {
                sharedContext.isDeployingMissile = value;

				if (sharedContext.isDeployingMissile)
                {
					sharedContext.utilMovingObliteratorMissile.OnEnable(obliterator);
				}
                else
                {
					sharedContext.utilMovingObliteratorMissile.OnDisable();
				}
            }
        }
    }

	/// <summary>
	/// Null when the selected structure is not an ObliteratorController, which makes Update leave
	/// this mode.
	/// </summary>
	protected ObliteratorController obliterator
    {
        get { return userInterface.selectedStructure as ObliteratorController; }
    }

    protected UISceneInputHandlerObliteratorSharedContext sharedContext { get; private set; }
    
	public override void OnEnable()
	{
		base.OnEnable();

        // The flag may already be set in the shared context, so the util is restarted against the
        // current obliterator.
        if (sharedContext.isDeployingMissile)
        {
			sharedContext.utilMovingObliteratorMissile.OnEnable(obliterator);
        }
	}

    public override void OnDisable()
    {
        if (sharedContext.isDeployingMissile)
        {
            sharedContext.isDeployingMissile = false;
            sharedContext.utilMovingObliteratorMissile.OnDisable();
        }

		base.OnDisable();
    }

    public override ModeChange Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
    {
        if (obliterator == null)
        {
            return new ModeChange(UISceneInput.Mode.Selecting);
        }
        else if (sharedContext.isDeployingMissile)
        {
            utilPointer.ClearUnit();

            sharedContext.utilMovingObliteratorMissile.Update(pointerInsideScene, uiSceneInputInfo);

            return ModeChange.none;
        }
        else
            return base.Update(pointerInsideScene, uiSceneInputInfo);
    }

    public override ModeChange ProcessInput(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
    {        
        if (sharedContext.isDeployingMissile)
        {
            // Dragging and the radial menu are shut every frame so they cannot interfere with
            // missile placement.
            DisableDraggingAndRadialMenuPC();

            switch (sharedContext.utilMovingObliteratorMissile.ProcessInput(pointerInsideScene))
            {
                case UISceneInputUtilMovingObliteratorMissile.ProcessInputAction.None:
                    return ModeChange.none;
                case UISceneInputUtilMovingObliteratorMissile.ProcessInputAction.Disable:
					sharedContext.isDeployingMissile = false;
					sharedContext.utilMovingObliteratorMissile.OnDisable();
                    return ModeChange.none;
            }

            return ModeChange.none;
        }
        else
            return base.ProcessInput(pointerInsideScene, uiSceneInputInfo);
    }    
}
