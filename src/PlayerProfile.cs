/*
 * Holds per-player settings and progress (volumes, key bindings, graphics, camera speeds and
 * unlock flags) and saves them through BaseProfile. GetObjectData writes every persisted field by
 * name. After the base has read version, the serialization constructor reads the fields back,
 * skips keys that older versions did not write and converts the old boolean vSync values. Fields
 * it does not read keep their initializer values, because the serialization constructor is an
 * ordinary constructor and initializers run first. The three events are never written to the file,
 * so they start with no subscribers after a load.
 */
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[Serializable]
public class PlayerProfile : BaseProfile
{
	/// <summary>
	/// A new profile starts with an empty list; a loaded one gets the list that was saved.
	/// </summary>
	public List<IHedData> IHedList = new List<IHedData>();
    public int uniqueArtifactsCollected;
    public bool canSkipIntro;

    public int masterVolume = DEFAULT_MASTER_VOLUME;
    public int musicVolume = DEFAULT_MUSIC_VOLUME;
    public int sfxVolume = DEFAULT_SFX_VOLUME;
    public int ambientVolume = DEFAULT_AMBIENT_VOLUME;
    public int voiceVolume = DEFAULT_VOICE_VOLUME;
    public int UIVolume = DEFAULT_UI_VOLUME;

    public int RANDOM_SEED = 999999;
    public Binding[] BindingArray = new Binding[0];

    public bool firstTimePlaying = true;

    public int autoSaveInterval;

    public int quality = -1;
    public int terrainPixelError = DEFAULT_TERRAIN_PIXEL_ERROR;
    /// <summary>
    /// This value and actualTerrainBasemapDistance are not written by GetObjectData, so they hold 0
    /// and false after a load until other code sets them.
    /// </summary>
    public float actualTerrainPixelError;
    public bool terrainBasemapDistance = DEFAULT_TERRAIN_BASEMAP_DISTANCE;
    public float actualTerrainBasemapDistance;
    public bool bloom = true;
    public bool antialising = true;
    public int vSync = 1;
    public bool shadows;

    public int defaultQuality = -1;
    public bool defaultBloom = true;
    public bool defaultAntialising = true;
    public int defaultVSync = 1;
    public bool defaultShadows;

    public bool disableTipson;
    public bool legendaryUnlocked;

    public bool startingStructuresTutorialCompleted;

    public const int DEFAULT_MASTER_VOLUME = 70;
    public const int DEFAULT_MUSIC_VOLUME = 20;
    public const int DEFAULT_SFX_VOLUME = 70;
    public const int DEFAULT_AMBIENT_VOLUME = 50;
    public const int DEFAULT_VOICE_VOLUME = 50;
    public const int DEFAULT_UI_VOLUME = 50;

    public int mouseCameraDragSpeed = DEFAULT_SENSITIVITY;
    public int mouseCameraRotateSpeed = DEFAULT_SENSITIVITY;
    public int mouseCameraZoomSpeed = DEFAULT_SENSITIVITY;
    public int edgeScrollSpeed = DEFAULT_SENSITIVITY;
    public int keysCameraDragSpeed = DEFAULT_SENSITIVITY;

    public bool edgeScrollEnabled = DEFAULT_EDGE_SCROLL_ENABLED;
    public bool fpsCunterShown = DEFAULT_FPS_COUNTER;

    public const int DEFAULT_SENSITIVITY = 50;
    public const bool DEFAULT_EDGE_SCROLL_ENABLED = true;
    public const int DEFAULT_TERRAIN_PIXEL_ERROR = 2;
    public const bool DEFAULT_TERRAIN_BASEMAP_DISTANCE = true;
    public const bool DEFAULT_FPS_COUNTER = false;

    public event Action OnCameraControlsChanged;
    public event Action<bool> OnFpsCounterChanged;
    public event Action OnTerrainSettingsChanged;

    /// <summary>
    /// Creates the profile folder through the base constructor; every setting starts at its
    /// initializer default.
    /// </summary>
    public PlayerProfile(string profileName) : base(profileName)
    {
        
    }

    /// <summary>
    /// SerializationInfo is keyed by name, so keys can be read in any order, but reading a missing
    /// key throws; every key added after version 0 is therefore read only behind a version check.
    /// </summary>
    protected PlayerProfile(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        IHedList = (List<IHedData>)info.GetValue("IHedList", typeof(List<IHedData>));
        uniqueArtifactsCollected = info.GetInt32("uniqueArtifactsCollected");
        canSkipIntro = info.GetBoolean("canSkipIntro");

        masterVolume = info.GetInt32("masterVolume");
        musicVolume = info.GetInt32("musicVolume");
        sfxVolume = info.GetInt32("sfxVolume");
        ambientVolume = info.GetInt32("ambientVolume");
        voiceVolume = info.GetInt32("voiceVolume");
        UIVolume = info.GetInt32("UIVolume");
        
        RANDOM_SEED = info.GetInt32("RANDOM_SEED");
        BindingArray = (Binding[])info.GetValue("BindingArray", typeof(Binding[]));

        firstTimePlaying = info.GetBoolean("firstTimePlaying");

        autoSaveInterval = info.GetInt32("autoSaveInterval");

        bloom = info.GetBoolean("bloom");

        antialising = info.GetBoolean("antialising");

        // Versions below 4 stored vSync as a bool; true becomes 1 and false becomes 0, matching
        // the int default of 1.
        if (version >= 4)
        {
            vSync = info.GetInt32("vSync");
        }
        else
        {
            vSync = info.GetBoolean("vSync") ? 1 : 0;
        }

        shadows = info.GetBoolean("shadows");

        quality = info.GetInt32("quality");

        defaultBloom = info.GetBoolean("defaultBloom");
        defaultAntialising = info.GetBoolean("defaultAntialising");
        // Same conversion for the default vSync value, which changed type in the same version.
        if (version >= 4)
        {
            defaultVSync = info.GetInt32("defaultVSync");
        }
        else
        {
            defaultVSync = info.GetBoolean("defaultVSync") ? 1 : 0;
        }
        defaultShadows = info.GetBoolean("defaultShadows");
        defaultQuality = info.GetInt32("defaultQuality");

        disableTipson = info.GetBoolean("disableTipson");

        legendaryUnlocked = info.GetBoolean("legendaryUnlocked");

        mouseCameraDragSpeed = info.GetInt32("mouseCameraDragSpeed");
        mouseCameraRotateSpeed = info.GetInt32("mouseCameraRotateSpeed");
        mouseCameraZoomSpeed = info.GetInt32("mouseCameraZoomSpeed");
        edgeScrollSpeed = info.GetInt32("edgeScrollSpeed");
        keysCameraDragSpeed = info.GetInt32("keysCameraDragSpeed");

        // Version 1 added these keys; older files keep the initializer defaults, with edge scroll
        // on and the counter hidden.
        if (version >= 1)
        {
            edgeScrollEnabled = info.GetBoolean("edgeScrollEnabled");
            fpsCunterShown = info.GetBoolean("fpsCunterShown");
        }

        // Version 2 added the terrain keys; older files keep pixel error 2 and basemap distance
        // on.
        if (version >= 2)
        {
            terrainPixelError = info.GetInt32("terrainPixelError");
            terrainBasemapDistance = info.GetBoolean("terrainBasemapDistance");
        }

        // Version 3 added this flag; older files leave it false.
        if (version >= 3)
        {
            startingStructuresTutorialCompleted = info.GetBoolean("startingStructuresTutorialCompleted");
        }
    }

    /// <summary>
    /// Must write every key the constructor reads for the current version. The order need not match
    /// the reader's: the terrain keys, for example, are written earlier than they are read.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);

        info.AddValue("IHedList", IHedList, typeof(List<IHedData>));
        info.AddValue("uniqueArtifactsCollected", uniqueArtifactsCollected, typeof(int));
        info.AddValue("canSkipIntro", canSkipIntro, typeof(bool));

        info.AddValue("masterVolume", masterVolume, typeof(int));
        info.AddValue("musicVolume", musicVolume, typeof(int));
        info.AddValue("sfxVolume", sfxVolume, typeof(int));
        info.AddValue("ambientVolume", ambientVolume, typeof(int));
        info.AddValue("voiceVolume", voiceVolume, typeof(int));
        info.AddValue("UIVolume", UIVolume, typeof(int));

        info.AddValue("RANDOM_SEED", RANDOM_SEED, typeof(int));
        info.AddValue("BindingArray", BindingArray, typeof(Binding[]));

        info.AddValue("firstTimePlaying", firstTimePlaying, typeof(bool));

        info.AddValue("autoSaveInterval", autoSaveInterval, typeof(int));

        info.AddValue("bloom", bloom, typeof(bool));

        info.AddValue("terrainPixelError", terrainPixelError, typeof(int));
        info.AddValue("terrainBasemapDistance", terrainBasemapDistance, typeof(bool));

        info.AddValue("antialising", antialising, typeof(bool));
        info.AddValue("vSync", vSync, typeof(int));
        info.AddValue("shadows", shadows, typeof(bool));

        info.AddValue("quality", quality, typeof(int));

        info.AddValue("defaultBloom", defaultBloom, typeof(bool));
        info.AddValue("defaultAntialising", defaultAntialising, typeof(bool));
        info.AddValue("defaultVSync", defaultVSync, typeof(int));
        info.AddValue("defaultShadows", defaultShadows, typeof(bool));
        info.AddValue("defaultQuality", defaultQuality, typeof(int));

        info.AddValue("disableTipson", disableTipson, typeof(bool));

        info.AddValue("legendaryUnlocked", legendaryUnlocked, typeof(bool));

        info.AddValue("mouseCameraDragSpeed", mouseCameraDragSpeed, typeof(int));
        info.AddValue("mouseCameraRotateSpeed", mouseCameraRotateSpeed, typeof(int));
        info.AddValue("mouseCameraZoomSpeed", mouseCameraZoomSpeed, typeof(int));
        info.AddValue("edgeScrollSpeed", edgeScrollSpeed, typeof(int));
        info.AddValue("keysCameraDragSpeed", keysCameraDragSpeed, typeof(int));

        info.AddValue("edgeScrollEnabled", edgeScrollEnabled, typeof(bool));
        info.AddValue("fpsCunterShown", fpsCunterShown, typeof(bool));

        info.AddValue("startingStructuresTutorialCompleted", startingStructuresTutorialCompleted, typeof(bool));
    }

    /// <summary>
    /// Writes the whole profile, base keys included, through BaseProfile.SaveProfile.
    /// </summary>
    public void Save()
    {
        SaveProfile();
    }

    /// <summary>
    /// The null check skips raising an event that has no subscribers, which would otherwise throw.
    /// </summary>
    public void TriggerOnCameraControlsChanged()
    {
        if (OnCameraControlsChanged != null)
            OnCameraControlsChanged();
    }

    public void TriggerOnFpsCounterChanged()
    {
        // Passes the current fpsCunterShown, so set that field before calling this.
        if (OnFpsCounterChanged != null)
            OnFpsCounterChanged(fpsCunterShown);
    }

    /// <summary>
    /// Listeners are expected to reread the terrain fields themselves, since no value is passed.
    /// </summary>
    public void TriggerOnTerrainSettingsChanged()
    {
        if (OnTerrainSettingsChanged != null)
            OnTerrainSettingsChanged();
    }
}
