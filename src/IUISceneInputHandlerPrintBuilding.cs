/// <summary>
/// A scene input handler of a printing building (selecting or moving). While selectingRallyPoint
/// is set the next click on the ground sets the building's rally point.
/// </summary>
public interface IUISceneInputHandlerPrintBuilding
{
    bool selectingRallyPoint { get; set; }
}
