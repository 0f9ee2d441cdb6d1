using System;
using UnityEngine;


/// <summary>
/// The auto-save slot of the save window. The game names and writes the auto save itself, so the
/// slot shows its date and play time under a fixed label.
/// </summary>
public class AutoSaveItem : SaveGameItem
{
    #region Public parameters

    public override SaveGameHeader Header
    {
        get
        {
            if (_Header == null)
                _Header = new SaveGameHeader();

            return _Header;
        }
        set
        {
            _Header = value;

            // The name label keeps the slot's fixed title; the header's save name is not shown.
            if (_Header.isUsed)
            {
                DateAndTime             = _Header.Date;
                PlayTime                = _Header.playTime;
            }
            else
            {
                DeleteGame();
            }
        }
    }

    #endregion

    /// <summary>
    /// The name argument is ignored; only date, play time and difficulty are recorded.
    /// </summary>
    public override void SaveGame(string name, int playTime, GamePlayerSettings.EDifficulty Difficulty)
    {
        Header.isUsed       = true;
        DateAndTime         = DateTime.Now;
        PlayTime            = playTime;
        Header.Difficulty   = Difficulty;
    }
}
