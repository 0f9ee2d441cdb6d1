/*
 * Handles aiming and firing an obliterator missile at a terrain point. OnEnable binds the
 * obliterator, shows its missile range effect and sets the target action on a pointer helper;
 * OnDisable undoes this and must follow OnEnable because it uses that effect. Update tracks the
 * terrain point each frame, freezing it while the pointer button is held, and moves the range
 * effect there. ProcessInput turns a press and release into a launch, and returns Disable when the
 * mode should end.
 */
using UnityEngine;

public class UISceneInputUtilMovingObliteratorMissile {
	public enum ProcessInputAction {
		None,
		Disable
	}
	
	protected UIManager userInterface { get; private set; }
	protected UISceneInput sceneInput { get; private set; }
	protected bool moveButtonDown { get; set; }
	protected ObliteratorController obliterator { get; private set; }

	protected UIActionPlaceholderManager actionPlaceholderManager { get; private set; }
	protected UISceneInputUtilPointer utilPointer { get; private set; }

	protected GameObject relocateYesActionPrefab { get; private set; }
	protected PooledMonoBehaviour relocateYesClickActionPrefab { get; private set; }
	private EffectController rangeEffectController;

	private Vector3? terrainHitPos;

	public UISceneInputUtilMovingObliteratorMissile(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager) {
		userInterface = ui;
		sceneInput = si;

		this.actionPlaceholderManager = new UIActionPlaceholderManager(actionPlaceholderManager);
		utilPointer = new UISceneInputUtilPointer(actionPlaceholderManager, ui.gameSettings.unit.onUnitActionVerticalOffset, ui.gameSettings.unit.offUnitActionVerticalOffset);
		utilPointer.DisableHighlighting();

		relocateYesActionPrefab = sceneInput.gameSettings.unit.missileTargetEffect;
		relocateYesClickActionPrefab = sceneInput.gameSettings.unit.relocateYesClickActionEffect;
	}

	public void OnEnable(ObliteratorController obliterator) {
		this.obliterator = obliterator;

		moveButtonDown = false;

		utilPointer.EnableActionPlaceholder();
		utilPointer.SetAction(relocateYesActionPrefab);

		rangeEffectController = new EffectController(this.obliterator.gameObject, this.obliterator.obliteratorSubsettings.missileRangeEffect);
		rangeEffectController.Show();
	}

	public void OnDisable() {
		rangeEffectController.Hide();
		rangeEffectController = null;

		moveButtonDown = false;

		utilPointer.SetAction(null);
		utilPointer.DisableActionPlaceholder();
		utilPointer.ClearUnit();

		obliterator = null;
	}

	protected virtual void UpdateUtils(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo) {
		if (!moveButtonDown) {
			// The terrain hit replaces the general hit, so the pointer sits on the ground;
			// IgnoreUnit returns true for every unit.
			uiSceneInputInfo.mouseHit = uiSceneInputInfo.mouseTerrainHit;
			utilPointer.UpdateHit(pointerInsideScene, uiSceneInputInfo, sceneInput.interactiveLayerMask, IgnoreUnit);
		}

		utilPointer.Update(pointerInsideScene);
	}

	protected virtual void UpdateEffects(bool pointerInsideScene, RaycastHit hit, RaycastHit hitTerrain) {
		if (terrainHitPos == null) {
			utilPointer.SetAction(null);
		} else {
			utilPointer.SetAction(relocateYesActionPrefab);
		}
	}

	public virtual void Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo) {
		// While the button is held, the pointer counts as inside the scene, so dragging out of the
		// view does not drop the hold.
		if (moveButtonDown) {
			pointerInsideScene = true;
		}

		// The target is frozen while the button is held, so release fires at the point where the
		// press began.
		if (!moveButtonDown) {
			if (uiSceneInputInfo.keyboardInput) {
				terrainHitPos = uiSceneInputInfo.mouseTerrainHit.collider != null ? (Vector3?)uiSceneInputInfo.mouseTerrainHit.point : null;
			} else {
				terrainHitPos = uiSceneInputInfo.controllerTerrainPosition;
			}
		}
		
		UpdateUtils(pointerInsideScene, uiSceneInputInfo);
		UpdateEffects(pointerInsideScene, uiSceneInputInfo.mouseHit, uiSceneInputInfo.mouseTerrainHit);

		// With no terrain point, the range effect is hidden instead of being left at its last
		// position.
		if (terrainHitPos != null) {
			rangeEffectController.effect.transform.position = terrainHitPos.Value;
			rangeEffectController.effect.gameObject.SetActive(true);
		} else {
			rangeEffectController.effect.gameObject.SetActive(false);
		}
	}

	public virtual ProcessInputAction ProcessInput(bool pointerInsideScene) {
		// Checked before any input, so the mode ends as soon as launching becomes impossible.
		if (!obliterator.CanLaunchMissile()) {
			return ProcessInputAction.Disable;
		}

		if (moveButtonDown) {
			pointerInsideScene = true;
		}

		if (pointerInsideScene) {
			if (!moveButtonDown && InputManager.PointerKeyDown()) {
				moveButtonDown = true;
			} else if (moveButtonDown && InputManager.PointerKeyUp()) {
				moveButtonDown = false;

				// A failed launch keeps the mode active, so the player can try again.
				if (terrainHitPos != null) {
					if (obliterator.LaunchMissile(terrainHitPos.Value)) {
						utilPointer.SpawnClickAction(relocateYesClickActionPrefab);
						AL.SoundManager.SoundManager.instance.PlaySoundEffect("place_building");

						return ProcessInputAction.Disable;
					}
				}
			} else if (moveButtonDown && !InputManager.PointerKeyHeld()) {
				moveButtonDown = false;
			} else if (Extensions.UnityEngine.InputExtensions.GetMouseButtonClick(1)) {
				if (!moveButtonDown) {
					return ProcessInputAction.Disable;
				} else {
					moveButtonDown = false;
				}
			}
		}

		return ProcessInputAction.None;
	}

	protected bool IgnoreUnit(IUnit otherUnit) {
		return true;
	}
}
