/*
 * Runs the intro scene as a state machine. It waits out the loading screen's fade-in time with the
 * tagged intro animators frozen, then lets them play. Once IHedContentOn is called, a timeline
 * starts: localized text pieces appear at set times, the first one decoding from gibberish letter
 * by letter, and the voice-over and hologram switches are scheduled on it. The game scene loads
 * after the voice-over plus margins. Init must be called to supply the main logic and start the
 * fade-in, and Space jumps to the game scene when skipping is allowed.
 */
using AL.SoundManager;
using I2.Loc;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class IntroLogic : MonoBehaviour
{      
  /// <summary>
  /// used when only intro is played and there's no menu to return
  /// </summary>
  [SerializeField] 
  private bool _canSkipIntro = false;
  [SerializeField]
  private GameObject _SkipIntroCanvas;

  /// <summary>
  /// In this scene NO AudioListener object should exist, so before we load a scene with 
  /// 2d UI we should stop all sounds in preparation for destruction that occurs during scene swap
  /// </summary>
  [Header("Voice Over")]
  [SerializeField]
  private AudioClip _VoiceOver;

  [Header("IHed Content")]
  [SerializeField]
  private ScrollRect _scrView;
  [SerializeField,Tooltip("How many seconds before the voice over starts, does the text start scrolling.")]
  private float _scrollBeforeVoiceOver;
  [SerializeField,Tooltip("How many seconds after the voice over ends, is the text done scrolling.")]
  private float _scrollAfterVoiceOver;
  [SerializeField]
  private SwitchContent _SwitchContent;
  [SerializeField]
  private IHedContentTransitions[] _ContentArray;
  [SerializeField]
  private GameObject _TranslationActivatedText;

  [Header("Hologram")]
  [SerializeField]
  private PrefabLoader _HologramLoader;
  [SerializeField]
  private GameObject _IHedHoloFX;
  [SerializeField, Tooltip("When in voice over play time are holograms swaped.")]
  private HologramTransitionTime[] _transitionHologram;

  [Header("Gibberish")]
  [SerializeField,Tooltip("Localization key for the gibberish text.")]
  private string _gibberishTextLoc;
  [SerializeField]
  private float _translationActivatedTextTime;
  [SerializeField]
  private float _translationStartTime;
  [SerializeField]
  private float _translationDuration = 1;
  [SerializeField,Tooltip("How many times does the gibberish character change in translation.")]
  private int _inbetweenCharacterNumber = 3;
  [SerializeField,Tooltip("Time in seconds an inbetween character is shown.")]
  private float _inbetweenCharacterDuration = 1;
  /// <summary>
  /// These characters are spliced into the display text ahead of the characters whose translation
  /// has not started yet.
  /// </summary>
  private char[] ALIEN_FONT = new char[]{'<','f','o','n','t','=','"','S','c','y','n','t','h','i','a','n','a',' ','S','D','F','"','>','<','m','a','t','e','r','i','a','l','=','"','S','c','y','n','t','h','i','a','n','a',' ','D','a','r','k',' ','B','l','u','e','"','>'};

  public PlayerProfile Profile { get; private set; }

  void Start () 
  {
    // Every object tagged IntroSequence needs an Animator. All of them are frozen at speed 0 until
    // Update ends the fade-in.
    GameObject[] introSequenceObjects = GameObject.FindGameObjectsWithTag("IntroSequence");
    _SequenceAnimatorArray = new Animator[introSequenceObjects.Length];
    for(int i = 0; i < _SequenceAnimatorArray.Length; i++)
    {
      _SequenceAnimatorArray[i] = introSequenceObjects[i].GetComponent<Animator>();
    }
    for(int i = 0; i < _SequenceAnimatorArray.Length; i++){
      _SequenceAnimatorArray[i].speed = 0f;
    }
    _SkipIntroCanvas.SetActive(false);
    _TranslationActivatedText.SetActive(false);
  }

  void Update()
  {
    // Skipping is ignored in FadeOut, so LoadGameScene is not called again after it has already
    // run.
    if(_canSkipIntro && _State != IntroSceneState.FadeOut && Input.GetKeyUp(KeyCode.Space))
    {
      if(_VoiceOverSource != null && SoundManager.instanceExists){
        SoundManager.instance.StopSoundEffect(_VoiceOverSource, 0.3f);
        _VoiceOverSource = null;
      }
      LoadGameScene(); 
    } else {
      switch(_State){
        case IntroSceneState.FadeIn:{
          _time -= Time.unscaledDeltaTime;
          if(_time <= 0)
          {
            foreach(Animator animator in _SequenceAnimatorArray){animator.speed = 1;}
            _State = IntroSceneState.IntroScene;
            _time = 0;
          }
        }break;
        case IntroSceneState.IntroScene:{
          //wait for intro animation to end.
          if(_SkipIntroCanvas.activeSelf != _canSkipIntro){
            _SkipIntroCanvas.SetActive(_canSkipIntro);
            if(_canSkipIntro){
              var fader = _SkipIntroCanvas.GetComponentInChildren<UIFader>();
              fader.ResetFade();
              fader.AddFadeTask(0f,0.8f,4f,4f);
              fader.AddFadeTask(0.8f,0f,4f,10f);
            }
          }
        }break;
        case IntroSceneState.IHedScene:{
          IHedScene();
        }break;

        default:break;
      }
    }
  }

  private void OnDestroy(){
    if(_VoiceOverSource != null && SoundManager.instanceExists){
      SoundManager.instance.StopSoundEffect(_VoiceOverSource, 0.3f);
      _VoiceOverSource = null;
    }
  }

  /// <summary>
  /// Expects a context holding mainLogic; without one, the error is logged and the scene controller
  /// exits the scene. A skip flag already set in the inspector is kept, and otherwise the profile's
  /// value is used.
  /// </summary>
  public void Init(SceneController sceneController, IntroSceneController.Context context)
  {
    this.sceneController = sceneController;
    if (context != null) _Difficulty = context.Difficulty;
    mainLogic = context == null ? null : context.mainLogic;
    if (mainLogic != null)
    {
      Profile = mainLogic.Profile;
      if(!_canSkipIntro){
        _canSkipIntro = Profile.canSkipIntro;        
      }
      _SkipIntroCanvas.SetActive(false);
    }
    else
    {
      Log.LogError("Missing MainLogic script");
      this.sceneController.ExitScene();
    }

    _State = IntroSceneState.FadeIn;
    if (mainLogic != null) _time = mainLogic.LoadingScreen.FadeInTime;
  }

  /************ IHed Scene *************/
  private void IHedScene(){
    // This timeline uses scaled deltaTime, unlike the fades, so it stops while timeScale is 0.
    _time += Time.deltaTime;
    if(_translating){
      _translationTime += Time.deltaTime;
      if(_translationTime >= _translationActivatedTextTime && !_TranslationActivatedText.activeSelf){
        _TranslationActivatedText.SetActive(true);
      }
      if(_translationTime >= _translationStartTime)
      {
        float translationCurrentTime = _translationTime - _translationStartTime;
        // This is the stagger between the starts of consecutive characters, sized so the last
        // character finishes one stagger before the duration ends. Example: a duration of 5, 3
        // changes of 0.5 s and 20 characters give (5 - 1.5) / 20 = 0.175 s, so character 4 starts
        // at 0.7 s.
        float inbetweenCharacterLastTime = (_translationDuration - (_inbetweenCharacterDuration * _inbetweenCharacterNumber)) / _gibberishText.Length;
        bool changed = false;
        int i = 0;
        for(; i < _inbetweenCounterArray.Length; i++)
        {
          float timeForCharacter = translationCurrentTime - (inbetweenCharacterLastTime * i);
          // Characters start in index order, so the first one not yet started ends the loop,
          // leaving i as the count of started characters.
          if(timeForCharacter < 0f){break;}

          //the character ' ' does not change in translation.
          if(char.IsWhiteSpace(_gibberishText[i])){continue;}
          // This counts the changes reached, capped at the configured number. Continuing the
          // example, at 1.0 s character 4 has run for 0.3 s and ceil(0.6) gives 1. From 1.75 s on,
          // the count is 3 and the translated character is shown.
          int characterCount = Mathf.Min(Mathf.CeilToInt(timeForCharacter / _inbetweenCharacterDuration), _inbetweenCharacterNumber);
          if(characterCount != _inbetweenCounterArray[i])
          {                
            _inbetweenCounterArray[i] = characterCount;
            changed = true;
            if(characterCount == _inbetweenCharacterNumber)
            {
              // Characters are copied by index, so the translated text must be at least as long as
              // the gibberish text.
              _gibberishText[i] = _translatedText[i];
            }
            else
            {
              // The int range excludes 123, so this picks an ASCII lowercase letter from a to z
              // while the character is still changing.
              int letter = UnityEngine.Random.Range(97,123);
              _gibberishText[i] = (char)letter;
            }
          }
        }
        if(changed){
          // The display is rebuilt as the started characters, then the prefix, then the untouched
          // rest. The buffer was sized for both lengths.
          System.Array.Copy(_gibberishText, _displayText, i);
          System.Array.Copy(ALIEN_FONT, 0, _displayText, i, ALIEN_FONT.Length);
          System.Array.Copy(_gibberishText, i, _displayText, i + ALIEN_FONT.Length, _gibberishText.Length - i);
          _SwitchContent.UpdateText(new string(_displayText));
        }
        // At the end, the full translated string replaces the display, which removes the prefix
        // and shows any text beyond the gibberish length.
        if((_translationTime - _translationStartTime) >= _translationDuration){
          _SwitchContent.UpdateText(_translatedText);
          _translating = false;
          _TranslationActivatedText.SetActive(false);
        }
      }
    }

    // At most one content piece advances per frame, once _time minus the lead-in reaches that
    // piece's TransitionTime.
    if(_ContentArray != null && _ContentArray.Length > _contentIndex && (_time - _scrollBeforeVoiceOver) >= _ContentArray[_contentIndex].TransitionTime){
      //translate the first piece of text.
      if(_contentIndex == 0){
        _translating = true;
        _translationTime = 0;
        _translatedText = ScriptLocalization.Get(_ContentArray[_contentIndex].Text);
        // The first piece allocates buffers at the gibberish length and shows the whole gibberish
        // behind the prefix. Later pieces cross-fade through SwitchText and end any running
        // translation.
        string gibberishText = ScriptLocalization.Get(_gibberishTextLoc);
        _gibberishText = new char[gibberishText.Length];
        for(int i = 0; i < gibberishText.Length; i++){
          _gibberishText[i] = gibberishText[i];
        }
        _displayText = new char[gibberishText.Length + ALIEN_FONT.Length];
        _inbetweenCounterArray = new int[gibberishText.Length];
        _SwitchContent.ShowText(new string(ALIEN_FONT)+ new string(_gibberishText));
      }else{
        _translating = false;
        _SwitchContent.SwitchText(ScriptLocalization.Get(_ContentArray[_contentIndex].Text));  
      }
      _contentIndex++;
    }

    // The voice-over starts once, after the lead-in, and a non-null _VoiceOverSource marks that it
    // has started.
    if(_VoiceOverSource == null && _time >= _scrollBeforeVoiceOver){
      _VoiceOverSource = SoundManager.instance.PlaySoundEffectReference(_VoiceOver.name);
    }
    // Example: a lead-in of 2, a 30 s clip and 3 s after it load the game once _time exceeds 35.
    // Until then, one hologram switch per frame can fire, timed from the voice-over start.
    if(_time > (_VoiceOver.length + _scrollAfterVoiceOver + _scrollBeforeVoiceOver)){
      LoadGameScene();
    } else
    if(_transitionHologram != null && _nextHologramTimeIndex < _transitionHologram.Length 
      && _transitionHologram[_nextHologramTimeIndex].TransitionTime <= (_time-_scrollBeforeVoiceOver))
    {
      SwitchHologram();
    }
  }

  /// <summary>
  /// This switches to the timeline and restarts _time at 0, and all content, voice-over and
  /// hologram times count from here.
  /// </summary>
  public void IHedContentOn(){
    _State = IntroSceneState.IHedScene;
    _time = 0f;
  }

  /// <summary>
  /// Moves to the next hologram.
  /// </summary>
  private void SwitchHologram(){
    // The index advances first. The first call activates the loader and takes the Animator from
    // its Instance, and later calls fire the cached trigger.
    _nextHologramTimeIndex++;
    //first hologram spawn
    if(_HologramAnimator == null){
      _HologramLoader.gameObject.SetActive(true);
      _HologramAnimator = _HologramLoader.Instance.GetComponent<Animator>();
      _IHedHoloFX.SetActive(true);
    }else
      _HologramAnimator.SetTrigger(hologramTrigger);
  }

  private void LoadGameScene()
  {
    SoundManager.instance.TransitionToSnapshot("Silence");
    var gameContext = new GameSceneController.Context();
    gameContext.mainLogic = mainLogic;
    gameContext.Difficulty = _Difficulty;

    mainLogic.LoadGameScene(gameContext, true);
    // FadeOut falls to the default case in Update, so the timeline and the skip check stop once
    // the load has been requested.
    _State = IntroSceneState.FadeOut;
  }

  #region Private Variables

  [System.Serializable]
  class IHedContentTransitions{
    [SerializeField]
    private string _text = string.Empty;
    [SerializeField]
    private float _transitionTime;
    public string Text { get { return _text; } }
    public float TransitionTime { get { return _transitionTime; } }
  }

  [System.Serializable]
  class HologramTransitionTime{
    [SerializeField]
    private float _transitionTime;
    public float TransitionTime { get { return _transitionTime; } }
  }

  private enum IntroSceneState
  {
    FadeIn,
    IntroScene,
    IHedScene,
    FadeOut
  }
  private IntroSceneState _State;
  private float _time;
  private int _contentIndex;
  private int _nextHologramTimeIndex;
  private Animator[] _SequenceAnimatorArray;
  private Animator _HologramAnimator;
  private AudioSource _VoiceOverSource;

  private int hologramTrigger = Animator.StringToHash("SwitchHologram");

  private char[] _gibberishText;
  private char[] _displayText;
  private string _translatedText;
  /// <summary>
  /// This holds, for each character, how many changes it has reached, and a new letter is applied
  /// only when that count moves.
  /// </summary>
  private int[] _inbetweenCounterArray;
  private bool _translating;
  private float _translationTime;

  private SceneController sceneController;
  private GamePlayerSettings.EDifficulty _Difficulty;

  MainLogic mainLogic;

  #endregion
}
