/*
 * Changes a TextMeshProUGUI's text through CanvasGroup fades in unscaled time. SwitchText fades
 * out, swaps in the queued text at zero alpha, then enters the fade-in state. ShowText sets the
 * text at once and fades in from 0, and UpdateText replaces the text with no fade.
 */
using TMPro;
using UnityEngine;

public class SwitchContent : MonoBehaviour
{
  [SerializeField]
  private CanvasGroup _CanvasGroup;
  [SerializeField]
  private TextMeshProUGUI _Text;

  [SerializeField,Tooltip("Time in seconds it takes for the content to switch TIMED BY TWO!")]
  private float _fadeInOutTime = 0.25f;
  private string _nextText;
  private float _time;

  private enum State{
    Default,
    FadeIn,
    FadeOut
  }
  private State _State;

  void Update()
  {
    switch(_State){
      case State.Default:{
        enabled = false;
      }break;
      case State.FadeIn:{
        _time += Time.unscaledDeltaTime;
        if(_time > _fadeInOutTime){
          _CanvasGroup.alpha = 1;
          _State = State.Default;
        }else{
          // Example: with a time of 0.25, alpha is 0.4 at 0.1 s.
          _CanvasGroup.alpha = _time / _fadeInOutTime;
        }
      }break;
      case State.FadeOut:{
        _time += Time.unscaledDeltaTime;
        if(_time > _fadeInOutTime){
          _CanvasGroup.alpha = 0;
          _State = State.FadeIn;
          // The queued text is applied only here, once the content has faded out.
          _Text.text = _nextText;
        }else{
          _CanvasGroup.alpha = (_fadeInOutTime - _time) / _fadeInOutTime;
        }
      }break;
    }
  }

  public void SwitchText(string nextText){
    _nextText = nextText;
    enabled = true;
    _time = 0;
    _State = State.FadeOut;
  }

  public void ShowText(string text){
    enabled = true;
    _time = 0;
    _Text.text = text;
    _CanvasGroup.alpha = 0;
    _State = State.FadeIn;
  }

  public void UpdateText(string text){
    _Text.text = text;
  }
}
