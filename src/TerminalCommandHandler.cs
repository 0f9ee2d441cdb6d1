/// <summary>
/// Runs one terminal command. The utils format the output and match names, the command is the one
/// being run (its name goes into the usage text) and the parameters are the words typed after it.
/// outputOrError is shown under the echoed input; null shows nothing.
/// </summary>
public delegate TerminalCommandReturnValue TerminalCommandHandler(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError);
