/// <summary>
/// A scene input handler of the obliterator (selecting or moving). While deployingMissile is set
/// the pointer aims the obliterator's missile instead of selecting or moving.
/// </summary>
public interface IUISceneInputHandlerObliterator
{
    bool deployingMissile { get; set; }
}
