/*
 * Abstract base for scene input handlers. Subclasses implement Update and ProcessInput, and each
 * returns a ModeChange whose change flag says whether a switch to another UISceneInput mode is
 * wanted. The UIManager and UISceneInput given at construction are kept for the handler's
 * lifetime. The drag-select and radial-menu accessors read through to the scene input on every
 * use, so the helpers below always act on its current objects. Subclasses call OnEnable and
 * OnDisable around a period of use, and OnDisable clears the unit under the pointer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class UISceneInputHandler
{
    public abstract ModeChange Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo);

    public abstract ModeChange ProcessInput(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo);

    public event Action<UISceneInputHandler, string> OnRelocateFailed;

    /// <summary>
    /// Published for callers; subclasses refresh it each frame, and OnDisable resets it to null.
    /// </summary>
    public IUnit unitUnderPointer { get; protected set; }


    public UISceneInputHandler(UIManager ui, UISceneInput si)
    {
        userInterface = ui;
        sceneInput = si;
    }

    protected UIManager userInterface { get; private set; }

    protected UISceneInput sceneInput { get; private set; }

    protected UIDragSelect dragSelect
    {
        get { return sceneInput.dragSelect; }
    }

    protected RadialMenuPC radialMenuPC
    {
        get { return sceneInput.radialMenuPC; }
    }

    public virtual void OnEnable()
    {
    }

    public virtual void OnDisable()
    {
        unitUnderPointer = null;
    }

    protected void SelectUnit(IUnit unit, IUnitProxy unitProxy)
    {
        SelectUnit(userInterface, unit, unitProxy);
    }

    protected static void SelectUnit(UIManager userInterface, IUnit unit, IUnitProxy unitProxy)
    {
        // For a prison cell, the controller records whether the selection came through its trap.
        // That is true when the proxy is a PrisonTrap, or a MoveDestination whose mover is a
        // PrisonTrap. The flag is set before UIManager.SelectUnit runs.
        var unitIsPrisonCell = unit as PrisonController != null;
        if (unitIsPrisonCell)
        {
            var trapSelected = unitProxy as PrisonTrap != null;
            if (!trapSelected && unitProxy is MoveDestination)
            {
                trapSelected = (unitProxy as MoveDestination).mover is PrisonTrap;
            }

            (unit as PrisonController).IsTrapSelected = trapSelected;
        }

        userInterface.SelectUnit(unit);
    }

    protected void NotifyRelocateFailed(string messageKey = null)
    {
        // Does nothing when there are no subscribers; a null messageKey is passed through
        // unchanged.
        if (OnRelocateFailed != null)
        {
            OnRelocateFailed(this, messageKey);
        }
    }

    protected virtual void EnableDragging(Vector3 pointerDragStart, bool additive)
    {
        // StartDrag runs only on the first call, so repeated calls during one drag keep the
        // original start point. The selection is refreshed on every call.
        if (!dragSelect.dragging)
        {
            dragSelect.StartDrag(pointerDragStart);
        }

        dragSelect.UpdateDragSelection(additive);
    }

    protected virtual void DisableDragging()
    {
        if (dragSelect.dragging)
        {
            dragSelect.EndDrag();
        }

        // The selection refresh with additive false runs even when no drag was active.
        dragSelect.UpdateDragSelection(false);
    }

    protected virtual void UpdateDragging(bool additive)
    {
        dragSelect.UpdateDrag();
        dragSelect.UpdateDragSelection(additive);
    }

    protected virtual void DisableRadialMenuPC()
    {
        if (radialMenuPC.isShown)
        {
            radialMenuPC.HideRadialMenu();
        }
    }

    protected virtual void DisableDraggingAndRadialMenuPC()
    {
        if (dragSelect.dragging)
        {
            DisableDragging();
        }

        if (radialMenuPC.isShown)
        {
            this.DisableRadialMenuPC();
        }
    }

    /// <summary>
    /// Result of Update and ProcessInput: change false means stay in the current mode. For the none
    /// value, the Selecting mode only fills the field.
    /// </summary>
    public struct ModeChange
    {
        public bool                change;
        public UISceneInput.Mode mode;

        public ModeChange(UISceneInput.Mode mode)
        {
            this.change = true;
            this.mode   = mode;
        }

        public ModeChange(bool change, UISceneInput.Mode mode)
        {
            this.change = change;
            this.mode   = mode;
        }

        public static ModeChange none
        {
            get { return new ModeChange(false, UISceneInput.Mode.Selecting); }
        }
    }
}
