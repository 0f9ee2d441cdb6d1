/*
 * Row in a save slot list that mirrors a SaveGameHeader onto text labels and a difficulty image.
 * Setting Header copies a used slot's date, name and play time through protected setters, each
 * writing both the header field and its label; an unused slot is blanked by DeleteGame. Pointer
 * presses are passed to whoever subscribes to OnMouseButtonDown.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// Items belongs to panel with save games.
/// </summary>
[RequireComponent(typeof(Toggle))]
public class SaveGameItem : MonoBehaviour, IPointerDownHandler
{
    [SerializeField]
    protected TextMeshProUGUI _txtName;

    [SerializeField]
    protected TextMeshProUGUI _txtDate;

    [SerializeField]
    protected TextMeshProUGUI _txtTime;

    [SerializeField]
    protected TextMeshProUGUI _txtPlayTime;

    [SerializeField]
    protected Image _imgDifficulty;

    [SerializeField]
    protected Toggle _tglSaveGame;
    /// <summary>
    /// Invoked from OnPointerDown with this row and the press event; may be left null.
    /// </summary>
    public Action<SaveGameItem, PointerEventData> OnMouseButtonDown;

    #region Private parameters

    protected SaveGameHeader _Header;

    #endregion

    #region Public parameters

    public string DisplayedName
    {
        get  { return _txtName != null  ? _txtName.text : string.Empty; }
    }

    public Sprite DifficultySprite
    {
        get { return _imgDifficulty != null ? _imgDifficulty.sprite : null;  }
        set { if (_imgDifficulty != null) _imgDifficulty.sprite = value; }
    }

    public Toggle SaveGameToggle
    {
        get { return _tglSaveGame; }
    }

    public virtual SaveGameHeader Header
    {
        // Created lazily so the protected setters and DeleteGame always have a header to write
        // into.
        get
        {
            if (_Header == null)
                _Header = new SaveGameHeader();

            return _Header;
        }
        set
        {
            // The value must not be null, since isUsed is read right after.
            _Header = value;

            if (_Header.isUsed)
            {
                DateAndTime = _Header.Date;
                SaveName    = _Header.saveName;
                PlayTime    = _Header.playTime;             
            }
            else
            {
                DeleteGame();
            }
        }
    }

    protected DateTime DateAndTime
    {
        set
        {
            Header.Date         = value;
            _txtDate.text       = FormatTextUtils.FormatShortDate(value);
            _txtTime.text       = FormatTextUtils.FormatTimeHHmm(value);
        }

    }

    protected string SaveName
    {
        set
        {
            Header.saveName     = value;
            _txtName.text       = value;
        }
    }

    protected int PlayTime
    {
        set
        {
            Header.playTime     = value;
            // Integer division by 60 before formatting: 150 becomes 2, the remainder dropped.
            _txtPlayTime.text   = FormatTextUtils.FormatTime_HHmm(value / 60);
        }
    }

    #endregion
    
    public void Rename(string saveName)
    {
        SaveName = saveName;
    }
    public virtual void SaveGame(string name, int playTime, GamePlayerSettings.EDifficulty Difficulty)
    {
        // Marks the slot used, then stamps the current local time; each setter below writes its
        // header field and its label.
        Header.isUsed       = true;
        DateAndTime         = DateTime.Now;
        SaveName            = name;
        PlayTime            = playTime;
        Header.Difficulty   = Difficulty;
    }

    public void DeleteGame()
    {
        // Blanks the date, time and play-time labels; the name label, difficulty image and other
        // header fields keep their values.
        _txtDate.text       = "-- -- ----";
        _txtTime.text       = "-- --";
        _txtPlayTime.text   = "-- --";
        Header.isUsed       = false;
    }

    #region Events
    public void OnPointerDown(PointerEventData eventData)
    {
        if (OnMouseButtonDown != null)
            OnMouseButtonDown(this, eventData);
    }
    #endregion


}
