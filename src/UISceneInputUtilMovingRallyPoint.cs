/*
 * Lets the player place or reset a building print's rally point with the pointer. OnEnable binds
 * the print and shows an assignment effect. Each frame, Update records the terrain point and
 * whether the pointer is on the print, and moves the effect to that point. ProcessInput uses those
 * two values on release, so Update must run before it in the same frame. Keyboard input reads
 * raycast hits, while controller input reads the controller's terrain position and unit.
 */
using UnityEngine;
using Extensions.UnityEngine;
public class UISceneInputUtilMovingRallyPoint
{
	public enum ProcessInputAction
	{
		None,
		Disable
	}

	private EffectController rallyPointAssignmentEffectController;

	/// <summary>
	/// The terrain point under the pointer, or null when nothing was hit. It keeps its value while
	/// the button is held.
	/// </summary>
	private Vector3? terrainHitPos;

	/// <summary>
	/// True while the pointer is on the bound print. A release in this state resets the rally point
	/// instead of setting one.
	/// </summary>
	private bool printBuildingUnderPointer;

	protected UIManager userInterface { get; private set; }

	protected UISceneInput sceneInput { get; private set; }

	protected bool moveButtonDown { get; set; }

	protected BuildingPrintControllerBase printBuilding { get; private set; }

	protected UIActionPlaceholderManager actionPlaceholderManager { get; private set; }

	protected UISceneInputUtilPointer utilPointer { get; private set; }

	protected GameObject relocateYesActionPrefab { get; private set; }

	protected PooledMonoBehaviour relocateYesClickActionPrefab { get; private set; }

	/// <summary>
	/// True from OnEnable until OnDisable.
	/// </summary>
	public bool isRallyPointAssignmentEffectSet => rallyPointAssignmentEffectController != null;

	public UISceneInputUtilMovingRallyPoint(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager)
	{
		userInterface = ui;
		sceneInput = si;
		this.actionPlaceholderManager = new UIActionPlaceholderManager(actionPlaceholderManager);
		utilPointer = new UISceneInputUtilPointer(actionPlaceholderManager, ui.gameSettings.unit.onUnitActionVerticalOffset, ui.gameSettings.unit.offUnitActionVerticalOffset);
		utilPointer.DisableHighlighting();
		relocateYesActionPrefab = sceneInput.gameSettings.unit.relocateYesActionEffect;
		relocateYesClickActionPrefab = sceneInput.gameSettings.unit.relocateYesClickActionEffect;
	}

	public void OnEnable(BuildingPrintControllerBase printBuilding)
	{
		this.printBuilding = printBuilding;
		moveButtonDown = false;
		utilPointer.EnableActionPlaceholder();
		rallyPointAssignmentEffectController = new EffectController(((Component)this.printBuilding).gameObject, this.printBuilding.printSettings.assigningRallyPointEffect);
		// The controller is assigned before this refresh and cleared before the refresh in
		// OnDisable, so isRallyPointAssignmentEffectSet reads differently during the two calls.
		printBuilding.RefreshActionStates();
		rallyPointAssignmentEffectController.Show();
	}

	public void OnDisable()
	{
		// The controller is used without a null check, so OnDisable needs a prior OnEnable.
		if (rallyPointAssignmentEffectController.isShown)
		{
			rallyPointAssignmentEffectController.Hide();
		}
		rallyPointAssignmentEffectController = null;
		printBuilding.RefreshActionStates();
		moveButtonDown = false;
		utilPointer.SetAction(null);
		utilPointer.DisableActionPlaceholder();
		utilPointer.ClearUnit();
		printBuilding = null;
	}

	public virtual void Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{
		if (moveButtonDown)
		{
			pointerInsideScene = true;
		}
		// Hover state is frozen while the button is held, so the release acts on where the press
		// began.
		if (!moveButtonDown)
		{
			if (uiSceneInputInfo.keyboardInput)
			{
				terrainHitPos = ((uiSceneInputInfo.mouseTerrainHit.collider != null) ? new Vector3?(uiSceneInputInfo.mouseTerrainHit.point) : null);
				printBuildingUnderPointer = UISceneInputUtilUnit.GetUnitHit(uiSceneInputInfo.mouseHit, WorldUtils.UIInteractionLayerMask) == printBuilding;
			}
			else
			{
				terrainHitPos = uiSceneInputInfo.controllerTerrainPosition;
				printBuildingUnderPointer = uiSceneInputInfo.controllerUnit == printBuilding;
			}
		}
		// Over the print itself, the effect is hidden and not moved.
		if (printBuildingUnderPointer)
		{
			if (rallyPointAssignmentEffectController.isShown)
			{
				rallyPointAssignmentEffectController.Hide();
			}
			return;
		}
		if (!rallyPointAssignmentEffectController.isShown)
		{
			rallyPointAssignmentEffectController.Show();
		}
		// With no terrain point, only the effect's game object is deactivated, so the controller
		// still counts as shown.
		if (terrainHitPos.HasValue)
		{
			((Component)rallyPointAssignmentEffectController.effect).transform.position = terrainHitPos.Value;
			((Component)rallyPointAssignmentEffectController.effect).gameObject.SetActive(true);
		}
		else
		{
			((Component)rallyPointAssignmentEffectController.effect).gameObject.SetActive(false);
		}
	}

	public virtual ProcessInputAction ProcessInput(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{
		if (moveButtonDown)
		{
			pointerInsideScene = true;
		}
		if (pointerInsideScene)
		{
			if (!moveButtonDown && InputManager.PointerKeyDown())
			{
				moveButtonDown = true;
			}
			else if (moveButtonDown && InputManager.PointerKeyUp())
			{
				moveButtonDown = false;
				// A release with no terrain point leaves the mode active.
				if (terrainHitPos.HasValue)
				{
					// Releasing on the print clears its rally point and exits the mode.
					if (printBuildingUnderPointer)
					{
						printBuilding.ResetRallyPoint();
						return ProcessInputAction.Disable;
					}
					if (printBuilding.SetRallyPoint(terrainHitPos.Value))
					{
						// The pointer hit is forced to the terrain and the helper is refreshed, so
						// the click effect spawns at the new rally point.
						uiSceneInputInfo.mouseHit = uiSceneInputInfo.mouseTerrainHit;
						utilPointer.UpdateHit(pointerInsideScene, uiSceneInputInfo, sceneInput.interactiveLayerMask, IgnoreSelf);
						utilPointer.Update(pointerInsideScene);
						utilPointer.SpawnClickAction(relocateYesClickActionPrefab);
						return ProcessInputAction.Disable;
					}
				}
			}
			else if (moveButtonDown && !InputManager.PointerKeyHeld())
			{
				// The button is no longer held but no release was seen, so the press is dropped
				// without acting.
				moveButtonDown = false;
			}
			else if (InputExtensions.GetMouseButtonClick(1, 5f))
			{
				// A right click exits when no press is pending, and otherwise only cancels the
				// press.
				if (!moveButtonDown)
				{
					return ProcessInputAction.Disable;
				}
				moveButtonDown = false;
			}
		}
		return ProcessInputAction.None;
	}

	protected bool IgnoreSelf(IUnit otherUnit)
	{
		// Keeps the print itself from becoming the pointer's highlighted unit when the click
		// effect is placed.
		return otherUnit == printBuilding;
	}
}
