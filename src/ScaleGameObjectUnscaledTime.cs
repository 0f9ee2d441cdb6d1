using UnityEngine;

/// <summary>
/// Scales the game object in (to its own scale) or out (to zero) over a given time, using unscaled
/// time so it also runs while the game is paused. The scale is a ratio of the object's scale when
/// it woke up.
/// </summary>
public class ScaleGameObjectUnscaledTime : MonoBehaviour
{
    Vector3 _fullScale = Vector3.one;
    bool _awoken;

    float _fromRatio;
    float _toRatio = 1f;
    float _duration;
    float _timer;
    bool _scaling;

    private void Awake()
    {
        // The scripts that drive this may call it before Unity wakes the object, so the full scale
        // is taken only once.
        if (_awoken)
            return;
        _awoken = true;
        _fullScale = transform.localScale;
    }

    /// <summary>
    /// Scales from nothing up to the full scale in time seconds.
    /// </summary>
    public void ScaleIn(float time)
    {
        ScaleInFrom(time, 0f);
    }

    /// <summary>
    /// Scales from fromRatio of the full scale up to the full scale in time seconds; an open that
    /// was interrupted can go on from where it stood.
    /// </summary>
    public void ScaleInFrom(float time, float fromRatio)
    {
        StartScaling(time, fromRatio, 1f);
    }

    /// <summary>
    /// Scales from fromRatio of the full scale down to nothing in time seconds.
    /// </summary>
    public void ScaleOutFrom(float time, float fromRatio)
    {
        StartScaling(time, fromRatio, 0f);
    }

    private void StartScaling(float time, float fromRatio, float toRatio)
    {
        Awake();

        _fromRatio = Mathf.Clamp01(fromRatio);
        _toRatio = toRatio;
        _duration = time;
        _timer = 0f;

        // A time of zero or less jumps straight to the end.
        if (_duration <= 0f)
        {
            _scaling = false;
            SetRatio(_toRatio);
            return;
        }

        _scaling = true;
        SetRatio(_fromRatio);
    }

    private void Update()
    {
        if (!_scaling)
            return;

        _timer += Time.unscaledDeltaTime;
        if (_timer >= _duration)
        {
            _scaling = false;
            SetRatio(_toRatio);
        }
        else
        {
            SetRatio(Mathf.Lerp(_fromRatio, _toRatio, _timer / _duration));
        }
    }

    private void SetRatio(float ratio)
    {
        transform.localScale = _fullScale * ratio;
    }
}
