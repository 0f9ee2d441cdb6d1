using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu's credits window. It opens, closes and resets like the other menu windows: the
/// closed placeholder stands in for it while it is hidden, closing plays the close clip back from
/// where the open clip stands, and the clip's end (OnCloseWindowExit) hides it.
/// </summary>
[RequireComponent(typeof(Animator))]
public class CreditsWindowManager : MainMenuUIWindow
{
    [SerializeField]
    GameObject _ClosedWindow;
    [SerializeField]
    Button _BtnClose;

    Animator _Animator;
    MainMenuUIManager _UIManager;
    bool _windowClosing;
    bool _initialized;

    /// <summary>
    /// Guarded so a second call does not add the button listener again.
    /// </summary>
    public override void Init(MainMenuUIManager Manager)
    {
        if (_initialized)
            return;
        _initialized = true;
        _UIManager = Manager;
        _Animator = GetComponent<Animator>();

        if (_BtnClose != null)
            _BtnClose.onClick.AddListener(OnCloseClick_Handler);
        // The window starts hidden, with its closed placeholder shown in its place.
        gameObject.SetActive(false);
        _ClosedWindow.SetActive(true);
    }

    public override void OpenWindow()
    {
        _windowClosing = false;
        gameObject.SetActive(true);
        _ClosedWindow.SetActive(false);
        // Evaluates the animator at once, so the first visible frame already shows the opening
        // state.
        _Animator.Update(0);
        MainMenuUIManager.KeyDownControlAdd(InputControl);
    }

    public override void ResetWindow()
    {
        _windowClosing = false;
        MainMenuUIManager.KeyDownControlRemove(InputControl);

        _ClosedWindow.SetActive(true);
        gameObject.SetActive(false);
    }

    public override void CloseWindow()
    {
        // Repeated calls are ignored until the close finishes or the window is reset.
        if (_windowClosing)
        {
            return;
        }

        _windowClosing = true;
        MainMenuUIManager.KeyDownControlRemove(InputControl);
        AnimatorStateInfo state = _Animator.GetCurrentAnimatorStateInfo(0);
        // Starts the reverse clip where the current one stands, e.g. open at 0.3 means close
        // starts at 0.7. A finished clip (time 1 or more) gives 0.
        float reverseTime = Mathf.Max(1f - state.normalizedTime, 0f);
        if (state.shortNameHash == openWindowClip)
        {
            _Animator.Play(closeWindowClip, 0, reverseTime);
        }
        else if (state.shortNameHash == fadeInContent)
        {
            _Animator.Play(fadeOutContent, 0, reverseTime);
        }
    }

    private void InputControl()
    {
        if (InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonB"))
        {
            CloseWindow();
        }
    }

    private void OnCloseClick_Handler()
    {
        CloseWindow();
    }

    /// <summary>
    /// Called by the close clip's animation event when it ends.
    /// </summary>
    private void OnCloseWindowExit()
    {
        gameObject.SetActive(false);
        _ClosedWindow.SetActive(true);
        // WindowClosed clears the credits toggle, which calls CloseWindow again; _windowClosing is
        // still set then, so that call returns at once. The flag is cleared only afterwards.
        _UIManager.WindowClosed(this);
        _windowClosing = false;
    }
}
