/// <summary>
/// Result of a terminal command: Success when the command did its work, Error when it was not
/// found, could not be parsed or refused its parameters (the output then holds the reason).
/// </summary>
public enum TerminalCommandReturnValue
{
    Success,
    Error
}
