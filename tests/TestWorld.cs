using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test starts from an empty engine, with HOME pointed at a folder of its own so that the game's
/// profile, saves and log never reach the real home folder.
/// </summary>
public static class TestWorld
{
    public static string Home { get; private set; }

    public static void Reset()
    {
        Home = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        // .NET finds My Documents, under which the game keeps its folder, only where HOME holds a Documents folder.
        Directory.CreateDirectory(Path.Combine(Home, "Documents"));
        Restart();
    }

    /// <summary>
    /// A new run of the program over the same HOME: an empty engine, and the game's log as a new process's static
    /// constructor leaves it (.NET runs that only once): its folder under HOME, its file not yet opened, and engine
    /// messages heard.
    /// </summary>
    public static void Restart()
    {
        StandInPlayer.Reset();
        Environment.SetEnvironmentVariable("HOME", Home);
        Log.Close();
        // The game's folder keeps the name Log gave it, under the new HOME's documents.
        string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/My Games/" + Path.GetFileName(Log.gameFolder);
        SetLog("<gameFolder>k__BackingField", folder);
        SetLog("_fileName", folder + "/Game.log");
        SetLog("_fileClosed", false);
        MethodInfo onUnityLog = typeof(Log).GetMethod("OnUnityLog", BindingFlags.Static | BindingFlags.NonPublic);
        Application.logMessageReceived += (Application.LogCallback)Delegate.CreateDelegate(typeof(Application.LogCallback), onUnityLog);
    }

    static void SetLog(string field, object value)
    {
        typeof(Log).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
    }
}
