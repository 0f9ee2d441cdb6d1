/*
 * Shows a destination marker for one mover: Init binds the mover, sizes two trigger sphere
 * colliders to its radius and builds five effect controllers from the serialized prefabs, and
 * SetDestination moves this object to the target with an optional facing. The public toggles for
 * overlap, selection and land-or-move mark controllers shown or hidden, then
 * UpdateEffectsActiveState picks the single active effect and whether the placement obstacle
 * collider is on. UpdateEffectsShowRotation then pushes the shared showRotation flag to every
 * created effect. Shown effects are moved under a child container of this object.
 */
using UnityEngine;

public class MoveDestination : MonoBehaviour, IUnitProxy
{
	[SerializeField]
	private MoveDestinationEffect landDestinationEffectPrefab;
	[SerializeField]
	private MoveDestinationEffect landDestinationOverlapEffectPrefab;
	[SerializeField]
	private MoveDestinationEffect landDestinationSelectedEffectPrefab;
	[SerializeField]
	private MoveDestinationEffect moveDestinationEffectPrefab;
	[SerializeField]
	private MoveDestinationEffect moveDestinationSelectedEffectPrefab;
	public IMover mover { get; private set; }
	
	private SphereCollider placementObstacle;
	
	private SphereCollider uiInteraction;
	
	private Transform container;
	
	private EffectController landDestinationEffectController;
	
	private EffectController landDestinationOverlapEffectController;
	
	private EffectController landDestinationSelectedEffectController;
	
	private EffectController moveDestinationEffectController;
	
	private EffectController moveDestinationSelectedEffectController;
	
	private bool showRotation;
	
	/// <summary>
	/// Guards Awake so that the call from Init and the engine's own Awake together create only one
	/// container.
	/// </summary>
	private bool awaked;
	
	void Awake ()
	{
		if (awaked) { return; }
		awaked = true;
		container = new GameObject("Container").GetComponent<Transform>();
		container.SetParent(transform, false);
	}
	
	public void Init (NavigationManager navigationManager, IMover mover)
	{
		// Calls Awake directly so the container exists whatever the order of Init and the engine's
		// Awake; the awaked guard keeps it to one.
		Awake();
		this.mover = mover;
		showRotation = false;
		CreateOrRefreshColliders(navigationManager, mover);
		// Clears controllers left from an earlier Init before they are replaced; with a null mover
		// they are cleared but not replaced.
		if (landDestinationEffectController != null) {
			landDestinationEffectController.Clear();
		}
		if (landDestinationOverlapEffectController != null) {
			landDestinationOverlapEffectController.Clear();
		}
		if (landDestinationSelectedEffectController != null) {
			landDestinationSelectedEffectController.Clear();
		}
		if (moveDestinationEffectController != null) {
			moveDestinationEffectController.Clear();
		}
		if (moveDestinationSelectedEffectController != null) {
			moveDestinationSelectedEffectController.Clear();
		}
		if (mover != null) {
			landDestinationEffectController = new EffectController(mover.gameObject, landDestinationEffectPrefab);
			landDestinationOverlapEffectController = new EffectController(mover.gameObject, landDestinationOverlapEffectPrefab);
			landDestinationSelectedEffectController = new EffectController(mover.gameObject, landDestinationSelectedEffectPrefab);
			moveDestinationEffectController = new EffectController(mover.gameObject, moveDestinationEffectPrefab);
			moveDestinationSelectedEffectController = new EffectController(mover.gameObject, moveDestinationSelectedEffectPrefab);
		}
		// Starts with the placement obstacle off; UpdateEffectsActiveState turns it on only in the
		// land states.
		placementObstacle.enabled = false;
	}
	
	/// <summary>
	/// Creates each collider once and resizes both to mover.radius on every call; nothing happens
	/// unless navigationManager and mover are both non-null. The placement obstacle sits on this
	/// object, which moves to the manager's placement-obstacle layer, while the UI collider lives
	/// on a child on the UI interaction layer.
	/// </summary>
	private void CreateOrRefreshColliders (NavigationManager navigationManager, IMover mover)
	{
		if (navigationManager != null && mover != null) {
			if (placementObstacle == null) {
				gameObject.layer = navigationManager.placementObstacleLayer;
				placementObstacle = gameObject.AddComponent<SphereCollider>();
				placementObstacle.isTrigger = true;
			}
			
			if (uiInteraction == null) {
				GameObject childGO = new GameObject("UIInteraction");
				// The child stays inactive until its layer, parent, collider and trigger flag are
				// all set.
				childGO.SetActive(false);
				childGO.layer = WorldUtils.UIInteractionLayer;
				childGO.transform.SetParent(transform, false);
				uiInteraction = childGO.AddComponent<SphereCollider>();
				uiInteraction.isTrigger = true;
				childGO.SetActive(true);
			}
			
			placementObstacle.radius = mover.radius;
			uiInteraction.radius = mover.radius;
		}
	}
	
	/// <summary>
	/// Needs the five controllers to exist, so it must follow an Init that had a mover.
	/// </summary>
	public void Clear ()
	{
		landDestinationEffectController.Clear();
		landDestinationOverlapEffectController.Clear();
		landDestinationSelectedEffectController.Clear();
		moveDestinationEffectController.Clear();
		moveDestinationSelectedEffectController.Clear();
		placementObstacle.enabled = false;
	}
	
	/// <summary>
	/// Without a rotation the marker resets to identity and showRotation is cleared, so
	/// SetDestination(p, null) after a rotated call drops the facing indicator from every existing
	/// effect.
	/// </summary>
	public void SetDestination (Vector3 destination, Quaternion? destinationRotation)
	{
		transform.position = destination;
		
		if (destinationRotation.HasValue) {
			transform.rotation = destinationRotation.Value;
			showRotation = true;
		} else {
			transform.rotation = Quaternion.identity;
			showRotation = false;
		}
		
		UpdateEffectsShowRotation ();
	}

	public void ShowLandDestinationOverlap()
	{
		// Does nothing while this object is inactive; Show runs on every call, but the effect is
		// moved under the container only when showCount is 1.
		if (gameObject.activeSelf) {
			landDestinationOverlapEffectController.Show();
			if (landDestinationOverlapEffectController.effect != null &&
				landDestinationOverlapEffectController.showCount == 1) {
				landDestinationOverlapEffectController.effect.transform.SetParent(container, false);
			}
			UpdateEffectsActiveState();
			UpdateEffectsShowRotation();
		}
	}

	public void HideLandDestinationOverlap()
	{
		if (gameObject.activeSelf) {
			landDestinationOverlapEffectController.Hide();
			UpdateEffectsActiveState();
			UpdateEffectsShowRotation();
		}
	}

	/// <summary>
	/// Touches each selected controller only when its isShown state differs, and recomputes the
	/// active effect only if something changed, so repeating the same value does nothing.
	/// </summary>
	public void SetSelected (bool selected)
	{
		if (gameObject.activeSelf) {
			bool changed = false;
			if (selected) {
				if (!landDestinationSelectedEffectController.isShown) { 
					landDestinationSelectedEffectController.Show();
					if (landDestinationSelectedEffectController.effect != null &&
						landDestinationSelectedEffectController.showCount == 1) {
						landDestinationSelectedEffectController.effect.transform.SetParent(container, false);
					}
					changed = true;
				}
				if (!moveDestinationSelectedEffectController.isShown) {
					moveDestinationSelectedEffectController.Show();
					if (moveDestinationSelectedEffectController.effect != null &&
						moveDestinationSelectedEffectController.showCount == 1) {
						moveDestinationSelectedEffectController.effect.transform.SetParent(container, false);
					}
					changed = true;
				}
			} else {
				if (landDestinationSelectedEffectController.isShown) {
					landDestinationSelectedEffectController.Hide();
					changed = true;
				}
				if (moveDestinationSelectedEffectController.isShown) {
					moveDestinationSelectedEffectController.Hide();
					changed = true;
				}
			}
			
			if (changed) {
				UpdateEffectsActiveState();
				UpdateEffectsShowRotation();
			}
		}
	}
	
	/// <summary>
	/// Keeps the land and move effects mutually exclusive: true shows the land effect and hides the
	/// move one, false the reverse.
	/// </summary>
	public void SetLandAtDestination (bool land)
	{
		if (gameObject.activeSelf) {
			bool changed = false;
			if (land) {
				if (!landDestinationEffectController.isShown) {
					landDestinationEffectController.Show();
					if (landDestinationEffectController.effect != null &&
						landDestinationEffectController.showCount == 1) {
						landDestinationEffectController.effect.transform.SetParent(container, false);
					}
					changed = true;
				}
				if (moveDestinationEffectController.isShown) {
					moveDestinationEffectController.Hide();
					changed = true;
				}
			} else {
				if (landDestinationEffectController.isShown) {
					landDestinationEffectController.Hide();
					changed = true;
				}
				if (!moveDestinationEffectController.isShown) {
					moveDestinationEffectController.Show();
					if (moveDestinationEffectController.effect != null &&
						moveDestinationEffectController.showCount == 1) {
						moveDestinationEffectController.effect.transform.SetParent(container, false);
					}
					changed = true;
				}
			}
			
			if (changed) {
				UpdateEffectsActiveState();
				UpdateEffectsShowRotation();
			}
		}
	}
	
	/// <summary>
	/// Activates at most one effect and deactivates the rest, testing states in priority order:
	/// move with selection, move, land with selection, land with overlap, land, then nothing. With
	/// land, selected and overlap all shown, the third branch wins, so only the land-selected
	/// effect is active. The placement obstacle is on only in the three land branches.
	/// </summary>
	private void UpdateEffectsActiveState ()
	{
		if (moveDestinationEffectController.isShown &&
			moveDestinationSelectedEffectController.isShown) {
			landDestinationSelectedEffectController.Deactivate();
			landDestinationEffectController.Deactivate();
			landDestinationOverlapEffectController.Deactivate();
			moveDestinationEffectController.Deactivate();
			moveDestinationSelectedEffectController.Activate();
			placementObstacle.enabled = false;
		} else if (moveDestinationEffectController.isShown) {
			landDestinationSelectedEffectController.Deactivate();
			landDestinationEffectController.Deactivate();
			landDestinationOverlapEffectController.Deactivate();
			moveDestinationEffectController.Activate();
			moveDestinationSelectedEffectController.Deactivate();
			placementObstacle.enabled = false;
		} else if (landDestinationEffectController.isShown &&
			landDestinationSelectedEffectController.isShown) {
			landDestinationSelectedEffectController.Activate();
			landDestinationEffectController.Deactivate();
			landDestinationOverlapEffectController.Deactivate();
			moveDestinationEffectController.Deactivate();
			moveDestinationSelectedEffectController.Deactivate();
			placementObstacle.enabled = true;
		} else if (landDestinationEffectController.isShown &&
			landDestinationOverlapEffectController.isShown) {
			landDestinationSelectedEffectController.Deactivate();
			landDestinationEffectController.Deactivate();
			landDestinationOverlapEffectController.Activate();
			moveDestinationEffectController.Deactivate();
			moveDestinationSelectedEffectController.Deactivate();
			placementObstacle.enabled = true;
		} else if (landDestinationEffectController.isShown &&
			landDestinationEffectController.isShown) {
			landDestinationSelectedEffectController.Deactivate();
			landDestinationEffectController.Activate();
			landDestinationOverlapEffectController.Deactivate();
			moveDestinationEffectController.Deactivate();
			moveDestinationSelectedEffectController.Deactivate();
			placementObstacle.enabled = true;
		} else {
			landDestinationSelectedEffectController.Deactivate();
			landDestinationEffectController.Deactivate();
			landDestinationOverlapEffectController.Deactivate();
			moveDestinationEffectController.Deactivate();
			moveDestinationSelectedEffectController.Deactivate();
			placementObstacle.enabled = false;
		}
	}
	
	/// <summary>
	/// Null checks cover the time before Init creates the controllers and any controller whose
	/// effect is still null.
	/// </summary>
	private void UpdateEffectsShowRotation ()
	{
		if (landDestinationEffectController != null &&
			landDestinationEffectController.effect != null) {
			(landDestinationEffectController.effect as MoveDestinationEffect).showRotation = showRotation;
		}
		if (landDestinationOverlapEffectController != null &&
			landDestinationOverlapEffectController.effect != null) {
			(landDestinationOverlapEffectController.effect as MoveDestinationEffect).showRotation = showRotation;
		}
		if (landDestinationSelectedEffectController != null &&
			landDestinationSelectedEffectController.effect != null) {
			(landDestinationSelectedEffectController.effect as MoveDestinationEffect).showRotation = showRotation;
		}
		if (moveDestinationEffectController != null &&
			moveDestinationEffectController.effect != null) {
			(moveDestinationEffectController.effect as MoveDestinationEffect).showRotation = showRotation;
		}
		if (moveDestinationSelectedEffectController != null &&
			moveDestinationSelectedEffectController.effect != null) {
			(moveDestinationSelectedEffectController.effect as MoveDestinationEffect).showRotation = showRotation;
		}
	}
	
	/// <summary>
	/// Returns the mover itself if it is an IUnit, otherwise the unit of a proxy mover, and null
	/// for anything else.
	/// </summary>
	public IUnit unit {
		get {
			if (mover is IUnit) {
				return mover as IUnit;
			}
			
			if (mover is IUnitProxy) {
				return (mover as IUnitProxy).unit;
			}
			
			return null;
		}
	}
}
