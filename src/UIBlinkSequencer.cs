using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Flashes a group of graphics (a resource count and its icon, say) in the blink colour a set
/// number of times, to point at something the player is short of. StartBlink while a sequence runs
/// starts it over; the sequence ends by itself after the last flash, or at StopBlink, and the
/// graphics get their own colours back.
/// </summary>
public class UIBlinkSequencer : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Graphics that flash; every Graphic under this object when empty.")]
    Graphic[] _Graphics;
    [SerializeField]
    Color _blinkColor = Color.red;
    [SerializeField]
    int _blinkCount = 3;
    [SerializeField]
    [Tooltip("Seconds of one flash: the first half in the blink colour, the second half in the own colour.")]
    float _blinkTime = 0.4f;

    Color[] _ownColors;
    float _timer;
    bool _blinking;

    public bool IsBlinking { get { return _blinking; } }

    public void StartBlink()
    {
        if (_Graphics == null || _Graphics.Length == 0)
            _Graphics = GetComponentsInChildren<Graphic>(true);

        // The own colours are taken when a sequence starts, not on a restart, where the graphics
        // may stand in the blink colour.
        if (!_blinking)
        {
            _ownColors = new Color[_Graphics.Length];
            for (int i = 0; i < _Graphics.Length; i++)
            {
                if (_Graphics[i] != null)
                    _ownColors[i] = _Graphics[i].color;
            }
        }

        _blinking = true;
        _timer = 0f;
        SetBlinkColor(true);
    }

    public void StopBlink()
    {
        if (!_blinking)
            return;

        _blinking = false;
        SetBlinkColor(false);
    }

    private void OnDisable()
    {
        StopBlink();
    }

    private void Update()
    {
        if (!_blinking)
            return;

        _timer += Time.unscaledDeltaTime;
        if (_blinkTime <= 0f || _timer >= _blinkTime * _blinkCount)
        {
            StopBlink();
            return;
        }

        // For example, with 0.4 s flashes the graphics are in the blink colour from 0 to 0.2,
        // their own from 0.2 to 0.4, in the blink colour again from 0.4 to 0.6, and so on.
        float phase = (_timer % _blinkTime) / _blinkTime;
        SetBlinkColor(phase < 0.5f);
    }

    private void SetBlinkColor(bool blinkColor)
    {
        for (int i = 0; i < _Graphics.Length; i++)
        {
            if (_Graphics[i] == null)
                continue;

            if (blinkColor)
            {
                // Keeps each graphic's own alpha, so a faded graphic flashes faded.
                Color color = _blinkColor;
                color.a = _ownColors[i].a;
                _Graphics[i].color = color;
            }
            else
            {
                _Graphics[i].color = _ownColors[i];
            }
        }
    }
}
