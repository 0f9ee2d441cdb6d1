/// <summary>
/// The left stick as four direction buttons (held, went down this frame, went up this frame), for
/// stepping through lists and grids; read from the Horizontal and Vertical axes, up and right
/// positive. All false in keyboard mode.
/// </summary>
public static class ThumbstickController
{
    static readonly ControllerAxisButton _Up = new ControllerAxisButton(InputManager.AXIS_VERTICAL, 1f);
    static readonly ControllerAxisButton _Down = new ControllerAxisButton(InputManager.AXIS_VERTICAL, -1f);
    static readonly ControllerAxisButton _Left = new ControllerAxisButton(InputManager.AXIS_HORIZONTAL, -1f);
    static readonly ControllerAxisButton _Right = new ControllerAxisButton(InputManager.AXIS_HORIZONTAL, 1f);

    public static bool upThumbstickHeld { get { return _Up.Held; } }
    public static bool upThumbstickDown { get { return _Up.Down; } }

    public static bool downThumbstickHeld { get { return _Down.Held; } }
    public static bool downThumbstickDown { get { return _Down.Down; } }

    public static bool leftThumbstickHeld { get { return _Left.Held; } }
    public static bool leftThumbstickDown { get { return _Left.Down; } }

    public static bool rightThumbstickHeld { get { return _Right.Held; } }
    public static bool rightThumbstickDown { get { return _Right.Down; } }

    /// <summary>
    /// Reads the stick for this frame; ControllerManager calls it every frame.
    /// </summary>
    public static void UpdateState()
    {
        _Up.Refresh();
        _Down.Refresh();
        _Left.Refresh();
        _Right.Refresh();
    }
}
