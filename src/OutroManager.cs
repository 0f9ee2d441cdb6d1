/*
 * Plays the end-of-game sequence: a fade from black, then timed portal, star and portal-end
 * scenes, then a warp scene with subtitles, scrolling credits and a main menu button. Init sets up
 * the scenes and calls OnSceneSwitched, which starts the intro fade and schedules the audio; when
 * that fade finishes, StartOutroScene clears wait so that Update begins counting. Update advances
 * state when _timer passes the sceneTimes entry for the current state, sets up the new scene once,
 * then runs per-frame effects, mostly raising bloom on the shared post-processing profile. The
 * warp scene ends through ExitScene on the scene controller, after creditsTime or on a button
 * click.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Extensions.UnityEngine;
using UnityEngine.PostProcessing;

public class OutroManager : MonoBehaviour
{
    /// <summary>
    /// Order matters: Update moves forward by incrementing this value and indexes sceneTimes with
    /// it, and Warp must stay last.
    /// </summary>
    private enum OutroState
    {
        Portal,
        Star,
        PortalEnd,
        Warp,
    }

    public GameObject portalScene;
    public GameObject starScene;
    public GameObject warpScene;
    public GameObject ui;
    public GameObject eventSystem;
    public PostProcessingProfile ppp;
    public Animator portalTipsonAnim;

    [Header("Star")]
    public Transform star;
    public float starBloomStartTime;
    public float starBloomSpeed;
    public float scaleStartVal;
    public float scaleSpeed;

    [Header("PortalEnd")]
    public UIFader overlayFader;
    public float portalBloomStartVal;
    public float portalBloomStartTime;
    public float portalBloomSpeed;
    public float portalFaderStartTime;
    public float portalFaderSpeed;

    [Header("Warp")]
    public RectTransform rctCredits;
    public UIFader btnMainMenuFader;
    public UnityEngine.UI.Button btnMainMenu;
    public float warpFaderStartTime;
    public float warpFaderSpeed;

    public UIFader subtitlesFader;
    public TMPro.TextMeshProUGUI txtSubtitles;
    /// <summary>
    /// Seconds at which each subtitle appears, in rising order; Update turns the gaps between
    /// neighbours into fade task delays.
    /// </summary>
    public float[] subtitleTimes;
    public string[] subtitleLocalizationKeys;

    /// <summary>
    /// Index of the next key to show; ChangeSubtitleText advances it on every call, including past
    /// the end of the list.
    /// </summary>
    private int subtitleIdx;

    public float musicStartTime;
    public AudioClip musicClip;
    public float voiceOutroTime;
    public AudioClip voiceOutroClip;
    public float creditsSongTime;
    public AudioClip creditsSongClip;
    public float creditsStartTime;
    public float creditsSpeed;

    [Header("Scene")]
    private float _timer;
    /// <summary>
    /// Durations of Portal, Star and PortalEnd, indexed by state; at least three entries are
    /// needed, and Warp never reads one.
    /// </summary>
    public float[] sceneTimes;
    const int SCENE_TIMES_OFFSET = 0;

    private OutroState state;
    private SceneController _SceneController;
    private GameLogic _GameLogic;

    [Header("Portal")]
    public float startIntroFadeTime = 1f;
    public float startIntroWaitTime = 1f;
    /// <summary>
    /// Keeps Update idle until the intro fade's callback runs StartOutroScene.
    /// </summary>
    private bool wait = true;

    public float starBloomStartVal = 0.2f;

    public float tipsonAnimatorTime = 16;

    public float creditsTime = 45f;

    #region bloom setters/getters
    private float GetBloom()
    {
        var settings = ppp.bloom.settings;
        return settings.bloom.intensity;
    }
    /// <summary>
    /// The settings value is a copy, so the changed copy has to be assigned back to the profile, or
    /// the new intensity is lost.
    /// </summary>
    private void SetBloom(float bloom)
    {
        var settings = ppp.bloom.settings;
        settings.bloom.intensity = bloom;
        ppp.bloom.settings = settings;
    }
    #endregion

    /// <summary>
    /// Called by the scene controller with an optional context. When the context carries game
    /// logic, the global GameLogic instance is told the scene loaded, and time scale is set to 1
    /// before the intro starts. The button listener is added again on every call.
    /// </summary>
    public void Init(SceneController sceneController, OutroSceneController.Context context)
    {
        _SceneController = sceneController;
        _GameLogic = context == null ? null : context.gameLogic;

        if (_GameLogic != null)
        {
            GameLogic.instance.OutroSceneLoaded();
            OnSceneSwitched();
            Time.timeScale = 1f;
        }
        else
        {
            OnSceneSwitched();
        }

        portalScene.SetActive(true);
        starScene.SetActive(false);
        warpScene.SetActive(false);
        ui.SetActive(true);
        rctCredits.gameObject.SetActive(false);

        subtitleIdx = 0;
        subtitlesFader.ResetFade();

        btnMainMenuFader.ResetFade(0f);
        btnMainMenu.onClick.AddListener(btnMainMenu_OnClick);

        // 0.1 is the bloom this sequence starts from; Reset and OnApplicationQuit use the same
        // value.
        SetBloom(0.1f);

        AL.SoundManager.SoundManager.instance.UnmuteMixerGroup("MasterVolume");
    }

    [ContextMenu("Reset")]
    private void Reset()
    {
        portalScene.SetActive(true);
        starScene.SetActive(false);
        warpScene.SetActive(false);

        overlayFader.ResetFade(0);

        _timer = 0;
        state = OutroState.Portal;

        SetBloom(0.1f);

        subtitleIdx = 0;
        subtitlesFader.ResetFade();

        StopAllCoroutines();

        rctCredits.gameObject.SetActive(false);
        // Places the credits one full height below their anchor, so a panel 3000 units tall starts
        // at y = -3000 and scrolls into view from below.
        rctCredits.anchoredPosition = new Vector2(0f, -rctCredits.sizeDelta.y);

        btnMainMenuFader.ResetFade(0f);
    }

    // Update is called once per frame
    void Update()
    {
        if (wait)
        {
            return;
        }

        _timer += Time.deltaTime;
        // _timer counts scaled time since the current state began. For example, sceneTimes {10, 6,
        // 8} spends 10 s in Portal, 6 s in Star and 8 s in PortalEnd, then stays in Warp.
        if (state < OutroState.Warp && _timer >= sceneTimes[(int)state])
        {
            state++;
            _timer = 0;

            switch (state)
            {
                // Never reached, because state is at least Star after the increment.
                case OutroState.Portal:
                    break;
                case OutroState.Star:
                    portalScene.SetActive(false);
                    starScene.SetActive(true);
                    warpScene.SetActive(false);
                    star.localScale = scaleStartVal * Vector3.one;
                    SetBloom(starBloomStartVal);
                    break;
                case OutroState.PortalEnd:
                    portalScene.SetActive(true);

                    starScene.SetActive(false);
                    warpScene.SetActive(false);

                    portalTipsonAnim.SetTime(tipsonAnimatorTime);

                    SetBloom(portalBloomStartVal);
                    // The overlay is turned white and faded from 0 to 1 here; entering Warp fades
                    // it from 1 back to 0.
                    overlayFader.GetComponent<UnityEngine.UI.Image>().color = Color.white;
                    overlayFader.AddFadeTask(0f, 1f, portalFaderSpeed, portalFaderStartTime);
                    break;
                case OutroState.Warp:
                    portalScene.SetActive(false);
                    starScene.SetActive(false);
                    warpScene.SetActive(true);
                    overlayFader.AddFadeTask(1f, 0f, warpFaderSpeed, warpFaderStartTime);

                    // Shows the first key at once and moves subtitleIdx to 1 while the subtitle
                    // fader is still at 0.
                    ChangeSubtitleText();

                    // Each subtitle gets a zero-delay hold task and a gap task that carries
                    // ChangeSubtitleText as its callback; the last gap is a fixed 2 with a fade to
                    // 0. For example, times {2, 5, 9} give delays 2, 3, 0, 4, 0, 2, with the text
                    // changed after the 3, the 4 and the final 2.
                    for (int i = 0; i < subtitleTimes.Length; i++)
                    {
                        if (i == 0)
                        {
                            subtitlesFader.AddFadeTask(0f, 1f, 0f, subtitleTimes[0]);
                        }
                        else
                        {
                            subtitlesFader.AddFadeTask(1f, 1f, 0f, 0f);
                        }

                        if (i == subtitleTimes.Length - 1)
                        {
                            subtitlesFader.AddFadeTask(1f, 0f, 0f, 2, ChangeSubtitleText);
                        }
                        else
                        {
                            subtitlesFader.AddFadeTask(1f, 1f, 0f, subtitleTimes[i + 1] - subtitleTimes[i]
                            , ChangeSubtitleText);
                        }
                    }

                    // The credits and the main menu button appear creditsStartTime seconds into
                    // the warp scene.
                    StartCoroutine(InitCredits());
                    break;
                default:
                    break;
            }
        }

        switch (state)
        {
            case OutroState.Portal:
                break;
            case OutroState.Star:
                // Growth is proportional to the current scale, so it is exponential: scaleSpeed
                // 0.5 at 0.02 s per frame multiplies the scale by 1.01 each frame. Unscaled time
                // keeps these effects independent of Time.timeScale, unlike _timer.
                star.localScale += star.localScale * Time.unscaledDeltaTime * scaleSpeed;

                if (_timer >= starBloomStartTime)
                {
                    // Bloom rises linearly from starBloomStartVal, at starBloomSpeed per second,
                    // once starBloomStartTime has passed in this state.
                    SetBloom(GetBloom() + Time.unscaledDeltaTime * starBloomSpeed);
                }
                break;
            case OutroState.PortalEnd:
                if (_timer >= portalBloomStartTime)
                {
                    SetBloom(GetBloom() + Time.unscaledDeltaTime * portalBloomSpeed);
                }
                break;
            case OutroState.Warp:
                if (rctCredits.gameObject.activeSelf)
                {
                    // The credits scroll up at creditsSpeed units per second of scaled time, and
                    // only after InitCredits has activated them.
                    rctCredits.anchoredPosition += Vector2.up * Time.deltaTime * creditsSpeed;
                }

                // _timer was reset on entering Warp, so this fires creditsTime seconds into the
                // warp scene, 45 by default.
                if (_timer >= creditsTime)
                {
                    GoToMainMenu();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Calls beyond the end of the key list still advance the index but leave the last text in
    /// place.
    /// </summary>
    private void ChangeSubtitleText()
    {
        if (subtitleIdx < subtitleLocalizationKeys.Length)
        {
            txtSubtitles.text = I2.Loc.ScriptLocalization.Get(subtitleLocalizationKeys[subtitleIdx]);
        }
        subtitleIdx++;
    }

    #region switched events
    private void OnSceneSwitched()
    {
        // The portal animation is rewound and paused until StartOutroScene sets its speed to 1.
        portalTipsonAnim.SetTime(0f);
        portalTipsonAnim.speed = 0f;
        wait = true;
        // The overlay starts fully black; the task fades it from 1 to 0 using startIntroFadeTime
        // and startIntroWaitTime, and runs StartOutroScene as its callback.
        overlayFader.GetComponent<UnityEngine.UI.Image>().color = Color.black;
        overlayFader.ResetFade(1f);
        overlayFader.AddFadeTask(1f, 0f, startIntroFadeTime, startIntroWaitTime, StartOutroScene);

        // These delays count scaled time from this call, not from StartOutroScene, so they include
        // the intro fade.
        StartCoroutine(PlaySound(musicClip.name, musicStartTime));
        StartCoroutine(PlaySound(voiceOutroClip.name, voiceOutroTime));
        StartCoroutine(PlaySound(creditsSongClip.name, creditsSongTime));
    }

    private void StartOutroScene()
    {
        wait = false;
        _timer = 0;

        portalTipsonAnim.speed = 1f;
    }
    #endregion

    private void btnMainMenu_OnClick()
    {
        GoToMainMenu();
    }

    private void GoToMainMenu()
    {
        // Stopping coroutines cancels sounds and the credits start that have not run yet; bloom is
        // cleared before the scene exits.
        StopAllCoroutines();
        SetBloom(0f);
        _SceneController.ExitScene();
    }

    private IEnumerator PlaySound(string name, float timeDelay)
    {
        yield return new WaitForSeconds(timeDelay);

        AL.SoundManager.SoundManager.instance.PlaySoundEffect(name);
    }

    private IEnumerator InitCredits()
    {
        yield return new WaitForSeconds(creditsStartTime);

        rctCredits.gameObject.SetActive(true);

        // eventSystem is activated only when this button fade calls back.
        btnMainMenuFader.AddFadeTask(0f, 1f, 1f, 0f, EnableEventSystem);
    }

    private void EnableEventSystem()
    {
        eventSystem.SetActive(true);
    }

    private void OnApplicationQuit()
    {
        // SetBloom writes into the shared profile object, so the starting value is put back on
        // quit.
        SetBloom(0.1f);
    }
}
