using System;
using System.Runtime.Serialization;

/// <summary>
/// The data of one IHed message: its type, voice-over clips, hologram and always-show setting (all
/// from IHead), plus whether it was shown in the current game. IHeadShown records that it was ever
/// shown; the player profile keeps one IHedData record per shown type (only the type and that flag
/// are serialized, see IHead).
/// </summary>
[Serializable]
public class IHedData : IHead
{
    /// <summary>
    /// Components are made without arguments (AddComponent); the type then comes from the scene data.
    /// </summary>
    private IHedData() : base(default(EIHeadType))
    {
    }

    public IHedData(EIHeadType Type) : base(Type)
    {
    }

    protected IHedData(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Set when the message is shown; kept with the saved game by IHeadManager. The database lists
    /// an always-show message only once it was shown in this game.
    /// </summary>
    public bool ShownThisGame { get; set; }
}
