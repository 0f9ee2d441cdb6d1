/*
 * Writes timestamped, severity-tagged lines to a log file under the user's Documents folder, and
 * also records Unity's own log messages in the same file. The static constructor sets the path and
 * the default threshold, and subscribes to Unity's log event. The file is opened lazily by the
 * first write that passes the threshold. Close flushes and releases the file and unsubscribes,
 * after which writes are refused with a Unity warning rather than reopening the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Log
{
    public static string gameFolder { get; private set; }

	/// <summary>
	/// Declaration order matters because Write compares severities with "&lt;", so a line passes
	/// only at or above the threshold, and Nothing ranks highest.
	/// </summary>
	public enum Severity
	{
	    Info,
	    Warning,
	    Error,
	    Nothing
	}

    const Severity _defaultSeverity = Severity.Info;
    static Severity _severity;
	
	static string _fileName;
	static StreamWriter _file;
    /// <summary>
    /// Set only by Close, so Write can tell a shut-down log from one that is not yet opened.
    /// </summary>
    static bool _fileClosed;

    static Log()
    {
        gameFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/My Games/Hypernova";
        _fileName = gameFolder + "/Game.log";
        _severity = _defaultSeverity;
        Application.logMessageReceived += OnUnityLog;
    }

    public static void Close()
    {
        if (_file != null)
        {
            _file.Flush();
            _file.Close();
            _file = null;
            _fileClosed = true;
        }
        
        Application.logMessageReceived -= OnUnityLog;
    }

    public static void Write(string line, Severity severity, bool logUnity = true)
    {
        // With the default Info threshold, all of Info, Warning and Error pass.
        if (severity < _severity)
            return;

        if (_file == null)
        {
            if (string.IsNullOrEmpty(_fileName))
            {
                return;
            }
            
            if (_fileClosed)
            {
                UnityEngine.Debug.LogWarning("Trying to log '" + line + "' while the file is already closed.");
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
            // Opens in append mode so earlier lines are kept. On failure, StreamWriter.Null makes
            // later writes discard silently instead of retrying the open each time.
            try { _file = new StreamWriter(_fileName, true); }
            catch (System.Exception e) { UnityEngine.Debug.LogError("Could not open log file: " + e); _file = StreamWriter.Null; }
        }

        var stackTrace = new StackTrace();
        // Frame 0 is Write and frame 1 is the wrapper, so frame 2 is its caller: Player.Update
        // calling Log.Info gets the tag "[Player.Update]".
        var callingMethod = stackTrace.GetFrame(2).GetMethod();
        line = "[" + callingMethod.DeclaringType.Name + "." + callingMethod.Name + "] " + line;

        line = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fffffff")
            + " [" + ShortSeverity(severity) + "] " + line;
        _file.WriteLine(line);

        // Flushing after each line keeps the file complete if the process ends abruptly.
        _file.Flush();
    }

    public static void WriteInfo(string line) { Write(line, Severity.Info); }
    public static void WriteWarning(string line) { Write(line, Severity.Warning); }
    public static void WriteError(string line) { Write(line, Severity.Error); }
    
    public static void LogInfo(string line) { Write(line, Severity.Info); }
    public static void LogWarning(string line) { Write(line, Severity.Warning); }
    public static void LogError(string line) { Write(line, Severity.Error); }
    
    public static void Info(string line) { Write(line, Severity.Info); }
    public static void Warning(string line) { Write(line, Severity.Warning); }
    public static void Error(string line) { Write(line, Severity.Error); }

    public static void Assert(bool cond, string line)
    {
        if (!cond) Write(line, Severity.Error);
    }

    static void OnUnityLog(string condition, string stackTrace, LogType type)
    {
        // Routes Unity messages through Write so they get the same threshold and format.
        string line = "condition: " + condition + "\nstackTrace: " + stackTrace;
        Log.Write(line, LogTypeToSeverity(type), false);
    }

    static void LogToUnity(string line, Severity severity)
    {
        // Nothing has no case, so nothing is sent to Unity for it.
        switch (severity)
        {
            case Severity.Error: UnityEngine.Debug.LogError(line); break;
            case Severity.Info: UnityEngine.Debug.Log(line); break;
            case Severity.Warning: UnityEngine.Debug.LogWarning(line); break;
        }
    }

    static Severity LogTypeToSeverity(LogType type)
    {
        switch (type)
        {
            case LogType.Error:     return Severity.Error;
            case LogType.Exception: return Severity.Error;
            case LogType.Assert:    return Severity.Error;
            case LogType.Warning:   return Severity.Warning;
        }

        // LogType.Log and any other unlisted type count as Info.
        return Severity.Info;
    }

    static string ShortSeverity(Severity severity)
    {
        switch (severity)
        {
            case Severity.Error:    return "E";
            case Severity.Info:     return "I";
            case Severity.Warning:  return "W";
        }

        return "N";
    }
}
