/*
 * Moves or relocates a multiple-structure unit by passing input to one inner handler per
 * structure, taking the structures in index order. OnEnable references the selected
 * MultipleStructuresUnit, subscribes to its events and starts at its selected index. Whenever the
 * inner handler asks for selecting mode, the next index is handled; running out of range sets
 * doneMoving, and then Update and ProcessInput both return selecting mode. OnDisable unsubscribes,
 * drops the inner handler, reselects the first structure, dereferences the unit and resets the
 * flags.
 */
using System.Collections.Generic;

public class UISceneInputHandlerMovingMultipleStructures : UISceneInputHandler
{
	/// <summary>
	/// Decides whether inner handlers are fetched for Moving or for Relocating mode.
	/// </summary>
	private bool relocating;

	private MultipleStructuresUnit multipleStructures;
	private bool doneMoving;
	private StructureController currentlyHandledStructure;
	private UISceneInputHandler currentlyHandledStructureSceneInputHandler;
	/// <summary>
	/// Set when Update advances to the next structure and cleared by the next ProcessInput. That
	/// ProcessInput call skips forwarding, so its input never reaches the newly enabled handler.
	/// </summary>
	private bool ignoreInput;
	/// <summary>
	/// Re-entrancy guard. If SelectStructureAt raises OnSelectedStructureChanged, the handler's
	/// nested HandleStructureAt call returns at once.
	/// </summary>
	private bool selectingStructure;

#region Monobehaviour

	public UISceneInputHandlerMovingMultipleStructures(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, bool relocating) : base(ui, si)
	{
		this.relocating = relocating;
	}

	public override void OnEnable()
	{
		DisableDraggingAndRadialMenuPC();

		doneMoving = false;

		multipleStructures = userInterface.selectedMultipleStructures;
		if (multipleStructures != null)
		{
			// Paired with the Dereference in OnDisable.
			multipleStructures.Reference();

			multipleStructures.OnStructuresStructureAdded += OnStructuresStructureAdded_Handler;
			multipleStructures.OnStructuresStructureRemoved += OnStructuresStructureRemoved_Handler;
			multipleStructures.OnSelectedStructureChanged += OnSelectedStructureChanged_Handler;

			HandleStructureAt(multipleStructures.selectedIndex);
		}
		else
		{
			// No ms to handle
			doneMoving = true;
		}

		ignoreInput = false;

		selectingStructure = false;
	}

	public override void OnDisable()
	{
		if (multipleStructures != null)
		{
			multipleStructures.OnStructuresStructureAdded -= OnStructuresStructureAdded_Handler;
			multipleStructures.OnStructuresStructureRemoved -= OnStructuresStructureRemoved_Handler;
			multipleStructures.OnSelectedStructureChanged -= OnSelectedStructureChanged_Handler;
		}

		DisableStructureHandler();

		if (multipleStructures != null)
		{
			// Leaves the first structure selected, if any remain.
			if (0 < multipleStructures.structures.Count)
			{
				multipleStructures.SelectStructureAt(0);
			}

			multipleStructures.Dereference();

			multipleStructures = null;
		}

		doneMoving = false;

		ignoreInput = false;

		selectingStructure = false;
	}

	public override UISceneInputHandler.ModeChange Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{
		if (!doneMoving)
		{
			UISceneInputHandler.ModeChange structuresModeChange = currentlyHandledStructureSceneInputHandler.Update(pointerInsideScene, uiSceneInputInfo);
			// A switch to selecting mode means the current structure is placed, so the next index
			// is taken. For example, with 3 structures and index 2 done, index 3 is out of range
			// and ends the move.
			if (structuresModeChange.change && structuresModeChange.mode == UISceneInput.Mode.Selecting)
			{
				HandleStructureAt(multipleStructures.selectedIndex + 1);
				ignoreInput = true;
			}
		}

		return doneMoving ? new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting) : UISceneInputHandler.ModeChange.none;
	}

	public override UISceneInputHandler.ModeChange ProcessInput(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{
		if (!doneMoving && !ignoreInput)
		{
			UISceneInputHandler.ModeChange structuresModeChange = currentlyHandledStructureSceneInputHandler.ProcessInput(pointerInsideScene, uiSceneInputInfo);
			if (structuresModeChange.change && structuresModeChange.mode == UISceneInput.Mode.Selecting)
			{
				HandleStructureAt(multipleStructures.selectedIndex + 1);
			}
		}
		ignoreInput = false;

		return doneMoving ? new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting) : UISceneInputHandler.ModeChange.none;
	}

#endregion

#region Private Methods

	private void EnableStructureHandler()
	{
		DisableStructureHandler();

		currentlyHandledStructure = multipleStructures.selectedStructure;
		if (currentlyHandledStructure != null)
		{
			// The inner handler is fetched from the scene input for this structure, enabled, and
			// watched for relocate failures.
			currentlyHandledStructureSceneInputHandler = sceneInput.GetHandler(currentlyHandledStructure, (!relocating ? UISceneInput.Mode.Moving : UISceneInput.Mode.Relocating));
			currentlyHandledStructureSceneInputHandler.OnEnable();
			currentlyHandledStructureSceneInputHandler.OnRelocateFailed += OnRelocateFailed_Handler;
		}
	}

	private void DisableStructureHandler()
	{
		if (currentlyHandledStructureSceneInputHandler != null)
		{
			currentlyHandledStructureSceneInputHandler.OnRelocateFailed -= OnRelocateFailed_Handler;
			currentlyHandledStructureSceneInputHandler.OnDisable();
			currentlyHandledStructure = null;
			currentlyHandledStructureSceneInputHandler = null;
		}
	}

	private void HandleSelectedStructure()
	{
		// The inner handler is rebuilt only when the selection points at a different structure, so
		// reselecting the same one keeps its state.
		if (!doneMoving && currentlyHandledStructure != multipleStructures.selectedStructure)
		{
			DisableStructureHandler();
			EnableStructureHandler();
		}
	}

	private void HandleStructureAt(int index)
	{
		if (!doneMoving && !selectingStructure)
		{
			selectingStructure = true;
			// An index outside the list, whether negative or past the end, finishes the whole
			// move. The first structure is reselected, the inner handler is dropped and doneMoving
			// is set.
			if (0 <= index && index < multipleStructures.structures.Count)
			{
				multipleStructures.SelectStructureAt(index);

				HandleSelectedStructure();

				selectingStructure = false;
			}
			else
			{
				if (0 < multipleStructures.structures.Count)
				{
					multipleStructures.SelectStructureAt(0);
				}
				DisableStructureHandler();
				doneMoving = true;

				selectingStructure = false;
			}
		}
	}

#endregion

#region Event Handlers

	private void OnStructuresStructureAdded_Handler(MultipleStructuresUnit msUnit, IList<StructureController> structures, StructureController structure, int index)
	{
	}

	private void OnStructuresStructureRemoved_Handler(MultipleStructuresUnit msUnit, IList<StructureController> structures, StructureController structure, int index)
	{
		// Removing the structure currently being handled moves on to the structure now at that
		// index. If the index is past the end, the move finishes.
		if (currentlyHandledStructure == structure)
		{
			HandleStructureAt(index);
		}
	}

	private void OnSelectedStructureChanged_Handler(MultipleStructuresUnit msUnit, StructureController structure, int index)
	{
		// A selection made from outside switches the inner handler to that structure.
		HandleStructureAt(index);
	}

	private void OnRelocateFailed_Handler(UISceneInputHandler sceneInputHandler, string messageKey)
	{
		// Passes the inner handler's failure message key on to this handler's own listeners.
		NotifyRelocateFailed(messageKey);
	}

#endregion
}
