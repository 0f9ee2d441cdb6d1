/*
 * Handles scene input while an HQ is the selected structure, building on the print-building
 * selection handler. On each update, an HQ that is neither on the ground nor landing turns off
 * dragging and the radial menu, then switches input to Moving mode. Deselecting stays blocked for
 * as long as the HQ is deploying.
 */
using UnityEngine;

public class UISceneInputHandlerSelectingHQ : UISceneInputHandlerSelectingPrintBuilding {

    /// <summary>
    /// This is null when the selected structure is not an HQController, and Update then leaves all
    /// handling to the base handler.
    /// </summary>
    protected HQController hq {
        get {
            return userInterface.selectedStructure as HQController;
        }
    }

    public UISceneInputHandlerSelectingHQ(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, UISceneInputHandlerRallyPointSharedContext context) 
        : base(ui, si, actionPlaceholderManager, context) {
    }

    public override void OnEnable() {
        base.OnEnable();
        canDeselelect = !hq.isDeploying;
    }

    public override UISceneInputHandler.ModeChange Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo) {
        if (hq == null) {
            return base.Update(pointerInsideScene, uiSceneInputInfo);
        }

        if (!hq.IsOnGround() && !hq.IsLanding()) {
            DisableDraggingAndRadialMenuPC();
            return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Moving);
        }

        // This is re-checked every frame so that deselecting becomes possible again once
        // deployment ends.
        if (hq.isDeploying) {
            canDeselelect = false;
        } else {
            canDeselelect = true;
        }

        return base.Update(pointerInsideScene, uiSceneInputInfo);
    }
}
