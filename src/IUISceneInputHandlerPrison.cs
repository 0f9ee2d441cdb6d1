/// <summary>
/// A scene input handler of the prison (selecting or moving). While deployingPrisonTrap is set the
/// pointer places the prison trap instead of selecting or moving.
/// </summary>
public interface IUISceneInputHandlerPrison
{
    bool deployingPrisonTrap { get; set; }
}
