/*
 * Draws a rubber-band rectangle on screen and highlights the player's visible structures that fall
 * inside it, nearest to the drag start first. StartDrag records the start point and shows the
 * rectangle. Repeated UpdateDrag calls stretch it once the pointer passes the event system's drag
 * threshold, and rebuild a distance-sorted list of structures inside it. UpdateDragSelection turns
 * that list into the highlighted set, capped by the multiple-structures maximum. EndDrag, or
 * Update when a window opens or a key is pressed without the multi-select modifier, clears every
 * highlight and hides the rectangle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIDragSelect : MonoBehaviour
{
    public bool dragging { get; private set; }
    public bool selecting { get; private set; }

    /// <summary>
    /// Read-only view of the structures this drag currently has highlighted.
    /// </summary>
    public IEnumerable<StructureController> dragContainedStructures { get { return _dragContainedStructures; } }

    private RectTransform rectTransform { get { return transform as RectTransform; } }

    private UIManager _uiManager;
    private MultipleStructuresSettings _multipleStructuresSettings;
    private PlayerStructures _playerStructures;

    /// <summary>
    /// Start point in screen pixels, kept for the drag-threshold distance test.
    /// </summary>
    private Vector3 _dragStartMousePosition;
    /// <summary>
    /// Start point in viewport coordinates (0..1), used for the rectangle anchors and the distance
    /// sort.
    /// </summary>
    private Vector2 _dragStart;

    /// <summary>
    /// Lets Awake run its body once, whether Unity or Init calls it first.
    /// </summary>
    bool awoken;

    /// <summary>
    /// Structures inside the rectangle, ordered from nearest to farthest from the drag start.
    /// </summary>
    private List<StructureController> _sortedContainedStructures = new List<StructureController>();
    /// <summary>
    /// The comparer never returns 0, so two structures at exactly the same distance are both kept
    /// instead of Add throwing on a duplicate key; the cache is only iterated, never looked up by
    /// key.
    /// </summary>
    private SortedDictionary<float, StructureData> _sortedStructuresCache = new SortedDictionary<float, StructureData>(Comparer<float>.Create((a, b) => { int c = a.CompareTo(b); return c == 0 ? 1 : c; }));
    private struct StructureData
    {
        public StructureController structure;
        public Vector2 viewportPosition;

        public StructureData(StructureController structure, Vector2 viewportPosition)
        {
            this.structure = structure;
            this.viewportPosition = viewportPosition;
        }
    }

    /// <summary>
    /// Current and previous highlight sets are swapped each update, so neither is reallocated.
    /// </summary>
    private HashSet<StructureController> _dragContainedStructures = new HashSet<StructureController>();
    private HashSet<StructureController> _oldDragContainedStructures = new HashSet<StructureController>();

    void Awake()
    {
        if(awoken)
        {
            return;
        }
        awoken = true;

        // The rectangle stays hidden until StartDrag shows it.
        gameObject.SetActive(false);
    }

    public void Init(UIManager uIManager, GameSettings gameSettings, PlayerStructures playerStructures)
    {
        // Runs the one-time hide here too, so a later Unity Awake cannot deactivate the object
        // after setup.
        Awake();

        _uiManager = uIManager;
        _multipleStructuresSettings = gameSettings.multipleStructures;
        _playerStructures = playerStructures;
    }

    void Update()
    {
        if (UIManager.instance.IsAnyWindowShown || ((Input.anyKeyDown) && !InputManager.ModifyMultipleSelectionKeyHeld()))
        {
            EndDrag();
        }
    }

    /// <summary>
    /// An explicit mousePosition overrides the current pointer position as the start point.
    /// </summary>
    public void StartDrag(Vector3? mousePosition = null)
    {
        if (dragging)
        {
            // EndDrag clears dragging, so the block below always runs and restarts cleanly.
            EndDrag();
        }

        if (!dragging)
        {
            dragging = true;

            _dragStartMousePosition = mousePosition == null ? Input.mousePosition : mousePosition.Value;
            _dragStart = Camera.main.ScreenToViewportPoint(_dragStartMousePosition);

            // Both anchors at one point collapse the rectangle to zero size until selecting
            // begins.
            rectTransform.anchorMin = _dragStart;
            rectTransform.anchorMax = _dragStart;
            gameObject.SetActive(true);

            UpdateDrag();
        }
    }

    public void UpdateDrag()
    {
        if (dragging)
        {
            Camera camera = Camera.main;

            // Selecting starts only after the pointer moves at least pixelDragThreshold pixels
            // from the start; once set, it stays true until EndDrag.
            if (!selecting && EventSystem.current.pixelDragThreshold <= Vector2.Distance(_dragStartMousePosition, Input.mousePosition))
            {
                selecting = true;
                UpdateDrag();
            }

            if (selecting)
            {
                Vector2 dragEnd = camera.ScreenToViewportPoint(Input.mousePosition);
                // Min and abs make the rectangle valid in any drag direction, e.g. start (0.6,0.4)
                // and end (0.2,0.7) give x 0.2, y 0.4, width 0.4, height 0.3.
                Rect r = new Rect(Mathf.Min(_dragStart.x, dragEnd.x), Mathf.Min(_dragStart.y, dragEnd.y), Mathf.Abs(_dragStart.x - dragEnd.x), Mathf.Abs(_dragStart.y - dragEnd.y));

                rectTransform.anchorMin = r.min;
                rectTransform.anchorMax = r.max;

                UpdateContainedStructures(camera, _dragStart, r);
            }
        }
    }

    /// <summary>
    /// In additive mode the existing selection counts toward the cap and is never re-highlighted;
    /// e.g. max 10 with 3 already selected leaves room for 7 dragged structures.
    /// </summary>
    public void UpdateDragSelection(bool additive)
    {
        if (dragging && selecting)
        {
            int addCount = 0;

            int maxMultipleStructuresCount = _uiManager.gameSettings.multipleStructures.maxMultipleStructuresCount;

            StructureController oldSelectedStructure = additive ? _uiManager.selectedStructure : null;
            MultipleStructuresUnit oldSelectedMultipleStructures = additive ? _uiManager.selectedMultipleStructures : null;
            if (additive)
            {
                if (oldSelectedStructure != null)
                {
                    addCount += 1;
                }
                else if (oldSelectedMultipleStructures != null)
                {
                    addCount += oldSelectedMultipleStructures.structures.Count;
                }
            }

            // Swap the sets: last update's highlights become the old set and the emptied set
            // collects the new ones.
            HashSet<StructureController> shouldRemove = _oldDragContainedStructures;
            _oldDragContainedStructures = _dragContainedStructures;
            _dragContainedStructures = shouldRemove;
            _dragContainedStructures.Clear();
            // First pass keeps earlier highlights that are still inside the rectangle, so they
            // take cap slots before newly covered structures; the rest are dehighlighted.
            foreach (StructureController structure in _oldDragContainedStructures)
            {
                if (addCount < maxMultipleStructuresCount && _sortedContainedStructures.Contains(structure) &&
                   (!additive ||
                   ((oldSelectedStructure == null || oldSelectedStructure != structure) &&
                   (oldSelectedMultipleStructures == null || !oldSelectedMultipleStructures.structures.Contains(structure)))))
                {
                    _dragContainedStructures.Add(structure);
                    addCount++;
                }
                else
                {
                    structure.Dehighlight();
                }
            }

            // Second pass fills the remaining slots nearest-first, highlighting only structures
            // not already kept.
            foreach(StructureController structure in _sortedContainedStructures)
            {
                if (addCount < maxMultipleStructuresCount && !_dragContainedStructures.Contains(structure) &&
                  (!additive ||
                  ((oldSelectedStructure == null || oldSelectedStructure != structure) &&
                  (oldSelectedMultipleStructures == null || !oldSelectedMultipleStructures.structures.Contains(structure)))))
                {
                    structure.Highlight();
                    _dragContainedStructures.Add(structure);
                    addCount++;
                }
            }

            _oldDragContainedStructures.Clear();
        }
        else
        {
            // Outside an active selection, drop every highlight.
            foreach (StructureController structure in dragContainedStructures)
            {
                structure.Dehighlight();
            }
            _dragContainedStructures.Clear();
            _oldDragContainedStructures.Clear();
        }
    }

    public void EndDrag()
    {
        if (dragging)
        {
            // Emptying the contained list first makes the first pass of UpdateDragSelection
            // dehighlight everything it holds.
            _sortedContainedStructures.Clear();
            UpdateDragSelection(false);
            _dragContainedStructures.Clear();
            _oldDragContainedStructures.Clear();

            dragging = false;
            selecting = false;
            gameObject.SetActive(false);
        }
    }

    public int DragContainedStructuresCount()
    {
        return _dragContainedStructures.Count;
    }

    /// <summary>
    /// Sorts every visible structure by squared viewport distance from the drag start, then keeps
    /// those inside the rectangle in that order. The loop stops early once the count passes the
    /// configured maximum; UpdateDragSelection applies the exact limit.
    /// </summary>
    private void UpdateContainedStructures(Camera camera, Vector2 dragStart, Rect rect)
    {
        _sortedStructuresCache.Clear();

        foreach (StructureController structure in _playerStructures.visibleStructures)
        {
            Vector2 viewportPos = camera.WorldToViewportPoint(structure.transform.position);
            float viewportDist = (_dragStart - viewportPos).sqrMagnitude;
            _sortedStructuresCache.Add(viewportDist, new StructureData(structure, viewportPos));
        }
        _sortedContainedStructures.Clear();
        int addCount = 0;
        foreach(StructureData structureData in _sortedStructuresCache.Values)
        {
            if(_multipleStructuresSettings.maxMultipleStructuresCount < addCount)
            {
                break;
            }

            if(rect.Contains(structureData.viewportPosition))
            {
                addCount += 1;
                _sortedContainedStructures.Add(structureData.structure);
            }
        }
        _sortedStructuresCache.Clear();
    }
}
