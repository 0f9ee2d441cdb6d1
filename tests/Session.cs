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

    /// <summary>Puts the mouse over a point of the world, as seen by the main camera, for the next frames.</summary>
    public static void PointAt(Vector3 world)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        StandInPlayer.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
        Do("frames 2");
    }

    /// <summary>Clicks at a point of the world: the button goes down and up in one frame.</summary>
    public static void ClickAt(Vector3 world)
    {
        PointAt(world);
        StandInPlayer.ClickMouseButton(0);
        Do("frames 2");
    }

    /// <summary>Clicks on a point of the planet with the button held for frames (press, then release).</summary>
    public static void ClickOn(Vector3 point)
    {
        PointAt(point);
        Do("hold Mouse0", "frames 2", "release Mouse0", "frames 2");
    }
}
