using System.Globalization;
using UnityEngine;

/// <summary>
/// A run of the program as the start does it (player/: the same scene builders, Scene_Main loaded first), driven by
/// the start's typed commands.
/// </summary>
public static class Session
{
    public static void Start()
    {
        TestWorld.Reset();
        Load();
    }

    /// <summary>Ends the run and starts the program again over the same HOME (profile, saves and log kept).</summary>
    public static void Restart()
    {
        TestWorld.Restart();
        Load();
    }

    static void Load()
    {
        Scenes.Register();
        StandInPlayer.LoadScene(Scenes.Main);
        StandInPlayer.Run(1);
    }

    public static void Do(params string[] commands)
    {
        foreach (string command in commands)
            Program.Execute(command);
    }

    public static T Find<T>() where T : Object
    {
        return Object.FindObjectOfType<T>();
    }

    /// <summary>The start's words for a point of the world ("X Y Z").</summary>
    public static string At(Vector3 world)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", world.x, world.y, world.z);
    }

    /// <summary>Puts the mouse over a point of the world, as seen by the main camera, for the next frames.</summary>
    public static void PointAt(Vector3 world)
    {
        Do("point " + At(world), "frames 1");
    }

    /// <summary>Clicks at a point of the world: the button goes down and up in one frame.</summary>
    public static void ClickAt(Vector3 world)
    {
        Do("point " + At(world), "frames 1", "key Mouse0", "frames 1");
    }

    /// <summary>Clicks on a point of the planet with the button held for frames (press, then release).</summary>
    public static void ClickOn(Vector3 point)
    {
        Do("point " + At(point), "frames 1", "hold Mouse0", "frames 2", "release Mouse0", "frames 2");
    }
}
