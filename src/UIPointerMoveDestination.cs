/*
 * Shows a destination marker for a mover being placed. Four effect variants (can land, cannot
 * land, can move, cannot move) are built for the current mover and parented under a child
 * container. UpdateState moves the marker and turns on the variant that matches the placement
 * result. It also tracks which other movers and land destinations overlap the marker, and tells
 * each one when it starts and stops overlapping. The effects exist only while the component is
 * enabled with a mover set, and SetMover rebuilds them when the mover changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIPointerMoveDestination : MonoBehaviour
{
    [SerializeField]
    private MoveDestinationEffect canLandEffectPrefab;
    [SerializeField]
    private MoveDestinationEffect canNotLandEffectPrefab;
    [SerializeField]
    private MoveDestinationEffect canMoveEffectPrefab;
    [SerializeField]
    private MoveDestinationEffect canNotMoveEffectPrefab;

    /// <summary>
    /// Child that holds all four effect instances, so they follow this transform's position and
    /// rotation.
    /// </summary>
    GameObject container;
    EffectController canLandEffectController;
    EffectController canNotLandEffectController;
    EffectController canMoveEffectController;
    EffectController canNotMoveEffectController;
    IMover mover;
    /// <summary>
    /// Overlaps reported by the last UpdateState, kept so the next call can work out which ones to
    /// show and which to hide.
    /// </summary>
    List<IMover> overlappingMovers = new List<IMover>();
    List<MoveDestination> overlappingLandDestinations = new List<MoveDestination>();

    public void Awake()
    {
        container = new GameObject("Container");
        container.transform.SetParent(transform, false);
    }

    /// <summary>
    /// Each effect is deactivated, then shown and reparented to the container. With no mover
    /// nothing is built, and the controller fields stay null.
    /// </summary>
    void OnEnable()
    {
        if (mover != null)
        {
            canLandEffectController = new EffectController(mover.gameObject, canLandEffectPrefab);
            canNotLandEffectController = new EffectController(mover.gameObject, canNotLandEffectPrefab);
            canMoveEffectController = new EffectController(mover.gameObject, canMoveEffectPrefab);
            canNotMoveEffectController = new EffectController(mover.gameObject, canNotMoveEffectPrefab);

            canLandEffectController.Deactivate();
            canLandEffectController.Show();
            canLandEffectController.effect.transform.SetParent(container.transform, false);

            canNotLandEffectController.Deactivate();
            canNotLandEffectController.Show();
            canNotLandEffectController.effect.transform.SetParent(container.transform, false);

            canMoveEffectController.Deactivate();
            canMoveEffectController.Show();
            canMoveEffectController.effect.transform.SetParent(container.transform, false);

            canNotMoveEffectController.Deactivate();
            canNotMoveEffectController.Show();
            canNotMoveEffectController.effect.transform.SetParent(container.transform, false);
        }
    }

    /// <summary>
    /// Tears down the effects and hides every remembered overlap, so a disabled marker leaves no
    /// highlight behind.
    /// </summary>
    void OnDisable()
    {
        DisableEffects();
        DisableOverlapEffects();
    }

    /// <summary>
    /// Does nothing while inactive or without a mover. When relocating, the can-land result decides
    /// the marker; otherwise the land-where-moved result does, and rotation is shown only if that
    /// result is true. Example: relocating false, canMove true and canLandWhereMoved false give
    /// tryingLand false, so no rotation is shown and the cannot-move effect is used.
    /// </summary>
    public void UpdateState(bool relocating, bool canMove, bool canLand, bool canLandWhereMoved, Vector3 position, Quaternion? rotation, IList<IMover> overlappingMovers, IList<MoveDestination> overlappingLandDestinations)
    {
        if (isActiveAndEnabled && mover != null)
        {
            bool tryingLand = relocating ? canLand : canLandWhereMoved;
            transform.position = position;
            ShowRotation(tryingLand ? rotation : null);
            SetCanMoveAndCanLand(relocating, canMove, tryingLand);
            UpdaterOverlaps(overlappingMovers, overlappingLandDestinations);
        }
    }

    /// <summary>
    /// Compares by reference, and runs OnDisable before the swap so the old mover's effects are
    /// cleared while mover still points to it; OnEnable then builds effects for the new one.
    /// </summary>
    public void SetMover(IMover newMover)
    {
        if (!ReferenceEquals(mover, newMover))
        {
            bool wasEnabled = gameObject.activeInHierarchy;
            if (wasEnabled)
            {
                OnDisable();
            }
            mover = newMover;
            if (wasEnabled)
            {
                OnEnable();
            }
        }
    }

    /// <summary>
    /// Needs the four controllers, which exist only while enabled with a mover. Only the positive
    /// effects draw the rotation; with null, the marker resets to identity and no effect shows a
    /// rotation.
    /// </summary>
    public void ShowRotation(Quaternion? rotation)
    {
        if (rotation != null)
        {
            transform.rotation = rotation.Value;
            (canLandEffectController.effect as MoveDestinationEffect).showRotation = true;
            (canNotLandEffectController.effect as MoveDestinationEffect).showRotation = false;
            (canMoveEffectController.effect as MoveDestinationEffect).showRotation = true;
            (canNotMoveEffectController.effect as MoveDestinationEffect).showRotation = false;
        } else
        {
            transform.rotation = Quaternion.identity;
            (canLandEffectController.effect as MoveDestinationEffect).showRotation = false;
            (canNotLandEffectController.effect as MoveDestinationEffect).showRotation = false;
            (canMoveEffectController.effect as MoveDestinationEffect).showRotation = false;
            (canNotMoveEffectController.effect as MoveDestinationEffect).showRotation = false;
        }
    }

    /// <summary>
    /// Guarded by mover because the controllers are only ever created when a mover is set.
    /// </summary>
    void DisableEffects()
    {
        if (mover != null)
        {
            if (canLandEffectController != null)
            {
                canLandEffectController.Clear();
                canLandEffectController = null;
            }
            if (canNotLandEffectController != null)
            {
                canNotLandEffectController.Clear();
                canNotLandEffectController = null;
            }
            if (canMoveEffectController != null)
            {
                canMoveEffectController.Clear();
                canMoveEffectController = null;
            } 
            if (canNotMoveEffectController != null)
            {
                canNotMoveEffectController.Clear();
                canNotMoveEffectController = null;
            }
        }
    }

    void DisableOverlapEffects()
    {
        UpdaterOverlaps(null, null);
    }

    /// <summary>
    /// Leaves exactly one effect active. When relocating, canLand picks can-land or cannot-land.
    /// Otherwise can-move needs both canMove and canLand, and either one being false gives
    /// cannot-move.
    /// </summary>
    void SetCanMoveAndCanLand(bool relocating, bool canMove, bool canLand)
    {
        if (relocating && canLand == true)
        {
            canLandEffectController.Activate();
        } else
        {
            canLandEffectController.Deactivate();
        }
        if (relocating && !canLand)
        {
            canNotLandEffectController.Activate();
        } else
        {
            canNotLandEffectController.Deactivate();
        }
        if (!relocating && canMove == true && canLand == true)
        {
            canMoveEffectController.Activate();
        } else
        {
            canMoveEffectController.Deactivate();
        }
        if ((!relocating && (!canMove || !canLand)))
        {
            canNotMoveEffectController.Activate();
        } else
        {
            canNotMoveEffectController.Deactivate();
        }
    }

    /// <summary>
    /// Diffs the remembered list against the new one. Entries that dropped out get Hide, new
    /// entries get Show, and entries in both get no call; the new list then replaces the remembered
    /// one. Example: old A, B and new B, C hide A and show C. A null new list hides everything and
    /// empties the list; null entries are skipped but still stored.
    /// </summary>
    void UpdaterOverlaps(IList<IMover> newOverlappingMovers, IList<MoveDestination> newOverlappingLandDestinations)
    {
        foreach (var mover in overlappingMovers)
        {
            if (mover != null)
            {
                if ((newOverlappingMovers == null || !newOverlappingMovers.Contains(mover)))
                {
                    mover.HideAreaOverlap();
                }
            }
        }
        if (newOverlappingMovers != null)
        {
            foreach (var mover in newOverlappingMovers)
            {
                // Checked against the old list before it is replaced, so a mover that appears
                // twice in the new list and not in the old one gets Show twice.
                if (mover != null && !overlappingMovers.Contains(mover))
                {
                    mover.ShowAreaOverlap();
                }
            }
        }
        overlappingMovers.Clear();
        if (newOverlappingMovers != null)
        {
            overlappingMovers.AddRange(newOverlappingMovers);
        }

        // Land destinations go through the same diff as movers.
        foreach (var destination in overlappingLandDestinations)
        {
            if (destination != null)
            {
                if ((newOverlappingLandDestinations == null || !newOverlappingLandDestinations.Contains(destination)))
                {
                    destination.HideLandDestinationOverlap();
                }
            }
        }
        if (newOverlappingLandDestinations != null)
        {
            foreach (var destination in newOverlappingLandDestinations)
            {
                if (destination != null && !overlappingLandDestinations.Contains(destination))
                {
                    destination.ShowLandDestinationOverlap();
                }
            }
        }
        overlappingLandDestinations.Clear();
        if (newOverlappingLandDestinations != null)
        {
            overlappingLandDestinations.AddRange(newOverlappingLandDestinations);
        }
    }
}
