using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs of the saves as the menu offers them: a named save loaded back from the save window, Continue from the last
/// save after the program starts again, an altered save refused with the load-failed message, and a save renamed and
/// deleted through the window's buttons.
/// </summary>
public class SaveMenuJobTests
{
    const string Menu = "MainMenuCanvas/MainMenu/";
    const string Window = Menu + "SaveLoadWindow/";
    const string Box = Menu + "MessageBoxInstantiator/UIMessageBox/rtMain/";
    const string Slot = Window + "SaveGames/SaveTemplate(Clone)";

    static string Terminal(string command)
    {
        Session.Do("key BackQuote", "frames 5", "type " + command, "key Return", "frames 5", "key BackQuote", "frames 5");
        return command;
    }

    /// <summary>A new game saved under the name through the save window.</summary>
    static string SavedGame(string name)
    {
        GameJobTests.NewGameDeployed();
        return SaveInWindow(name);
    }

    /// <summary>The running game saved under the name through the save window, then the window closed (a window left
    /// open leaves its key handler on the menu's static stack for the next run); gives the save's file.</summary>
    static string SaveInWindow(string name)
    {
        Session.Do("key Escape", "frames 30", "click " + Menu + "TglSaveLoad", "frames 10",
            "click " + Window + "BtnSave", "frames 10",
            "set " + Box + "rtInput/inpName " + name, "click " + Box + "btnConfirm", "frames 60",
            "click " + Window + "BtnClose", "frames 20");
        return Directory.GetFiles(Path.Combine(Log.gameFolder, "SaveGames"), "2*.save").Single();
    }

    [Fact]
    public void ASaveChosenInTheSaveWindowLoadsBackItsGame()
    {
        GameJobTests.NewGameDeployed();
        // The neutral creatures' zone gone before the save (as a working structure coming into it removes it).
        var zone = Session.Find<NeutralEnemyZone>();
        GameLogic.instance.neutralEnemiesManager.RemoveZone(zone);
        zone.Remove();
        SaveInWindow("Outpost");
        UsableResources saved = GameLogic.instance.player.resources.usableResources;
        GameLogic before = GameLogic.instance;
        Session.Do("call MainMenuLogic.Continue", "frames 30");
        Terminal("resources usable add 100 100 100");
        Assert.NotEqual(saved, before.player.resources.usableResources);
        Session.Do("key Escape", "frames 30", "click " + Menu + "TglSaveLoad", "frames 10",
            "set " + Slot + " true", "click " + Window + "BtnLoad", "frames 10",
            "click " + Box + "btnConfirm", "frames 600");
        Assert.NotSame(before, GameLogic.instance);
        Assert.Equal(GameLogic.GameState.Game, GameLogic.instance.gameState);
        Assert.Equal(saved, GameLogic.instance.player.resources.usableResources);
        Assert.Null(Session.Find<NeutralEnemyZone>());
    }

    [Fact]
    public void ContinueInTheMenuOfANewRunLoadsTheLastSave()
    {
        // A quick save, then a named save of more resources (saves made within the same second go to the named one).
        GameLogic game = GameJobTests.NewGameDeployed();
        Session.Do("key F5", "frames 60");
        UsableResources quick = game.player.resources.usableResources;
        Terminal("resources usable add 100 100 100");
        SaveInWindow("Outpost");
        UsableResources saved = game.player.resources.usableResources;
        Assert.NotEqual(quick, saved);
        Session.Restart();
        Session.Do("frames 5");
        Assert.False(GameLogic.instanceExists);
        Session.Do("click " + Menu + "TglContinue", "frames 600");
        Assert.Equal(GameLogic.GameState.Game, GameLogic.instance.gameState);
        Assert.Equal(saved, GameLogic.instance.player.resources.usableResources);
        // The neutral creatures' zone, there at the save, is there again (once), its creatures walking it.
        NeutralEnemyZone zone = Assert.Single(Object.FindObjectsOfType<NeutralEnemyZone>());
        Assert.Equal(2, zone.GetComponentsInChildren<NeutralEnemyController>().Length);
    }

    [Fact]
    public void AnAlteredSaveIsRefusedWithTheLoadFailedMessage()
    {
        string file = SavedGame("Outpost");
        Session.Restart();
        byte[] bytes = File.ReadAllBytes(file);
        bytes[bytes.Length - 1] ^= 0x5a;
        File.WriteAllBytes(file, bytes);
        Session.Do("frames 5", "click " + Menu + "TglContinue", "frames 600");
        Assert.False(GameLogic.instanceExists);
        Assert.Equal("Dialog/LoadFailed", GameObject.Find(Box + "txtBody").GetComponent<TMP_Text>().text);
        Session.Do("click " + Box + "btnConfirm", "frames 10");
    }

    [Fact]
    public void ASaveRenamedInTheWindowKeepsItsNewNameAndADeletedOneIsGone()
    {
        string file = SavedGame("Outpost");
        Session.Do("click " + Menu + "TglSaveLoad", "frames 10", "set " + Slot + " true", "click " + Window + "BtnRename", "frames 10",
            "set " + Box + "rtInput/inpName Harbour", "click " + Box + "btnConfirm", "frames 10",
            "click " + Window + "BtnClose", "frames 20");
        Session.Restart();
        Session.Do("frames 5", "click " + Menu + "TglSaveLoad", "frames 10");
        Assert.Equal("Harbour", GameObject.Find(Slot + "/txtName").GetComponent<TMP_Text>().text);
        Session.Do("set " + Slot + " true", "click " + Window + "BtnDelete", "frames 10",
            "click " + Box + "btnConfirm", "frames 10");
        Assert.False(File.Exists(file));
        Assert.Null(GameObject.Find(Slot));
        Assert.False(GameObject.Find(Menu + "TglContinue").GetComponent<UnityEngine.UI.Toggle>().interactable);
        Session.Do("click " + Window + "BtnClose", "frames 20");
    }
}
