using UnityEngine;

/// <summary>
/// One direction of a controller axis read as a button (a trigger, a d-pad direction, a stick
/// direction): pressed once the axis passes PRESS_THRESHOLD that way, released when it falls back
/// under RELEASE_THRESHOLD, so a value near the edge does not flicker. Held/Down/Up follow the
/// frame: the state is read at most once a frame, and ControllerManager reads it every frame so no
/// press or release is missed. Reads as released in keyboard mode.
/// </summary>
public class ControllerAxisButton
{
    public const float PRESS_THRESHOLD = 0.5f;
    public const float RELEASE_THRESHOLD = 0.3f;

    readonly string _AxisName;
    readonly float _Direction;
    bool _Held;
    bool _WasHeld;
    int _Frame = -1;

    /// <param name="direction">1 for the axis' positive side, -1 for its negative side.</param>
    public ControllerAxisButton(string axisName, float direction)
    {
        _AxisName = axisName;
        _Direction = direction;
    }

    public bool Held
    {
        get { Refresh(); return _Held; }
    }

    public bool Down
    {
        get { Refresh(); return _Held && !_WasHeld; }
    }

    public bool Up
    {
        get { Refresh(); return !_Held && _WasHeld; }
    }

    public void Refresh()
    {
        if (_Frame == Time.frameCount)
        {
            return;
        }
        _Frame = Time.frameCount;
        _WasHeld = _Held;
        float value = MainLogic.KeyboardInput ? 0f : Input.GetAxisRaw(_AxisName) * _Direction;
        _Held = _Held ? value > RELEASE_THRESHOLD : value >= PRESS_THRESHOLD;
    }
}
