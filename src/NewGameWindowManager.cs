/*
 * Runs the new-game dialog: the player picks a difficulty and the tutorial option, and Play starts
 * a new game through the manager's Logic, asking first when progress is unsaved. Init runs once,
 * deactivating the dialog and activating _ClosedWindow. OpenWindow reverses that and pushes
 * InputControl onto the manager's handler stack; CloseWindow pops it and starts a closing
 * animation, and OnCloseWindowExit finishes the close. _windowClosing keeps a second close request
 * from restarting the animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class NewGameWindowManager : MainMenuUIWindow
{
    [SerializeField]
    GameObject _ClosedWindow;
    [SerializeField]
    Button _BtnClose;
    [SerializeField]
    Button _BtnPlay;
    [SerializeField]
    Toggle _tglEasy;
    [SerializeField]
    Toggle _tglNormal;
    [SerializeField]
    Toggle _tglHard;
    [SerializeField]
    Toggle _tglLegendary;
    [SerializeField]
    GameObject _LegendaryDifficulty;
    [SerializeField]
    Toggle _tglShowTutorial;

    Animator _Animator;
    MainMenuUIManager _UIManager;
    GamePlayerSettings.EDifficulty _difficulty;
    bool _windowClosing;
    bool _initialized;

    public override void Init(MainMenuUIManager Manager)
    {
        if (_initialized)
            return;
        _initialized = true;
        _UIManager = Manager;
        _Animator = GetComponent<Animator>();

        if (_BtnClose != null)
            _BtnClose.onClick.AddListener(OnCloseClick_Handler);
        if (_BtnPlay != null)
            _BtnPlay.onClick.AddListener(OnPlayClick_Handler);
        // The tutorial toggle starts on only while the profile is still marked first-time playing.
        if (_tglShowTutorial != null)
            _tglShowTutorial.isOn = _UIManager.Logic.Profile.firstTimePlaying;
        gameObject.SetActive(false);
        _ClosedWindow.SetActive(true);
    }

    private void OnEnable()
    {
        // Skipped before Init has stored the manager; afterwards each activation by OpenWindow
        // rechecks whether Legendary is unlocked.
        if (_initialized)
        {
            _LegendaryDifficulty.SetActive(_UIManager.Logic.LogicMain.Profile.legendaryUnlocked);
        }
    }

    public override void OpenWindow()
    {
        _windowClosing = false;
        gameObject.SetActive(true);
        _ClosedWindow.SetActive(false);
        // Advances the Animator by zero time so its current state is evaluated right after
        // activation.
        _Animator.Update(0);
        MainMenuUIManager.KeyDownControlAdd(InputControl);
    }

    public override void ResetWindow()
    {
        // Hides the dialog at once without animation and clears the closing flag, so the next open
        // starts clean.
        _windowClosing = false;
        MainMenuUIManager.KeyDownControlRemove(InputControl);

        _ClosedWindow.SetActive(true);
        gameObject.SetActive(false);
    }

    public override void CloseWindow()
    {
        if (_windowClosing)
        {
            return;
        }

        _windowClosing = true;
        MainMenuUIManager.KeyDownControlRemove(InputControl);
        float currentClipTime;
        currentClipTime = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        // Starts the closing clip at the mirrored point: 0.3 into OpenWindow starts CloseWindow at
        // 1 - 0.3 = 0.7; past the end, as at 1.4, the clamp gives 0. In any other state no clip
        // starts, and _windowClosing stays set until ResetWindow or OnCloseWindowExit clears it.
        float deltaClipTime = Mathf.Max(1f - currentClipTime, 0);
        int hash = _Animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        if (hash == openWindowClip)
        {
            _Animator.Play(closeWindowClip, 0, deltaClipTime);
        }
        else if (hash == fadeInContent)
        {
            _Animator.Play(fadeOutContent, 0, deltaClipTime);
        }
    }

    private void InputControl()
    {
        if (InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonB"))
        {
            CloseWindow();
        }
        else if (InputManager.GetButtonDown("Submit") || InputManager.GetControllerButtonDown("ButtonA"))
        {
            OnPlayClick_Handler();
        }
    }

    private void OnCloseClick_Handler()
    {
        CloseWindow();
    }

    private void OnPlayClick_Handler()
    {
        // If no difficulty toggle is on, _difficulty keeps its previous value, which is the enum
        // default on first use.
        if (_tglEasy.isOn)
        {
            _difficulty = GamePlayerSettings.EDifficulty.Easy;
        }
        else if (_tglNormal.isOn)
        {
            _difficulty = GamePlayerSettings.EDifficulty.Normal;
        }
        else if (_tglHard.isOn)
        {
            _difficulty = GamePlayerSettings.EDifficulty.Hard;
        }
        else if (_tglLegendary.isOn)
        {
            _difficulty = GamePlayerSettings.EDifficulty.Legendary;
        }

        if (_UIManager.Logic.UnsavedProgress)
        {
            string question = I2.Loc.ScriptLocalization.Get("Dialog/ConfirmNewGame");    // Are you sure you want to play a new game?
            string progressLost = I2.Loc.ScriptLocalization.Get("Dialog/UnsavedProgressLost").Replace("{[MAT]}", "<material=\"Gidole Orange Glow\">").Replace("{[ENDMAT]}", "</material>");    // All unsaved progress will be lost.
            // The loss warning comes before the question; the game starts only from
            // OnContinue_Handler on yes.
            _UIManager.ShowMessageBox(string.Format("{0} {1}", progressLost, question), I2.Loc.ScriptLocalization.Get("Dialog/Yes"), I2.Loc.ScriptLocalization.Get("Dialog/No"), OnContinue_Handler);    // Continue Yes / Stay Put.
        }
        else
        {
            _UIManager.Logic.LogicMain.ShowTutorial = _tglShowTutorial.isOn;
            if (_UIManager.Logic.Profile.firstTimePlaying)
            {
                _UIManager.Logic.Profile.firstTimePlaying = false;
                _UIManager.Logic.Profile.Save();
            }
            _UIManager.Logic.StartNewGame(_difficulty);
            CloseWindow();
        }
    }

    private void OnContinue_Handler(bool confirmed)
    {
        if (confirmed)
        {
            _UIManager.Logic.LogicMain.ShowTutorial = _tglShowTutorial.isOn;
            if (_UIManager.Logic.Profile.firstTimePlaying)
            {
                _UIManager.Logic.Profile.firstTimePlaying = false;
                _UIManager.Logic.Profile.Save();
            }
            _UIManager.Logic.StartNewGame(_difficulty);
            CloseWindow();
        }
    }

    private void OnCloseWindowExit()
    {
        gameObject.SetActive(false);
        _ClosedWindow.SetActive(true);
        // WindowClosed turns the toggle off, which calls CloseWindow again through the manager.
        // _windowClosing is still true at that point, so that call returns at once, and only
        // afterwards is the flag cleared.
        _UIManager.WindowClosed(this);
        _windowClosing = false;
    }
}
