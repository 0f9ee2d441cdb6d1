/*
 * Helper for command handlers. It forwards parsing and command execution to the TerminalHost it
 * was built with, formats success, error and usage text, and matches names against a pattern. The
 * pattern is escaped so it matches literally with case ignored, either as the whole value or
 * anywhere inside it.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

public class TerminalCommandHandlerUtils
{
    private TerminalHost terminalHost;

    private const string SUCCESS_LINE_FORMAT = "{0}";
    private const string ERROR_LINE_FORMAT = "Error: {0}";
    private const string USAGE_LINE_FORMAT = "Usage:\n{0}";

    public TerminalCommandHandlerUtils(TerminalHost terminalHost)
    {
        this.terminalHost = terminalHost;
    }

    public TerminalCommandReturnValue ParseAndProcessCommand(string input, out string outputOrError)
    {
        return terminalHost.ParseAndProcessCommand(input, out outputOrError);
    }

    public bool ParseInput(string input, out string command, out string[] parameters, out string error)
    {
        return terminalHost.ParseInput(input, out command, out parameters, out error);
    }

    public TerminalCommandReturnValue ProcessCommand(string command, string[] parameters, out string outputOrError)
    {
        return terminalHost.ProcessCommand(command, parameters, out outputOrError);
    }

    public string Usage(string description)
    {
        return string.Format(USAGE_LINE_FORMAT, description);
    }

    public string Usage(TerminalCommand command, string description)
    {
        // The description is a format string whose {0} becomes the command name: "{0} <count>" for
        // command "spawn" gives "Usage:\nspawn <count>".
        return Usage(string.Format(description, command.command));
    }

    public string Success(string description)
    {
        return string.Format(SUCCESS_LINE_FORMAT, description);
    }

    public string Error(string description)
    {
        return string.Format(ERROR_LINE_FORMAT, description);
    }

    public string ErrorWithUsage(string errorDescription, TerminalCommand command, string usageDescription)
    {
        // Example result: "Error: bad value\nUsage:\nspawn <count>".
        return Error(errorDescription) + Newline() + Usage(command, usageDescription);
    }

    public string Newline()
    {
        return "\n";
    }

    public string ParseError<TValue>(string parameter)
    {
        // typeof(TValue) prints the full type name, so ParseError<int>("x") gives "Could not parse
        // 'x' to System.Int32".
        return string.Format("Could not parse '{0}' to {1}", parameter, typeof(TValue));
    }

    public string FormatMultipleMatches(string[] values)
    {
        // An empty array gives an empty string. Otherwise a header line is followed by each value
        // on its own tab-indented line.
        if (values.Length > 0) {
            string s = "Multiple matches:" + "\n";

            foreach (var value in values) {
                s += string.Format("\t{0}" + "\n", value);
            }

            return s;
        }
        return string.Empty;
    }

    public bool IgnoreCaseMatch(string value, string pattern)
    {
        // The anchors plus Regex.Escape make this a whole-string, case-insensitive literal
        // comparison. "play" matches "Play" but not "Player", and "." in a pattern is no wildcard.
        var regex = new Regex("^" + Regex.Escape(pattern) + "$", RegexOptions.IgnoreCase);
        return regex.IsMatch(value);
    }

    public string[] IgnoreCaseMatch(IEnumerable<string> values, string pattern)
    {
        var regex = new Regex("^" + Regex.Escape(pattern) + "$", RegexOptions.IgnoreCase);
        return values.Where(value => regex.IsMatch(value)).ToArray();
    }

    public bool FuzzyMatch(string value, string pattern)
    {
        // Without anchors this is a case-insensitive substring test, so "ay" matches "Player".
        var regex = new Regex(Regex.Escape(pattern), RegexOptions.IgnoreCase);
        return regex.IsMatch(value);
    }

    public string[] FuzzyMatch(IEnumerable<string> values, string pattern)
    {
        var regex = new Regex(Regex.Escape(pattern), RegexOptions.IgnoreCase);
        return values.Where(value => regex.IsMatch(value)).ToArray();
    }

    public string[] SingleIgnoreCaseMatchOrFuzzyMatch(IEnumerable<string> values, string pattern)
    {
        // With values "Play" and "Player", pattern "play" has one exact match and returns only
        // "Play"; "pla" has none and returns both. Two exact matches, such as "Play" and "PLAY",
        // also fall back to the substring search.
        var matches = IgnoreCaseMatch(values, pattern);
        if (matches.Length == 1) {
            return matches;
        }
        return FuzzyMatch(values, pattern);
    }
}
