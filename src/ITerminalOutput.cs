/// <summary>
/// The terminal's text display. Display replaces what is shown with the given text.
/// </summary>
public interface ITerminalOutput
{
    void Display(string text);
}
