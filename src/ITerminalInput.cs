/// <summary>
/// The line the player types into the terminal. inputSubmit is raised with the line each time it is
/// submitted; Focus puts the caret in the field so typing goes there.
/// </summary>
public interface ITerminalInput
{
    event System.Action<string> inputSubmit;

    void Focus();
}
