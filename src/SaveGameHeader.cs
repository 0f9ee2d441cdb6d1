/*
 * Plain data record describing one save slot, filled and read by the save slot rows.
 */
using System;
using UnityEngine;

public class SaveGameHeader 
{
    public int          saveVersion;
    /// <summary>
    /// False marks an empty slot, which the rows blank.
    /// </summary>
    public bool         isUsed;
    public string       saveName;
    public DateTime     Date;
    public int          playTime;
    public string       filename;
    public string       gameplayLog;
    public GamePlayerSettings.EDifficulty Difficulty;
    public SaveGameHeader() {}
}
