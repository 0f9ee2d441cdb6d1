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
}
