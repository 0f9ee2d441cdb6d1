/*
 * Save slot row for quick saves that reuses the base row's labels but also has a shortcut label,
 * and leaves the name label alone. Its header setter and SaveGame write date and play time through
 * the base setters, which also update the header.
 */
using System;
using TMPro;
using UnityEngine;


/// <summary>
/// Items belongs to panel with save games.
/// </summary>
public class QuickSaveItem : SaveGameItem
{
    [SerializeField]
    private TextMeshProUGUI _txtShortcut;
    #region Public parameters

    /// <summary>
    /// Reads and writes the shortcut label; with no label assigned it reads empty and ignores
    /// writes.
    /// </summary>
    public string TxtShortcut
    {
        get { return _txtShortcut != null ? _txtShortcut.text : string.Empty; }
        set { if (_txtShortcut != null) _txtShortcut.text = value; }
    }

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

    public override void SaveGame(string name, int playTime, GamePlayerSettings.EDifficulty Difficulty)
    {
        Header.isUsed       = true;
        DateAndTime         = DateTime.Now;
        PlayTime            = playTime;
        Header.Difficulty   = Difficulty;

    }
}
