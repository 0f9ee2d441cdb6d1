using System;
using System.IO;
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
        StandInPlayer.Reset();
        Home = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        // .NET finds My Documents, under which the game keeps its folder, only where HOME holds a Documents folder.
        Directory.CreateDirectory(Path.Combine(Home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", Home);
    }
}
