using System;

/// <summary>
/// data of saved Variable
/// </summary>
public class ObjectField
{
    /// <summary>
    /// type of value saved as string
    /// </summary>
    public string parameterType;
    /// <summary>
    /// actual value saved as string
    /// </summary>
    public string parameterValue;

    /// <summary>
    /// type of value
    /// </summary>
    public Type ParameterType
    {
        // Tries the bare name first, then appends each assembly name in turn, because Type.GetType
        // only searches the calling assembly and mscorlib for an unqualified name. Returns null if
        // none match, and is not cached, so every access repeats the lookup.
        get
        {
            //Hack to automatically find type
            Type t = Type.GetType(parameterType);

            if (t == null) t = Type.GetType(parameterType + ", UnityEngine");
            if (t == null) t = Type.GetType(parameterType + ", System");
            if (t == null) t = Type.GetType(parameterType + ", System.Core");

            return t;
        }
    }

    /// <summary>
    /// init
    /// </summary>
    public ObjectField()
    {
    }
    /// <summary>
    /// init
    /// </summary>
    public ObjectField(string parameterType, string parameterValue)
    {
        this.parameterType = parameterType;
        this.parameterValue = parameterValue;
    }

    bool _wasRead;
    /// <summary>
    /// Set as read and returns if it was read
    /// </summary>
    /// <returns>if the field strcut was already read</returns>
    public bool CheckIfWasRead()
    {
        // The first call marks the field and returns false; every later call returns true, so a
        // field can be claimed exactly once.
        if (_wasRead)
            return true;

        _wasRead = true;
        return false;
    }
}
