using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Moves a selection index over a grid of UI elements with the controller's d-pad or left stick
/// while it is enabled and the game is in controller mode. Elements are counted row by row:
/// up/down step by a row, left/right by one within the row. A held direction repeats after
/// _RepeatDelay, every _RepeatInterval seconds (unscaled, so it works while the game is paused).
/// The owner listens to OnSelectedChanged to select the element; BeforeSelectedChanged is raised
/// before each move so the owner can set ElementCount from what is shown at that moment.
/// </summary>
public class UIConsoleGridNavigator : MonoBehaviour
{
    /// <summary>
    /// Number of elements. 0 counts the active Selectables below this object instead.
    /// </summary>
    [SerializeField]
    int _ElementCount;
    /// <summary>
    /// Elements in a row. 0 takes it from a layout group on this object: a GridLayoutGroup's
    /// column count, all elements in one row for a HorizontalLayoutGroup, else one per row.
    /// </summary>
    [SerializeField]
    int _Columns;
    /// <summary>
    /// Stepping past the last element (or row) goes round to the first, and back.
    /// </summary>
    [SerializeField]
    bool _Wrap = true;
    [SerializeField]
    float _RepeatDelay = 0.4f;
    [SerializeField]
    float _RepeatInterval = 0.15f;

    int _Selected;
    int _HeldDirectionX;
    int _HeldDirectionY;
    float _RepeatTimer;

    public event Action<int> OnSelectedChanged;
    public event Action<UIConsoleGridNavigator> BeforeSelectedChanged;

    public int Selected
    {
        get { return _Selected; }
    }

    public int ElementCount
    {
        get
        {
            if (_ElementCount > 0)
            {
                return _ElementCount;
            }
            int count = 0;
            Selectable[] selectables = GetComponentsInChildren<Selectable>(false);
            for (int i = 0; i < selectables.Length; i++)
            {
                if (selectables[i].gameObject != gameObject)
                {
                    count++;
                }
            }
            return count;
        }
        set
        {
            _ElementCount = Mathf.Max(0, value);
            int count = ElementCount;
            if (_Selected >= count)
            {
                _Selected = Mathf.Max(0, count - 1);
            }
        }
    }

    /// <summary>
    /// Back to the first element, without raising OnSelectedChanged (the caller selects it).
    /// </summary>
    public void ResetSelected()
    {
        _Selected = 0;
        _HeldDirectionX = 0;
        _HeldDirectionY = 0;
        _RepeatTimer = 0f;
    }

    void OnDisable()
    {
        _HeldDirectionX = 0;
        _HeldDirectionY = 0;
        _RepeatTimer = 0f;
    }

    void Update()
    {
        if (MainLogic.KeyboardInput)
        {
            return;
        }

        int dx = 0;
        int dy = 0;
        if (DPadController.leftBtnHeld || ThumbstickController.leftThumbstickHeld)
        {
            dx = -1;
        }
        else if (DPadController.rightBtnHeld || ThumbstickController.rightThumbstickHeld)
        {
            dx = 1;
        }
        if (DPadController.upBtnHeld || ThumbstickController.upThumbstickHeld)
        {
            dy = -1;
        }
        else if (DPadController.downBtnHeld || ThumbstickController.downThumbstickHeld)
        {
            dy = 1;
        }

        if (dx == 0 && dy == 0)
        {
            _HeldDirectionX = 0;
            _HeldDirectionY = 0;
            return;
        }

        // A new direction moves at once; the same one held moves again on the repeat timer.
        if (dx != _HeldDirectionX || dy != _HeldDirectionY)
        {
            _HeldDirectionX = dx;
            _HeldDirectionY = dy;
            _RepeatTimer = _RepeatDelay;
        }
        else
        {
            _RepeatTimer -= Time.unscaledDeltaTime;
            if (_RepeatTimer > 0f)
            {
                return;
            }
            _RepeatTimer += Mathf.Max(0.01f, _RepeatInterval);
        }

        Move(dx, dy);
    }

    void Move(int dx, int dy)
    {
        if (BeforeSelectedChanged != null)
        {
            BeforeSelectedChanged(this);
        }

        int count = ElementCount;
        if (count <= 0)
        {
            return;
        }
        int columns = Mathf.Clamp(GetColumns(count), 1, count);
        int selected = Mathf.Clamp(_Selected, 0, count - 1);
        int row = selected / columns;
        int column = selected % columns;
        int rows = (count + columns - 1) / columns;

        if (dx != 0 && columns > 1)
        {
            int rowLength = Mathf.Min(columns, count - row * columns);
            int next = column + dx;
            if (next < 0 || next >= rowLength)
            {
                next = _Wrap ? (next + rowLength) % rowLength : column;
            }
            column = next;
        }
        if (dy != 0 && rows > 1)
        {
            int next = row + dy;
            if (next < 0 || next >= rows)
            {
                next = _Wrap ? (next + rows) % rows : row;
            }
            row = next;
        }

        // The last row may be short: land on its last element.
        int index = Mathf.Min(row * columns + column, count - 1);
        if (index != _Selected)
        {
            _Selected = index;
            if (OnSelectedChanged != null)
            {
                OnSelectedChanged(_Selected);
            }
        }
    }

    int GetColumns(int count)
    {
        if (_Columns > 0)
        {
            return _Columns;
        }
        GridLayoutGroup grid = GetComponent<GridLayoutGroup>();
        if (grid != null)
        {
            if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                return grid.constraintCount;
            }
            if (grid.constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                return (count + grid.constraintCount - 1) / grid.constraintCount;
            }
            return 1;
        }
        if (GetComponent<HorizontalLayoutGroup>() != null)
        {
            return count;
        }
        return 1;
    }
}
