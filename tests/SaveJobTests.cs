/*
 * Drives the in-game save window through scripted Session steps on a deployed new game, then
 * checks the save folder on disk and the window's list. Paths are built from the Menu, Window and
 * Box prefixes. Each click or key is followed by a wait in frames so the UI can settle before the
 * next step.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs of the save window opened from the in-game menu: a named save into a new slot, and the auto-save interval
/// chosen in its dropdown, which the running game then keeps.
/// </summary>
public class SaveJobTests
{
    const string Menu = "MainMenuCanvas/MainMenu/";
    const string Window = Menu + "SaveLoadWindow/";
    /// <summary>
    /// The message box raised by the save button, holding the name input and the confirm button.
    /// </summary>
    const string Box = Menu + "MessageBoxInstantiator/UIMessageBox/rtMain/";

    static void OpenSaveWindow()
    {
        Session.Do("key Escape", "frames 30", "click " + Menu + "TglSaveLoad", "frames 10");
    }

    static string SaveGames()
    {
        return Path.Combine(Log.gameFolder, "SaveGames");
    }

    [Fact]
    public void SavingANewGameWritesItsFileAndListsIt()
    {
        GameJobTests.NewGameDeployed();
        OpenSaveWindow();
        Session.Do("click " + Window + "BtnSave", "frames 10",
            "set " + Box + "rtInput/inpName Outpost", "click " + Box + "btnConfirm", "frames 60");
        // Quick and auto saves are left out, so exactly one remaining file means the named save
        // was written.
        string[] saves = Directory.GetFiles(SaveGames(), "*.save")
            .Where(f => Path.GetFileName(f) != "quick.save" && Path.GetFileName(f) != "auto.save").ToArray();
        Assert.Single(saves);
        Assert.Contains(GameObject.Find(Window + "SaveGames").GetComponentsInChildren<TMP_Text>(),
            t => t.name == "txtName" && t.text == "Outpost");
    }

    [Fact]
    public void TheChosenAutoSaveIntervalWritesAutoSaveInTheRunningGame()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        OpenSaveWindow();
        // Choosing the first item of the dropdown sets the profile's interval to 5.
        Session.Do("click " + Window + "TglAutoSaveDropdown", "frames 10",
            "set " + Window + "AutoSaveInstantiator/DropdownPopup/ScrollRect/Content/ItemParent/Item0/Toggle true",
            "frames 10");
        Assert.Equal(5, game.Profile.autoSaveInterval);
        Session.Do("click " + Window + "BtnClose", "frames 10", "call MainMenuLogic.Continue", "frames 30");
        string auto = Path.Combine(SaveGames(), "auto.save");
        // No auto save appears within 8400 frames of play, but one does within the next 900, so it
        // is written at the chosen interval and not on resuming.
        Session.Do("frames 8400");
        Assert.False(File.Exists(auto));
        Session.Do("frames 900");
        Assert.True(File.Exists(auto));
    }
}
