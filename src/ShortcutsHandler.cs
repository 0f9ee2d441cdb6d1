/*
 * Maps keyboard shortcuts to selection, camera and UI actions for the current unit. InternalUpdate
 * polls them once per frame. The class keeps ten control-group slots and four saved camera
 * positions. A slot holds either a single structure or its own copy of a multi-structure unit.
 * Event subscriptions on the stored unit clear or collapse the slot when the unit dies, stops
 * being interactive or shrinks to one structure. One pending binding plus a timer turn a second
 * press of the same select key into a camera jump, and OnLoadFinished must follow LoadGame to
 * reattach the subscriptions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Extensions.UnityEngine;

public class ShortcutsHandler : ISaveLoad
{
	#region References
	private UIManager _UIManager;
	private GameLogic _GameLogic;
	#endregion

	/// <summary>
	/// Slots for the SaveUnit/SelectUnit bindings 0 to 9. Entries are only a StructureController, a
	/// referenced MultipleStructuresUnit copy, or null.
	/// </summary>
	private IUnit[] _SavedUnitArray = new IUnit[10];
	/// <summary>
	/// Binding waiting for its second press, or null when none is pending. Only one binding can be
	/// pending at a time.
	/// </summary>
	private EKeyBinding? _doubleClickKey = null;
	/// <summary>
	/// Seconds since _doubleClickKey was set, counted with unscaled time so time scaling does not
	/// stretch the window.
	/// </summary>
	private float _doubleClickTimer = 0;
	/// <summary>
	/// Point-of-interest positions for the four SaveMapPosition bindings. Vector3.zero is treated
	/// as an empty slot by the GoTo bindings.
	/// </summary>
	private Vector3[] _SavedMapPositions = new Vector3[4];

	/// <summary>
	/// Receives the slot index and the slot's new content, which is null when the slot was cleared.
	/// </summary>
	public Action<int, IUnit> OnControlGroupChanged;

	/// <summary>
	/// Returns the live array itself, so writes through it skip the subscriptions that
	/// SetControlGroup manages.
	/// </summary>
	public IUnit[] SavedUnitArray
	{
		get { return _SavedUnitArray; }
	}

	/// <summary>
	/// Must be called before any other method, since they dereference both references.
	/// </summary>
	public void Init(UIManager Manager, GameLogic Logic)
	{
		_UIManager = Manager;
		_GameLogic = Logic;
	}

	public void InternalUpdate(IUnit Unit)
	{
		// With no key pressed or held, only the double-press timer advances, so a pending press
		// can still expire.
		if (InputManager.anyKeyDown == false && InputManager.anyKey == false)
		{
			UpdateDoubleClick();
			return;
		}

		// Camera-position and minimap shortcuts also run here, ahead of the selection shortcuts.
		InternalUpdateDeploying(Unit);

		// indicate selected unit
		if (Unit.IsNull() == false &&  InputManager.GetKeyBindingDown(EKeyBinding.IndicateSelectedUnit) == true)
		{
			ShowUnitIndicator(Unit);
		}

		// Cycle selected structure
		if (Unit is StructureController)
		{
			// Cycling through units of the same type only applies while a structure is selected.
			if (InputManager.GetKeyBindingDown(EKeyBinding.PreviousStructure) == true)
			{
				_UIManager.SelectPreviousUnitOfSameType();
			}

			if (InputManager.GetKeyBindingDown(EKeyBinding.NextStructure) == true)
			{
				_UIManager.SelectNextUnitOfSameType();
			}
		}

		// Save selected unit
		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveUnit0) == true)
		{
			// Stores the current selection in the slot. A null selection, or a type other than a
			// structure or group, empties the slot.
			SetControlGroup(0, Unit);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveUnit1) == true)
		{
			SetControlGroup(1, Unit);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveUnit2) == true)
		{
			SetControlGroup(2, Unit);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveUnit3) == true)
		{
			SetControlGroup(3, Unit);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveUnit4) == true)
		{
			SetControlGroup(4, Unit);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveUnit5) == true)
		{
			SetControlGroup(5, Unit);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveUnit6) == true)
		{
			SetControlGroup(6, Unit);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveUnit7) == true)
		{
			SetControlGroup(7, Unit);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveUnit8) == true)
		{
			SetControlGroup(8, Unit);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveUnit9) == true)
		{
			SetControlGroup(9, Unit);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectMothership))
		{
			// The first press selects the unit and flashes its minimap indicator. A second press
			// within DOUBLE_CLICK_TIME moves the camera to it instead. If selection fails, both
			// are skipped and the double-press state is untouched.
			IUnit HQ = _GameLogic.player.structures.hq;
			if (SelectUnit(HQ))
			{
				if (IsDoubleClick(EKeyBinding.SelectMothership))
				{
					_GameLogic.mainCamera.SetPointOfInterestPosition(HQ.gameObject.transform.position);
				}
				else
				{
					ShowUnitIndicator(HQ);
				}
			}
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectStellarBridge))
		{
			IUnit portal = _GameLogic.player.structures.Portal;
			if (SelectUnit(portal))
			{
				if (IsDoubleClick(EKeyBinding.SelectStellarBridge))
				{
					_GameLogic.mainCamera.SetPointOfInterestPosition(portal.gameObject.transform.position);
				}
				else
				{
					ShowUnitIndicator(portal);
				}
			}
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectFlyingStructure))
		{
			// The current selection is passed as a StructureController, or null if it is not one,
			// for GetNextFlyingStructure to work from.
			IUnit flyingStructure = _GameLogic.player.structures.GetNextFlyingStructure(Unit as StructureController);
			if (SelectUnit(flyingStructure))
			{
				ShowUnitIndicator(flyingStructure);
			}
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectUnit0) == true)
		{
			// The binding is passed along so a double press is only recognised on the same number
			// key.
			SelectControlGroup(0, EKeyBinding.SelectUnit0);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectUnit1) == true)
		{
			SelectControlGroup(1, EKeyBinding.SelectUnit1);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectUnit2) == true)
		{
			SelectControlGroup(2, EKeyBinding.SelectUnit2);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectUnit3) == true)
		{
			SelectControlGroup(3, EKeyBinding.SelectUnit3);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectUnit4) == true)
		{
			SelectControlGroup(4, EKeyBinding.SelectUnit4);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectUnit5) == true)
		{
			SelectControlGroup(5, EKeyBinding.SelectUnit5);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectUnit6) == true)
		{
			SelectControlGroup(6, EKeyBinding.SelectUnit6);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectUnit7) == true)
		{
			SelectControlGroup(7, EKeyBinding.SelectUnit7);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectUnit8) == true)
		{
			SelectControlGroup(8, EKeyBinding.SelectUnit8);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SelectUnit9) == true)
		{
			SelectControlGroup(9, EKeyBinding.SelectUnit9);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.ResearchCenter) == true)
		{
			_UIManager.ToggleUIResearchWindow();
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.Progress) == true)
		{
			_UIManager.ToggleUIProgressWindow();
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.Database) == true)
		{
			_UIManager.ToggleUIDatabaseWindow();
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.MessageLog) == true)
		{
			_UIManager.ToggleUIMessageLogWindow();
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.InfluencePanel) == true)
		{
			_UIManager.ToggleUIInfluencePanel();
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.ResourcePanel) == true)
		{
			_UIManager.ToggleUIPortalResourcesOn();
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.StellarBridgePanel) == true)
		{
			_UIManager.ToggleUIPortalStagesOn();
		}

        if (InputManager.GetKeyBindingDown(EKeyBinding.QuickSave))
        {
            _GameLogic.QuickSave();
        }

        if (InputManager.GetKeyBindingDown(EKeyBinding.QuickLoad))
        {
            _GameLogic.QuickLoad();
        }

		// Runs last so the press that armed a double press this frame does not cancel it, because
		// UpdateDoubleClick ignores the pending binding's own press.
		UpdateDoubleClick();
	}

	/// <summary>
	/// A stored MultipleStructuresUnit is never selected directly. A new copy is referenced for the
	/// duration of the selection and dereferenced afterwards, so the slot's copy and its
	/// subscriptions are left as they are. idx is not range-checked.
	/// </summary>
	public void SelectControlGroup(int idx, EKeyBinding binding)
	{
		IUnit unit = _SavedUnitArray[idx];
		if (unit is MultipleStructuresUnit)
		{
			unit = new MultipleStructuresUnit((MultipleStructuresUnit) unit);
			((MultipleStructuresUnit) unit).Reference();
		}

		if (SelectUnit(unit))
		{
			if (IsDoubleClick(binding))
			{
				FocusOnUnit(unit);
			}
			else
			{
				ShowUnitIndicator(unit);
			}
		}

		// Balances the Reference above whether or not selection succeeded.
		if (unit is MultipleStructuresUnit)
		{
			((MultipleStructuresUnit)unit).Dereference();
		}
	}

	/// <summary>
	/// Out-of-range indices are ignored, including the -1 the handlers pass when no slot matches.
	/// An unchanged slot is a no-op. Otherwise the old occupant is unsubscribed (and dereferenced
	/// if it is a group), and then the new unit is stored. Example: saving an unsupported unit type
	/// into slot 3 that holds a structure unsubscribes the structure, leaves the slot null and
	/// raises (3, null).
	/// </summary>
	private void SetControlGroup(int idx, IUnit unit)
	{
		if (0 > idx || idx >= _SavedUnitArray.Length)
			return;

		// Interfaces compare by reference. A slot holds its own group copy, so saving a group
		// again always replaces the copy with a new one.
		if (unit != _SavedUnitArray[idx])
		{
			bool changed = false;
			if (null != _SavedUnitArray[idx])
			{
				StructureController structure = _SavedUnitArray[idx] as StructureController;
				MultipleStructuresUnit multipleStructures = _SavedUnitArray[idx] as MultipleStructuresUnit;
				if (null != structure)
				{
					structure.died -= OnSavedStructureDied;
				}
				else if (null != multipleStructures)
				{
					multipleStructures.isInteractiveChanged -= OnSavedMultipleStructuresIsInteractiveChanged_Handler;
					multipleStructures.OnStructuresChanged -= OnSavedMultipleStructuresStructuresChanged_Handler;

					multipleStructures.Dereference();
				}
				_SavedUnitArray[idx] = null;
				changed = true;
			}

			StructureController newStructure = unit as StructureController;
			MultipleStructuresUnit newMultipleStructures = unit as MultipleStructuresUnit;
			if (null != newStructure)
			{
				_SavedUnitArray[idx] = newStructure;
				changed = true;
				newStructure.died += OnSavedStructureDied;
			}
			else if (null != newMultipleStructures)
			{
				// The slot keeps its own copy. It is referenced here and dereferenced when the
				// slot is replaced or cleared, and its first structure is preselected when it has
				// any.
				MultipleStructuresUnit copy = new MultipleStructuresUnit(newMultipleStructures);
				copy.Reference();
				if (0 < copy.structures.Count)
				{
					copy.SelectStructureAt(0);
				}
				_SavedUnitArray[idx] = copy;
				changed = true;

				copy.isInteractiveChanged += OnSavedMultipleStructuresIsInteractiveChanged_Handler;
				copy.OnStructuresChanged += OnSavedMultipleStructuresStructuresChanged_Handler;
			}

			// Raised only when something was removed or stored. Replacing null with an unsupported
			// type raises nothing.
			if (changed && null != OnControlGroupChanged)
			{
				OnControlGroupChanged(idx, _SavedUnitArray[idx]);
			}
		}
	}

	/// <summary>
	/// Clears the first slot holding the dead structure. A structure saved in two slots is
	/// subscribed twice, so each of the two calls clears the next matching slot.
	/// </summary>
	private void OnSavedStructureDied(IHealth health)
	{
		StructureController structure = health as StructureController;
		int idx = -1;
		for (int i = 0; i < _SavedUnitArray.Length; i++)
		{
			if ((_SavedUnitArray[i] as StructureController) == structure)
			{
				idx = i;
				break;
			}
		}
		SetControlGroup(idx, null);
	}

	private void OnSavedMultipleStructuresIsInteractiveChanged_Handler(IUnit unit)
	{
		// Only a change to non-interactive clears the slot. A group found in no slot gives -1,
		// which SetControlGroup ignores.
		if (false == unit.isInteractive)
		{
			MultipleStructuresUnit multipleStructures = unit as MultipleStructuresUnit;
			int idx = -1;
			for (int i = 0; i < _SavedUnitArray.Length; i++)
			{
				if ((_SavedUnitArray[i] as MultipleStructuresUnit) == multipleStructures)
				{
					idx = i;
					break;
				}
			}
			SetControlGroup(idx, null);
		}
	}

	/// <summary>
	/// Collapses the slot by the new count. With more than one structure the slot is kept. With
	/// exactly one, the slot becomes that structure if it is alive and interactive, and is cleared
	/// otherwise. With zero, the slot is cleared. Example: a group of three shrinks to one living
	/// structure, and the slot then holds that StructureController with a died subscription.
	/// </summary>
	private void OnSavedMultipleStructuresStructuresChanged_Handler(MultipleStructuresUnit multipleStructures, IList<StructureController> structures)
	{
		for (int i = 0; i < _SavedUnitArray.Length; i++)
		{
			if ((_SavedUnitArray[i] as MultipleStructuresUnit) == multipleStructures)
			{
				if (1 < structures.Count)
				{
					// Do nothing
				}
				else if (1 == structures.Count)
				{
					if (structures[0].IsAlive() && structures[0].isInteractive)
					{
						SetControlGroup(i, structures[0]);
					}
					else
					{
						SetControlGroup(i, null);
					}
				}
				else
				{
					SetControlGroup(i, null);
				}
				// Stops at the first match, because SetControlGroup has just replaced that slot.
				break;
			}
		}
	}

	private void FocusOnUnit(IUnit Unit)
	{
		// For a prison with its trap selected, the camera goes to the trap instead of the prison.
		if (Unit.IsNull() == false)
		{
			PrisonController prison = Unit as PrisonController;
			if (prison != null && prison.IsTrapSelected)
			{
				_GameLogic.mainCamera.SetPointOfInterestPosition(prison.trap.transform.position);
			}
			else
			{
				_GameLogic.mainCamera.SetPointOfInterestPosition(Unit.gameObject.transform.position);
			}
		}
	}

	public void InternalUpdateDeploying(IUnit Unit)
	{
		// Uses the held state rather than the press, so the camera keeps following the unit while
		// the key stays down.
		if (Unit.IsNull() == false && InputManager.GetKeyBinding(EKeyBinding.FocusOnSelectedUnit) == true)
		{
			FocusOnUnit(Unit);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveMapPosition1) == true)
		{
			// Records where the camera currently looks.
			_SavedMapPositions[0] = _GameLogic.mainCamera.PointOfInterest.transform.position;
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveMapPosition2) == true)
		{
			_SavedMapPositions[1] = _GameLogic.mainCamera.PointOfInterest.transform.position;
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveMapPosition3) == true)
		{
			_SavedMapPositions[2] = _GameLogic.mainCamera.PointOfInterest.transform.position;
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.SaveMapPosition4) == true)
		{
			_SavedMapPositions[3] = _GameLogic.mainCamera.PointOfInterest.transform.position;
		}

		// Empty (zero) positions are skipped, so an unset slot does not move the camera to the
		// origin.
		if (InputManager.GetKeyBindingDown(EKeyBinding.GoToMapPosition1) == true && _SavedMapPositions[0] != Vector3.zero)
		{
			_GameLogic.mainCamera.SetPointOfInterestPosition(_SavedMapPositions[0]);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.GoToMapPosition2) == true && _SavedMapPositions[1] != Vector3.zero)
		{
			_GameLogic.mainCamera.SetPointOfInterestPosition(_SavedMapPositions[1]);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.GoToMapPosition3) == true && _SavedMapPositions[2] != Vector3.zero)
		{
			_GameLogic.mainCamera.SetPointOfInterestPosition(_SavedMapPositions[2]);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.GoToMapPosition4) == true && _SavedMapPositions[3] != Vector3.zero)
		{
			_GameLogic.mainCamera.SetPointOfInterestPosition(_SavedMapPositions[3]);
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.MinimapZoom) == true)
		{
			_UIManager.ToggleUIMiniMapZoom();
		}

		if (InputManager.GetKeyBindingDown(EKeyBinding.MinimapLockRotation) == true)
		{
			_UIManager.ToggleUIMiniMapCameraLock();
		}
	}


	public void ShowUnitIndicator(IUnit Unit)
	{
		// Null units are skipped. Otherwise a structure indicator icon is shown on the minimap at
		// the unit's transform.
		if (Unit.IsNull() == false)
			GameLogic.instance.miniMapRenderer.ShowIcon(Unit.gameObject.transform, 0.0f, MiniMapRenderer.EMiniMapIcon.STRUCTURE_INDICATOR, MiniMapRenderer.EArrayOffset.STRUCTURE_INDICATOR, false);
	}

	/// <summary>
	/// Only non-null, interactive units are selected. The result tells callers whether to follow up
	/// with an indicator or a camera jump.
	/// </summary>
	private bool SelectUnit(IUnit Unit)
	{
		bool result = false;

		if (Unit.IsNull() == false && Unit.isInteractive == true)
		{
			_UIManager.SelectUnit(Unit);
			result = true;
		}

		return result;
	}

	private void UpdateDoubleClick()
	{
		if(_doubleClickKey != null)
		{
			_doubleClickTimer += Time.unscaledDeltaTime;

			// A pending press expires after DOUBLE_CLICK_TIME, or when any other key is pressed.
			// Left mouse clicks and the pending binding itself do not cancel it.
			if(_doubleClickTimer > InputManager.DOUBLE_CLICK_TIME || (InputManager.anyKeyDown && !InputManager.GetMouseButtonDown(0) && !InputManager.GetKeyBindingDown(_doubleClickKey.Value)))
			{
				_doubleClickKey = null;
			}
		}
	}

	/// <summary>
	/// Example: a press of SelectUnit2 arms it and returns false. A second press within the window
	/// returns true and disarms it. A press of SelectUnit3 instead re-arms with SelectUnit3, resets
	/// the timer and returns false.
	/// </summary>
	private bool IsDoubleClick(EKeyBinding binding)
	{
		if(_doubleClickKey == null)
		{
			_doubleClickKey = binding;
			_doubleClickTimer = 0;
		}
		else if(_doubleClickKey == binding && _doubleClickKey != null)
		{
			_doubleClickKey = null;
			return true;
		}
		else
		{
			_doubleClickKey = binding;
			_doubleClickTimer = 0;
		}

		return false;
	}

    public void SaveGame(ISaveLoadContext ctx)
    {
        for (int i = 0; i < _SavedUnitArray.Length; i++)
        {
            // Before writing, empty slots, dead structures and non-interactive groups are set to
            // null.
            if (_SavedUnitArray[i] == null || (_SavedUnitArray[i] is StructureController && !(_SavedUnitArray[i] as StructureController).IsAlive()) || (_SavedUnitArray[i] is MultipleStructuresUnit && !(_SavedUnitArray[i] as MultipleStructuresUnit).isInteractive))
            {
                _SavedUnitArray[i] = null;
            }
        }

        // Stored under "_SavedStructureArray", the key that LoadGame reads for every save version.
        ctx.Custom<IUnit[]>("_SavedStructureArray", _SavedUnitArray);
        ctx.Custom<Vector3[]>("_SavedMapPositions", _SavedMapPositions);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        if (ctx.Version < 4)
        {
            // Saves older than version 4 held only structures. They are cast and copied into the
            // existing array element by element.
            StructureController[] loadOldArray = (StructureController[]) (ctx.Custom<IUnit[]>("_SavedStructureArray", _SavedUnitArray));
            for (int i = 0; i < loadOldArray.Length; i++)
            {
                _SavedUnitArray[i] = loadOldArray[i];
            }
        }
        else
        {
            // Newer saves replace the array object as a whole.
            _SavedUnitArray = (IUnit[]) (ctx.Custom<IUnit[]>("_SavedStructureArray", _SavedUnitArray));
        }
        _SavedMapPositions = (Vector3[])(ctx.Custom<Vector3[]>("_SavedMapPositions", _SavedMapPositions));
    }

    /// <summary>
    /// Must run after LoadGame, because loaded units carry no subscriptions. Loaded groups are
    /// referenced here to match the Reference that SetControlGroup makes when it stores a group.
    /// </summary>
    public void OnLoadFinished()
    {
        // Reset events
        for (int i = 0; i < _SavedUnitArray.Length; i++)
        {
            StructureController structure = _SavedUnitArray[i] as StructureController;
            MultipleStructuresUnit multipleStructures = _SavedUnitArray[i] as MultipleStructuresUnit;
            if (null != structure)
            {
                structure.died += OnSavedStructureDied;
            }
            else if (null != multipleStructures)
            {
                multipleStructures.Reference();
                multipleStructures.isInteractiveChanged += OnSavedMultipleStructuresIsInteractiveChanged_Handler;
                multipleStructures.OnStructuresChanged += OnSavedMultipleStructuresStructuresChanged_Handler;
            }
        }
    }
}
