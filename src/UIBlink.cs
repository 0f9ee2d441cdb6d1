using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Blinks a UI element while the component is enabled: the graphic's alpha (blinkWithAlpha) and/or
/// the object's scale follow a cosine from full (ratio 1) down to their minimum (ratio 0) and back
/// once every blinkTime seconds of unscaled time. Disabling it puts the full alpha and scale back.
/// OnScaleRatioZero is raised each time the ratio passes its low point.
/// </summary>
public class UIBlink : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Graphic whose alpha blinks; the Graphic on this object when empty.")]
    Image _imgBlink;
    [SerializeField]
    bool _blinkWithAlpha = true;
    [SerializeField]
    bool _blinkWithScale = false;
    [SerializeField]
    [Tooltip("Seconds for one blink, from full to the minimum and back.")]
    float _blinkTime = 1f;
    [SerializeField]
    [Range(0f, 1f)]
    float _minAlpha = 0.2f;
    [SerializeField]
    float _minScale = 0f;

    public event Action OnScaleRatioZero;

    float _timer;
    int _zeroCount;
    bool _hasBase;
    float _baseAlpha = 1f;
    Vector3 _baseScale = Vector3.one;
    Graphic _alphaGraphic;

    public Image imgBlink
    {
        get
        {
            if (_imgBlink == null)
                _imgBlink = GetComponent<Image>();
            return _imgBlink;
        }
    }

    /// <summary>
    /// Turning it off puts the graphic's full alpha back at once.
    /// </summary>
    public bool blinkWithAlpha
    {
        get { return _blinkWithAlpha; }
        set
        {
            if (_blinkWithAlpha == value)
                return;
            if (!value && _hasBase)
                SetAlpha(_baseAlpha);
            _blinkWithAlpha = value;
        }
    }

    // 1 at full alpha and scale, 0 at the low point.
    float _ratio = 1f;

    Graphic alphaGraphic
    {
        get
        {
            if (_alphaGraphic == null)
                _alphaGraphic = imgBlink != null ? (Graphic)imgBlink : GetComponent<Graphic>();
            return _alphaGraphic;
        }
    }

    private void OnEnable()
    {
        _baseScale = transform.localScale;
        _baseAlpha = alphaGraphic != null ? alphaGraphic.color.a : 1f;
        _hasBase = true;
        ResetTimers();
    }

    private void OnDisable()
    {
        if (_hasBase)
        {
            if (_blinkWithScale)
                transform.localScale = _baseScale;
            if (_blinkWithAlpha)
                SetAlpha(_baseAlpha);
        }
        _hasBase = false;
    }

    /// <summary>
    /// Starts the blink over from full alpha and scale, so blinks started together stay in step.
    /// </summary>
    public void ResetTimers()
    {
        _timer = 0f;
        _zeroCount = 0;
        _ratio = 1f;
        if (isActiveAndEnabled && _hasBase)
            Apply();
    }

    private void Update()
    {
        if (_blinkTime <= 0f)
            return;

        _timer += Time.unscaledDeltaTime;
        // Ratio 1 at 0, 0 at half the blink time, 1 again at the full time.
        _ratio = 0.5f + 0.5f * Mathf.Cos(_timer / _blinkTime * 2f * Mathf.PI);
        Apply();

        // Low points are at 0.5, 1.5, 2.5... blink times; each one passed raises the event once.
        int zeroCount = Mathf.FloorToInt(_timer / _blinkTime + 0.5f);
        while (_zeroCount < zeroCount)
        {
            _zeroCount++;
            if (OnScaleRatioZero != null)
                OnScaleRatioZero();
        }
    }

    private void Apply()
    {
        if (_blinkWithScale)
            transform.localScale = _baseScale * Mathf.Lerp(_minScale, 1f, _ratio);
        if (_blinkWithAlpha)
            SetAlpha(_baseAlpha * Mathf.Lerp(_minAlpha, 1f, _ratio));
    }

    private void SetAlpha(float alpha)
    {
        Graphic graphic = alphaGraphic;
        if (graphic == null)
            return;
        Color color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }
}
