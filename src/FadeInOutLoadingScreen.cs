/*
 * Fades a loading overlay in or out by driving a CanvasGroup's alpha along one curve in unscaled
 * time, so the fade still runs when timeScale is 0. FadeInUnscaled and FadeOutUnscaled set the
 * state, duration and starting alpha and re-enable the component. Update then advances _time each
 * frame and disables the component when the fade ends, and a finished fade-out also deactivates
 * the object. Either call shows a random localized tip when it has to reactivate the object.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.SceneManagement;

public class FadeInOutLoadingScreen : MonoBehaviour
{
  [SerializeField, Tooltip("Default fade in time in seconds.")]
  private float _fadeIn;
  [SerializeField, Tooltip("Default fade out time in seconds.")]
  private float _fadeOut;
  [SerializeField]
  private LoadingBars _LoadingBars;
  [SerializeField]
  private CanvasGroup _CanvasGroup;
  [SerializeField]
  private TMPro.TextMeshProUGUI _TxtTip;

  /// <summary>
  /// The default curve goes from 1 at time 0 to 0 at time 1. Fade-in feeds it a ratio falling from
  /// 1 to 0 and fade-out a ratio rising from 0 to 1, so one curve serves both directions.
  /// </summary>
  [SerializeField]
  private AnimationCurve _fadeCurve = new AnimationCurve ()
  {
    keys = new Keyframe[] 
    {       
      new Keyframe(0,1),
      new Keyframe(1,0)
    }
  }; 

  private enum State
  {
    Default,
    FadeIn,
    FadeOut
  }

  private State _State;

  private bool _fadingIn;
  private float _fadeTime;
  private float _time;
  int skipFrames = 0;
  private int _tipsCount;
  private bool _initialized;

  public float FadeInTime {
    get{return _fadeIn;}
  }

  void Init(){
    if(_initialized){
      return;
    }
    // The tip count is read from a localized string, and a value that fails to parse counts as 0
    // tips.
    if(!int.TryParse(ScriptLocalization.Get("ProTips/TipsCount"),out _tipsCount)){
      _tipsCount = 0;
    }
    _initialized = true;
  }

  void Update()
  {
    // While skipFrames is positive, an Update call only counts it down and leaves alpha untouched.
    if (skipFrames > 0)
    {
      skipFrames--;
    }
    else
    {
      switch (_State)
      {
        case State.Default:
          {
            enabled = false;
          }
          break;
        case State.FadeIn:
          {
            _time -= Time.unscaledDeltaTime;
            // Example: a 0.5 s fade-in starts with _time at 0.5, and after 0.2 s the ratio is 0.6.
            // A duration of 0 ends on the first frame, so the ratio is never computed with a zero
            // divisor.
            if (_time <= 0)
            {
              _CanvasGroup.alpha = 1;
              _State = State.Default;
              enabled = false;
            }
            else
            {
              _CanvasGroup.alpha = _fadeCurve.Evaluate(_time / _fadeTime);
            }
          }
          break;

        case State.FadeOut:
          {
            _time += Time.unscaledDeltaTime;
            if (_time >= _fadeTime)
            {
              _CanvasGroup.alpha = 0;
              _State = State.Default;
              enabled = false;
              gameObject.SetActive(false);
            }
            else
            {
              _CanvasGroup.alpha = _fadeCurve.Evaluate(_time / _fadeTime);
            }
          }
          break;
      }
    }
  }

  /// <summary>
  /// Fades in the whole scene unscaled.
  /// </summary>
  public void FadeInUnscaled(float fadeIn = -1)
  {
    Init();
    if (fadeIn < 0)
      fadeIn = _fadeIn;
    _State = State.FadeIn;
    _fadeTime = fadeIn;
    _time = _fadeTime;
    _CanvasGroup.alpha = 0f;
    enabled = true;


    if(!gameObject.activeSelf)
    {
      gameObject.SetActive(true);
      // Random.Range with ints excludes its max, so a count of 5 picks Tip1 to Tip5. A count of 0
      // collapses the range, and Tip1 is used.
      _TxtTip.text = I2.Loc.ScriptLocalization.Get("ProTips/Tip"+Random.Range(1,_tipsCount+1));
    }

    _LoadingBars.ShowLoadingBars(0);
  }

  public void FadeOutUnscaled(float fadeOut = -1)
  {
    if (fadeOut < 0)
      fadeOut = _fadeOut;
    _State = State.FadeOut;
    _fadeTime = fadeOut;
    _time = 0;
    _CanvasGroup.alpha = 1f;
    enabled = true;
    if(!gameObject.activeSelf)
    {
      gameObject.SetActive(true);
      _TxtTip.text = I2.Loc.ScriptLocalization.Get("ProTips/Tip"+Random.Range(1,_tipsCount+1));
    }

    //Make the whole scene faded for 2 frames 
    //so the UI won't show garbage when we are switching between scenes.
    skipFrames = 2;
  }

  public void ShowLoadingBars(int loadingBarCount)
  {
    _LoadingBars.ShowLoadingBars(loadingBarCount);
  }
}
