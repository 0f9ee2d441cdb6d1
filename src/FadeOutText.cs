/*
 * Fades a TextMeshProUGUI's alpha linearly to 0 in unscaled time after a delay, then disables
 * itself.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Needs to be slapped on a object with a TextMeshProUGUI component.
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class FadeOutText : MonoBehaviour
{
  [SerializeField,Tooltip("Time in seconds before the text starts fading out.")]
  private float _startWait;
  [SerializeField]
  private float _fadeTime;

  private float _time;
  private TextMeshProUGUI _text;

  void Start () 
  {
    _time = 0;
    _text = GetComponent<TextMeshProUGUI>();
  }
  
  void Update () 
  {
    _time += Time.unscaledDeltaTime;
    if(_time > _startWait+_fadeTime) 
    {
      _text.alpha = 0f;
      enabled = false;
    }
    else if (_time > _startWait) {
      // Example: a wait of 2 and a fade of 1 give an alpha of 0.5 at 2.5 s.
      _text.alpha = (_startWait + _fadeTime - _time) / _fadeTime;
    }
  }
}
