using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The game-over panel. UIManager shows it when the game state turns to GameOver and wires
/// btnReturnToMainMenu to GameLogic.ExitGame; Submit (or controller A) presses that button.
/// </summary>
public class UIGameOver : MonoBehaviour
{
    public Button btnReturnToMainMenu;

    [SerializeField]
    [Tooltip("Shows how long the game lasted; optional.")]
    TextMeshProUGUI _TxtPlayTime;

    bool _isInputControlRegistered;

    /// <summary>
    /// Hides the panel until the game is over.
    /// </summary>
    public void Init()
    {
        SetInputControl(false);
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);

        if (_TxtPlayTime != null && GameLogic.instance != null)
            _TxtPlayTime.text = FormatTextUtils.FormatTime_HHmmss(GameLogic.instance.playTime);

        // The dialog takes Submit and Cancel input ahead of anything else on the UIManager stack.
        SetInputControl(true);

        if (!MainLogic.KeyboardInput && btnReturnToMainMenu != null)
            btnReturnToMainMenu.Select();
    }

    private void OnDisable()
    {
        SetInputControl(false);
    }

    private void SetInputControl(bool register)
    {
        if (register == _isInputControlRegistered || !UIManager.instanceExists)
            return;

        if (register)
            UIManager.SubmitCancelControlAdd(InputControl);
        else
            UIManager.SubmitCancelControlRemove(InputControl);
        _isInputControlRegistered = register;
    }

    private void InputControl()
    {
        if (InputManager.GetButtonDown("Submit") || InputManager.GetControllerButtonDown("ButtonA"))
        {
            if (btnReturnToMainMenu != null && btnReturnToMainMenu.interactable)
                btnReturnToMainMenu.onClick.Invoke();
        }
    }
}
