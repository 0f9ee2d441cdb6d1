using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// The program as the rule tests start it: a new game, or the main scene's save manager beside a scene of their own.
/// </summary>
public static class RulesWorld
{
    /// <summary>
    /// A new game started from the main menu as the start does it (Scene_Main first), without the tutorial (whose
    /// pages pause the game), run until the game logic has initialised.
    /// </summary>
    public static GameLogic NewGame()
    {
        Session.Start();
        Session.Find<MainLogic>().ShowTutorial = false;
        Session.Find<MainMenuLogic>().StartNewGame(GamePlayerSettings.EDifficulty.Normal);
        for (int frame = 0; frame < 3000 && (GameLogic.tryInstance == null || GameLogic.instance.gameState == GameLogic.GameState.PreInit); frame++)
        {
            StandInPlayer.Frame();
        }
        return GameLogic.instance;
    }

    /// <summary>
    /// The program started as the start does it (Scene_Main) over an empty SaveGames folder (the game folder is
    /// fixed for the whole run), its save manager, and the scene that the builder makes, loaded beside it.
    /// </summary>
    public static SaveManager SaveManager(Action builder, out SaveLoadManager saveLoad)
    {
        if (Directory.Exists(Log.gameFolder + "/SaveGames"))
        {
            Directory.Delete(Log.gameFolder + "/SaveGames", true);
        }
        Session.Start();
        StandInPlayer.RegisterScene("Rules", builder);
        StandInPlayer.LoadScene("Rules", UnityEngine.SceneManagement.LoadSceneMode.Additive);
        saveLoad = Session.Find<SaveLoadManager>();
        return Session.Find<MainLogic>().Save;
    }

    /// <summary>
    /// Writes the scenes to a save as SaveManager has MainLogic do it, under the header SaveManager writes.
    /// </summary>
    public static void Save(SaveManager saves, SaveLoadManager saveLoad, string filename, DateTime date)
    {
        Directory.CreateDirectory(Log.gameFolder + "/SaveGames");
        var header = new SaveGameHeader { Date = date, filename = filename, saveName = filename, isUsed = true, playTime = 3723,
            Difficulty = GamePlayerSettings.EDifficulty.Hard };
        Run(saveLoad.SaveGameState(saves.GetSaveFilePath(filename), global::SaveManager.ObjectArrayFromSaveGameHeader(header)));
    }

    /// <summary>
    /// Runs a save or load coroutine to its end, as the frames would.
    /// </summary>
    public static void Run(IEnumerator routine)
    {
        while (routine.MoveNext())
        {
        }
    }
}
