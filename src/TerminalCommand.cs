/// <summary>
/// Pairs a command name with the handler that runs it; the constructor only stores both.
/// </summary>
public struct TerminalCommand
{
    public string command;
    public TerminalCommandHandler handler;

    public TerminalCommand(string command, TerminalCommandHandler handler)
    {
        this.command = command;
        this.handler = handler;
    }
}
