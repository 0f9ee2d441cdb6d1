/*
 * Moves a prison trap with the pointer and places it where the player releases the button. The
 * constructor builds a pointer helper and a mover helper once, and these are reused each time the
 * mode is enabled. OnEnable binds the trap, Update runs each frame to refresh the hit, the move
 * target and the yes/no action marker, and ProcessInput turns a press and release into a
 * DeployTrap call. OnEnable must run before Update or ProcessInput, since both read prisonTrap.
 * ProcessInput returns Disable when the trap is deselected, after a successful deploy, or on a
 * right click with no press pending, and OnDisable clears the bound trap and the helper state.
 */
using System.Collections.Generic;
using AL.SoundManager;
using Extensions.UnityEngine;
using UnityEngine;
public class UISceneInputUtilMovingPrisonTrap
{
	public enum ProcessInputAction
	{
		None,
		Disable
	}

	/// <summary>
	/// The range effect shown while relocating. It is null unless OnEnable found a destination
	/// transform, and it is reset to null by OnDisable.
	/// </summary>
	private EffectController rangeEffectController;

	protected UIManager userInterface { get; private set; }

	protected UISceneInput sceneInput { get; private set; }

	public IUnit unitUnderPointer { get; protected set; }

	protected bool moveButtonDown { get; set; }

	protected PrisonTrap prisonTrap { get; private set; }

	protected UIActionPlaceholderManager actionPlaceholderManager { get; private set; }

	protected UISceneInputUtilPointer utilPointer { get; private set; }

	protected UISceneInputUtilMoving utilMoving { get; private set; }

	protected GameObject relocateYesActionPrefab { get; private set; }

	protected GameObject relocateNoActionPrefab { get; private set; }

	protected PooledMonoBehaviour relocateYesClickActionPrefab { get; private set; }

	public UISceneInputUtilMovingPrisonTrap(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager)
	{
		userInterface = ui;
		sceneInput = si;
		// utilPointer below is given the constructor argument rather than this new instance, so
		// placeholder calls made through utilPointer act on the manager the caller passed in.
		this.actionPlaceholderManager = new UIActionPlaceholderManager(actionPlaceholderManager);
		utilPointer = new UISceneInputUtilPointer(actionPlaceholderManager, ui.gameSettings.unit.onUnitActionVerticalOffset, ui.gameSettings.unit.offUnitActionVerticalOffset);
		utilPointer.DisableHighlighting();
		// sectorManager is null when no GameLogic instance exists. pool stays null unless every
		// step of the prison settings chain, down to trapSettings, is present.
		SectorManager sectorManager = (GameLogic.instanceExists ? GameLogic.instance.sectorManager : null);
		Pool pool = null;
		if (sceneInput.gameSettings != null)
		{
			StructureSettings structureSettings = sceneInput.gameSettings.Structure(EStructure.Prison);
			if (structureSettings != null)
			{
				PrisonSubsettings prisonSubsettings = structureSettings.Subsettings<PrisonSubsettings>();
				if (prisonSubsettings != null && prisonSubsettings.trapSettings != null)
				{
					pool = prisonSubsettings.trapSettings.pointerDestinationPool;
				}
			}
		}
		utilMoving = new UISceneInputUtilMoving(ui.gameSettings, sectorManager, pool);
		utilMoving.EnableSectorHighlighting();
		utilMoving.EnablePointerDestination();
		// The yes and no prefabs become the marker over the pointer in UpdateEffects. The click
		// prefab is spawned once, when a deploy succeeds.
		relocateYesActionPrefab = sceneInput.gameSettings.unit.relocateYesActionEffect;
		relocateNoActionPrefab = sceneInput.gameSettings.unit.relocateNoActionEffect;
		relocateYesClickActionPrefab = sceneInput.gameSettings.unit.relocateYesClickActionEffect;
	}

	public void OnEnable(PrisonTrap prisonTrap)
	{
		this.prisonTrap = prisonTrap;
		moveButtonDown = false;
		utilPointer.EnableActionPlaceholder();
		utilPointer.DisableHighlighting();
		utilMoving.SetMover(prisonTrap);
		utilMoving.DisableHiveRangesHighlighting();
		// The range effect is only created when a destination transform exists, so OnDisable hides
		// the controller only when it was created.
		if (utilMoving.pointerDestinationTransform != null)
		{
			rangeEffectController = new EffectController(((Component)prisonTrap).gameObject, prisonTrap.settings.prisonTrapRangeEffect);
			rangeEffectController.Show();
			// The effect is parented to the pointer destination with worldPositionStays false, so
			// it follows the move target rather than staying on the trap.
			if (rangeEffectController.effect != null)
			{
				((Component)rangeEffectController.effect).transform.SetParent(utilMoving.pointerDestinationTransform, false);
			}
		}
		// ProcessInput returns Disable as soon as it finds this flag false, so any code that
		// clears it ends the mode.
		prisonTrap.prison.IsTrapSelected = true;
	}

	public void OnDisable()
	{
		if (rangeEffectController != null)
		{
			rangeEffectController.Hide();
		}
		rangeEffectController = null;
		moveButtonDown = false;
		// The marker, placeholder, highlighted unit, mover, hive ranges and sectors are all
		// cleared, so the next OnEnable starts from an empty state.
		utilPointer.SetAction(null);
		utilPointer.DisableActionPlaceholder();
		utilPointer.ClearUnit();
		utilMoving.ClearMover();
		utilMoving.ClearHiveRanges();
		utilMoving.ClearSectors();
		prisonTrap = null;
		unitUnderPointer = null;
	}

	protected virtual void UpdateUtils(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{
		// While the button is held, the pointer and terrain hits are not refreshed and keep their
		// values from the press. Only the helpers' Update calls below still run.
		if (!moveButtonDown)
		{
			utilPointer.UpdateHit(pointerInsideScene, uiSceneInputInfo, sceneInput.interactiveLayerMask, IgnoreSelf);
			// The pointer hit is replaced by the terrain hit before UpdateHitPoint reads it. This
			// happens when the pointer already hit the terrain collider, or when no interactive
			// unit is under the pointer. For example, with the pointer over a non-unit prop that
			// has terrain behind it, the move target uses the terrain point. utilPointer.UpdateHit
			// above has already read the original hit.
			if (uiSceneInputInfo.mouseTerrainHit.collider != null && (uiSceneInputInfo.mouseHit.collider == uiSceneInputInfo.mouseTerrainHit.collider || utilPointer.unitUnderPointer == null))
			{
				uiSceneInputInfo.mouseHit = uiSceneInputInfo.mouseTerrainHit;
			}
			utilMoving.UpdateHitPoint(pointerInsideScene, uiSceneInputInfo, sceneInput.terrainLayerMask);
		}
		utilPointer.Update(pointerInsideScene);
		// Both callbacks cast the mover to PrisonTrap, which holds because OnEnable set the bound
		// trap as the mover. The first checks a single position; the second also reports
		// overlapping movers and destinations.
		utilMoving.Update(relocating: true, pointerInsideScene, delegate(IMover mover, Vector3 position, out Vector3 movePosition)
		{
			return (mover as PrisonTrap).CanDeploy(position, out movePosition);
		}, delegate(IMover mover, Vector3 position, out Vector3 landPosition, out bool overlappingMover, out bool overlappingLandDestination, IList<IMover> overlappingMovers, IList<MoveDestination> overlappingLandDestinations)
		{
			return (mover as PrisonTrap).CanDeploy(position, out landPosition, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);
		}, null);
	}

	protected virtual void UpdateEffects(bool pointerInsideScene, RaycastHit hit, RaycastHit hitTerrain)
	{
		// Marker choice: another unit under the pointer gives no marker. With a target, the no
		// marker shows if the prison cannot deploy, the yes marker shows if it can and the mover
		// can land, and otherwise nothing shows. Without a target, nothing shows.
		if (utilPointer.unitUnderPointer != null && utilPointer.unitUnderPointer != prisonTrap.unit)
		{
			utilPointer.SetAction(null);
		}
		else if (utilMoving.targetPosition.HasValue)
		{
			if (!CanDeployTrap())
			{
				utilPointer.SetAction(relocateNoActionPrefab);
			}
			else if (utilMoving.canLand)
			{
				utilPointer.SetAction(relocateYesActionPrefab);
			}
			else
			{
				utilPointer.SetAction(null);
			}
		}
		else
		{
			utilPointer.SetAction(null);
		}
		// Highlighting is on unless the unit under the pointer is the trap's own unit.
		if (utilPointer.unitUnderPointer != prisonTrap.unit)
		{
			utilPointer.EnableHighlighting();
		}
		else
		{
			utilPointer.DisableHighlighting();
		}
	}

	public virtual void Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{
		// While the button is held, the pointer counts as inside the scene, so a drag past the
		// scene edge keeps updating the target.
		if (moveButtonDown)
		{
			pointerInsideScene = true;
		}
		UpdateUtils(pointerInsideScene, uiSceneInputInfo);
		UpdateEffects(pointerInsideScene, uiSceneInputInfo.mouseHit, uiSceneInputInfo.mouseTerrainHit);
		// The public unitUnderPointer is copied from the helper only after both update steps have
		// run.
		unitUnderPointer = utilPointer.unitUnderPointer;
	}

	public virtual ProcessInputAction ProcessInput(bool pointerInsideScene, RaycastHit hit, RaycastHit hitTerrain)
	{
		// This is checked first so the mode ends even during a drag.
		if (!prisonTrap.prison.IsTrapSelected)
		{
			return ProcessInputAction.Disable;
		}
		if (moveButtonDown)
		{
			pointerInsideScene = true;
		}
		if (pointerInsideScene)
		{
			// A press only arms moveButtonDown. On release, DeployTrap is tried at the current
			// target; if there is no target or the deploy fails, the mode stays on and returns
			// None. If the button is no longer held but no release was seen, the press is dropped.
			// A right click exits when no press is pending, and otherwise only cancels the press.
			if (!moveButtonDown && InputManager.PointerKeyDown())
			{
				moveButtonDown = true;
			}
			else if (moveButtonDown && InputManager.PointerKeyUp())
			{
				moveButtonDown = false;
				if (utilMoving.targetPosition.HasValue && prisonTrap.prison.DeployTrap(utilMoving.targetPosition.Value, utilMoving.targetRotation))
				{
					utilPointer.SpawnClickAction(relocateYesClickActionPrefab);
					// Feedback runs only after DeployTrap reports success.
					SoundManager.instance.PlaySoundEffect("place_building");
					return ProcessInputAction.Disable;
				}
			}
			else if (moveButtonDown && !InputManager.PointerKeyHeld())
			{
				moveButtonDown = false;
			}
			else if (InputExtensions.GetMouseButtonClick(1, 5f))
			{
				if (!moveButtonDown)
				{
					return ProcessInputAction.Disable;
				}
				moveButtonDown = false;
			}
		}
		return ProcessInputAction.None;
	}

	protected bool CanDeployTrap()
	{
		// Returns false when no trap is bound or the trap has no prison.
		return prisonTrap != null && prisonTrap.prison != null && prisonTrap.prison.CanDeployTrap();
	}

	protected bool IgnoreSelf(IUnit otherUnit)
	{
		// Passed to UpdateHit so the trap being moved is never taken as the unit under the
		// pointer.
		return otherUnit == prisonTrap.unit;
	}
}
