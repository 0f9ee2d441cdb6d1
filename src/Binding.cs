using System;
using UnityEngine;

/// <summary>
/// The keys of one action: an optional modifier (see InputManager.ModifierArray) followed by the
/// key itself. KeyBindings holds the defaults; the player's own bindings are copies kept in
/// PlayerProfile.BindingArray and saved with the profile.
/// </summary>
[Serializable]
public class Binding
{
    public EKeyBinding KeyBinding;
    /// <summary>
    /// Modifier first, key last. Empty, or a single KeyCode.None, means the action has no key.
    /// </summary>
    public KeyCode[] KeyCodeArray = new KeyCode[0];
    /// <summary>
    /// Only rebindable actions get a row in the options window's hotkey list.
    /// </summary>
    public bool rebindable = true;

    public Binding(EKeyBinding keyBinding, bool rebindable, params KeyCode[] keyCodeArray)
    {
        KeyBinding = keyBinding;
        this.rebindable = rebindable;
        KeyCodeArray = keyCodeArray ?? new KeyCode[0];
    }

    /// <summary>
    /// True when no key is set: an empty array or only KeyCode.None.
    /// </summary>
    public bool IsUnbound
    {
        get
        {
            if (KeyCodeArray == null)
            {
                return true;
            }
            for (int i = 0; i < KeyCodeArray.Length; i++)
            {
                if (KeyCodeArray[i] != KeyCode.None)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A copy with its own key array, so changing it leaves this one alone.
    /// </summary>
    public Binding Clone()
    {
        KeyCode[] keys = KeyCodeArray == null ? new KeyCode[0] : (KeyCode[])KeyCodeArray.Clone();
        return new Binding(KeyBinding, rebindable, keys);
    }

    public override string ToString()
    {
        return KeyBinding + " = " + InputManager.StringFromKeys(KeyCodeArray);
    }
}
