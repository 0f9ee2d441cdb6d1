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
        ResetUpdater();
    }

    /// <summary>
    /// The game's updater as a new process has it: not yet made, and no unit kind's group yet. The empty engine has
    /// destroyed the last run's updater, which the game then never makes again, and the groups the unit kinds keep
    /// in statics would stay joined to it (their units would no longer move or act).
    /// </summary>
    static void ResetUpdater()
    {
        const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        foreach (Type type in typeof(Updater).Assembly.GetTypes())
        {
            if (type.ContainsGenericParameters)
                continue;
            foreach (FieldInfo f in type.GetFields(statics))
            {
                if (!f.IsInitOnly && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Updater.IGroup<>))
                    f.SetValue(null, null);
            }
        }
        typeof(UpdaterUpdate).GetField("_destroyed", statics).SetValue(null, false);
        typeof(UpdaterUpdate).GetField("_Instance", statics).SetValue(null, null);
        typeof(UpdaterUpdate).GetField("_FirstPassInstance", statics).SetValue(null, null);
    }

    static void SetLog(string field, object value)
    {
        typeof(Log).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
    }
}
