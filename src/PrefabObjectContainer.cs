using System;
using System.Runtime.Serialization;

/// <summary>
/// Container of a reference to a prefab asset (not a scene object): loading does not create it,
/// it links the field to the asset again through SaveLoadManager.CreateLinkToPrefab with the
/// saved link string.
/// </summary>
[Serializable]
public class PrefabObjectContainer : OC, ISerializable
{
    string _prefabLinkString = string.Empty;

    /// <summary>
    /// Serialize constuctor
    /// </summary>
    public PrefabObjectContainer(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        _prefabLinkString = (string)info.GetValue("pL", typeof(string));
    }

    /// <summary>
    /// Link string of the asset (see SaveLoadManager.CreateLinkToPrefab)
    /// </summary>
    public string prefabLinkString { get { return _prefabLinkString; } }

    /// <summary>
    /// Serialize object: the container's own data, then the link string
    /// </summary>
    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        GetObjectData(info, context);
        info.AddValue("pL", _prefabLinkString, typeof(string));
    }
}
