/*
 * Checks saving and loading with the main scene's save manager beside a scene that holds only a
 * Player. The player's resources come back from a save, and altered or foreign files are refused
 * without touching the game. Unreadable, old-version and surplus named saves are moved into
 * SaveGames/Delete, and rename and delete act on a single save. Setup fills the shared fields
 * after TestWorld.Reset, and Listed and MovedAside read back the listed headers and the set-aside
 * folder as sorted names.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveRulesTests
{
    SaveManager saves;
    SaveLoadManager saveLoad;
    PlayerResources resources;

    /// <summary>
    /// The main scene's save manager and a scene with the player.
    /// </summary>
    void Setup()
    {
        saves = RulesWorld.SaveManager(() => new GameObject("Player", typeof(Player)), out saveLoad);
        resources = UnityEngine.Object.FindObjectOfType<Player>().resources;
    }

    /// <summary>
    /// Header file names carry no extension here, unlike the file names in MovedAside.
    /// </summary>
    string[] Listed() { return saves.GetSaveGameHeaderArray().Select(h => h.filename).OrderBy(f => f).ToArray(); }

    /// <summary>
    /// Returns an empty array when no file has ever been moved aside.
    /// </summary>
    static string[] MovedAside()
    {
        string folder = Log.gameFolder + "/SaveGames/Delete";
        return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];
    }

    [Fact]
    public void ThePlayersResourcesComeBackFromASave()
    {
        TestWorld.Reset();
        Setup();
        // Adding (120, 40, 7) and spending 20 leaves (100, 40, 7), while the total stays at (120,
        // 40, 7). Population ends at 12 - 5 = 7, with a highest of 12.
        resources.AddUsableResources(new UsableResources(120, 40, 7));
        resources.RequestUsableResources(new UsableResources(20, 0, 0));
        resources.AddPopulation(12);
        resources.SubtractPopulation(5);
        resources.AddCasualties(3);
        RulesWorld.Save(saves, saveLoad, "one", DateTime.Now);

        // These changes come after the save, and the load is expected to undo them.
        resources.AddUsableResources(new UsableResources(1000, 1000, 1000));
        resources.AddPopulation(30);
        RulesWorld.Run(saveLoad.LoadGameState(saves.GetSaveFilePath("one"), null));

        Assert.False(saveLoad.LoadFailed);
        // Looked up again, so the checks read whichever Player the load left in the scene.
        resources = UnityEngine.Object.FindObjectOfType<Player>().resources;
        Assert.Equal(new UsableResources(100, 40, 7), resources.usableResources);
        Assert.Equal(new UsableResources(120, 40, 7), resources.TotalUsableResources);
        Assert.Equal(7, resources.population);
        Assert.Equal(12, resources.highestPopulationReached);
    }

    [Fact]
    public void ASaveWhoseContentNoLongerMatchesItsHashIsRefusedAndTheGameIsLeftAlone()
    {
        TestWorld.Reset();
        Setup();
        resources.AddUsableResources(new UsableResources(100, 0, 0));
        RulesWorld.Save(saves, saveLoad, "one", DateTime.Now);
        byte[] bytes = File.ReadAllBytes(saves.GetSaveFilePath("one"));
        // With the last byte altered, the content no longer matches the save, so the load must
        // fail.
        bytes[bytes.Length - 1] ^= 0x5a;
        File.WriteAllBytes(saves.GetSaveFilePath("one"), bytes);

        resources.AddUsableResources(new UsableResources(50, 0, 0));
        RulesWorld.Run(saveLoad.LoadGameState(saves.GetSaveFilePath("one"), null));

        Assert.True(saveLoad.LoadFailed);
        // The 50 added after the save survives the failed load: 100 + 50 = 150.
        Assert.Equal(new UsableResources(150, 0, 0), UnityEngine.Object.FindObjectOfType<Player>().resources.usableResources);

        // A save whose header names a type that no save is written with is refused before that type is built.
        var header = new MemoryStream();
        // The file is one leading byte, 20 zero bytes, the header's length as a 4-byte int, and
        // then a serialized NotASaveType in place of a save header.
        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(header, new NotASaveType());
        var file = new MemoryStream();
        file.WriteByte(9);
        file.Write(new byte[20], 0, 20);
        file.Write(BitConverter.GetBytes((int)header.Length), 0, 4);
        header.WriteTo(file);
        File.WriteAllBytes(saves.GetSaveFilePath("foreign"), file.ToArray());
        // Cleared first, so a true value afterwards could only come from this load building the
        // type.
        NotASaveType.built = false;
        RulesWorld.Run(saveLoad.LoadGameState(saves.GetSaveFilePath("foreign"), null));

        Assert.True(saveLoad.LoadFailed);
        Assert.False(NotASaveType.built);
    }

    [Serializable]
    class NotASaveType : System.Runtime.Serialization.ISerializable
    {
        public static bool built;

        public NotASaveType() { }

        /// <summary>
        /// Runs only when the type is deserialized, so built records whether a load constructed it.
        /// </summary>
        NotASaveType(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { built = true; }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { }
    }

    [Fact]
    public void UnreadableSavesAndSavesOfOldVersionsAreMovedAside()
    {
        TestWorld.Reset();
        Setup();
        RulesWorld.Save(saves, saveLoad, "good", DateTime.Now);
        // Saves written from here on carry context version 6, which the listing is expected to
        // treat as old.
        saveLoad.contextVersion = 6;
        RulesWorld.Save(saves, saveLoad, "version6", DateTime.Now);
        byte[] format8 = File.ReadAllBytes(saves.GetSaveFilePath("good"));
        // A copy of the good save with only its first byte changed, to 8.
        format8[0] = 8;
        File.WriteAllBytes(saves.GetSaveFilePath("format8"), format8);
        File.WriteAllText(saves.GetSaveFilePath("junk"), "not a save");
        File.WriteAllBytes(saves.GetSaveFilePath("empty"), new byte[0]);
        // The debug canvas's save, without the header of a game save.
        saveLoad.SaveGameState(saves.GetSaveFilePath("debug"));

        // Only the good save is listed, and the other five files are expected in the Delete
        // folder.
        Assert.Equal(new[] { "good" }, Listed());
        Assert.Equal(new[] { "debug.save", "empty.save", "format8.save", "junk.save", "version6.save" }, MovedAside());
        Assert.True(File.Exists(saves.GetSaveFilePath("good")));
    }

    [Fact]
    public void NamedSavesBeyondThirtyAreMovedAsideOldestFirstAndQuickAndAutoSavesDoNotCount()
    {
        TestWorld.Reset();
        Setup();
        DateTime first = new DateTime(2020, 1, 1, 12, 0, 0);
        for (int i = 0; i < 33; i++)
        {
            // Written out of date order, so that the trim goes by the dates in the headers.
            int day = (i * 7) % 33;
            RulesWorld.Save(saves, saveLoad, "day" + day.ToString("00"), first.AddDays(day));
        }
        // The quick and auto saves are dated before every named save, yet both are expected to be
        // kept.
        RulesWorld.Save(saves, saveLoad, SaveManager.QUICK_SAVE_FILENAME, first.AddDays(-10));
        RulesWorld.Save(saves, saveLoad, SaveManager.AUTO_SAVE_FILENAME, first.AddDays(-9));

        string[] listed = Listed();
        // 30 named saves plus the quick and auto saves make 32, and the three oldest named days,
        // 00 to 02, are moved aside.
        Assert.Equal(32, listed.Length);
        Assert.Contains(SaveManager.QUICK_SAVE_FILENAME, listed);
        Assert.Contains(SaveManager.AUTO_SAVE_FILENAME, listed);
        Assert.Equal(new[] { "day00.save", "day01.save", "day02.save" }, MovedAside());
    }

    [Fact]
    public void ARenamedSaveKeepsItsFileAndGameAndADeletedSaveIsGone()
    {
        TestWorld.Reset();
        Setup();
        resources.AddUsableResources(new UsableResources(100, 0, 0));
        DateTime date = new DateTime(2020, 5, 6, 7, 8, 9);
        RulesWorld.Save(saves, saveLoad, "one", date);
        RulesWorld.Save(saves, saveLoad, "two", date);

        SaveGameHeader header = saves.GetSaveGameHeader("one");
        header.saveName = "Before the storm";
        // Only the shown name changes. The date, the play time of 3723 and the Hard difficulty
        // written by RulesWorld.Save stay, and the save still loads.
        saves.RenameSaveGame(header);
        header = saves.GetSaveGameHeader("one");
        Assert.Equal("Before the storm", header.saveName);
        Assert.Equal(new object[] { date, 3723, GamePlayerSettings.EDifficulty.Hard }, new object[] { header.Date, header.playTime, header.Difficulty });
        resources.AddUsableResources(new UsableResources(50, 0, 0));
        RulesWorld.Run(saveLoad.LoadGameState(saves.GetSaveFilePath("one"), null));
        Assert.False(saveLoad.LoadFailed);
        Assert.Equal(new UsableResources(100, 0, 0), UnityEngine.Object.FindObjectOfType<Player>().resources.usableResources);

        // A deleted save is expected to leave the Delete folder empty, so it is removed rather
        // than moved aside.
        saves.DeleteSaveGame(saves.GetSaveGameHeader("two"));
        Assert.Equal(new[] { "one" }, Listed());
        Assert.Null(saves.GetSaveGameHeader("two"));
        Assert.Empty(MovedAside());
    }
}
