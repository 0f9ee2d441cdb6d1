/*
 * Extends the selecting handler for a selected prison, with the trap-deploying flag kept in a
 * shared context. Turning the flag on switches scene input straight to Relocating mode. While the
 * flag stays set, Update turns off dragging and the radial menu and asks for Selecting mode
 * instead of running base selection.
 */
using UnityEngine;

public class UISceneInputHandlerSelectingPrison : UISceneInputHandlerSelecting, IUISceneInputHandlerPrison
{
    public UISceneInputHandlerSelectingPrison(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, UISceneInputHandlerPrisonSharedContext context) : base(ui, si, actionPlaceholderManager)
    {
        sharedContext = context;
    }

    /// <summary>
    /// Only a false-to-true change touches the mode; clearing the flag just stores it.
    /// </summary>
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
                    sceneInput.mode = UISceneInput.Mode.Relocating;
                }
            }
        }
    }

    protected PrisonController prison
    {
        get { return userInterface.selectedStructure as PrisonController; }
    }

    protected UISceneInputHandlerPrisonSharedContext sharedContext { get; private set; }

    public override ModeChange Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
    {
        // just an example for pattern used with action input handlers
        if (deployingPrisonTrap)
        {
            DisableDraggingAndRadialMenuPC();
            return new ModeChange(UISceneInput.Mode.Selecting);
        }
        else
            return base.Update(pointerInsideScene, uiSceneInputInfo);
    }
}
