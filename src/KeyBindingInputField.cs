/*
 * Rebinds one input from a menu field: turning the toggle on starts capture and pushes
 * InputControl onto MainMenuUIManager's handler stack, so it runs every frame in place of the
 * menu's own keys. Capture takes a whitelisted key, optionally after a modifier. It then raises
 * OnKeyBindingChanged with the new and previous arrays and ends capture. Cancel, controller B or a
 * click on the raycast blocker restores the previous binding. Init must come before SetBinding,
 * which writes to the field Init looks up.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TMP_InputField))]
public class KeyBindingInputField : MonoBehaviour
{
    [SerializeField]
    Toggle _TglKeyBinding;
    [SerializeField]
    TextMeshProUGUI _TxtPlaceholder;
    [SerializeField]
    AnimateTextmeshProUGUIGlow _PlaceholderAnimateGlow;
    [SerializeField]
    Button _RaycastBlocker;
    [SerializeField]
    TextMeshProUGUI _TxtDescription;

    TMP_InputField _InpKeyBinding;
    string _oldText;
    string _placeholder;
    string SelectKey => I2.Loc.ScriptLocalization.Get("MainMenu/SelectKey");
    string NoBinding => I2.Loc.ScriptLocalization.Get("MainMenu/NoBinding");
    /// <summary>
    /// Binding held when capture began; it is reported as the previous value and restored on undo.
    /// </summary>
    KeyCode[] _OldKeyCodeArray;

    public KeyCode[] KeyCodeArray { get; private set; }
    public event Action<KeyCode[], KeyCode[]> OnKeyBindingChanged;

    public void Init(params KeyCode[] KeyCodeArray)
    {
        _TglKeyBinding.onValueChanged.AddListener(ActivateInput);
        _InpKeyBinding = GetComponent<TMP_InputField>();
        _InpKeyBinding.interactable = false;
        _TxtPlaceholder.text = NoBinding;
        if(_PlaceholderAnimateGlow != null)
            _PlaceholderAnimateGlow.enabled = false;

        SetBinding(KeyCodeArray);
    }

    public void ActivateInput(bool isOn)
    {
        if (isOn)
        {
            _InpKeyBinding.interactable = true;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_InpKeyBinding.gameObject);

            _OldKeyCodeArray = KeyCodeArray;
            // An empty array means nothing is pressed yet; InputControl accepts a modifier only at
            // length zero.
            KeyCodeArray = new KeyCode[] { };
            _oldText = _InpKeyBinding.text;
            _InpKeyBinding.text = string.Empty;
            _TxtPlaceholder.text = SelectKey;
            if (_PlaceholderAnimateGlow != null)
                _PlaceholderAnimateGlow.enabled = true;

            if(_RaycastBlocker != null)
                _RaycastBlocker.onClick.AddListener(OnRaycastBlockerClick_Handler);
            MainMenuUIManager.KeyDownControlAdd(InputControl);

            if(_RaycastBlocker != null)
                _RaycastBlocker.gameObject.SetActive(true);
        }
        else
        {
            _InpKeyBinding.interactable = false;
            // Unity raises onValueChanged only on a real change, so when capture ends from a key
            // press or undo, this runs the same teardown once more through the toggle listener.
            _TglKeyBinding.isOn = false;
            _TxtPlaceholder.text = NoBinding;
            if (_PlaceholderAnimateGlow != null)
                _PlaceholderAnimateGlow.enabled = false;

            if(_RaycastBlocker != null)
                _RaycastBlocker.onClick.RemoveListener(OnRaycastBlockerClick_Handler);
            MainMenuUIManager.KeyDownControlRemove(InputControl);

            if(_RaycastBlocker != null)
                _RaycastBlocker.gameObject.SetActive(false);
        }
    }

    public void DisableRebinding(bool disable)
    {
        _TglKeyBinding.interactable = !disable;
    }

    public void SetBinding(params KeyCode[] KeyCodeArray)
    {
        this.KeyCodeArray = KeyCodeArray;
        _InpKeyBinding.text = InputManager.StringFromKeys(KeyCodeArray);
    }

    public void SetDescription(string description)
    {
        _TxtDescription.text = description;
    }

    public string GetDescription()
    {
        return _TxtDescription.text;
    }

    private void WhitelistKeyPressed(KeyCode Key)
    {
        KeyCode[] KeyCodeArray = this.KeyCodeArray;
        // Appends the key to what is stored: { M } plus A gives { M, A }, and an empty array gives
        // { A }.
        this.KeyCodeArray = new KeyCode[KeyCodeArray.Length + 1];
        Array.Copy(KeyCodeArray, this.KeyCodeArray, KeyCodeArray.Length);
        this.KeyCodeArray[this.KeyCodeArray.Length - 1] = Key;
        SetBinding(this.KeyCodeArray);
        OnKeyBindingChanged?.Invoke(this.KeyCodeArray, _OldKeyCodeArray);
        ActivateInput(false);
    }

    private void UndoInput()
    {
        // Both text and array go back, and no change event is raised.
        _InpKeyBinding.text = _oldText;
        KeyCodeArray = _OldKeyCodeArray;
        ActivateInput(false);
    }

    private void InputControl()
    {
        // Allow button removal if only 1 modifier is present
        if (KeyCodeArray.Length > 0 && !InputManager.GetModifier(KeyCodeArray[0]))
        {
            // Checked every frame: once InputManager.GetModifier stops reporting the stored first
            // key, the partial binding is dropped and the select-key prompt returns.
            KeyCodeArray = new KeyCode[] { };
            _TxtPlaceholder.text = SelectKey;
        }
        if (InputManager.anyKeyDown)
        {
            // Cancel is tested first, so a key that triggers it can never be bound.
            if (InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonB"))
            {
                UndoInput();
                return;
            }

            // Allow modifier if no modifier is present
            if (KeyCodeArray.Length == 0)
            {
                for (int a = 0; a < InputManager.ModifierArray.Length; a++)
                {
                    if (InputManager.GetModifierDown(InputManager.ModifierArray[a]))
                    {
                        // The first modifier in ModifierArray order wins; returning waits for the
                        // next key while the placeholder shows the modifier plus '+'.
                        KeyCodeArray = new KeyCode[] { InputManager.ModifierArray[a] };
                        _TxtPlaceholder.text = InputManager.StringFromKeys(new KeyCode[] { InputManager.ModifierArray[a] }) + "+";
                        return;
                    }
                }
            }

            for (int i = 0; i < InputManager.WhitelistArray.Length; i++)
            {
                if (InputManager.GetKeyDown(InputManager.WhitelistArray[i]))
                {
                    // Whitelist order decides between keys pressed in the same frame.
                    WhitelistKeyPressed(InputManager.WhitelistArray[i]);
                    return;
                }
            }
            // Any other key is ignored, and the selected field's text is emptied so nothing typed
            // stays shown.
            _InpKeyBinding.text = string.Empty;
        }
    }

    private void OnRaycastBlockerClick_Handler()
    {
        UndoInput();
    }
}
