using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Runs the lines typed into the terminal. Init collects the commands of every TerminalCommands
/// component (on this object, its children and the rest of the scene); a line is split into a
/// command name and its parameters, and the handler registered under that name runs.
/// The terminal starts locked: the first command that runs successfully unlocks it and raises
/// OnUnlocked once (GameLogic then flags the player as cheating).
/// </summary>
public class TerminalHost : MonoBehaviour
{
    [Tooltip("Locked until the first command runs successfully; unlocking raises OnUnlocked once.")]
    [SerializeField]
    private bool _locked = true;

    private const string ERROR_NO_COMMAND = "No command!";
    private const string ERROR_MISSING_QUOTE = "Missing closing quote!";
    private const string ERROR_UNKNOWN_COMMAND = "Unknown command '{0}'!";
    private const string ERROR_DID_YOU_MEAN = "Did you mean '{0}'?";
    private const string ERROR_COMMAND_FAILED = "Command '{0}' failed: {1}";
    private const string AVAILABLE_COMMANDS = "Commands: {0}";

    /// <summary>
    /// Command names in the order they were collected; the first component to register a name
    /// keeps it.
    /// </summary>
    private readonly Dictionary<string, TerminalCommand> _commands = new Dictionary<string, TerminalCommand>();
    private readonly List<string> _commandNames = new List<string>();
    private TerminalCommandHandlerUtils _utils;

    /// <summary>
    /// Raised once, when the first command runs successfully.
    /// </summary>
    public event Action<TerminalHost> OnUnlocked;

    private TerminalCommandHandlerUtils utils
    {
        get
        {
            if (_utils == null)
            {
                _utils = new TerminalCommandHandlerUtils(this);
            }
            return _utils;
        }
    }

    /// <summary>
    /// (Re)collects the commands. Components on this object and its children come first, then the
    /// other live TerminalCommands components (the UI's commands sit on the UIManager object).
    /// </summary>
    public void Init()
    {
        _commands.Clear();
        _commandNames.Clear();

        List<TerminalCommands> sources = new List<TerminalCommands>(GetComponentsInChildren<TerminalCommands>(true));
        foreach (TerminalCommands other in FindObjectsOfType<TerminalCommands>())
        {
            if (!sources.Contains(other))
            {
                sources.Add(other);
            }
        }

        foreach (TerminalCommands source in sources)
        {
            foreach (TerminalCommand command in source.commands)
            {
                if (string.IsNullOrEmpty(command.command) || command.handler == null)
                {
                    continue;
                }
                if (_commands.ContainsKey(command.command))
                {
                    Debug.LogWarning("Terminal command '" + command.command + "' of " + source.GetType().Name + " is already registered; it is ignored.");
                    continue;
                }
                _commands.Add(command.command, command);
                _commandNames.Add(command.command);
            }
        }
    }

    /// <summary>
    /// Parses the line and runs it. An empty line does nothing and has no output.
    /// </summary>
    public TerminalCommandReturnValue ParseAndProcessCommand(string input, out string outputOrError)
    {
        if (string.IsNullOrEmpty(input) || input.Trim().Length == 0)
        {
            outputOrError = null;
            return TerminalCommandReturnValue.Success;
        }

        string command;
        string[] parameters;
        string error;
        if (!ParseInput(input, out command, out parameters, out error))
        {
            outputOrError = utils.Error(error);
            return TerminalCommandReturnValue.Error;
        }

        return ProcessCommand(command, parameters, out outputOrError);
    }

    /// <summary>
    /// Splits the line at white space into the command (first word) and its parameters. A part in
    /// double quotes stays one parameter, spaces included: <c>cheats enable "fast print"</c> gives
    /// "cheats" and { "enable", "fast print" }. Fails with an error for an empty line or an
    /// unclosed quote.
    /// </summary>
    public bool ParseInput(string input, out string command, out string[] parameters, out string error)
    {
        command = null;
        parameters = null;
        error = null;

        List<string> words = new List<string>();
        StringBuilder word = new StringBuilder();
        bool inQuotes = false;
        // A pair of quotes with nothing between them still makes an (empty) word.
        bool wordStarted = false;

        if (input != null)
        {
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    wordStarted = true;
                }
                else if (!inQuotes && char.IsWhiteSpace(c))
                {
                    if (wordStarted)
                    {
                        words.Add(word.ToString());
                        word.Length = 0;
                        wordStarted = false;
                    }
                }
                else
                {
                    word.Append(c);
                    wordStarted = true;
                }
            }
        }

        if (inQuotes)
        {
            error = ERROR_MISSING_QUOTE;
            return false;
        }
        if (wordStarted)
        {
            words.Add(word.ToString());
        }
        if (words.Count == 0 || words[0].Length == 0)
        {
            error = ERROR_NO_COMMAND;
            return false;
        }

        command = words[0];
        parameters = words.Skip(1).ToArray();
        return true;
    }

    /// <summary>
    /// Finds the command by name (exactly, else by a single case-insensitive match) and runs its
    /// handler. An unknown name gives an error naming the closest commands, or listing all of them
    /// when none is close.
    /// </summary>
    public TerminalCommandReturnValue ProcessCommand(string command, string[] parameters, out string outputOrError)
    {
        if (parameters == null)
        {
            parameters = new string[0];
        }

        TerminalCommand terminalCommand;
        if (!FindCommand(command, out terminalCommand))
        {
            // Commands may have been added since Init (the UI registers after the game logic), so
            // the scene is searched again before giving up.
            Init();
            if (!FindCommand(command, out terminalCommand))
            {
                outputOrError = UnknownCommandError(command);
                return TerminalCommandReturnValue.Error;
            }
        }

        TerminalCommandReturnValue result;
        try
        {
            result = terminalCommand.handler(utils, terminalCommand, parameters, out outputOrError);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            outputOrError = utils.Error(string.Format(ERROR_COMMAND_FAILED, terminalCommand.command, ex.Message));
            return TerminalCommandReturnValue.Error;
        }

        if (result == TerminalCommandReturnValue.Success)
        {
            Unlock();
        }
        return result;
    }

    private bool FindCommand(string command, out TerminalCommand terminalCommand)
    {
        if (command != null)
        {
            if (_commands.TryGetValue(command, out terminalCommand) && IsAlive(terminalCommand))
            {
                return true;
            }

            string[] matches = utils.IgnoreCaseMatch(_commandNames, command);
            if (matches.Length == 1 && _commands.TryGetValue(matches[0], out terminalCommand) && IsAlive(terminalCommand))
            {
                return true;
            }
        }
        terminalCommand = default(TerminalCommand);
        return false;
    }

    /// <summary>
    /// A command whose component has been destroyed can no longer run.
    /// </summary>
    private static bool IsAlive(TerminalCommand command)
    {
        UnityEngine.Object owner = command.handler.Target as UnityEngine.Object;
        return !ReferenceEquals(owner, null) ? owner != null : true;
    }

    private string UnknownCommandError(string command)
    {
        string error = utils.Error(string.Format(ERROR_UNKNOWN_COMMAND, command));
        string[] close = string.IsNullOrEmpty(command) ? new string[0] : utils.FuzzyMatch(_commandNames, command);
        if (close.Length == 0 && !string.IsNullOrEmpty(command))
        {
            // A longer misspelling ("cheatss") contains a command rather than being contained in one.
            close = _commandNames.Where(name => utils.FuzzyMatch(command, name)).ToArray();
        }

        if (close.Length == 1)
        {
            return error + utils.Newline() + string.Format(ERROR_DID_YOU_MEAN, close[0]);
        }
        if (close.Length > 1)
        {
            return error + utils.Newline() + utils.FormatMultipleMatches(close);
        }
        if (_commandNames.Count > 0)
        {
            return error + utils.Newline() + string.Format(AVAILABLE_COMMANDS, string.Join(", ", _commandNames.ToArray()));
        }
        return error;
    }

    private void Unlock()
    {
        if (!_locked)
        {
            return;
        }
        _locked = false;
        if (OnUnlocked != null)
        {
            OnUnlocked(this);
        }
    }
}
