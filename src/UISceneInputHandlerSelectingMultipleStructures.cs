/*
 * Adds no behaviour of its own, so all input is handled by the base selecting handler.
 */
using UnityEngine;

public class UISceneInputHandlerSelectingMultipleStructures : UISceneInputHandlerSelecting {

    public UISceneInputHandlerSelectingMultipleStructures(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager) : base(ui, si, actionPlaceholderManager) {
    }
}
