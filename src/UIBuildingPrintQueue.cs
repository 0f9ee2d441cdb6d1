/*
 * Shows the selected printing building's queue when keyboard input is active, and lets the player
 * remove queued elements by clicking their slots. SetUnit passes the unit to SetBuilding.
 * SetBuilding moves the queue-changed and timer subscriptions to the new building, sets the active
 * or idle panel at once, and rebuilds the slot buttons. Later queue changes arrive through the
 * event handler, which animates between the two panels and rebuilds the slots again. Removing the
 * first element goes through a confirmation dialog. The element waiting on that dialog is kept in
 * dataToCancel until the dialog answers or the queue changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class UIBuildingPrintQueue : UIUnitControlBlock
{
    /// <summary>
    /// One queue slot: the panel shown when the slot is empty, the panel shown when it holds an
    /// element, and the icon button that asks to remove that element when clicked.
    /// </summary>
    [Serializable]
    private struct ButtonData
    {
        public GameObject pnlIdle;
        public GameObject pnlActive;
        public UIButtonStructureIcon button;
        public ButtonData(GameObject idle, GameObject active, UIButtonStructureIcon b)
        {
            pnlIdle = idle;
            pnlActive = active;
            button = b;
        }
    }

    [SerializeField]
    private UIFader activePanelFader;

    [SerializeField]
    private UIFader idlePanelFader;

    [SerializeField]
    private TMPro.TextMeshProUGUI txtDisplayName;

    [SerializeField]
    private TMPro.TextMeshProUGUI txtTimer;

    [SerializeField]
    private Slider sliPrintingBar;

    [SerializeField]
    private UIPanelSlide firstButtonSlide;

    /// <summary>
    /// Slot i mirrors the element at position i of the building's queue, and slots past the queue
    /// length show their idle panel.
    /// </summary>
    [SerializeField]
    private ButtonData[] buttons = new ButtonData[BuildingPrintControllerBase.PRINT_QUEUE_MAX_COUNT];

    private BuildingPrintControllerBase building;

    /// <summary>
    /// Keyed by the slot struct's value, so Add in Awake throws if two slots hold the same three
    /// references. Filled slots get their value refreshed in RebuildButtons, while emptied slots
    /// keep the element they last held.
    /// </summary>
    private Dictionary<ButtonData, BuildingPrintControllerBase.PrintQueueElement> buttonDataDict = new Dictionary<ButtonData, BuildingPrintControllerBase.PrintQueueElement>();

    /// <summary>
    /// Queue element waiting on the cancel dialog, or null when no dialog is pending. It is cleared
    /// on every queue change, so a dialog answered after the queue changed removes nothing.
    /// </summary>
    private BuildingPrintControllerBase.PrintQueueElement? dataToCancel = null;

    void Awake()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            var bd = buttons[i];
            buttonDataDict.Add(bd, new BuildingPrintControllerBase.PrintQueueElement(0, null));            
            int indexCopy = i; //save i as copy value, * i is needed in lambda method while foreach variable isnt
            // Clicking slot i asks to remove whatever sits at queue position i when clicked, not a
            // fixed element, so the same button follows later shifts in the queue.
            bd.button.onClick += (_button) => RemoveFromPrintQueue(indexCopy);
        }
        // No building is set yet during Awake, so this rebuild shows every slot idle.
        RebuildButtons();
    }

    void RefreshTime(BuildingPrintControllerBase bpcb, float time)
    {
        if (bpcb != null)
        {
            if (bpcb.printQueue.Count() > 0)
            {
                // Progress counts whole seconds left: printTime 10 and printTimeLeft 3.7 give 1 -
                // 3/10 = 0.7. The label instead uses the time argument passed in by the timer
                // event.
                sliPrintingBar.value = 1.0f - Mathf.Floor(bpcb.printTimeLeft) / (float)bpcb.printTime;
                txtTimer.text = time.SecondsToDigitime();
            }
            else
            {
                // An empty queue shows a full bar and a zero timer.
                sliPrintingBar.value = 1.0f;
                txtTimer.text = "00:00";
            }
        }
    }

    public override void SetUnit(IUnit unit)
    {
        // This block serves keyboard input only, and UIConsolePrintQueue turns itself off in this
        // case.
        if (MainLogic.KeyboardInput)
        {
            SetBuilding(unit as BuildingPrintControllerBase);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void SetBuilding(BuildingPrintControllerBase newBuilding)
    {
        // Reselecting the same building does nothing, which keeps its event handlers from being
        // added twice.
        if (newBuilding != building)
        {
            if (building != null)
            {
                // Unsubscribing the previous building stops its queue and timer events from
                // updating this panel after the selection moves on.
                building.printQueueChanged -= BuildingPrintControllerBase_printQueueChanged;
                building.printTimeLeftSecsChanged -= RefreshTime;
            }
            building = newBuilding;
            if (building != null)
            {
                building.printQueueChanged += BuildingPrintControllerBase_printQueueChanged;
                building.printTimeLeftSecsChanged += RefreshTime;
                RefreshTime(building, building.printTimeLeft);
                if (building.printQueue.Count() > 0)
                {
                    // Panel states are set here through ResetFade and ResetPosition alone, with no
                    // fade tasks queued, unlike the queue-changed handler.
                    activePanelFader.ResetFade(1.0f);
                    if (!activePanelFader.gameObject.activeSelf)
                    {
                        activePanelFader.gameObject.SetActive(true);
                    }
                    firstButtonSlide.ResetPosition(false);
                    idlePanelFader.ResetFade(0.0f);
                }
                else
                {
                    activePanelFader.ResetFade(0.0f);
                    firstButtonSlide.ResetPosition(true);
                    idlePanelFader.ResetFade(1.0f);
                    if (!idlePanelFader.gameObject.activeSelf)
                    {
                        idlePanelFader.gameObject.SetActive(true);
                    }                    
                }
            }
            // A null building passes a null queue, which leaves the name text untouched and turns
            // every slot idle.
            UpdatePrintingProgressAndButtons(building == null ? null : building.printQueue);
        }
    }

    void UpdatePrintingProgressAndButtons(IEnumerable<BuildingPrintControllerBase.PrintQueueElement> printQueue)
    {
        if (printQueue != null && printQueue.Any())
        {
            // The label takes the name of the queue's first element, and an empty or null queue
            // leaves the previous name in place.
            txtDisplayName.text = printQueue.First().structureData.structureSettings.localizedName;            
        }
        RebuildButtons();
    }


    void RebuildButtons()
    {
        if (building != null)
        {
            // With 2 queued elements and, say, 5 slots, slots 0 and 1 show their active panel and
            // the element's icon, and slots 2 to 4 show the idle panel with no settings.
            int count = building.printQueue.Count();
            for (int i = 0; i < buttons.Length; i++)
            {
                var bd = buttons[i];
                if (i < count)
                {
                    // activeSelf is checked first so SetActive runs only when the state actually
                    // differs.
                    if (!bd.pnlActive.activeSelf)
                    {
                        bd.pnlActive.SetActive(true);
                    }
                    if (bd.pnlIdle.activeSelf)
                    {
                        bd.pnlIdle.SetActive(false);
                    }
                    buttonDataDict[bd] = building.printQueue.ElementAt(i);
                    var ss = buttonDataDict[bd].structureData.structureSettings;
                    bd.button.SetStructureSettings(ss);
                }
                else
                {
                    if (bd.pnlActive.activeSelf)
                    {
                        bd.pnlActive.SetActive(false);
                    }
                    if (!bd.pnlIdle.activeSelf)
                    {
                        bd.pnlIdle.SetActive(true);
                    }
                    bd.button.SetStructureSettings(null);
                }
            }
        }
        else
        {
            foreach (var bd in buttons)
            {
                if (bd.pnlActive.activeSelf)
                {
                    bd.pnlActive.SetActive(false);
                }
                if (!bd.pnlIdle.activeSelf)
                {
                    bd.pnlIdle.SetActive(true);
                }
                bd.button.SetStructureSettings(null);
            }
        }
    }

    void RemoveFromPrintQueue(int index)
    {
        if (building != null)
        {
            // ElementAt throws if index is at or past the queue length.
            var data = building.printQueue.ElementAt(index);
            // Position 0 waits for confirmation, since that dialog warns that invested resources
            // are lost. Later positions are removed at once.
            if (index == 0)
            {
                dataToCancel = data;
                UIManager.instance.ShowMessageBox(WarningType.UnitControl, $"{I2.Loc.ScriptLocalization.Get("Dialog/ConfirmConstructionCancel")} {I2.Loc.ScriptLocalization.Get("Dialog/InvestedResourcesLost")}", I2.Loc.ScriptLocalization.Get("Dialog/Confirm"), I2.Loc.ScriptLocalization.Get("Dialog/Cancel"), ConfirmRemovalFromQueue);
            }
            else
            {
                building.RemoveFromPrintQueue(data);
            }
        }
    }

    void ConfirmRemovalFromQueue(bool ok)
    {
        if (ok && building != null)
        {
            if (dataToCancel != null)
            {
                // The stored element is checked again because the building may no longer allow its
                // removal by the time the player answers.
                if (building.CanRemoveFromPrintQueue(dataToCancel.Value))
                {
                    building.RemoveFromPrintQueue(dataToCancel.Value);
                }
            }
        }
        // Cleared on both answers, so a later dialog never acts on an old element.
        dataToCancel = null;
    }

    void BuildingPrintControllerBase_printQueueChanged(BuildingPrintControllerBase building, IEnumerable<BuildingPrintControllerBase.PrintQueueElement> printQueue)
    {
        // When the queue becomes empty and the active panel is showing, the active panel fades
        // out, the first slot slides and the idle panel fades in. The reverse runs when elements
        // are present and the idle panel is showing.
        if (printQueue.Count() == 0)
        {
            if (activePanelFader.gameObject.activeSelf)
            {
                // Each transition first snaps both faders to their start values, so the queued
                // fade tasks begin from a known state.
                activePanelFader.ResetFade(1.0f);
                activePanelFader.AddFadeTask(1.0f, 0.0f, 0.1f, 0.0f);
                firstButtonSlide.StartSlide(false);
                idlePanelFader.ResetFade(0.0f);
                idlePanelFader.AddFadeTask(0.0f, 1.0f, 0.2f, 0.4f);
            }
        }
        else
        {
            RefreshTime(building, building.printTimeLeft);
            if (idlePanelFader.gameObject.activeSelf)
            {
                idlePanelFader.ResetFade(1.0f);
                idlePanelFader.AddFadeTask(1.0f, 0.0f, 0.1f, 0.0f);
                firstButtonSlide.StartSlide(true);
                activePanelFader.ResetFade(0.0f);
                activePanelFader.AddFadeTask(0.0f, 1.0f, 0.2f, 0.4f);
            }
        }
        UpdatePrintingProgressAndButtons(printQueue);
        // Any pending confirmation is dropped because the queue it was chosen from has changed.
        dataToCancel = null;
    }
}
