using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The few game objects the rule tests need, set up as the game scene sets them (tagged as the game's singleton
/// lookups expect), and the save manager of the main scene.
/// </summary>
public static class RulesWorld
{
    /// <summary>
    /// The game logic with the super user's terminal commands, the super user and the terminal host initialised
    /// as GameLogic.Init does it, and the player's resources started as Player.Init starts them: 5 people of a
    /// target of 10, (100, 50, 20) to spend and nothing collected of a target of 40 each.
    /// </summary>
    public static GameLogic Game()
    {
        GameLogic logic = GameLogic();
        logic.gameObject.AddComponent<SuperUserTerminalCommands>();
        logic.superUser.Init(logic);
        logic.terminalHost.Init();
        logic.player.resources.Init(5, 10, new UsableResources(100, 50, 20), CollectableResources.zero, new CollectableResources(40f));
        return logic;
    }

    /// <summary>
    /// A new game started from the main menu as the start does it (Scene_Main first), without the tutorial (whose
    /// pages pause the game), run until the game logic has initialised.
    /// </summary>
    public static GameLogic NewGame()
    {
        Session.Start();
        Session.Find<MainLogic>().ShowTutorial = false;
        Session.Find<MainMenuLogic>().StartNewGame(GamePlayerSettings.EDifficulty.Normal);
        for (int frame = 0; frame < 3000 && (global::GameLogic.tryInstance == null || global::GameLogic.instance.gameState == global::GameLogic.GameState.PreInit); frame++)
        {
            StandInPlayer.Frame();
        }
        return global::GameLogic.instance;
    }

    /// <summary>
    /// The game logic with its player, a hive manager, the camera, the tipson and the achievements.
    /// </summary>
    public static GameLogic GameLogic()
    {
        Achievements();
        Inactive("MainCamera", "MainCamera").AddComponent<RtsCamera>().gameObject.SetActive(true);
        Inactive("UITipson", "UITipson").AddComponent<UITipsonManager>().gameObject.SetActive(true);

        GameObject logic = Inactive("GameLogic", global::GameLogic.SINGLETON_GAME_OBJECT_TAG);
        new GameObject("HiveManager", typeof(HiveManager)).transform.parent = logic.transform;
        logic.AddComponent<GameLogic>();
        logic.SetActive(true);
        return global::GameLogic.instance;
    }

    public static void Achievements()
    {
        GameObject steam = Inactive("SteamManager", AchievementManager.SINGLETON_GAME_OBJECT_TAG);
        var achievements = new List<Achievement>();
        foreach (EAchievement type in Enum.GetValues(typeof(EAchievement)))
        {
            achievements.Add(new Achievement(type));
        }
        StandInPlayer.SetField(steam.AddComponent<AchievementManager>(), "_AchievementArray", achievements.ToArray());
        steam.SetActive(true);
    }

    static GameObject Inactive(string name, string tag)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.tag = tag;
        return go;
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
