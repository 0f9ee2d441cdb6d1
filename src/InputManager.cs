using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's input layer over UnityEngine.Input: the player's key bindings (defaults from
/// KeyBindings, the player's own kept in PlayerProfile.BindingArray), Unity's virtual buttons by
/// name, the controller's buttons and axes, and the pointer key of the current input mode
/// (MainLogic.KeyboardInput: mouse in keyboard mode, the pad in controller mode).
///
/// A binding is an optional modifier followed by one key. It fires when its key goes down while
/// its modifier is held and no other modifier is, so Control+1 (SaveUnit1) does not also fire 1
/// (SelectUnit1). Left and right variants of a modifier count as the same modifier.
///
/// Controller queries answer only in controller mode; in keyboard mode the pad is ignored.
/// </summary>
public static class InputManager
{
    #region Constants
    /// <summary>
    /// Axis names the controller's sticks, triggers and d-pad report under (the project's input
    /// settings): left stick Horizontal/Vertical, right stick Horizontal2/Vertical2, triggers
    /// LeftTrigger/RightTrigger (0 to 1) and d-pad DPadHorizontal/DPadVertical. Up and right are
    /// positive.
    /// </summary>
    public const string AXIS_HORIZONTAL = "Horizontal";
    public const string AXIS_VERTICAL = "Vertical";
    public const string AXIS_LEFT_TRIGGER = "LeftTrigger";
    public const string AXIS_RIGHT_TRIGGER = "RightTrigger";
    public const string AXIS_DPAD_HORIZONTAL = "DPadHorizontal";
    public const string AXIS_DPAD_VERTICAL = "DPadVertical";

    /// <summary>
    /// Longest time between two clicks and widest distance in pixels between them that still make
    /// a double click; the same half second ShortcutsHandler gives double key presses.
    /// </summary>
    public const float DOUBLE_CLICK_TIME = 0.5f;
    public const float DOUBLE_CLICK_DISTANCE = 10f;
    #endregion

    #region Key lists
    /// <summary>
    /// Keys that may lead a binding. The options window lets the player hold one of them before the
    /// key itself.
    /// </summary>
    public static readonly KeyCode[] ModifierArray = new KeyCode[]
    {
        KeyCode.LeftControl, KeyCode.RightControl,
        KeyCode.LeftShift, KeyCode.RightShift,
        KeyCode.LeftAlt, KeyCode.RightAlt
    };

    /// <summary>
    /// Keys a binding may end with. Left out: Escape and Return/KeypadEnter (Cancel and Submit),
    /// BackQuote (the terminal), the left and right mouse buttons (pointer and cancel) and the
    /// modifiers themselves.
    /// </summary>
    public static readonly KeyCode[] WhitelistArray = CreateWhitelist();

    static KeyCode[] CreateWhitelist()
    {
        List<KeyCode> list = new List<KeyCode>();
        for (KeyCode k = KeyCode.A; k <= KeyCode.Z; k++)
        {
            list.Add(k);
        }
        for (KeyCode k = KeyCode.Alpha0; k <= KeyCode.Alpha9; k++)
        {
            list.Add(k);
        }
        for (KeyCode k = KeyCode.F1; k <= KeyCode.F12; k++)
        {
            list.Add(k);
        }
        for (KeyCode k = KeyCode.Keypad0; k <= KeyCode.Keypad9; k++)
        {
            list.Add(k);
        }
        list.AddRange(new KeyCode[]
        {
            KeyCode.KeypadPeriod, KeyCode.KeypadDivide, KeyCode.KeypadMultiply, KeyCode.KeypadMinus, KeyCode.KeypadPlus,
            KeyCode.Space, KeyCode.Tab, KeyCode.Backspace, KeyCode.Delete, KeyCode.Insert,
            KeyCode.Home, KeyCode.End, KeyCode.PageUp, KeyCode.PageDown,
            KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow,
            KeyCode.Minus, KeyCode.Equals, KeyCode.LeftBracket, KeyCode.RightBracket, KeyCode.Semicolon,
            KeyCode.Quote, KeyCode.Comma, KeyCode.Period, KeyCode.Slash, KeyCode.Backslash,
            KeyCode.Mouse2, KeyCode.Mouse3, KeyCode.Mouse4
        });
        return list.ToArray();
    }

    /// <summary>
    /// The pad's buttons as Unity numbers them for an Xbox controller.
    /// </summary>
    static readonly Dictionary<string, KeyCode> _ControllerButtonDictionary = new Dictionary<string, KeyCode>
    {
        { "ButtonA", KeyCode.JoystickButton0 },
        { "ButtonB", KeyCode.JoystickButton1 },
        { "ButtonX", KeyCode.JoystickButton2 },
        { "ButtonY", KeyCode.JoystickButton3 },
        { "LeftBumper", KeyCode.JoystickButton4 },
        { "RightBumper", KeyCode.JoystickButton5 },
        { "Back", KeyCode.JoystickButton6 },
        { "Start", KeyCode.JoystickButton7 },
        { "LeftThumbstick", KeyCode.JoystickButton8 },
        { "RightThumbstick", KeyCode.JoystickButton9 }
    };

    /// <summary>
    /// The triggers are axes; as buttons they are pressed past half way.
    /// </summary>
    static readonly Dictionary<string, ControllerAxisButton> _ControllerAxisButtonDictionary = new Dictionary<string, ControllerAxisButton>
    {
        { "LeftTrigger", new ControllerAxisButton(AXIS_LEFT_TRIGGER, 1f) },
        { "RightTrigger", new ControllerAxisButton(AXIS_RIGHT_TRIGGER, 1f) }
    };

    static readonly HashSet<string> _ReportedUnknownNames = new HashSet<string>();
    #endregion

    #region Bindings
    static Binding[] _BindingArray = new Binding[0];
    static Binding[] _DefaultBindingArray = new Binding[0];
    static PlayerProfile _Profile;

    public static bool IsInitialized { get; private set; }

    /// <summary>
    /// The bindings in use, one per EKeyBinding value and indexed by it. It is the profile's
    /// BindingArray, so saving the profile saves the player's bindings.
    /// </summary>
    public static Binding[] BindingArray
    {
        get { return _BindingArray; }
    }

    /// <summary>
    /// The default bindings, one per EKeyBinding value and indexed by it.
    /// </summary>
    public static Binding[] DefaultBindingArray
    {
        get { return _DefaultBindingArray; }
    }

    static int KeyBindingCount
    {
        get { return Enum.GetValues(typeof(EKeyBinding)).Length; }
    }

    /// <summary>
    /// Takes the default bindings and the player's profile. Bindings the profile already holds are
    /// kept (for rebindable actions); actions it lacks get their default, which is left unbound if
    /// the player has since put its keys on another action. The merged array becomes the profile's
    /// BindingArray.
    /// </summary>
    public static void Init(Binding[] defaultBindingArray, PlayerProfile profile)
    {
        int count = KeyBindingCount;

        Binding[] defaults = new Binding[count];
        if (defaultBindingArray != null)
        {
            for (int i = 0; i < defaultBindingArray.Length; i++)
            {
                Binding binding = defaultBindingArray[i];
                if (binding == null || !IsValid(binding.KeyBinding) || defaults[(int)binding.KeyBinding] != null)
                {
                    continue;
                }
                defaults[(int)binding.KeyBinding] = binding.Clone();
            }
        }
        for (int i = 0; i < count; i++)
        {
            if (defaults[i] == null)
            {
                defaults[i] = new Binding((EKeyBinding)i, i != (int)EKeyBinding.None);
            }
        }

        Binding[] bindings = new Binding[count];
        bool[] fromProfile = new bool[count];
        if (profile != null && profile.BindingArray != null)
        {
            for (int i = 0; i < profile.BindingArray.Length; i++)
            {
                Binding saved = profile.BindingArray[i];
                if (saved == null || !IsValid(saved.KeyBinding) || saved.KeyCodeArray == null)
                {
                    continue;
                }
                int index = (int)saved.KeyBinding;
                if (!defaults[index].rebindable || bindings[index] != null)
                {
                    continue;
                }
                bindings[index] = new Binding(saved.KeyBinding, true, (KeyCode[])saved.KeyCodeArray.Clone());
                fromProfile[index] = true;
            }
        }
        for (int i = 0; i < count; i++)
        {
            if (bindings[i] == null)
            {
                bindings[i] = defaults[i].Clone();
            }
        }
        // A default new to this profile gives way to the keys the player chose for another action.
        for (int i = 0; i < count; i++)
        {
            if (fromProfile[i] || bindings[i].IsUnbound)
            {
                continue;
            }
            for (int j = 0; j < count; j++)
            {
                if (fromProfile[j] && SameKeys(bindings[i].KeyCodeArray, bindings[j].KeyCodeArray))
                {
                    bindings[i].KeyCodeArray = new KeyCode[] { KeyCode.None };
                    break;
                }
            }
        }

        _DefaultBindingArray = defaults;
        _BindingArray = bindings;
        _Profile = profile;
        if (profile != null)
        {
            profile.BindingArray = bindings;
        }
        IsInitialized = true;
    }

    static bool IsValid(EKeyBinding keyBinding)
    {
        return Enum.IsDefined(typeof(EKeyBinding), keyBinding);
    }

    /// <summary>
    /// The binding in use for the action; before Init (or for an unknown value) an unbound one.
    /// </summary>
    public static Binding LookupBinding(EKeyBinding keyBinding)
    {
        int index = (int)keyBinding;
        if (index >= 0 && index < _BindingArray.Length && _BindingArray[index] != null)
        {
            return _BindingArray[index];
        }
        return new Binding(keyBinding, false);
    }

    /// <summary>
    /// Puts the keys on the action. Refused (false, nothing changes) when the action is not
    /// rebindable, when the keys are not a modifier list ending in a whitelisted key, or when
    /// another action already fires on the same keys: the options window then restores the
    /// field, or asks the player and first clears the other action (with new KeyCode[1], an
    /// unbound binding, which is always accepted). The profile holds the change; the caller saves
    /// it.
    /// </summary>
    public static bool Rebind(EKeyBinding keyBinding, KeyCode[] keyCodeArray)
    {
        if (!IsInitialized)
        {
            Log.Warning("InputManager.Rebind(" + keyBinding + ") before Init.");
            return false;
        }
        int index = (int)keyBinding;
        if (keyBinding == EKeyBinding.None || index < 0 || index >= _BindingArray.Length)
        {
            return false;
        }
        Binding binding = _BindingArray[index];
        if (!binding.rebindable)
        {
            return false;
        }

        KeyCode[] keys = keyCodeArray == null ? new KeyCode[0] : (KeyCode[])keyCodeArray.Clone();
        if (!IsUnbound(keys))
        {
            if (!IsValidCombination(keys))
            {
                return false;
            }
            for (int i = 0; i < _BindingArray.Length; i++)
            {
                if (i != index && SameKeys(_BindingArray[i].KeyCodeArray, keys))
                {
                    return false;
                }
            }
        }

        binding.KeyCodeArray = keys;
        SyncProfile();
        return true;
    }

    /// <summary>
    /// Every action back to its default keys.
    /// </summary>
    public static void SetDefault()
    {
        for (int i = 0; i < _BindingArray.Length && i < _DefaultBindingArray.Length; i++)
        {
            _BindingArray[i].KeyCodeArray = (KeyCode[])_DefaultBindingArray[i].KeyCodeArray.Clone();
        }
        SyncProfile();
    }

    static void SyncProfile()
    {
        if (_Profile != null && _Profile.BindingArray != _BindingArray)
        {
            _Profile.BindingArray = _BindingArray;
        }
    }

    static bool IsUnbound(KeyCode[] keys)
    {
        if (keys == null)
        {
            return true;
        }
        for (int i = 0; i < keys.Length; i++)
        {
            if (keys[i] != KeyCode.None)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Modifiers (at most one of each kind) followed by one whitelisted key.
    /// </summary>
    static bool IsValidCombination(KeyCode[] keys)
    {
        List<KeyCode> real = RealKeys(keys);
        if (real.Count == 0 || Array.IndexOf(WhitelistArray, real[real.Count - 1]) < 0)
        {
            return false;
        }
        for (int i = 0; i < real.Count - 1; i++)
        {
            if (!IsModifier(real[i]))
            {
                return false;
            }
            for (int j = 0; j < i; j++)
            {
                if (ModifierKind(real[j]) == ModifierKind(real[i]))
                {
                    return false;
                }
            }
        }
        return true;
    }

    static List<KeyCode> RealKeys(KeyCode[] keys)
    {
        List<KeyCode> real = new List<KeyCode>();
        if (keys != null)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i] != KeyCode.None)
                {
                    real.Add(keys[i]);
                }
            }
        }
        return real;
    }

    /// <summary>
    /// True when both fire on the same press: the same last key and the same kinds of modifier.
    /// Unbound keys never match.
    /// </summary>
    static bool SameKeys(KeyCode[] a, KeyCode[] b)
    {
        List<KeyCode> ra = RealKeys(a);
        List<KeyCode> rb = RealKeys(b);
        if (ra.Count == 0 || rb.Count == 0 || ra.Count != rb.Count)
        {
            return false;
        }
        if (ModifierKind(ra[ra.Count - 1]) != ModifierKind(rb[rb.Count - 1]))
        {
            return false;
        }
        for (int i = 0; i < ra.Count - 1; i++)
        {
            bool found = false;
            for (int j = 0; j < rb.Count - 1; j++)
            {
                if (ModifierKind(ra[i]) == ModifierKind(rb[j]))
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                return false;
            }
        }
        return true;
    }
    #endregion

    #region Modifiers
    static bool IsModifier(KeyCode key)
    {
        return Array.IndexOf(ModifierArray, key) >= 0;
    }

    /// <summary>
    /// The left-hand key for either variant of a modifier; any other key is itself.
    /// </summary>
    static KeyCode ModifierKind(KeyCode key)
    {
        switch (key)
        {
            case KeyCode.RightControl: return KeyCode.LeftControl;
            case KeyCode.RightShift: return KeyCode.LeftShift;
            case KeyCode.RightAlt: return KeyCode.LeftAlt;
            default: return key;
        }
    }

    static KeyCode OtherSide(KeyCode key)
    {
        switch (key)
        {
            case KeyCode.LeftControl: return KeyCode.RightControl;
            case KeyCode.RightControl: return KeyCode.LeftControl;
            case KeyCode.LeftShift: return KeyCode.RightShift;
            case KeyCode.RightShift: return KeyCode.LeftShift;
            case KeyCode.LeftAlt: return KeyCode.RightAlt;
            case KeyCode.RightAlt: return KeyCode.LeftAlt;
            default: return key;
        }
    }

    /// <summary>
    /// The modifier is held, on either side of the keyboard.
    /// </summary>
    public static bool GetModifier(KeyCode modifier)
    {
        return Input.GetKey(modifier) || (IsModifier(modifier) && Input.GetKey(OtherSide(modifier)));
    }

    /// <summary>
    /// The modifier key went down this frame.
    /// </summary>
    public static bool GetModifierDown(KeyCode modifier)
    {
        return Input.GetKeyDown(modifier);
    }
    #endregion

    #region Key binding queries
    /// <summary>
    /// The action's key went down this frame with exactly its modifiers held.
    /// </summary>
    public static bool GetKeyBindingDown(EKeyBinding keyBinding)
    {
        return IsBindingActive(LookupBinding(keyBinding).KeyCodeArray, true, true);
    }

    /// <summary>
    /// The action's key is held with exactly its modifiers held.
    /// </summary>
    public static bool GetKeyBinding(EKeyBinding keyBinding)
    {
        return IsBindingActive(LookupBinding(keyBinding).KeyCodeArray, false, true);
    }

    /// <summary>
    /// The action's key and its modifiers are held, whatever else is: for continuous actions such
    /// as moving the camera, which should go on while Shift is held for a multiple selection.
    /// </summary>
    internal static bool GetKeyBindingHeldLoose(EKeyBinding keyBinding)
    {
        return IsBindingActive(LookupBinding(keyBinding).KeyCodeArray, false, false);
    }

    static bool IsBindingActive(KeyCode[] keys, bool down, bool exactModifiers)
    {
        List<KeyCode> real = RealKeys(keys);
        if (real.Count == 0)
        {
            return false;
        }
        KeyCode key = real[real.Count - 1];
        if (down ? !Input.GetKeyDown(key) : !Input.GetKey(key))
        {
            return false;
        }
        for (int i = 0; i < real.Count - 1; i++)
        {
            if (!GetModifier(real[i]))
            {
                return false;
            }
        }
        if (exactModifiers)
        {
            for (int m = 0; m < ModifierArray.Length; m += 2)
            {
                KeyCode kind = ModifierArray[m];
                if (!GetModifier(kind) || ModifierKind(key) == kind)
                {
                    continue;
                }
                bool inBinding = false;
                for (int i = 0; i < real.Count - 1; i++)
                {
                    if (ModifierKind(real[i]) == kind)
                    {
                        inBinding = true;
                        break;
                    }
                }
                if (!inBinding)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// A smoothed -1..1 axis from two bindings, kept up to date by a KeyBindingAxis component on
    /// the owner; the same owner and bindings give back the same component.
    /// </summary>
    public static KeyBindingAxis CreateAxis(EKeyBinding positive, EKeyBinding negative, int sensitivity, GameObject owner)
    {
        KeyBindingAxis[] existing = owner.GetComponents<KeyBindingAxis>();
        for (int i = 0; i < existing.Length; i++)
        {
            if (existing[i].Positive == positive && existing[i].Negative == negative)
            {
                existing[i].Sensitivity = sensitivity;
                return existing[i];
            }
        }
        KeyBindingAxis axis = owner.AddComponent<KeyBindingAxis>();
        axis.Init(positive, negative, sensitivity);
        return axis;
    }
    #endregion

    #region Labels
    /// <summary>
    /// The action's keys for a label or tooltip, e.g. "Ctrl+1", built in the given builder (which
    /// is cleared first); "MainMenu/NoBinding" text when the action has no key.
    /// </summary>
    public static string StringFromKeyBinding(StringBuilder stringBuilder, EKeyBinding keyBinding)
    {
        if (stringBuilder == null)
        {
            stringBuilder = new StringBuilder();
        }
        stringBuilder.Length = 0;
        if (!AppendKeys(stringBuilder, LookupBinding(keyBinding).KeyCodeArray))
        {
            stringBuilder.Append(I2.Loc.ScriptLocalization.Get("MainMenu/NoBinding"));
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// The keys joined with "+", e.g. "Shift+Tab"; empty when none is set, so an input field shows
    /// its placeholder.
    /// </summary>
    public static string StringFromKeys(KeyCode[] keyCodeArray)
    {
        StringBuilder stringBuilder = new StringBuilder();
        AppendKeys(stringBuilder, keyCodeArray);
        return stringBuilder.ToString();
    }

    static bool AppendKeys(StringBuilder stringBuilder, KeyCode[] keyCodeArray)
    {
        List<KeyCode> real = RealKeys(keyCodeArray);
        for (int i = 0; i < real.Count; i++)
        {
            if (i > 0)
            {
                stringBuilder.Append('+');
            }
            stringBuilder.Append(KeyName(real[i]));
        }
        return real.Count > 0;
    }

    static string KeyName(KeyCode key)
    {
        if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
        {
            return ((int)(key - KeyCode.Alpha0)).ToString();
        }
        if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9)
        {
            return "Num " + (int)(key - KeyCode.Keypad0);
        }
        switch (key)
        {
            case KeyCode.LeftControl:
            case KeyCode.RightControl: return "Ctrl";
            case KeyCode.LeftShift:
            case KeyCode.RightShift: return "Shift";
            case KeyCode.LeftAlt:
            case KeyCode.RightAlt: return "Alt";
            case KeyCode.KeypadPeriod: return "Num .";
            case KeyCode.KeypadDivide: return "Num /";
            case KeyCode.KeypadMultiply: return "Num *";
            case KeyCode.KeypadMinus: return "Num -";
            case KeyCode.KeypadPlus: return "Num +";
            case KeyCode.KeypadEnter: return "Num Enter";
            case KeyCode.UpArrow: return "Up";
            case KeyCode.DownArrow: return "Down";
            case KeyCode.LeftArrow: return "Left";
            case KeyCode.RightArrow: return "Right";
            case KeyCode.PageUp: return "Page Up";
            case KeyCode.PageDown: return "Page Down";
            case KeyCode.BackQuote: return "`";
            case KeyCode.Minus: return "-";
            case KeyCode.Equals: return "=";
            case KeyCode.LeftBracket: return "[";
            case KeyCode.RightBracket: return "]";
            case KeyCode.Semicolon: return ";";
            case KeyCode.Quote: return "'";
            case KeyCode.Comma: return ",";
            case KeyCode.Period: return ".";
            case KeyCode.Slash: return "/";
            case KeyCode.Backslash: return "\\";
            case KeyCode.Mouse0: return "Left Mouse";
            case KeyCode.Mouse1: return "Right Mouse";
            case KeyCode.Mouse2: return "Middle Mouse";
            case KeyCode.Mouse3: return "Mouse 4";
            case KeyCode.Mouse4: return "Mouse 5";
            default: return key.ToString();
        }
    }
    #endregion

    #region Keys, mouse and virtual buttons
    public static bool anyKey
    {
        get { return Input.anyKey || (!MainLogic.KeyboardInput && AnyControllerAxisButton(false)); }
    }

    /// <summary>
    /// A key, mouse button or pad button went down this frame; in controller mode also a trigger,
    /// d-pad direction or stick direction.
    /// </summary>
    public static bool anyKeyDown
    {
        get { return Input.anyKeyDown || (!MainLogic.KeyboardInput && AnyControllerAxisButton(true)); }
    }

    static bool AnyControllerAxisButton(bool down)
    {
        foreach (ControllerAxisButton button in _ControllerAxisButtonDictionary.Values)
        {
            if (down ? button.Down : button.Held)
            {
                return true;
            }
        }
        if (down)
        {
            return DPadController.upBtnDown || DPadController.downBtnDown || DPadController.leftBtnDown || DPadController.rightBtnDown
                || ThumbstickController.upThumbstickDown || ThumbstickController.downThumbstickDown
                || ThumbstickController.leftThumbstickDown || ThumbstickController.rightThumbstickDown;
        }
        return DPadController.upBtnHeld || DPadController.downBtnHeld || DPadController.leftBtnHeld || DPadController.rightBtnHeld
            || ThumbstickController.upThumbstickHeld || ThumbstickController.downThumbstickHeld
            || ThumbstickController.leftThumbstickHeld || ThumbstickController.rightThumbstickHeld;
    }

    public static bool GetKeyDown(KeyCode key)
    {
        return Input.GetKeyDown(key);
    }

    public static bool GetMouseButtonDown(int button)
    {
        return Input.GetMouseButtonDown(button);
    }

    /// <summary>
    /// Unity's virtual button of that name ("Submit", "Cancel"...) went down this frame. An
    /// unknown name is reported once and reads as not pressed.
    /// </summary>
    public static bool GetButtonDown(string buttonName)
    {
        try
        {
            return Input.GetButtonDown(buttonName);
        }
        catch (ArgumentException e)
        {
            ReportUnknownName(buttonName, e.Message);
            return false;
        }
    }

    /// <summary>
    /// Two clicks make a double click when the second comes within DOUBLE_CLICK_TIME seconds and
    /// DOUBLE_CLICK_DISTANCE pixels of the first.
    /// </summary>
    public static bool IsMouseButtonDoubleClick(Vector3 firstPosition, float firstTime, Vector2 secondPosition, float secondTime)
    {
        float interval = secondTime - firstTime;
        if (interval < 0f || interval > DOUBLE_CLICK_TIME)
        {
            return false;
        }
        return Vector2.Distance(new Vector2(firstPosition.x, firstPosition.y), secondPosition) <= DOUBLE_CLICK_DISTANCE;
    }

    static void ReportUnknownName(string name, string message)
    {
        if (_ReportedUnknownNames.Add(name))
        {
            Debug.LogError("InputManager: " + message);
        }
    }
    #endregion

    #region Pointer
    /// <summary>
    /// The key that selects and places: the left mouse button in keyboard mode, A on the pad in
    /// controller mode.
    /// </summary>
    public static bool PointerKeyDown()
    {
        return MainLogic.KeyboardInput ? Input.GetMouseButtonDown(0) : GetControllerButtonDown("ButtonA");
    }

    public static bool PointerKeyUp()
    {
        return MainLogic.KeyboardInput ? Input.GetMouseButtonUp(0) : GetControllerButtonUp("ButtonA");
    }

    public static bool PointerKeyHeld()
    {
        return MainLogic.KeyboardInput ? Input.GetMouseButton(0) : GetControllerButton("ButtonA");
    }

    /// <summary>
    /// Shift adds to or removes from the current selection instead of replacing it. Keyboard mode
    /// only: with the pad, units are selected one at a time (drag selection is keyboard-only too).
    /// </summary>
    public static bool ModifyMultipleSelectionKeyHeld()
    {
        return MainLogic.KeyboardInput && GetModifier(KeyCode.LeftShift);
    }
    #endregion

    #region Controller
    /// <summary>
    /// The pad button of that name is held (ButtonA/B/X/Y, LeftBumper, RightBumper, Back, Start,
    /// LeftThumbstick, RightThumbstick, LeftTrigger, RightTrigger). Always false in keyboard mode.
    /// </summary>
    public static bool GetControllerButton(string buttonName)
    {
        return ControllerButton(buttonName, 0);
    }

    public static bool GetControllerButtonDown(string buttonName)
    {
        return ControllerButton(buttonName, DOWN);
    }

    public static bool GetControllerButtonUp(string buttonName)
    {
        return ControllerButton(buttonName, UP);
    }

    const int DOWN = 1, UP = 2;

    static bool ControllerButton(string buttonName, int state)
    {
        if (MainLogic.KeyboardInput || buttonName == null)
        {
            return false;
        }
        KeyCode key;
        if (_ControllerButtonDictionary.TryGetValue(buttonName, out key))
        {
            switch (state)
            {
                case DOWN: return Input.GetKeyDown(key);
                case UP: return Input.GetKeyUp(key);
                default: return Input.GetKey(key);
            }
        }
        ControllerAxisButton axisButton;
        if (_ControllerAxisButtonDictionary.TryGetValue(buttonName, out axisButton))
        {
            switch (state)
            {
                case DOWN: return axisButton.Down;
                case UP: return axisButton.Up;
                default: return axisButton.Held;
            }
        }
        ReportUnknownName(buttonName, "Controller button " + buttonName + " is not set up.");
        return false;
    }

    /// <summary>
    /// The pad axis of that name without smoothing (see the AXIS_ names). 0 in keyboard mode.
    /// </summary>
    public static float GetControllerAxisRaw(string axisName)
    {
        if (MainLogic.KeyboardInput)
        {
            return 0f;
        }
        return Input.GetAxisRaw(axisName);
    }

    /// <summary>
    /// Called every frame (ControllerManager.Update) so the trigger buttons see each press and
    /// release even on frames nobody asks about them.
    /// </summary>
    public static void UpdateControllerButtons()
    {
        foreach (ControllerAxisButton button in _ControllerAxisButtonDictionary.Values)
        {
            button.Refresh();
        }
    }
    #endregion
}
