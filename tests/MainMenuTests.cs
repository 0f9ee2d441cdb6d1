/*
 * Runs the program from its start scene through Session, feeding it the commands a user's input
 * would give: clicking an object by its scene path, running a number of frames, pressing a key,
 * setting a control's value or typing text. Each test reads the outcome from which objects can be
 * found, from Program.Dump's text for an object, or from the engine's quality, screen, mixer and
 * time settings. Session.Restart is used to check that a choice is still in force after a fresh
 * start.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

/// <summary>
/// The jobs run from the main menu, driven through the start's typed commands as a user would.
/// </summary>
public class MainMenuTests
{
    const string Menu = "MainMenuCanvas/MainMenu/";
    const string Options = Menu + "OptionsWindow/";

    /// <summary>
    /// GameObject.Find only locates active objects, so this tells whether a window or control is
    /// currently shown.
    /// </summary>
    static bool Shown(string path)
    {
        return GameObject.Find(path) != null;
    }

    /// <summary>
    /// The folder that holds Game.log and a profile folder for each user.
    /// </summary>
    static string GameFolder
    {
        get { return Log.gameFolder; }
    }

    [Fact]
    public void StartShowsTheMenuWithItsVersionAndClosedWindowsAndWritesTheProfile()
    {
        Session.Start();
        Session.Do("frames 30");

        Assert.Contains("\"ver 0.0\"", Program.Dump(Menu + "TxtVersion"));
        // Each window is checked both ways: the window object is hidden and its Closed counterpart
        // is shown.
        foreach (string window in new[] { "NewGameWindow", "SaveLoadWindow", "OptionsWindow", "CreditsWindow" })
        {
            Assert.False(Shown(Menu + window), window);
            Assert.True(Shown(Menu + window + "Closed"), window);
        }
        // The profile sits in a folder named after the OS user, and "User" is used when
        // Environment.UserName gives null.
        string user = Environment.UserName ?? "User";
        Assert.True(File.Exists(Path.Combine(GameFolder, user, user + ".profile")));
    }

    [Fact]
    public void CreditsOpenFromTheirToggleAndCloseWithTheButtonOrEscape()
    {
        Session.Start();
        Session.Do("click " + Menu + "TglCredits", "frames 30");
        Assert.True(Shown(Menu + "CreditsWindow"));
        Assert.False(Shown(Menu + "CreditsWindowClosed"));

        Session.Do("click " + Menu + "CreditsWindow/BtnClose", "frames 30");
        Assert.False(Shown(Menu + "CreditsWindow"));
        Assert.True(Shown(Menu + "CreditsWindowClosed"));
        // Closing with the button also switches the credits toggle off, so the next click on it
        // opens the window again.
        Assert.Contains("isOn=False", Program.Dump(Menu + "TglCredits"));

        // Escape closes the reopened window the same way the button does.
        Session.Do("click " + Menu + "TglCredits", "frames 30", "key Escape", "frames 30");
        Assert.False(Shown(Menu + "CreditsWindow"));
    }

    [Fact]
    public void AQualityAndAScreenChosenInTheVideoOptionsAreAppliedAndKeptAcrossARestart()
    {
        const string quality = Options + "VideoContent/AdvancedContent/Quality/";
        Session.Start();
        // The level must differ beforehand, or the later assert could pass without the dropdown
        // doing anything.
        Assert.NotEqual(2, QualitySettings.GetQualityLevel());
        Session.Do("click " + Menu + "TglOptions", "frames 30", "click " + Options + "VideoContent/TglVideoAdvanced",
            "click " + quality + "TglQualityDropdown", "frames 10",
            "click " + quality + "QualityInstatiator/DropdownPopup/ScrollRect/Content/ItemParent/Item2/Toggle", "frames 10");
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        // A smaller screen, windowed, applied on the basic page.
        const string basic = Options + "VideoContent/BasicContent/";
        // Item3 of the resolution list gives 1600 by 900 here, and the full screen toggle turns
        // full screen off; BtnApply is clicked before the screen is read.
        Session.Do("click " + Options + "VideoContent/TglVideoBasic", "frames 10",
            "click " + basic + "ScreenResolution/TglScreenResolutionDropdown", "frames 10",
            "click " + basic + "ScreenResolution/ScreenResolutionInstatiator/DropdownPopup/ScrollRect/Content/ItemParent/Item3/Toggle",
            "frames 10", "click " + basic + "TglFullScreen", "click " + Options + "ApplyButtonGO/BtnApply", "frames 5");
        Assert.Equal(1600, Screen.width);
        Assert.False(Screen.fullScreen);
        Session.Do("click " + Options + "BtnClose", "frames 30");

        // After the restart, the chosen quality and screen must be in force again, and the
        // dropdown labels must show them, with MainMenu/Simple as the quality label's text for
        // level 2.
        Session.Restart();
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.Equal(new Vector2(1600, 900), new Vector2(Screen.width, Screen.height));
        Assert.False(Screen.fullScreen);
        Session.Do("click " + Menu + "TglOptions", "frames 30");
        Assert.Contains("\"1600 x 900\"", Program.Dump(basic + "ScreenResolution/ScreenResolutionDropdownLable"));
        Session.Do("click " + Options + "VideoContent/TglVideoAdvanced");
        Assert.Contains("\"MainMenu/Simple\"", Program.Dump(quality + "QualityDropdownLable"));
    }

    /// <summary>
    /// Reads the exposed MusicVolume parameter of the mixer that the music playlist's AudioSource
    /// plays through. GetFloat returns false when no such parameter is exposed, and that fails the
    /// test.
    /// </summary>
    static float MusicVolume()
    {
        AudioMixer mixer = GameObject.Find("SoundManager/Playlists/Music").GetComponent<AudioSource>().outputAudioMixerGroup.audioMixer;
        float volume;
        Assert.True(mixer.GetFloat("MusicVolume", out volume));
        return volume;
    }

    [Fact]
    public void AVolumeSliderSetsItsMixerParameterAndIsKeptAcrossARestart()
    {
        Session.Start();
        float before = MusicVolume();
        Session.Do("click " + Menu + "TglOptions", "frames 30", "click " + Options + "TglAudio",
            "set " + Options + "AudioContent/SliMusicVolume 80");
        float after = MusicVolume();
        // Only the direction is checked, not which mixer value 80 maps to.
        Assert.True(after > before);
        Session.Do("click " + Options + "BtnClose", "frames 30");

        Session.Restart();
        // After the restart, the mixer must hold exactly the value set before, and the slider must
        // show 80 again.
        Assert.Equal(after, MusicVolume());
        Session.Do("click " + Menu + "TglOptions", "frames 30", "click " + Options + "TglAudio");
        Assert.Contains("value=80", Program.Dump(Options + "AudioContent/SliMusicVolume"));
    }

    [Fact]
    public void AKeyReboundInTheHotkeysIsUsedByTheInputManagerAndKeptAcrossARestart()
    {
        const string field = Options + "HotkeysContent/KeybindingContent/MoveCameraUp";
        Session.Start();
        Session.Do("click " + Menu + "TglOptions", "frames 30", "click " + Options + "TglHotkeys",
            "click " + field + "/TglKeyBinding", "key UpArrow", "frames 2");
        Assert.Equal(new[] { KeyCode.UpArrow }, InputManager.LookupBinding(EKeyBinding.MoveCameraUp).KeyCodeArray);
        Session.Do("click " + Options + "BtnClose", "frames 30");

        Session.Restart();
        Assert.Equal(new[] { KeyCode.UpArrow }, InputManager.LookupBinding(EKeyBinding.MoveCameraUp).KeyCodeArray);
        Session.Do("click " + Menu + "TglOptions", "frames 30", "click " + Options + "TglHotkeys");
        Assert.Contains("TMP_InputField \"Up\"", Program.Dump(field));
    }

    [Fact]
    public void ADamagedProfileIsWrittenToTheGameLogAndReplaced()
    {
        Session.Start();
        string user = Environment.UserName ?? "User";
        // Overwriting the profile with text that is not a serialized profile makes the next start
        // fail to read it.
        File.WriteAllText(Path.Combine(GameFolder, user, user + ".profile"), "not a profile");

        Session.Restart();
        string log = File.ReadAllText(Path.Combine(GameFolder, "Game.log"));
        // The failure is logged with its [E] level and the method name, and the menu still comes
        // up.
        Assert.Contains("[E] [BaseProfile.LoadProfile] Serialization failed", log);
        Assert.True(Shown(Menu + "TglNewGame"));
    }

    // The tutorial's windows take the game's keys while they show.
    const string NoTutorial = "set " + Menu + "NewGameWindow/tglShowTutorial false";

    /// <summary>Starts a new game from the menu with the given choices made in the new game window.</summary>
    static void NewGame(params string[] choices)
    {
        Session.Do("click " + Menu + "TglNewGame", "frames 30");
        // The choices run after the new game window has opened and before Play, so they can click
        // or set its controls.
        Session.Do(choices);
        Session.Do("click " + Menu + "NewGameWindow/BtnPlay", "frames 30");
    }

    /// <summary>Runs frames until the game is in the state (the intro before it takes about 35 s).</summary>
    static GameLogic Until(GameLogic.GameState state)
    {
        // At most 100 rounds of 30 frames, 3000 frames in all. The state is checked before each
        // round, so a game already in it runs no frames, and the null check covers the time before
        // a GameLogic can be found.
        for (int i = 0; i < 100 && !(Session.Find<GameLogic>() != null && Session.Find<GameLogic>().gameState == state); i++)
            Session.Do("frames 30");
        // If the state is not reached in time, this returns whatever is found, possibly null, and
        // the caller's asserts fail.
        return Session.Find<GameLogic>();
    }

    [Fact]
    public void ANewGameGoesThroughTheIntroToTheGameWithTheChosenDifficultyAndTutorial()
    {
        Session.Start();
        NewGame("click " + Menu + "NewGameWindow/tglHard", NoTutorial);
        Assert.False(Shown(Menu + "TglNewGame"));
        // Play hides the menu and starts the intro first.
        Assert.NotNull(Session.Find<IntroLogic>());

        GameLogic logic = Until(GameLogic.GameState.Deploying);
        Assert.Null(Session.Find<IntroLogic>());
        Assert.Equal(GameLogic.GameState.Deploying, logic.gameState);
        Assert.Equal(GamePlayerSettings.EDifficulty.Hard, logic.difficulty);
        // Hard creatures are faster, and attack more often as well.
        EnemySettings rhino = logic.gameSettings.Enemy(EEnemy.Rhino);
        Assert.True(rhino.attackInterval < rhino.prefab.GetComponent<EnemyController>().attackInterval);
        // Without the tutorial every structure that starts unlocked is there to print at once.
        Assert.NotEmpty(logic.player.structures.UnlockedStructures);
    }

    [Fact]
    public void TheIntroIsSkippedWithSpaceOnlyWhenTheProfileAllowsIt()
    {
        Session.Start();
        NewGame();
        // Space is pressed 300 frames into the intro while the profile still forbids skipping, so
        // the intro stays and its skip prompt stays hidden.
        Session.Do("frames 300", "key Space", "frames 30");
        Assert.NotNull(Session.Find<IntroLogic>());
        Assert.False(Shown("IntroLogic/Canvas/SkipIntroCanvas"));

        MainLogic main = Session.Find<MainLogic>();
        // The flag is saved and the program restarted, so the next start reads it from the
        // profile.
        main.Profile.canSkipIntro = true;
        main.Profile.Save();
        Session.Restart();
        NewGame();
        Session.Do("frames 300");
        Assert.True(Shown("IntroLogic/Canvas/SkipIntroCanvas"));
        Session.Do("key Space", "frames 30");
        Assert.Null(Session.Find<IntroLogic>());
        Assert.NotNull(Session.Find<GameLogic>());
    }

    [Fact]
    public void EscapeInTheGameShowsThePausedMenuAndContinueGoesBack()
    {
        Session.Start();
        NewGame(NoTutorial);
        Until(GameLogic.GameState.Deploying);
        Session.Do("key Escape", "frames 5");
        Assert.True(Shown(Menu + "TglNewGame"));
        // The paused menu stops game time with a time scale of 0, and Continue sets it back to 1.
        Assert.Equal(0f, Time.timeScale);

        Session.Do("click " + Menu + "TglContinue", "frames 5");
        Assert.False(Shown(Menu + "TglNewGame"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TheTerminalSwitchesToControllerInputAndTheGameFollows()
    {
        Session.Start();
        NewGame(NoTutorial);
        Until(GameLogic.GameState.Deploying);
        Assert.True(Shown("GameUI/UIManager/UIRoot/UIActionBarManager/btnMainMenu"));
        // BackQuote opens and closes the terminal, and the command typed in between is entered
        // with Return.
        Session.Do("key BackQuote", "frames 2", "type ui keyboard disable", "key Return", "key BackQuote", "frames 2");
        Assert.False(MainLogic.KeyboardInput);
        Assert.True(Shown("GameUI/UIManager/crosshair"));
        Assert.False(Shown("GameUI/UIManager/UIRoot/UIActionBarManager/btnMainMenu"));
        // The help database's tutorial pages: the pad's selection starts on the first group of pages.
        const string database = "GameUI/UIManager/UIRoot/UIIHeadWindow/DatabasePanel/";
        Session.Do("click GameUI/UIManager/UIRoot/UIActionBarManager/tglHelp", "frames 60",
            "click " + database + "HomeDBPanel/BtnTutorial", "frames 60");
        // Compared by reference: the event system's selection must be that very toggle.
        Assert.Same(GameObject.Find(database + "UIIHedTutorial/tutorialGroupNavigator/TutorialGroup0/tglTutorialGroup"),
            UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
        Session.Do("click GameUI/UIManager/UIRoot/UIActionBarManager/tglHelp", "frames 60");

        // The pad's Start button now opens the menu, and Escape no longer does.
        Session.Do("key Escape", "frames 5");
        Assert.False(Shown(Menu + "TglNewGame"));
        Session.Do("key JoystickButton7", "frames 5");
        Assert.True(Shown(Menu + "TglNewGame"));
    }

    [Fact]
    public void QuitEndsTheProgramAtOnceOrAfterAConfirmWhenTheGameIsUnsaved()
    {
        const string box = Menu + "MessageBoxInstantiator/UIMessageBox/rtMain/";
        Session.Start();
        Session.Do("click " + Menu + "BtnQuit", "frames 2");
        // With no game running, Quit ends the program without asking.
        Assert.True(StandInPlayer.HasQuit);

        // A second Start begins a fresh session for the case of a game with progress.
        Session.Start();
        NewGame(NoTutorial);
        Until(GameLogic.GameState.Deploying);
        // Land the HQ (and confirm), so that the game has progress to save, then back to the menu.
        Session.Do("key Return", "frames 10", "key Return");
        Until(GameLogic.GameState.Game);
        Session.Do("key Escape", "frames 5", "click " + Menu + "BtnQuit", "frames 5");
        Assert.Contains("Dialog/ConfirmQuit", Program.Dump(box + "txtBody"));
        // Cancel removes the message box and leaves the program running; only Confirm quits.
        Session.Do("click " + box + "btnCancel", "frames 5");
        Assert.False(Shown(box));
        Assert.False(StandInPlayer.HasQuit);
        Session.Do("click " + Menu + "BtnQuit", "frames 5", "click " + box + "btnConfirm", "frames 2");
        Assert.True(StandInPlayer.HasQuit);
    }
}
