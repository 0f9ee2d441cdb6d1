using UnityEngine;
using TMPro;

/// <summary>
/// Frames-per-second readout. It is shown while the player profile says so (Options, "FPS counter")
/// and follows the profile when that option changes. The rate is the number of frames over the
/// real time they took, recounted every updateInterval seconds.
/// </summary>
public class FPSCounter : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI _TxtFPS;
    [SerializeField]
    [Tooltip("Seconds of real time over which frames are counted before the readout changes.")]
    float _updateInterval = 0.5f;

    PlayerProfile _Profile;
    bool _shown;
    int _frames;
    float _intervalStart;

    // Frames per second measured over the last full interval; 0 until one has passed.
    float _framesPerSecond;

    /// <summary>
    /// Can be called again with the same or another profile; the counter then follows that one.
    /// </summary>
    public void Init(PlayerProfile Profile)
    {
        if (_Profile != null)
            _Profile.OnFpsCounterChanged -= Show;

        _Profile = Profile;
        if (_TxtFPS == null)
            _TxtFPS = GetComponentInChildren<TextMeshProUGUI>(true);

        if (_Profile != null)
        {
            _Profile.OnFpsCounterChanged += Show;
            Show(_Profile.fpsCunterShown);
        }
        else
        {
            Show(false);
        }
    }

    private void OnDestroy()
    {
        if (_Profile != null)
            _Profile.OnFpsCounterChanged -= Show;
    }

    private void Show(bool show)
    {
        _shown = show;
        if (_TxtFPS != null)
            _TxtFPS.gameObject.SetActive(show);

        // Counting starts over, so the first readout after showing covers only shown time.
        _frames = 0;
        _intervalStart = Time.realtimeSinceStartup;
        _framesPerSecond = 0f;
        if (show && _TxtFPS != null)
            _TxtFPS.text = string.Empty;
    }

    private void Update()
    {
        if (!_shown)
            return;

        _frames++;
        float now = Time.realtimeSinceStartup;
        float elapsed = now - _intervalStart;
        if (elapsed >= _updateInterval && elapsed > 0f)
        {
            // For example, 15 frames in 0.5 seconds read as 30 FPS.
            _framesPerSecond = _frames / elapsed;
            _frames = 0;
            _intervalStart = now;

            if (_TxtFPS != null)
                _TxtFPS.text = string.Format("{0:F0} FPS", _framesPerSecond);
        }
    }
}
