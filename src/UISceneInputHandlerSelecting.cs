using UnityEngine;
using UnityEngine.EventSystems;
using Extensions.UnityEngine;

/// <summary>
/// Selection handler: a press on a structure is held until release or a drag past the threshold,
/// and a press elsewhere starts a drag-box when keyboard input is in use.
/// </summary>
public class UISceneInputHandlerSelecting : UISceneInputHandler
{
    protected UISceneInputUtilPointer utilPointer;

    public UISceneInputHandlerSelecting(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager) : base(ui, si)
    {
        canDeselelect = true;
        // The two vertical offsets are passed through for the action placeholder, one for when the
        // pointer is over a unit and one for when it is not.
        utilPointer = new UISceneInputUtilPointer(actionPlaceholderManager, ui.gameSettings.unit.onUnitActionVerticalOffset, ui.gameSettings.unit.offUnitActionVerticalOffset);
        utilPointer.EnableHighlighting();
    }

    protected bool canDeselelect { get; set; }
    protected bool pointerKeyDown { get; set; }
    protected Vector3 pointerDragStart { get; set; }

    /// <summary>
    /// Each time the handler becomes active it starts with no pending press and no radial menu, so
    /// an earlier press can't carry over.
    /// </summary>
    public override void OnEnable()
    {
        DisableRadialMenuPC();
        pointerKeyDown = false;
        utilPointer.DisableActionPlaceholder();
        UpdateHightlighting();
    }

    /// <summary>
    /// Clears the pointer's action and unit so that nothing stays highlighted or pending while
    /// another handler runs.
    /// </summary>
    public override void OnDisable()
    {
        pointerKeyDown = false;
        utilPointer.SetAction(null);
        utilPointer.DisableActionPlaceholder();
        utilPointer.ClearUnit();
    }

    public override ModeChange Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
    {
        // While a press is pending the hit under the pointer is frozen, so the release acts on the
        // unit that was pressed even if the pointer moved off it.
        if (!pointerKeyDown)
        {
            utilPointer.UpdateHit(pointerInsideScene, uiSceneInputInfo, sceneInput.interactiveLayerMask, null);
            utilPointer.Update(pointerInsideScene);
        }

        unitUnderPointer = utilPointer.unitUnderPointer;

        UpdateHightlighting();

        return ModeChange.none;
    }

    public override ModeChange ProcessInput(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
    {
        // when pointer is not inside scene windown we cannot select - but could still be dragging selection
        if (pointerInsideScene == false && !pointerKeyDown && !dragSelect.dragging)
            return ModeChange.none;

        // A right click cancels things in a fixed order: drag first, then radial menu, then
        // selection, so one click undoes only the innermost state.
        if (InputExtensions.GetMouseButtonClick(1, 5f))
        {
            pointerKeyDown = false;
            // cancel any drag
            if (dragSelect.dragging)
                DisableDragging();
            // or hide radial menu
            else if (radialMenuPC.isShown)
                radialMenuPC.HideRadialMenu();
            // can't deselect if unit or building has an action start e.g. under construction
            else if (canDeselelect)
                userInterface.DeselectUnit();

            return ModeChange.none;
        }

        // when action is displayed we can't move mouse as normal
        if (RadialMenuCon.isAnyRadialMenuShown)
        {
            if (!InputManager.PointerKeyHeld())
                pointerKeyDown = false;

            return ModeChange.none;
        }

        // when a window is shown we can't move mouse as normal
        if (UIManager.instance.IsAnyWindowShown || radialMenuPC.isShown)
        {
            pointerKeyDown = false;
            DisableDragging();
            return ModeChange.none;
        }

#region Dragging
        // A drag that is selecting takes priority over the pending-press logic below, so
        // pointerKeyDown is dropped here.
        if (dragSelect.dragging && dragSelect.selecting) // drag is also being used to select structures on screen
        {
            pointerKeyDown = false;

            // enable selected structures rather than first
            var additive = InputManager.ModifyMultipleSelectionKeyHeld();

            if (InputManager.PointerKeyHeld())
            {
                this.UpdateDragging(additive);
            }
            else
            {
                // complete selecting
                this.UpdateDragging(additive);

                // if no selected structures let's just deselect
                if (dragSelect.DragContainedStructuresCount() == 0)
                {
                    if (!additive)
                        userInterface.DeselectUnit();
                }
                else if (dragSelect.DragContainedStructuresCount() == 1)
                {
                    // A single structure is selected directly rather than through a
                    // MultipleStructuresUnit wrapper.
                    var multipleStructuresEnumerator = dragSelect.dragContainedStructures.GetEnumerator();
                    multipleStructuresEnumerator.MoveNext();

                    if (!additive)
                        SelectUnit(multipleStructuresEnumerator.Current, null);
                    else
                        userInterface.AddToSelectedStructures(multipleStructuresEnumerator.Current);

                    multipleStructuresEnumerator.Dispose();
                }
                // if it's not an additive (extend selection drag) i.e. we're dragging again and adding to existing selection we can just set this
                else if (!additive)
                {
                    var multipleStructuresUnit = new MultipleStructuresUnit();
                    // The Reference/Dereference pair keeps the group alive while SelectUnit takes
                    // its own reference; dropping Reference could free the group too early.
                    multipleStructuresUnit.Reference();
                    multipleStructuresUnit.AddStructures(dragSelect.dragContainedStructures);
                    SelectUnit(multipleStructuresUnit, null);
                    multipleStructuresUnit.Dereference();
                }
                // else we need to do more
                else if (userInterface.selectedMultipleStructures != null)
                {
                    foreach (var structure in dragSelect.dragContainedStructures)
                    {
                        userInterface.selectedMultipleStructures.AddStructure(structure);
                    }
                }
                else if (userInterface.selectedStructure != null)
                {
                    var multipleStructuresUnit = new MultipleStructuresUnit();
                    multipleStructuresUnit.Reference();
                    multipleStructuresUnit.AddStructure(userInterface.selectedStructure);

                    foreach (var structure in dragSelect.dragContainedStructures)
                    {
                        multipleStructuresUnit.AddStructure(structure);
                    }

                    SelectUnit(multipleStructuresUnit, null);
                    multipleStructuresUnit.Dereference();
                }
                else
                {
                    var multipleStructuresUnit = new MultipleStructuresUnit();
                    multipleStructuresUnit.Reference();
                    multipleStructuresUnit.AddStructures(dragSelect.dragContainedStructures);
                    SelectUnit(multipleStructuresUnit, null);
                    multipleStructuresUnit.Dereference();
                }

                // disable dragging
                DisableDragging();
            }
        }
        else if (!pointerKeyDown) // if we havn't defined a distinct pointer down action then look for it
        {
            // While canDeselelect is false (for example a structure under construction), presses
            // don't start a selection or a drag.
            if (canDeselelect && InputManager.PointerKeyDown())
            {
                pointerKeyDown = true;
                // start drag
                // only used for something under keyboard
                if (uiSceneInputInfo.keyboardInput)
                {
                    pointerDragStart = Input.mousePosition;
                    // A press on a structure doesn't start a drag-box; it waits to see whether it
                    // becomes a click or a drag-off.
                    if (!(utilPointer.unitUnderPointer is StructureController))
                    {
                        var additive = InputManager.ModifyMultipleSelectionKeyHeld();
                        EnableDragging(Input.mousePosition, additive);
                    }
                }
            }
            else if (dragSelect.dragging)
            {
                if (InputManager.PointerKeyHeld())
                {
                    // enable selected structures rather than first
                    var additive = InputManager.ModifyMultipleSelectionKeyHeld();

                    this.UpdateDragging(additive);
                }
                else
                {
                    this.DisableDragging();
                }
            }
        }
#endregion
        // we have previously defined a distinct pointer action
        else
        {
            // we started the pointer down action on a unit
            if (utilPointer.unitUnderPointer != null)
            {
                // we havn't finished with our units action so don't pick it up if dragged off or shifting
                if (uiSceneInputInfo.keyboardInput && InputManager.PointerKeyHeld())
                {
                    if (utilPointer.unitUnderPointer is StructureController)
                    {
                        var currentDragDistance = Vector2.Distance(pointerDragStart, Input.mousePosition);

                        // structures don't support multi select so they have precedent, gun emplacement does support multiselect, so we should support building a trench of guns
                        if (EventSystem.current.pixelDragThreshold <= currentDragDistance && !InputManager.ModifyMultipleSelectionKeyHeld())
                        {
                            pointerKeyDown = false;
                            SelectUnit(utilPointer.unitUnderPointer, utilPointer.unitProxyUnderPointer);
                            radialMenuPC.QueueShowRadialMenu(utilPointer.unitUnderPointer as StructureController);
                        }
                    }
                    else
                    {
                        // enable selected structures rather than first
                        var additive = InputManager.ModifyMultipleSelectionKeyHeld();
                        this.UpdateDragging(additive);
                    }
                }
                else if (InputManager.PointerKeyUp())
                {
                    pointerKeyDown = false;

                    // enable selected structures rather than first
                    if (!InputManager.ModifyMultipleSelectionKeyHeld())
                    {
                        SelectUnit(utilPointer.unitUnderPointer, utilPointer.unitProxyUnderPointer);
                    }
                    // enable selected structures rather than first
                    else if (IsMutliSelectableStructureUnderPointer(utilPointer.unitUnderPointer, utilPointer.unitProxyUnderPointer))
                    {
                        userInterface.ToggleFromSelectedStructures((StructureController)utilPointer.unitUnderPointer);
                    }
                }
            }
            else if (uiSceneInputInfo.keyboardInput)
            {
                // enable selected structures rather than first
                var additive = InputManager.ModifyMultipleSelectionKeyHeld();

                if (InputManager.PointerKeyHeld())
                {
                    // we don't know if the player wants to select the structure under the pointer, so let's not deselect yet
                    if (dragSelect.dragging)
                    {
                        UpdateDragging(additive);
                        // pointer key down only applies if not selecting but dragging
                        if (dragSelect.selecting)
                            pointerKeyDown = false;
                    }
                }
                else
                {
                    // we didn't start a drag select on an object and there's no object to start holding MouseButton.Left on
                    pointerKeyDown = false;

                    if (dragSelect.dragging)
                        DisableDragging();

                    // Releasing on empty ground deselects, unless the multi-select key keeps the
                    // current selection.
                    if (!additive)
                        userInterface.DeselectUnit();
                }
            }
        }


        // Safety reset: once the button is up, no pending press survives into the next frame,
        // whatever branch ran.
        if (!InputManager.PointerKeyHeld())
        {
            pointerKeyDown = false;
        }

        return ModeChange.none;
    }

    /// <summary>
    /// Hover highlight is off during a selecting drag, while multi-select is held over anything but
    /// a structure, and while the radial menu is shown.
    /// </summary>
    protected void UpdateHightlighting()
    {
        // or while we're radial menu open we don't pick it up
        if ((dragSelect.dragging && dragSelect.selecting) ||
       ((InputManager.ModifyMultipleSelectionKeyHeld() && !(utilPointer.unitUnderPointer is StructureController)) ||
       radialMenuPC.isShown))
        {
            utilPointer.DisableHighlighting();
        }
        else
        {
            utilPointer.EnableHighlighting();
        }
    }

    /// <summary>
    /// A prison counts as multi-selectable only when the pointer is on the prison itself and not on
    /// its PrisonTrap proxy.
    /// </summary>
    protected bool IsMutliSelectableStructureUnderPointer(IUnit unit, IUnitProxy unitProxy)
    {
        if (unit != null && unit is StructureController)
        {
            var prison = unit as PrisonController;
            if (prison != null)
            {
                var prisonTrap = unitProxy as PrisonTrap;
                return prisonTrap == null;
            }
            else
                return true;
        }
        return false;
    }


    /// <summary>
    /// HACK: for temporary fix for selection while dragging highlighting
    /// </summary>
    /// <param name="pointerDragStart"></param>
    protected override void EnableDragging(Vector3 pointerDragStart, bool additive)
    {
        // Highlighting is turned off before the base starts the drag, so no hover highlight shows
        // while the box is drawn.
        this.utilPointer.DisableHighlighting();
        base.EnableDragging(pointerDragStart, additive);
    }

    /// <summary>
    /// HACK: for temporary fix for selection while dragging highlighting
    /// </summary>
    protected override void DisableDragging()
    {
        base.DisableDragging();
        this.utilPointer.EnableHighlighting();
    }


}
