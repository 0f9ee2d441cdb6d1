using System;
using System.Runtime.Serialization;

/// <summary>
/// Container of an object that is a component placed on another saved object. Its location
/// string is "ComponentTypeName~referenceIndex": while loading, the entry at that reference index
/// is replaced by the component of that type found on it, and PMC_TypeResult records whether the
/// location was the transform itself (1) or another component (0).
/// </summary>
[Serializable]
public class PMCObjectContainer : OC, ISerializable
{
    string _pmcLocationString = string.Empty;
    int _pmcTypeResult = -1;

    /// <summary>
    /// Serialize constuctor
    /// </summary>
    public PMCObjectContainer(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        _pmcLocationString = (string)info.GetValue("pmcL", typeof(string));
    }

    /// <summary>
    /// "ComponentTypeName~referenceIndex" of the component this object is placed on
    /// </summary>
    public string PMC_LocationString { get { return _pmcLocationString; } }

    /// <summary>
    /// Set while loading: 1 when the location type is Transform, 0 otherwise; -1 before
    /// </summary>
    public int PMC_TypeResult { get { return _pmcTypeResult; } set { _pmcTypeResult = value; } }

    /// <summary>
    /// Serialize object: the container's own data, then the location string
    /// </summary>
    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        GetObjectData(info, context);
        info.AddValue("pmcL", _pmcLocationString, typeof(string));
    }
}
