/*
 * Manages .save files in a SaveGames folder under Log.gameFolder, turning SaveGameHeader objects
 * into the seven-value arrays that SaveLoadManager writes and reads. New saves get a time-based
 * filename, while quick and auto saves reuse fixed names and are cached in their own header
 * fields. Loading does not read the file here; it hands MainLogic a scene context whose LoadGame
 * delegate runs a coroutine later. Listing saves also cleans the folder, moving unreadable,
 * below-version-7 or surplus files into a Delete subfolder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

public class SaveManager
{

    private const string FILENAME_EXTENSION = ".save";

    public const string AUTO_SAVE_FILENAME = "auto";
    public const string QUICK_SAVE_FILENAME = "quick";

    /// <summary>
    /// Cap on ordinary saves kept by GetSaveGameHeaderArray; quick and auto saves are added after
    /// pruning and don't count toward it.
    /// </summary>
    public const int MAX_SAVE_GAME_COUNT = 30;

    public static string[] SAVE_NAMES;

    // ================================
    private string _saveGameFolder;
    private string _deleteSaveGameFolder;
    private SaveLoadManager _SaveLoadManager;
    private MainLogic _MainLogic;
    private SaveGameHeader _QuickSaveHeader;
    private SaveGameHeader _AutoSaveHeader;

    private SaveManager() { }

    public SaveManager(SaveLoadManager SaveLoad, MainLogic Logic)
    {
        _SaveLoadManager = SaveLoad;
        _MainLogic = Logic;

        // Prepare "SaveGames" subdirectory
        _saveGameFolder = Log.gameFolder + "/SaveGames";
        // Holds files moved out of the save folder by MoveToDeleteFolder instead of deleting them.
        _deleteSaveGameFolder = _saveGameFolder + "/Delete";

        SAVE_NAMES = Directory.GetFiles(_saveGameInfoLocation);
    }

    public float yieldTime
    {
        get { return _SaveLoadManager.yieldTime; }
    }


    // ================================
    // Getters:
    // structured save game header path

    private static string _saveGameInfoLocation
    {
        get
        {
            return Path.GetFullPath("./");
        }
    }

    public float LoadingProgress { get { return _SaveLoadManager.LoadingProgress; } }
    public float SavingProgress { get { return _SaveLoadManager.SavingProgress; } }

    // ================================
    public SaveGameHeader QuickSaveHeader { get { return _QuickSaveHeader; } }
    public SaveGameHeader AutoSaveHeader { get { return _AutoSaveHeader; } }

    // ================================
    // Load and save save game header

    public SaveGameHeader NewSaveGame(SaveGameHeader Header)
    {
        // Each new save gets its own name from the current time; the filename is set even if
        // SaveGame then returns early because saving isn't allowed.
        Header.filename = GetNewSaveFilename();
        // Save game to disk.
        SaveGame(Header);

        return Header;
    }

    public SaveGameHeader RewriteSaveGame(SaveGameHeader Header)
    {
        if (_MainLogic.CanSave)
        {
            // The old file is deleted and the same header object is saved under a new name, so its
            // filename changes; when saving isn't allowed, nothing is touched.
            DeleteSaveGame(Header);
            return NewSaveGame(Header);
        }
        else{
            return Header;
        }
    }

    public SaveGameHeader QuickSave()
    {
        SaveGameHeader Header = new SaveGameHeader();
        Header.Date = DateTime.Now;
        // A fixed filename means each quick save replaces the previous quick save file.
        Header.filename = QUICK_SAVE_FILENAME;
        Header.isUsed = true;
        Header.playTime = (int)GameLogic.instance.playTime;
        Header.saveName = QUICK_SAVE_FILENAME;
        Header.Difficulty = GameLogic.instance.difficulty;

        // Save game to disk.
        SaveGame(Header);
        _QuickSaveHeader = Header;

        return Header;
    }

    public SaveGameHeader AutoSave()
    {
        SaveGameHeader Header = new SaveGameHeader();
        Header.Date = DateTime.Now;
        Header.filename = AUTO_SAVE_FILENAME;
        Header.isUsed = true;
        Header.playTime = (int)GameLogic.instance.playTime;
        Header.saveName = AUTO_SAVE_FILENAME;
        Header.Difficulty = GameLogic.instance.difficulty;

        // Save game to disk.
        SaveGame(Header);
        _AutoSaveHeader = Header;

        return Header;
    }

    public bool LoadGame(SaveGameHeader Header)
    {
        if (!_MainLogic.CanLoad)
        {
            return false;
        }

        if (Header == null)
        {
            return false;
        }

        string filename = Header.filename;
        if (!File.Exists(GetSaveFilePath(filename)))
        {
            Log.Info("Trying to load a nonexistent file '" + filename + "'.");
            return false;
        }

        GameSceneController.Context context = new GameSceneController.Context();

        context.mainLogic = _MainLogic;
        context.Difficulty = Header.Difficulty;
        context.SaveGameHeader = Header;
        // Some nice lambdas for building the level.
        context.LoadGame += (OnHeaderRead, OnFinished) => LoadGameCoroutine(filename, OnHeaderRead, OnFinished);

        _MainLogic.LoadGameScene(context);

        return true;
    }

    private IEnumerator LoadGameCoroutine(string filename, Action<SaveGameHeader> OnHeaderRead, Action<bool> OnFinished)
    {
        // Waits for SaveLoadManager to read the file, converting the raw header for OnHeaderRead
        // as soon as it arrives; OnFinished then receives false if SaveLoadManager flagged the
        // load as failed.
        yield return _SaveLoadManager.LoadGameState(
            GetSaveFilePath(filename), 
            slcmHeader => { if (OnHeaderRead != null) OnHeaderRead(SaveGameHeaderFromSLCMHeader(slcmHeader)); });

        if (OnFinished != null) OnFinished(!_SaveLoadManager.LoadFailed);
    }

    public bool QuickLoad()
    {
        return LoadGame(QuickSaveHeader);
    }

    public bool AutoLoad()
    {
        return LoadGame(AutoSaveHeader);
    }

    public void RenameSaveGame(SaveGameHeader Header)
    {
        if (File.Exists(GetSaveFilePath(Header.filename)))
        {
            // Passes the header's current values to SaveGameUpdateHeader for the existing file;
            // the filename itself is unchanged.
            _SaveLoadManager.SaveGameUpdateHeader(GetSaveFilePath(Header.filename), ObjectArrayFromSaveGameHeader(Header));
        }
        else
        {
            Log.Warning("Trying to rename nonexistent save '" + GetSaveFilePath(Header.filename) + "'");
        }
    }

    /// <summary> Deletes the save file </summary>
    public void DeleteSaveGame(SaveGameHeader Header)
    {
        if (File.Exists(GetSaveFilePath(Header.filename)))
        {
            try
            {
                File.Delete(GetSaveFilePath(Header.filename));
            }
            catch (Exception e)
            {
                // A failed delete is logged and not rethrown, so RewriteSaveGame still goes on to
                // write the new save.
                Debug.LogError(e);
            }
        }
        else
        {
            Log.Warning("Trying to delete nonexistent save '" + GetSaveFilePath(Header.filename) + "'");
        }
    }

    public SaveGameHeader[] GetSaveGameHeaderArray()
    {
        // Creating the folder first keeps GetFiles from throwing when it does not exist yet.
        Directory.CreateDirectory(_saveGameFolder);

        // Get all files
        string[] filePaths = Directory.GetFiles(_saveGameFolder);
        List<SaveGameHeader> Headers = new List<SaveGameHeader>(filePaths.Length);

        for (int i = 0; i < filePaths.Length; ++i)
        {
            try
            {
                SaveLoadContextManager.Header slcmHeader = _SaveLoadManager.LoadGameStateHeader(filePaths[i]);
                if (slcmHeader == null)
                {
                    throw new Exception("Null SLCM header");
                }
                // Headers below version 7 are treated like corrupt files and, through the catch
                // below, moved to the Delete folder.
                if (slcmHeader.Version < 7)
                {
                    throw new Exception("Not supported save game");
                }
                SaveGameHeader SaveGameHeader = SaveGameHeaderFromSLCMHeader(slcmHeader);
                if (SaveGameHeader == null)
                {
                    throw new Exception("Null header");
                }

                // Quick and auto saves are held aside in their fields so they are never pruned and
                // are appended at the end of the result.
                if (SaveGameHeader.filename == AUTO_SAVE_FILENAME)
                {
                    _AutoSaveHeader = SaveGameHeader;
                }
                else if (SaveGameHeader.filename == QUICK_SAVE_FILENAME)
                {
                    _QuickSaveHeader = SaveGameHeader;
                }
                else
                {
                    Headers.Add(SaveGameHeader);
                }
            }
            catch (Exception)
            {
                // fullName is true because GetFiles returns names that already carry the
                // extension.
                MoveToDeleteFolder(Path.GetFileName(filePaths[i]), true);
            }
        }

        if (Headers.Count > MAX_SAVE_GAME_COUNT)
        {
            // Negating the comparison sorts newest first; with 35 ordinary saves, indices 30 to
            // 34, the five oldest, are moved to the Delete folder, walking backwards so RemoveAt
            // doesn't shift entries not yet visited.
            Headers.Sort(((Header1, Header2) => -Header1.Date.CompareTo(Header2.Date)));

            for (int i = Headers.Count - 1; i >= MAX_SAVE_GAME_COUNT; --i)
            {
                MoveToDeleteFolder(Headers[i].filename, false);
                Headers.RemoveAt(i);
            }
        }
        
        if (_QuickSaveHeader != null)
        {
            Headers.Add(_QuickSaveHeader);
        }
        if (_AutoSaveHeader != null)
        {
            Headers.Add(_AutoSaveHeader);
        }

        return Headers.ToArray();
    }
    
    public SaveGameHeader GetSaveGameHeader(SaveGameHeader Header)
    {
        return GetSaveGameHeader(Header.filename);
    }
    
    public SaveGameHeader GetSaveGameHeader(string filename)
    {
        if (!File.Exists(GetSaveFilePath(filename)))
        {
            return null;
        }

        return SaveGameHeaderFromSLCMHeader(_SaveLoadManager.LoadGameStateHeader(GetSaveFilePath(filename)));
    }

    // ================================

    private void SaveGame(SaveGameHeader Header)
    {
        if (!_MainLogic.CanSave)
        {
            return;
        }

        if (string.IsNullOrEmpty(Header.filename))
        {
            Log.Warning("Can't save because no filename was provided.");
            return;
        }
        // Set save version equal to managers context version
        Header.saveVersion = _SaveLoadManager.contextVersion;
        // Make sure directory exists
        Directory.CreateDirectory(_saveGameFolder);
        // The write is wrapped in a lambda so MainLogic decides when it runs; the file path and
        // header array are built only at that point, from the header's values then.
        _MainLogic.SaveGame(() => _SaveLoadManager.SaveGameState(GetSaveFilePath(Header.filename), ObjectArrayFromSaveGameHeader(Header)));
    }

    private string GetNewSaveFilename()
    {
        // Derived from the current time down to fractions of a second, so saves made moments apart
        // still get distinct names.
        return FormatTextUtils.FormatDateyyyyMMddHHmmssfffffff(DateTime.Now);
    }

    public string GetSaveFilePath(string filename)
    {
        // Example: filename "quick" gives the SaveGames folder path followed by /quick.save;
        // headers store names without the extension.
        return _saveGameFolder + "/" + filename + FILENAME_EXTENSION;
    }

    private SaveGameHeader SaveGameHeaderFromSLCMHeader(SaveLoadContextManager.Header slcmHeader)
    {
        try
        {
            // All save game header objects we need!
            object[] slcmHeaderObjects = slcmHeader.Parameters;
            SaveGameHeader Header = new SaveGameHeader();
            Header.saveVersion = slcmHeader.Version;
            // Indices 0 to 6 must match the order built in ObjectArrayFromSaveGameHeader;
            // difficulty travels as an int and is cast back to the enum.
            Header.Date = (DateTime)slcmHeaderObjects[0];
            Header.filename = (string)slcmHeaderObjects[1];
            Header.isUsed = (bool)slcmHeaderObjects[2];
            Header.playTime = (int)slcmHeaderObjects[3];
            Header.saveName = (string)slcmHeaderObjects[4];
            Header.gameplayLog = (string) slcmHeaderObjects[5];
            Header.Difficulty = (GamePlayerSettings.EDifficulty) (int) slcmHeaderObjects[6];

            return Header;
        }
        catch (Exception)
        {
            // Any bad cast, too-short array or null header yields null, which
            // GetSaveGameHeaderArray treats as a corrupt file.
            return null;
        }
    }

    public static object[] ObjectArrayFromSaveGameHeader(SaveGameHeader Header)
    {
        object[] args = {
            Header.Date,
            Header.filename,
            Header.isUsed,
            Header.playTime,
            Header.saveName,
            Header.gameplayLog,
            (int) Header.Difficulty
        };
        return args;
    }

    private void MoveToDeleteFolder(string filename, bool fullName)
    {
        if (!fullName)
        {
            filename += FILENAME_EXTENSION;
        }

        Directory.CreateDirectory(_deleteSaveGameFolder);
        try
        {
            // Any file of the same name already in the Delete folder is removed first, because
            // File.Move fails when the destination exists; failures of either step are ignored.
            File.Delete(_deleteSaveGameFolder + "/" + filename);

        }catch (Exception)
        {}
        
        try
        {
            File.Move(_saveGameFolder + "/" + filename, _deleteSaveGameFolder + "/" + filename);

        }catch (Exception)
        {}
    }

}
