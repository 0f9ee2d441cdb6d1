/*
 * Stores a named profile as a binary file under Log.gameFolder and reads it back, writing Version,
 * ProfileName and SaveGameFolder through ISerializable so derived types can add their own keys.
 * LoadProfile deserializes through the serialization constructor. If a file has no Version key,
 * the constructor records that in a static flag and rethrows, and LoadProfile then retries once
 * with version reading turned off so the profile loads as version 0. The two static flags hold
 * state between a failed load and its retry.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[Serializable]
public class BaseProfile : ISerializable
{
    /// <summary>
    /// When false, the serialization constructor skips the Version key and sets version to 0;
    /// LoadProfile clears it only for its retry, and its finally block sets it back to true.
    /// </summary>
    private static bool readVersionNumber = true;
    /// <summary>
    /// Set to false by the serialization constructor when reading Version throws; LoadProfile uses
    /// it to tell a missing version from other failures and restores it before retrying.
    /// </summary>
    private static bool versionExists = true;

    /// <summary>
    /// Derived readers branch on version to decide which keys exist; raise this whenever the saved
    /// key set changes.
    /// </summary>
    public const int CURRENT_VERSION = 4;

    public int version { get; private set; }
    public string profileName { get; private set; }
    public string saveGameFolder { get; private set; }

    public BaseProfile(string profileName)
    {
        this.profileName = profileName;
        // The profile folder is Log.gameFolder/<profileName> and is created at once; SaveProfile
        // and LoadProfile build the same path themselves rather than reading this field.
        saveGameFolder = Log.gameFolder + "/" + profileName;
        Directory.CreateDirectory(saveGameFolder);

        version = CURRENT_VERSION;
    }

    protected BaseProfile(SerializationInfo info, StreamingContext context)
    {
        if (readVersionNumber)
        {
            try
            {
                version = info.GetInt32("Version");
            }
            catch (Exception e)
            {
                versionExists = false;
                // Rethrown so deserialization stops and LoadProfile's catch sees the failure with
                // versionExists already false.
                throw e;
            }
        }
        else
        {
            version = 0;
        }
        
        profileName = info.GetString("ProfileName");
        saveGameFolder = info.GetString("SaveGameFolder");
    }

    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("Version", version, typeof(int));
        info.AddValue("ProfileName", profileName, typeof(string));
        info.AddValue("SaveGameFolder", saveGameFolder, typeof(string));
    }

    public void SaveProfile()
    {
        // For profile p1 the file is Log.gameFolder/p1/p1.profile, and FileMode.Create replaces
        // any existing file. The formatter writes the runtime type, so a derived profile is saved
        // with its own keys.
        string fileName = Log.gameFolder + "/" + profileName + "/" + profileName + ".profile";
        FileStream stream = null;
        try
        {
            stream = new FileStream(fileName, FileMode.Create);
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, this);
        }
        finally
        {
            if (stream != null)
            {
                stream.Close();
            }
        }
    }

    public static BaseProfile LoadProfile(string profileName)
    {
        string fileName = Log.gameFolder + "/" + profileName + "/" + profileName + ".profile";

        if (!File.Exists(fileName))
        {
            return null;
        }

        FileStream stream = null;
        try
        {
            stream = new FileStream(fileName, FileMode.Open);
            BinaryFormatter formatter = new BinaryFormatter();
            BaseProfile profile = (BaseProfile)formatter.Deserialize(stream);
            // The constructor has already used the stored version to choose which keys to read;
            // setting it to current here means the next save writes the current key set.
            profile.version = CURRENT_VERSION;
            
            return profile;
        }
        catch (Exception e)
        {
            // Only a failed Version read sets this flag; any other error is logged and the method
            // returns null.
            if (!versionExists)
            {
                Log.LogInfo("Loading profile with no version number.");
                readVersionNumber = false;
                versionExists = true;
                if (stream != null)
                {
                    stream.Close();
                }
                // Retries once with version reading off; the constructor then uses version 0, and
                // derived readers skip every key added later.
                return LoadProfile(profileName);
            }
            else
            {
                Log.LogError("Serialization failed:\n" + e.Message);
                return null;
            }
        }
        finally
        {
            if (stream != null)
            {
                stream.Close();
            }

            // Restores version reading for the next load whatever the outcome; during a retry, the
            // inner call's finally runs first.
            readVersionNumber = true;
        }
    }
}
