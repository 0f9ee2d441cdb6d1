using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Print button for one structure type, showing a "new" mark until the pointer first passes over an
/// unlocked entry.
/// </summary>
public class UIPrintButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Action<UIPrintButton> onClick;
    public Action<UIPrintButton> onPointerEnter;
    public Action<UIPrintButton> onPointerExit;

    [SerializeField] private Button btnPrint;
    public Button BtnPrint { get { return btnPrint; } }

    [SerializeField] private Image imgNew;
    [SerializeField] private UIBlink blinker;

    [SerializeField] private Image imgStructure;
    public Image ImgStructure { get { return imgStructure; } }

    public PlayerStructures.IStructureTypePrintData data;
    public StructureSettings StructureSettings
    {
        get { return data != null ? data.structureSettings : null; }
    }

    /// <summary>
    /// Must be called once before clicks reach onClick; calling it again adds the listener a second
    /// time.
    /// </summary>
    public void Init()
    {
        btnPrint.onClick.AddListener(OnClick);
    }

    public void SetStructure( PlayerStructures.IStructureTypePrintData data )
    {
        this.data = data;

        // A null entry only hides the "new" mark; the previous icon stays on the image.
        if( data == null )
        {
            imgNew.gameObject.SetActive( false );
        }
        else
        {
            imgStructure.sprite = data.structureSettings.icon;
            imgNew.gameObject.SetActive( data.unlocked && !data.uiPrintEntrySeen );
            blinker.ResetTimers();
        }
    }

    public void OnClick()
    {
        if ( onClick != null )
        {
            onClick( this );
        }
    }

    public void OnPointerEnter( PointerEventData eventData )
    {
        // An empty slot (null data) has nothing to mark or describe, so its hover is ignored.
        if( data == null )
        {
            return;
        }
        // Hovering marks the entry as seen on the shared print data, so the mark stays off from
        // then on.
        if( data.unlocked && !data.uiPrintEntrySeen )
        {
            data.uiPrintEntrySeen = true;
            imgNew.gameObject.SetActive(!data.uiPrintEntrySeen);
        }

        if (onPointerEnter != null)
        {
            onPointerEnter( this );
        }
    }

    /// <summary>
    /// This is called when the mouse pointer is no longer over an object.
    /// </summary>
    public void OnPointerExit( PointerEventData eventData )
    {
        if (onPointerExit != null)
        {
            onPointerExit( this );
        }
    }
}
