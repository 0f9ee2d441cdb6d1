using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The terminal's command line: a uGUI or TextMesh Pro input field whose line is submitted with
/// Enter. The submitted line is raised through inputSubmit, then the field is emptied and keeps
/// the focus for the next command. Leaving the field (Escape or a click elsewhere) submits nothing.
/// </summary>
public class TerminalInputField : MonoBehaviour, ITerminalInput
{
    [SerializeField]
    private InputField _inputField;

    [SerializeField]
    private TMP_InputField _tmpInputField;

    public event Action<string> inputSubmit;

    private bool _fieldsFound;

    private void FindFields()
    {
        if (_fieldsFound)
        {
            return;
        }
        _fieldsFound = true;
        if (_inputField == null && _tmpInputField == null)
        {
            _inputField = GetComponentInChildren<InputField>(true);
            if (_inputField == null)
            {
                _tmpInputField = GetComponentInChildren<TMP_InputField>(true);
            }
        }
    }

    private void OnEnable()
    {
        FindFields();
        if (_inputField != null)
        {
            _inputField.onEndEdit.AddListener(InputField_OnEndEdit);
        }
        if (_tmpInputField != null)
        {
            _tmpInputField.onSubmit.AddListener(Submit);
        }
    }

    private void OnDisable()
    {
        if (_inputField != null)
        {
            _inputField.onEndEdit.RemoveListener(InputField_OnEndEdit);
        }
        if (_tmpInputField != null)
        {
            _tmpInputField.onSubmit.RemoveListener(Submit);
        }
    }

    public void Focus()
    {
        FindFields();
        if (_inputField != null)
        {
            _inputField.Select();
            _inputField.ActivateInputField();
        }
        if (_tmpInputField != null)
        {
            _tmpInputField.Select();
            _tmpInputField.ActivateInputField();
        }
    }

    private void InputField_OnEndEdit(string text)
    {
        // uGUI's onEndEdit also comes when the field loses the focus; only Enter submits.
        if (_inputField.wasCanceled || !EnterPressedThisFrame())
        {
            return;
        }
        Submit(text);
    }

    private void Submit(string text)
    {
        if (_inputField != null)
        {
            _inputField.text = string.Empty;
        }
        if (_tmpInputField != null)
        {
            _tmpInputField.text = string.Empty;
        }
        if (inputSubmit != null)
        {
            inputSubmit(text);
        }
        Focus();
    }

    private static bool EnterPressedThisFrame()
    {
        return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)
            || (Input.inputString != null && (Input.inputString.IndexOf('\n') >= 0 || Input.inputString.IndexOf('\r') >= 0));
    }
}
