using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The terminal's command line: an input field whose line is submitted with Enter. The submitted
/// line is raised through inputSubmit, then the field is emptied and keeps the focus for the next
/// command. Leaving the field (Escape or a click elsewhere) submits nothing.
/// </summary>
public class TerminalInputField : MonoBehaviour, ITerminalInput
{
    [SerializeField]
    private InputField _inputField;

    public event Action<string> inputSubmit;

    private InputField inputField
    {
        get
        {
            if (_inputField == null)
            {
                _inputField = GetComponentInChildren<InputField>(true);
            }
            return _inputField;
        }
    }

    private void OnEnable()
    {
        if (inputField != null)
        {
            inputField.onEndEdit.AddListener(InputField_OnEndEdit);
        }
    }

    private void OnDisable()
    {
        if (inputField != null)
        {
            inputField.onEndEdit.RemoveListener(InputField_OnEndEdit);
        }
    }

    public void Focus()
    {
        if (inputField != null)
        {
            inputField.Select();
            inputField.ActivateInputField();
        }
    }

    private void InputField_OnEndEdit(string text)
    {
        // onEndEdit also comes when the field loses the focus; only Enter submits.
        if (inputField.wasCanceled || !SubmittedThisFrame())
        {
            return;
        }

        inputField.text = string.Empty;
        if (inputSubmit != null)
        {
            inputSubmit(text);
        }
        Focus();
    }

    private static bool SubmittedThisFrame()
    {
        return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)
            || (Input.inputString != null && (Input.inputString.IndexOf('\n') >= 0 || Input.inputString.IndexOf('\r') >= 0));
    }
}
