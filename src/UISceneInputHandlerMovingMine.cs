/*
 * While relocating, lets a mine be dropped onto a sector resource it can mine. On each update,
 * UpdateUtils finds the resource under the pointer, keeps it in
 * mineableSectorResourceUnderPointer, and drives highlighting and the moving util with landing
 * checks for that resource. UpdateEffects then picks the pointer action from that cached resource.
 * ProcessInput turns a press and release over the resource into a RelocateOnResource call. When no
 * mineable resource is under the pointer, or the handler is not relocating, every step hands off
 * to the base class.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISceneInputHandlerMovingMine : UISceneInputHandlerMoving
{
	/// <summary>
	/// The mineable resource under the pointer, or null. It is set in UpdateUtils and read by
	/// UpdateEffects, ProcessInput and the landing callbacks.
	/// </summary>
	private SectorResource mineableSectorResourceUnderPointer;

#region Monobehaviour

	public UISceneInputHandlerMovingMine(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, bool relocating) : base(ui, si, actionPlaceholderManager, relocating)
	{
		// Pointer effects for a valid drop target and for a successful drop, read from the unit
		// settings once at construction.
		relocateMineOnResourceYesActionPrefab = sceneInput.gameSettings.unit.relocateMineOnResourceYesActionEffect;
		relocateMineOnResourceYesClickActionPrefab = sceneInput.gameSettings.unit.relocateMineOnResourceYesClickActionEffect;
	}

	public override void OnDisable()
	{
		if (mineableSectorResourceUnderPointer != null)
		{
			mineableSectorResourceUnderPointer = null;
		}

		// The cached resource is cleared before the base disable, so the next activation starts
		// with no target.
		base.OnDisable();
	}

#endregion

#region Properties

	protected MineController mine
	{
		get
		{ 
			// Null when the structure is not a MineController. The relocating paths call members
			// on it without a null check, so this handler expects its structure to be a mine.
			return (structure as MineController);
		}
	}

	protected GameObject relocateMineOnResourceYesActionPrefab { get; private set; }
	protected PooledMonoBehaviour relocateMineOnResourceYesClickActionPrefab { get; private set; }

#endregion

#region Template Methods

	protected override void	UpdateUtils(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{
		if (relocating)
		{
			SectorResource unitUnderPointerSectorResource = utilPointer.unitUnderPointer as SectorResource;
			// The check is skipped only while the pointer stays on the cached resource. A resource
			// that fails CanMineSectorResource leaves the cache null, so it is checked again on
			// the next update.
			if (unitUnderPointerSectorResource != mineableSectorResourceUnderPointer)
			{
				if (unitUnderPointerSectorResource != null && mine.CanMineSectorResource(unitUnderPointerSectorResource))
				{
					mineableSectorResourceUnderPointer = unitUnderPointerSectorResource;
				}
				else
				{
					mineableSectorResourceUnderPointer = null;
				}
			}

			// With no mineable target, the highlight is reset and the base class runs its usual
			// moving update.
			if (mineableSectorResourceUnderPointer == null)
			{
				utilPointer.ResetHighlightColor();
				utilPointer.DisableHighlighting();		

				base.UpdateUtils(pointerInsideScene, uiSceneInputInfo);
			}
			else
			{
				// A mineable resource gets its action colour only if the mine can also relocate
				// onto it. Otherwise the pointer stays plain, but the landing logic below still
				// runs.
				if (mineableSectorResourceUnderPointer != null && mine.CanRelocateOnResource(mineableSectorResourceUnderPointer))
				{
					utilPointer.SetHighlightColor(mineableSectorResourceUnderPointer.settings.actionHighlightColor);
					utilPointer.EnableHighlighting();
				}
				else
				{
					utilPointer.ResetHighlightColor();
					utilPointer.DisableHighlighting();
				}

				// Hits are refreshed only while the button is up. While it is held, the last hit
				// is kept.
				if (!moveButtonDown)
				{
					utilPointer.UpdateHit(pointerInsideScene, uiSceneInputInfo, sceneInput.interactiveLayerMask, IgnoreUnit);
					utilMoving.UpdateHitPoint(pointerInsideScene, uiSceneInputInfo, sceneInput.interactiveLayerMask);
				}

				utilPointer.Update(pointerInsideScene);

				// The three callbacks let the moving util test plain movement, landing on the
				// cached resource, and the landing rotation for that resource.
				utilMoving.Update(relocating, pointerInsideScene, (IMover mover, Vector3 position, out Vector3 movePosition) =>
				{
					return (mover as StructureController).CanMoveTo(position, out movePosition);
				},
				(IMover mover, Vector3 position, out Vector3 landPosition, out bool overlappingMover, out bool overlappingLandDestination, IList<IMover> overlappingMovers, IList<MoveDestination> overlappingLandDestinations) =>
				{
					MineController mineController = mover as MineController;
					return mineController.CanRelocateOnResource(mineableSectorResourceUnderPointer, out landPosition, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);
				},
				(IMover mover, Quaternion desiredLandRotation) =>
				{
					MineController mineController = mover as MineController;
					return mineController.GetResourceDestinationRotation(mineableSectorResourceUnderPointer, desiredLandRotation);
				});
			}
		}
		else
		{
			base.UpdateUtils(pointerInsideScene, uiSceneInputInfo);
		}
	}

	protected override void UpdateEffects(bool pointerInsideScene, RaycastHit hit, RaycastHit hitTerrain)
	{
		if (relocating)
		{
			// Over a mineable resource, the "no" effect shows when the structure cannot relocate.
			// The "yes" effect shows only for a reachable resource other than the mine's current
			// target. Otherwise no action shows, for example when hovering the resource already
			// targeted.
			if (mineableSectorResourceUnderPointer != null)
			{
				if (!CanStructureRelocate())
				{
					utilPointer.SetAction(relocateNoActionPrefab);
				}
				else
				{
					if (mine.targetSectorResource != mineableSectorResourceUnderPointer && mine.CanRelocateOnResource(mineableSectorResourceUnderPointer))
					{
						utilPointer.SetAction(relocateMineOnResourceYesActionPrefab);
					}
					else
					{
						utilPointer.SetAction(null);
					}
				}
			}
			else
			{
				base.UpdateEffects(pointerInsideScene, hit, hitTerrain);
			}
		}
		else
		{
			base.UpdateEffects(pointerInsideScene, hit, hitTerrain);
		}
	}

	public override UISceneInputHandler.ModeChange ProcessInput(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{
		// Once the button is down, the release is handled even if the pointer has left the scene.
		if (moveButtonDown)
		{
			pointerInsideScene = true;
		}

		if (relocating)
		{
			if (pointerInsideScene)
			{
				// A press only starts a drag when it lands on a mineable resource. Any other press
				// falls through to the base handler.
				if (!moveButtonDown && InputManager.PointerKeyDown())
				{
					if (mineableSectorResourceUnderPointer != null)
					{
						moveButtonDown = true;
						return UISceneInputHandler.ModeChange.none;
					}
				}
				else if (moveButtonDown && InputManager.PointerKeyUp())
				{
					if (mineableSectorResourceUnderPointer != null)
					{
						moveButtonDown = false;

						// A drop needs both a valid landing from the moving util and a successful
						// RelocateOnResource. Success plays effects and sounds and returns to
						// selecting mode. Failure reports with a null message key and stays in
						// this mode.
						if (utilMoving.canLand && mine.RelocateOnResource(mineableSectorResourceUnderPointer, utilMoving.targetRotation))
						{
							utilPointer.SpawnClickAction(relocateMineOnResourceYesClickActionPrefab);
							AL.SoundManager.SoundManager.instance.PlaySoundEffect(structure.structureSettings.commonStructureSettings.relocateSound);
							AL.SoundManager.SoundManager.instance.PlaySoundEffect("place_building");
							return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);
						}
						else
						{
							NotifyRelocateFailed(null);

							return UISceneInputHandler.ModeChange.none;
						}
					}
				}
			}
		}
        
		// Anything not consumed above, including a release while no resource is cached, goes to
		// the base handler.
		return base.ProcessInput(pointerInsideScene, uiSceneInputInfo);
	}

	protected override bool IgnoreUnit(IUnit otherUnit)
	{
		// Ignore everything but SectorResources
		return (otherUnit == null || !otherUnit.IsSectorResource());
	}

#endregion
}
