using System;
using UnityEngine;

/// <summary>
/// Tells the inspector to show a button widget with a specific label for invoking a serialized <see cref="Action"/> field.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class MethodButtonAttribute : PropertyAttribute
{
    public static float defaultButtonWidth = 100f;

    public readonly string methodName;

    private string _buttonText;
    /// <summary>
    /// The static default is copied when the attribute is constructed. Changing it later does not
    /// affect attributes that already exist.
    /// </summary>
    private float _buttonWidth = defaultButtonWidth;

    public MethodButtonAttribute(string MethodName)
    {
        methodName = MethodName;
    }

    public float Width
    {
        get { return _buttonWidth; }
        set { _buttonWidth = value; }
    }

    public string Text
    {
        // Falls back to the method name when no text has been set.
        get { return _buttonText ?? methodName; }
        set { _buttonText = value; }
    }
}
