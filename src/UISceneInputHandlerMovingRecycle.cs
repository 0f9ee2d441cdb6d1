/*
 * While relocating, lets a recycler be dropped onto a grounded structure to recycle it.
 * UpdateUtils finds that structure, stores it in recycleCandidateUnderPointer and highlights it,
 * while the moving util checks landing through CanRecycle. UpdateEffects shows the recycle action
 * only for a candidate other than the current recycle target. ProcessInput calls Recycle on a
 * press and release over the candidate. With no candidate, or outside relocation, each step goes
 * to the base class.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISceneInputHandlerMovingRecycle : UISceneInputHandlerMoving
{
	/// <summary>
	/// Recomputed on every relocating UpdateUtils call, unlike the mine handler's cache, so the
	/// check runs even while the pointer stays on one unit.
	/// </summary>
	private StructureController recycleCandidateUnderPointer;

#region Monobehaviour

	public UISceneInputHandlerMovingRecycle(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, bool relocating) : base(ui, si, actionPlaceholderManager, relocating)
	{
		recycleYesActionPrefab = sceneInput.gameSettings.unit.recycleYesActionEffect;
		recycleYesClickActionPrefab = sceneInput.gameSettings.unit.recycleYesClickActionEffect;
	}

	public override void OnDisable()
	{
		if (recycleCandidateUnderPointer != null)
		{
			recycleCandidateUnderPointer = null;
		}

		base.OnDisable();
	}

#endregion

#region Properties

	protected RecycleController recycle
	{
		get
		{ 
			return (structure as RecycleController);
		}
	}

	protected GameObject recycleYesActionPrefab { get; private set; }
	protected PooledMonoBehaviour recycleYesClickActionPrefab { get; private set; }

#endregion

#region Template Methods

	protected override void	UpdateUtils(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
	{
		if (relocating)
		{
			recycleCandidateUnderPointer = utilPointer.unitUnderPointer as StructureController;
			// Only want units on ground
			if (recycleCandidateUnderPointer != null && !recycleCandidateUnderPointer.IsOnGround())
			{
				recycleCandidateUnderPointer = null;
			}

			if (recycleCandidateUnderPointer == null)
			{
				utilPointer.ResetHighlightColor();
				utilPointer.DisableHighlighting();		

				base.UpdateUtils(pointerInsideScene, uiSceneInputInfo);
			}
			else
			{
				// Any grounded structure is highlighted, whether or not it can be recycled. The
				// yes or no decision is left to UpdateEffects and ProcessInput.
				utilPointer.SetHighlightColor(recycleCandidateUnderPointer.settings.actionHighlightColor);
				utilPointer.EnableHighlighting();

				if (!moveButtonDown)
				{
					utilPointer.UpdateHit(pointerInsideScene, uiSceneInputInfo, sceneInput.interactiveLayerMask, IgnoreUnit);
					utilMoving.UpdateHitPoint(pointerInsideScene, uiSceneInputInfo, sceneInput.interactiveLayerMask);
				}

				utilPointer.Update(pointerInsideScene);

				// Landing is tested with CanRecycle against the candidate. No rotation callback is
				// passed here, unlike the mine handler.
				utilMoving.Update(relocating, pointerInsideScene, (IMover mover, Vector3 position, out Vector3 movePosition) =>
				{
					return (mover as StructureController).CanMoveTo(position, out movePosition);
				},
				(IMover mover, Vector3 position, out Vector3 landPosition, out bool overlappingMover, out bool overlappingLandDestination, IList<IMover> overlappingMovers, IList<MoveDestination> overlappingLandDestinations) =>
				{
					RecycleController recycleController = mover as RecycleController;
					return recycleController.CanRecycle(recycleCandidateUnderPointer, out landPosition, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);
				},
				null);
			}
		}
		else
		{
			// Outside relocation this runs the base utils update.
			base.UpdateUtils(pointerInsideScene, uiSceneInputInfo);
		}
	}

	protected override void UpdateEffects(bool pointerInsideScene, RaycastHit hit, RaycastHit hitTerrain)
	{
		if (relocating)
		{
			if (recycleCandidateUnderPointer != null)
			{
				if (!CanStructureRelocate())
				{
					utilPointer.SetAction(relocateNoActionPrefab);
				}
				else
				{
					// Don't want recycle feedback if for example we already have object selected to recycle:
					// it would be confusing as we want to relocate it, not send it to recycle if nothing got selected
					if (recycle.recycleTarget != recycleCandidateUnderPointer && recycle.CanRecycle(recycleCandidateUnderPointer))
					{
						utilPointer.SetAction(recycleYesActionPrefab);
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
				if (!moveButtonDown && InputManager.PointerKeyDown())
				{
					// A press only starts a drag over a candidate. Any other press falls through
					// to the base handler.
					if (recycleCandidateUnderPointer != null)
					{
						moveButtonDown = true;
						return UISceneInputHandler.ModeChange.none;
					}
				}
				else if (moveButtonDown && InputManager.PointerKeyUp())
				{
					if (recycleCandidateUnderPointer != null)
					{
						moveButtonDown = false;

						// Recycling needs three things: the candidate accepts recycling, the
						// landing is valid, and Recycle succeeds. On success the click effect
						// plays and the handler returns to selecting mode.
						if (recycleCandidateUnderPointer.CanBeRecycled() && utilMoving.canLand && recycle.Recycle(recycleCandidateUnderPointer, utilMoving.targetRotation))
						{
							utilPointer.SpawnClickAction(recycleYesClickActionPrefab);

							return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);
						}
						else
						{
							// recycle failed message
							if (recycleCandidateUnderPointer is MineController)
							{
								// A mine candidate gets its own message key, and every other
								// failure uses the generic one. Either way the handler stays in
								// this mode with moveButtonDown cleared, so the next press starts
								// over.
								NotifyRelocateFailed("Dialog/RecycleMine");
							}
							else
							{
								NotifyRelocateFailed("Dialog/RecycleFail");
							}

							return UISceneInputHandler.ModeChange.none;
						}
					}
				}
			}
		}
		
		// Anything not consumed above, including a release with no candidate, goes to the base
		// handler.
		return base.ProcessInput(pointerInsideScene, uiSceneInputInfo);
	}

	protected override bool IgnoreUnit(IUnit otherUnit)
	{
		// Ignore nothing but the recycler itself
		return (otherUnit == null || structure == (otherUnit as StructureController));
	}

#endregion
}
