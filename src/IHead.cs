/*
 * Unity component describing one IHead message: its type, voice-over clips, hologram and whether
 * it shows on every occurrence of its event. Through ISerializable only the type and the shown
 * flag are written and read back; the other fields come from the Unity inspector.
 */
using UnityEngine;
using System.Runtime.Serialization;

[System.Serializable]
public class IHead : MonoBehaviour, ISerializable {
    [HideInInspector]
    public string iHeadName;
    [SerializeField]
    private EIHeadType _Type;
    [SerializeField]
    private AudioClip[] _VoiceOverArray;
    [Tooltip("Show this IHead message every time the corresponding event occurs.")]
    [SerializeField]
    private bool _alwaysShow;
    [SerializeField]
    private EIHedHologram _Hologram;

    public IHead(EIHeadType Type) {
        _Type = Type;
    }

    /// <summary>
    /// Reads back the two values GetObjectData writes, so the keys "Type" and "IHeadShown" must
    /// match there; the enum travels as an int.
    /// </summary>
    protected IHead(SerializationInfo info, StreamingContext context) {
        _Type = (EIHeadType)info.GetInt32("Type");

        IHeadShown = info.GetBoolean("IHeadShown");
    }

    public EIHedHologram Hologram {
        get {
            return _Hologram;
        }
    }

    public EIHeadType Type {
        get {
            return _Type;
        }
    }

    public AudioClip[] VoiceOverArray {
        get {
            return _VoiceOverArray;
        }
    }

    public bool AlwaysShow {
        get {
            return _alwaysShow;
        }
    }

    public bool IHeadShown { get; set; }

    public void GetObjectData(SerializationInfo info, StreamingContext context) {
        info.AddValue("Type", (int)_Type);

        info.AddValue("IHeadShown", IHeadShown);
    }
}
