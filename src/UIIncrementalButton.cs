/*
 * A button that repeats its onIncrement event while held, firing faster the longer it is held.
 * Pressing resets the step counter and zeroes the timer, so the first Update fires immediately.
 * While held, the button's visual state is forced to Pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UIIncrementalButton : Button
{
    public float functionPower = 1;
    public int maxIncrement = 20;
    public UnityEvent onIncrement;

    private bool _isHeld = false;
    private int _increment = 1;
    private float _timer;

    private void Update()
    {
		// While loading or saving, the timer is frozen rather than counted down.
		if (GameLogic.isLoadingSaving) return;

		if (_isHeld)
        {
            _timer -= Time.deltaTime;
            if (_timer <= 0f)
            {
                if (_increment < maxIncrement) _increment++;
                // The interval shrinks as a power of the step. With functionPower 1, step 2 waits
                // 0.5 s and step 20 (the cap) waits 0.05 s. The step reaches 2 before the first
                // invoke, because _increment++ runs first.
                _timer = 1 / Mathf.Pow(_increment, functionPower);
                if (onIncrement != null) onIncrement.Invoke();
            }
        }
    }

    public override void OnPointerDown(PointerEventData data)
    {
        _isHeld = true;
        base.OnPointerDown(data);
        _increment = 1;
        _timer = 0.0f;
    }

    /// <summary>
    /// Held state overrides whatever state the base class requests, so the button does not lose its
    /// pressed look when the pointer leaves it.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        if (_isHeld)
        {
            base.DoStateTransition(SelectionState.Pressed, instant);
        }
        else
        {
            base.DoStateTransition(state, instant);
        }
    }

    public override void OnPointerUp(PointerEventData data)
    {
        _isHeld = false;
        base.OnPointerUp(data);
    }
}
