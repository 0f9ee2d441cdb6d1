/*
 * Exercises the player profile and InputManager directly, without the menus. It covers the
 * rebinding rules and how they are written back into the profile, how the held modifier keys
 * decide which action a key fires, saving and loading a profile with its settings and bindings,
 * and loading profiles in older formats. Each test begins with TestWorld.Reset, and Profile must
 * run before InputManager is used, because it builds the profile and hands it, together with the
 * scene's default bindings, to InputManager.Init.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

public class ProfileRulesTests
{
    /// <summary>
    /// A new profile and the key bindings of the main scene, given to InputManager as MainLogic.Init gives them.
    /// </summary>
    static PlayerProfile Profile(string name)
    {
        // Any folder left under this name by an earlier run is deleted with its contents, so the
        // new profile starts from defaults.
        if (Directory.Exists(Log.gameFolder + "/" + name))
        {
            Directory.Delete(Log.gameFolder + "/" + name, true);
        }
        var profile = new PlayerProfile(name);
        // A fresh KeyBindings component holds the default bindings. Init pairs them with the
        // profile, whose BindingArray then follows each rebind.
        InputManager.Init(new GameObject("KeyBindings").AddComponent<KeyBindings>().BindingArray, profile);
        return profile;
    }

    /// <summary>
    /// The keys currently bound to an action, read from InputManager rather than from the profile.
    /// </summary>
    static KeyCode[] Keys(EKeyBinding binding) { return InputManager.LookupBinding(binding).KeyCodeArray; }

    [Fact]
    public void RebindingOverAKeyInUseIsRefusedAndTheDefaultsComeBack()
    {
        TestWorld.Reset();
        PlayerProfile profile = Profile("Rebind");

        // None of these four refused rebinds changes anything, as the two lookups after them show.
        Assert.False(InputManager.Rebind(EKeyBinding.Repair, new[] { KeyCode.W }));
        Assert.False(InputManager.Rebind(EKeyBinding.Repair, new[] { KeyCode.RightShift, KeyCode.R }));
        Assert.False(InputManager.Rebind(EKeyBinding.Repair, new[] { KeyCode.A, KeyCode.J }));
        Assert.False(InputManager.Rebind(EKeyBinding.TakeScreenshot, new[] { KeyCode.J }));
        Assert.Equal(new[] { KeyCode.R }, Keys(EKeyBinding.Repair));
        Assert.Equal(new[] { KeyCode.W }, Keys(EKeyBinding.MoveCameraUp));

        // The options window's override: the other action is cleared first, then the key is taken.
        Assert.True(InputManager.Rebind(EKeyBinding.MoveCameraUp, new KeyCode[1]));
        Assert.True(InputManager.Rebind(EKeyBinding.Repair, new[] { KeyCode.W }));
        Assert.True(InputManager.Rebind(EKeyBinding.RepairAll, new[] { KeyCode.LeftAlt, KeyCode.J }));
        // The rebind is also written into the profile's BindingArray, indexed by the enum value.
        Assert.Equal(new[] { KeyCode.W }, profile.BindingArray[(int)EKeyBinding.Repair].KeyCodeArray);

        // SetDefault restores every action, both in InputManager and in the profile, including
        // RepairAll's LeftShift+R.
        InputManager.SetDefault();
        Assert.Equal(new[] { KeyCode.R }, Keys(EKeyBinding.Repair));
        Assert.Equal(new[] { KeyCode.W }, Keys(EKeyBinding.MoveCameraUp));
        Assert.Equal(new[] { KeyCode.LeftShift, KeyCode.R }, profile.BindingArray[(int)EKeyBinding.RepairAll].KeyCodeArray);
    }

    /// <summary>
    /// Holds the given modifiers, presses R and J together in one frame, then releases the
    /// modifiers. It returns every action reported down in that frame, in enum value order.
    /// </summary>
    static EKeyBinding[] Fired(params KeyCode[] held)
    {
        foreach (KeyCode key in held)
            StandInPlayer.HoldKey(key);
        StandInPlayer.PressKey(KeyCode.R);
        StandInPlayer.PressKey(KeyCode.J);
        StandInPlayer.Frame();
        foreach (KeyCode key in held)
            StandInPlayer.ReleaseKey(key);
        return ((EKeyBinding[])Enum.GetValues(typeof(EKeyBinding))).Where(InputManager.GetKeyBindingDown).ToArray();
    }

    [Fact]
    public void AKeyFiresTheActionWhoseModifiersAreExactlyThoseHeld()
    {
        TestWorld.Reset();
        Profile("Keys");
        // With no modifiers only Repair fires, so J fires nothing with its defaults.
        Assert.Equal(new[] { EKeyBinding.Repair }, Fired());
        // RightShift counts as shift, so R fires RepairAll, which is bound with LeftShift, instead
        // of Repair.
        Assert.Equal(new[] { EKeyBinding.RepairAll }, Fired(KeyCode.RightShift));
        Assert.Equal(new[] { EKeyBinding.StopRepairAll }, Fired(KeyCode.LeftControl));
        // Shift and Control together match no binding, so nothing fires.
        Assert.Empty(Fired(KeyCode.LeftShift, KeyCode.RightControl));

        InputManager.Rebind(EKeyBinding.Repair, new[] { KeyCode.J });
        Assert.Equal(new[] { EKeyBinding.Repair }, Fired());
        // The extra LeftAlt means J's plain binding no longer matches.
        Assert.Empty(Fired(KeyCode.LeftAlt));
    }

    [Fact]
    public void TheProfileComesBackWithTheSettingsAndBindingsOfThePlayer()
    {
        TestWorld.Reset();
        // A name with no saved profile loads as null.
        Assert.Null(BaseProfile.LoadProfile("Nobody"));
        PlayerProfile profile = Profile("Player");
        profile.masterVolume = 33;
        profile.vSync = 0;
        profile.autoSaveInterval = 15;
        profile.edgeScrollEnabled = false;
        profile.startingStructuresTutorialCompleted = true;
        profile.IHedList.Add(new IHedData(EIHeadType.Residential) { IHeadShown = true });
        // QuickLoad must be cleared first, or F9 would be refused as a key already in use.
        Assert.True(InputManager.Rebind(EKeyBinding.QuickLoad, new KeyCode[1]));
        Assert.True(InputManager.Rebind(EKeyBinding.Repair, new[] { KeyCode.F9 }));
        // A profile from before QuickLoad existed: its default F9 gives way to the player's Repair.
        profile.BindingArray = profile.BindingArray.Where(b => b.KeyBinding != EKeyBinding.QuickLoad).ToArray();
        profile.Save();

        var loaded = (PlayerProfile)BaseProfile.LoadProfile("Player");
        Assert.Equal(new object[] { 33, 0, 15, false, true }, new object[] { loaded.masterVolume, loaded.vSync, loaded.autoSaveInterval, loaded.edgeScrollEnabled, loaded.startingStructuresTutorialCompleted });
        Assert.Equal(EIHeadType.Residential, loaded.IHedList.Single().Type);
        Assert.True(loaded.IHedList.Single().IHeadShown);

        // The loaded profile has no QuickLoad entry, so Init takes one from the scene defaults. It
        // comes back unbound because F9 is taken, while QuickSave keeps F5.
        InputManager.Init(new GameObject("KeyBindings").AddComponent<KeyBindings>().BindingArray, loaded);
        Assert.Equal(new[] { KeyCode.F9 }, Keys(EKeyBinding.Repair));
        Assert.True(InputManager.LookupBinding(EKeyBinding.QuickLoad).IsUnbound);
        Assert.Equal(new[] { KeyCode.F5 }, Keys(EKeyBinding.QuickSave));

        File.WriteAllText(Log.gameFolder + "/Player/Player.profile", "not a profile");
        // A file that fails to deserialize also loads as null.
        Assert.Null(BaseProfile.LoadProfile("Player"));
    }

    /// <summary>
    /// Writes a profile as an older game wrote it: version 3 kept vSync as a bool, the first release kept no
    /// version and none of the later settings.
    /// </summary>
    [Serializable]
    class OlderProfile : ISerializable
    {
        /// <summary>
        /// The profile whose current data is rewritten, and the version to claim, where 0 means the
        /// first release's format.
        /// </summary>
        PlayerProfile profile;
        int version;

        public OlderProfile(PlayerProfile profile, int version) { this.profile = profile; this.version = version; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // SetType makes the formatter record the object as a PlayerProfile, so loading builds
            // a PlayerProfile from these entries.
            info.SetType(typeof(PlayerProfile));
            // The profile's current entries are gathered into a separate info first, then copied
            // over one by one in the older form.
            var current = new SerializationInfo(typeof(PlayerProfile), new FormatterConverter());
            profile.GetObjectData(current, context);
            string[] later = { "Version", "edgeScrollEnabled", "fpsCunterShown", "terrainPixelError", "terrainBasemapDistance", "startingStructuresTutorialCompleted" };
            foreach (SerializationEntry entry in current)
            {
                // vSync and defaultVSync become bools, with 1 giving true and 0 false. Version is
                // written as the given version. For version 0, Version and the later settings are
                // left out, and every other entry is copied with its type.
                if (entry.Name == "vSync" || entry.Name == "defaultVSync")
                    info.AddValue(entry.Name, (int)entry.Value != 0);
                else if (entry.Name == "Version" && version > 0)
                    info.AddValue(entry.Name, version);
                else if (version > 0 || !later.Contains(entry.Name))
                    info.AddValue(entry.Name, entry.Value, entry.ObjectType);
            }
        }
    }

    [Fact]
    public void AProfileOfAnOlderVersionStillLoads()
    {
        TestWorld.Reset();
        // Version 3 and the first release are each written and read back, each time with a fresh
        // profile.
        foreach (int version in new[] { 3, 0 })
        {
            PlayerProfile profile = Profile("Older");
            profile.masterVolume = 44;
            profile.vSync = 1;
            profile.defaultVSync = 0;
            profile.edgeScrollEnabled = false;
            using (var stream = new FileStream(Log.gameFolder + "/Older/Older.profile", FileMode.Create))
            {
                // Serializing the wrapper writes a PlayerProfile in the older format to the
                // profile's own path.
                new BinaryFormatter().Serialize(stream, new OlderProfile(profile, version));
            }

            var loaded = (PlayerProfile)BaseProfile.LoadProfile("Older");
            // Loading raises the version to CURRENT_VERSION and turns the bools back into 1 and 0.
            // edgeScrollEnabled stays false for version 3, but the first release has none, so it
            // loads as true.
            Assert.Equal(new object[] { BaseProfile.CURRENT_VERSION, 44, 1, 0, version == 0 }, new object[] { loaded.version, loaded.masterVolume, loaded.vSync, loaded.defaultVSync, loaded.edgeScrollEnabled });
        }
    }
}
