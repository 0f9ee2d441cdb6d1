/// <summary>
/// The controller's d-pad as four buttons (held, went down this frame, went up this frame), read
/// from the DPadHorizontal and DPadVertical axes; up and right are positive. All false in keyboard
/// mode.
/// </summary>
public static class DPadController
{
    static readonly ControllerAxisButton _Up = new ControllerAxisButton(InputManager.AXIS_DPAD_VERTICAL, 1f);
    static readonly ControllerAxisButton _Down = new ControllerAxisButton(InputManager.AXIS_DPAD_VERTICAL, -1f);
    static readonly ControllerAxisButton _Left = new ControllerAxisButton(InputManager.AXIS_DPAD_HORIZONTAL, -1f);
    static readonly ControllerAxisButton _Right = new ControllerAxisButton(InputManager.AXIS_DPAD_HORIZONTAL, 1f);

    public static bool upBtnHeld { get { return _Up.Held; } }
    public static bool upBtnDown { get { return _Up.Down; } }

    public static bool downBtnHeld { get { return _Down.Held; } }
    public static bool downBtnDown { get { return _Down.Down; } }

    public static bool leftBtnHeld { get { return _Left.Held; } }
    public static bool leftBtnDown { get { return _Left.Down; } }
    public static bool leftBtnUp { get { return _Left.Up; } }

    public static bool rightBtnHeld { get { return _Right.Held; } }
    public static bool rightBtnDown { get { return _Right.Down; } }
    public static bool rightBtnUp { get { return _Right.Up; } }

    /// <summary>
    /// Reads the d-pad for this frame; ControllerManager calls it every frame.
    /// </summary>
    public static void UpdateState()
    {
        _Up.Refresh();
        _Down.Refresh();
        _Left.Refresh();
        _Right.Refresh();
    }
}
