/*
 * Shows the selected building's print queue for controller input. The player steps through the
 * filled slots with the D-pad and removes the chosen one with the Y button. SetUnit passes the
 * unit to SetBuilding, which moves the queue and timer subscriptions, clears the selection and
 * rebuilds the slots. Each queue change keeps the selection within the new queue length before
 * rebuilding. The selected slot is marked by making its queue button non-interactable, and
 * removing the first element waits for a confirmation dialog tracked in dataToCancel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class UIConsolePrintQueue : UIUnitControlBlock
{
    /// <summary>
    /// One slot: idle and active panels, the Button whose interactable flag marks the D-pad
    /// selection, and the icon that asks to remove the slot's element when clicked.
    /// </summary>
    [Serializable]
    private struct ButtonData
    {
        public GameObject pnlIdle;
        public GameObject pnlActive;
        public Button btnQueue;
        public UIButtonStructureIcon structureButtonIcon;
        public ButtonData(GameObject idle, GameObject active, Button btn, UIButtonStructureIcon sbi)
        {
            pnlIdle = idle;
            pnlActive = active;
            btnQueue = btn;
            structureButtonIcon = sbi;
        }
    }

    [SerializeField]
    private TMPro.TextMeshProUGUI txtDisplayName;

    [SerializeField]
    private TMPro.TextMeshProUGUI txtTimer;

    [SerializeField]
    private Slider sliPrintingBar;

    [SerializeField]
    private ButtonData[] buttons = new ButtonData[BuildingPrintControllerBase.PRINT_QUEUE_MAX_COUNT];

    private BuildingPrintControllerBase building;

    private Dictionary<ButtonData, BuildingPrintControllerBase.PrintQueueElement> buttonDataDict = new Dictionary<ButtonData, BuildingPrintControllerBase.PrintQueueElement>();

    /// <summary>
    /// Element waiting on the cancel dialog. While it is set, the Y button opens no second dialog.
    /// </summary>
    private BuildingPrintControllerBase.PrintQueueElement? dataToCancel = null;

    /// <summary>
    /// Selected slot index, or -1 for none. It holds 0 until SetBuilding first calls
    /// DeselectQueueItem.
    /// </summary>
    private int selected;

    void Awake()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            var bd = buttons[i];
            buttonDataDict.Add(bd, new BuildingPrintControllerBase.PrintQueueElement(0, null));
            int indexCopy = i; //save i as copy value, * i is needed in lambda method while foreach variable isnt
            bd.structureButtonIcon.onClick += (_button) => RemoveFromPrintQueue(indexCopy);
        }
        RebuildButtons();
    }

    void Update()
    {
        // Input is ignored while a game is loading or saving.
        if (GameLogic.isLoadingSaving)
        {
            return;
        }

        // With three queued elements, Right walks -1, 0, 1, 2, -1. Past the last element it drops
        // the selection instead of wrapping to 0.
        if (DPadController.rightBtnDown) //right
        {
            if (selected == -1)
            {
                selected = 0;
            }
            else
            {
                // The slot being left gets its interactable flag back before the index moves.
                buttons[selected].btnQueue.interactable = true;
                selected++;
                if (selected >= building.printQueue.Count())
                {
                    selected = -1;
                }
            }
            if (selected >= 0)
            {
                buttons[selected].btnQueue.interactable = false;
            }
        }
        else if (DPadController.leftBtnDown) //left
        {
            // Left from no selection jumps to the last element and walks down to -1: with three
            // elements it goes -1, 2, 1, 0, -1. An empty queue gives -1 here, and the selected >=
            // 0 check below then skips marking.
            if (selected == -1)
            {
                selected = building.printQueue.Count() - 1;
            }
            else
            {
                buttons[selected].btnQueue.interactable = true;
                selected--;
                if (selected < 0)
                {
                    selected = -1;
                }
            }
            if (selected >= 0)
            {
                buttons[selected].btnQueue.interactable = false;
            }
        }

        // Y is ignored while a radial menu is open or a confirmation is pending, and it only acts
        // on a selection inside the current queue.
        if (InputManager.GetControllerButtonDown("ButtonY") && !RadialMenuCon.isAnyRadialMenuShown)
        {
            if (dataToCancel == null)
            {
                if (0 <= selected && selected < building.printQueue.Count())
                {
                    RemoveFromPrintQueue(selected);
                }
            }
        }
    }

    public override void SetUnit(IUnit unit)
    {
        if (MainLogic.KeyboardInput)
        {
            // This block serves controller input only, and UIBuildingPrintQueue turns itself off
            // in the other case.
            gameObject.SetActive(false);
        }
        else
        {
            SetBuilding(unit as BuildingPrintControllerBase);
        }
    }

    void SetBuilding(BuildingPrintControllerBase newBuilding)
    {
        if (newBuilding != building)
        {
            if (building != null)
            {
                building.printQueueChanged -= BuildingPrintControllerBase_printQueueChanged;
                building.printTimeLeftSecsChanged -= RefreshTime;
            }
            building = newBuilding;
            if (building != null)
            {
                building.printQueueChanged += BuildingPrintControllerBase_printQueueChanged;
                building.printTimeLeftSecsChanged += RefreshTime;
                RefreshTime(building, building.printTimeLeft);
                // An empty queue gets the idle placeholder, because
                // UpdatePrintingProgressAndButtons only writes the name when the queue has
                // elements.
                if (building.printQueue.Count() == 0)
                {
                    RefreshPlaceholder();
                }
                // The previous index pointed into another building's queue, so the selection is
                // dropped.
                DeselectQueueItem();
            }
            UpdatePrintingProgressAndButtons(building == null ? null : building.printQueue);
        }
    }

    void RefreshTime(BuildingPrintControllerBase bpcb, float time)
    {
        if (bpcb != null)
        {
            // Progress follows isPrinting rather than the queue length. printTime 20 and
            // printTimeLeft 5.5 fill the bar to 1 - 5/20 = 0.75.
            if (bpcb.isPrinting)
            {
                sliPrintingBar.value = 1.0f - Mathf.Floor(bpcb.printTimeLeft) / (float)bpcb.printTime;
                txtTimer.text = time.SecondsToDigitime();
            }
            else
            {
                sliPrintingBar.value = 1.0f;
                txtTimer.text = "00:00";
            }
        }
    }

    void UpdatePrintingProgressAndButtons(IEnumerable<BuildingPrintControllerBase.PrintQueueElement> printQueue)
    {
        if (printQueue != null && printQueue.Any())
        {
            txtDisplayName.text = printQueue.First().structureData.structureSettings.localizedName;
        }
        RebuildButtons();
    }


    void RebuildButtons()
    {
        if (building != null)
        {
            int count = building.printQueue.Count();
            for (int i = 0; i < buttons.Length; i++)
            {
                var bd = buttons[i];
                if (i < count)
                {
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
                    bd.structureButtonIcon.SetStructureSettings(ss);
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
                    bd.structureButtonIcon.SetStructureSettings(null);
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
                bd.structureButtonIcon.SetStructureSettings(null);
            }
        }
    }

    void RemoveFromPrintQueue(int index)
    {
        if (building != null)
        {
            var data = building.printQueue.ElementAt(index);
            // The first element waits for confirmation, since the dialog warns that invested
            // resources are lost. Other elements are removed at once.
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
                // Checked again at answer time because the building may refuse the removal by
                // then.
                if (building.CanRemoveFromPrintQueue(dataToCancel.Value))
                {
                    building.RemoveFromPrintQueue(dataToCancel.Value);
                }
            }
        }
        // Cleared on both answers, which also lets the Y button act again.
        dataToCancel = null;
    }

    void DeselectQueueItem()
    {
        // Only indexes inside the slot array get their flag restored, so -1 is simply reset.
        if (0 <= selected && selected < buttons.Count())
        {
            buttons[selected].btnQueue.interactable = true;
        }
        selected = -1;
    }

    void BuildingPrintControllerBase_printQueueChanged(BuildingPrintControllerBase building, IEnumerable<BuildingPrintControllerBase.PrintQueueElement> printQueue)
    {
        int count;
        // Keeps the selection valid for the new queue. An empty queue drops it and shows the
        // placeholder. A selection past the end moves to the last element, so selected 3 with the
        // queue shrunk to 2 becomes 1.
        if (selected >= 0)
        {
            count = building.printQueue.Count();
            if (count == 0)
            {
                RefreshPlaceholder();
                buttons[selected].btnQueue.interactable = true;
                selected = -1;
            }
            else if (selected >= count)
            {
                buttons[selected].btnQueue.interactable = true;
                selected = count - 1;
                buttons[selected].btnQueue.interactable = false;
            }
        }
        else if (building.printQueue.Count() == 0)
        {
            // With no selection, only the empty-queue placeholder needs updating.
            RefreshPlaceholder();
        }
        UpdatePrintingProgressAndButtons(printQueue);
        // A pending confirmation is dropped, so answering that dialog later removes nothing.
        dataToCancel = null;
    }

    void RefreshPlaceholder() //If queue is empty set progressbar value to full and progressbar name to "Printer Idle"
    {
        txtDisplayName.text = I2.Loc.ScriptLocalization.Get("Common/PrinterIdle");
        txtTimer.text = "00:00";
        sliPrintingBar.value = 1.0f;
    }
}
