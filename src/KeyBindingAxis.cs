using UnityEngine;

/// <summary>
/// A -1..1 axis driven by two key bindings, as Unity's keyboard axes are: it moves toward +1 while
/// the positive binding is held, toward -1 while the negative one is, and back to 0 when neither
/// (or both) is, at Sensitivity units a second; reversing snaps through 0 first. Made by
/// InputManager.CreateAxis on the object that reads it (RtsCamera's camera movement).
/// </summary>
public class KeyBindingAxis : MonoBehaviour
{
    [SerializeField]
    EKeyBinding _Positive;
    [SerializeField]
    EKeyBinding _Negative;
    [SerializeField]
    float _Sensitivity = 3f;

    float _Axis;
    int _Frame = -1;

    public EKeyBinding Positive { get { return _Positive; } }
    public EKeyBinding Negative { get { return _Negative; } }

    public float Sensitivity
    {
        get { return _Sensitivity; }
        set { _Sensitivity = Mathf.Max(0f, value); }
    }

    /// <summary>
    /// The axis value of this frame.
    /// </summary>
    public float Axis
    {
        get
        {
            UpdateAxis();
            return _Axis;
        }
    }

    public void Init(EKeyBinding positive, EKeyBinding negative, float sensitivity)
    {
        _Positive = positive;
        _Negative = negative;
        Sensitivity = sensitivity;
        _Axis = 0f;
        _Frame = -1;
    }

    void Update()
    {
        UpdateAxis();
    }

    void OnDisable()
    {
        _Axis = 0f;
    }

    /// <summary>
    /// Advances the axis once a frame, whether Update or a reader gets there first. Unscaled time,
    /// so the keys answer the same at any game speed.
    /// </summary>
    void UpdateAxis()
    {
        if (_Frame == Time.frameCount)
        {
            return;
        }
        _Frame = Time.frameCount;

        float target = 0f;
        if (InputManager.GetKeyBindingHeldLoose(_Positive))
        {
            target += 1f;
        }
        if (InputManager.GetKeyBindingHeldLoose(_Negative))
        {
            target -= 1f;
        }
        if (target != 0f && _Axis != 0f && Mathf.Sign(target) != Mathf.Sign(_Axis))
        {
            _Axis = 0f;
        }
        _Axis = Mathf.MoveTowards(_Axis, target, _Sensitivity * Time.unscaledDeltaTime);
    }
}
