/*
 * Shows a print building's structures as a three-tab grid of print buttons, and queues a print
 * when a button is clicked. A structure's uiPrintIndex picks both its tab and its slot: below 10
 * is tab 1, 10 to 19 is tab 2 and 20 or more is tab 3, and the tab's offset is subtracted to get
 * the button index. RebuildButtons lays out the grid whenever the building, the selected tab or
 * the available structures change, while Update re-tints each assigned button every frame
 * according to whether it can be queued. Hovering a button opens a pop-up with cost, time,
 * capacity and the print amplifier requirement, and subscribes to resource changes until the
 * pointer leaves. The block works only with keyboard input and hides itself for a gamepad.
 */
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBuildingPrintList : UIUnitControlBlock
{
    [SerializeField]
    [Header("Main")]
    Toggle tglFirstTab = null;
    [SerializeField]
    Image imgFirstTabSeen = null;
    [SerializeField]
    Toggle tglSecondTab = null;
    [SerializeField]
    Image imgSecondTabSeen = null;
    [SerializeField]
    Toggle tglThirdTab = null;
    [SerializeField]
    Image imgThirdTabSeen = null;
    [SerializeField]
    Image imgTabsBackground = null;
    [SerializeField]
    Sprite firstTabSelectedBackground = null;
    [SerializeField]
    Sprite secondTabSelectedBackground = null;
    [SerializeField]
    Sprite thirdTabSelectedBackground = null;

    /// <summary>
    /// These are the boundaries between tabs in uiPrintIndex units, and also the offsets subtracted
    /// to turn an index into a button slot; for example, index 13 on tab 2 maps to slot 3.
    /// </summary>
    const int SECOND_TAB_OFFSET = 10;
    const int THIRD_TAB_OFFSET = 20;

    [SerializeField]
    Transform grpPrintButtons = null;

    [SerializeField]
    [Header("Popup")]
    GameObject pnlPopUp = null;
    [SerializeField]
    TextMeshProUGUI txtStructureName = null;
    [SerializeField]
    TextMeshProUGUI txtStructureDescr = null;
    [SerializeField]
    TextMeshProUGUI[] txtStructureStatArray = null;
    [SerializeField]
    TextMeshProUGUI txtOmni = null;
    [SerializeField]
    UIBlinkSequencer seqOmni = null;
    [SerializeField]
    TextMeshProUGUI txtMulti = null;
    [SerializeField]
    UIBlinkSequencer seqMulti = null;
    [SerializeField]
    TextMeshProUGUI txtTime = null;
    [SerializeField]
    TextMeshProUGUI txtCapacity = null;
    [SerializeField]
    TextMeshProUGUI txtPrintamp = null;
    [SerializeField]
    UIBlinkSequencer seqPrintamp = null;
    [SerializeField]
    Image imgPrintamp = null;
    [SerializeField]
    Image imgDeployed = null;
    [SerializeField]
    Image imgNotRequired = null;
    [SerializeField]
    Sprite sprDeployed = null;
    [SerializeField]
    Sprite sprUndeployed = null;

    /// <summary>
    /// Print building whose structures are listed; SetBuilding assigns it and owns the subscription
    /// to its OnAvailableStructuresChanged.
    /// </summary>
    BuildingPrintControllerBase building = null;

    /// <summary>
    /// Button whose pop-up is open; RefreshPopUp and RefreshPopUpResources read its
    /// StructureSettings.
    /// </summary>
    UIPrintButton _hoveredButton = null;

    /// <summary>
    /// Buttons in hierarchy order; a button's position in this list is its slot index within a tab.
    /// </summary>
    private List<UIPrintButton> printButtonList = new List<UIPrintButton>();

    void Awake()
    {
        // Each toggle passes its tab number, 1 to 3, to a shared handler.
        tglFirstTab.onValueChanged.AddListener((bool val) => { tglTab_OnValueChanged(val, 1); });
        tglSecondTab.onValueChanged.AddListener((bool val) => { tglTab_OnValueChanged(val, 2); });
        tglThirdTab.onValueChanged.AddListener((bool val) => { tglTab_OnValueChanged(val, 3); });

        // Passing true includes inactive children, so buttons that an earlier layout hid are still
        // collected.
        printButtonList.AddRange(grpPrintButtons.GetComponentsInChildren<UIPrintButton>(true));

        for (int i = 0; i < printButtonList.Count; i++)
        {
            printButtonList[i].Init();
            // A null data makes RefreshButtons treat the button as an empty slot and skip it.
            printButtonList[i].data = null;
            printButtonList[i].onClick += ButtonOnClick;
            printButtonList[i].onPointerEnter += ButtonOnPointerEnter;
            printButtonList[i].onPointerExit += ButtonOnPointerExit;
        }

        // RebuildButtons returns at once while no building is set.
        RebuildButtons();
    }

    void Update()
    {
        if (GameLogic.isLoadingSaving)
        {
            return;
        }

        RefreshButtons();
    }

    void RefreshButtons()
    {
        UIPrintButton button;

        for (int i = 0; i < printButtonList.Count; i++)
        {
            button = printButtonList[i];
            if (button.data == null)
            {
                continue;
            }

            // Swaps between the normal and the disabled small icon according to
            // CanAddToPrintQueue, and assigns the sprite only when it differs.
            if (building.CanAddToPrintQueue(button.data))
            {
                if (button.ImgStructure.sprite != button.StructureSettings.smallIcon)
                {
                    button.ImgStructure.sprite = button.StructureSettings.smallIcon;
                }
            }
            else
            {
                if (button.ImgStructure.sprite != button.StructureSettings.disabledSmallIcon)
                {
                    button.ImgStructure.sprite = button.StructureSettings.disabledSmallIcon;
                }
            }
        }
    }

    void tglTab_OnValueChanged(bool val, int tab)
    {
        // Only a toggle turning on acts, and false values are ignored; any tab number other than 1
        // or 2 gets the third background.
        if (val)
        {
            if (tab == 1)
            {
                imgTabsBackground.sprite = firstTabSelectedBackground;
            }
            else if (tab == 2)
            {
                imgTabsBackground.sprite = secondTabSelectedBackground;
            }
            else
            {
                imgTabsBackground.sprite = thirdTabSelectedBackground;
            }
            RebuildButtons();
        }
    }

    /// <summary>
    /// Lights a tab's marker when at least one unlocked structure in that tab's index range has not
    /// been seen yet, using the same ranges as the layout; negative indexes count toward tab 1.
    /// </summary>
    void RefreshTabHighlight()
    {
        int uiPrintIndex = 0;

        bool[] tabSeenHighlight = new bool[3];

        foreach (var data in building.AvailableStructures)
        {
            if (data.unlocked)
            {
                uiPrintIndex = data.structureSettings.uiPrintIndex;

                if (data.unlocked && !data.uiPrintEntrySeen)
                {
                    if (uiPrintIndex < SECOND_TAB_OFFSET)
                    {
                        tabSeenHighlight[0] = true;
                    }
                    else if (SECOND_TAB_OFFSET <= uiPrintIndex && uiPrintIndex < THIRD_TAB_OFFSET)
                    {
                        tabSeenHighlight[1] = true;
                    }
                    else if (THIRD_TAB_OFFSET <= uiPrintIndex)
                    {
                        tabSeenHighlight[2] = true;
                    }
                }
            }
        }

        imgFirstTabSeen.gameObject.SetActive(tabSeenHighlight[0]);
        imgSecondTabSeen.gameObject.SetActive(tabSeenHighlight[1]);
        imgThirdTabSeen.gameObject.SetActive(tabSeenHighlight[2]);
    }

    void RebuildButtons()
    {
        if (building == null)
        {
            return;
        }

        int uiPrintIndex = 0;

        RefreshTabHighlight();

        // Finds whether tabs 2 and 3 hold any unlocked structure; the scan stops early once both
        // have been found.
        bool anyInTab2 = false;
        bool anyInTab3 = false;

        foreach (var data in building.AvailableStructures)
        {
            if (data.unlocked)
            {
                uiPrintIndex = data.structureSettings.uiPrintIndex;

                if (!anyInTab2 && SECOND_TAB_OFFSET <= uiPrintIndex && uiPrintIndex < THIRD_TAB_OFFSET)
                {
                    anyInTab2 = true;
                    if (anyInTab2)
                    {
                        if (anyInTab3)
                        {
                            break;
                        }
                    }
                }
                else if (!anyInTab3 && THIRD_TAB_OFFSET <= uiPrintIndex)
                {
                    anyInTab3 = true;
                    if (anyInTab2)
                    {
                        if (anyInTab3)
                        {
                            break;
                        }
                    }
                }
            }
        }

        // If the selected tab becomes empty, it automatically goes to Tab1
        if (tglSecondTab.isOn && !anyInTab2)
        {
            tglFirstTab.isOn = true;
            // When the first toggle turns on, its listener from Awake calls RebuildButtons again,
            // and that call lays out tab 1.
            return;
        }
        else if (tglThirdTab.isOn && !anyInTab3)
        {
            tglFirstTab.isOn = true;
            return;
        }

        // If the tab is empty, it becomes uninteractable
        tglSecondTab.interactable = anyInTab2;
        tglThirdTab.interactable = anyInTab3;

        int uiPrintObjUIPrintIndexOffset = 0;

        if (tglSecondTab.isOn)
        {
            uiPrintObjUIPrintIndexOffset = SECOND_TAB_OFFSET;
        }
        else if (tglThirdTab.isOn)
        {
            uiPrintObjUIPrintIndexOffset = THIRD_TAB_OFFSET;
        }

        // Holds one entry per button slot. Structures whose shifted index falls outside 0 to
        // Count-1 belong to another tab and are skipped, a later structure with the same slot
        // replaces an earlier one, and locked structures are placed too.
        PlayerStructures.IStructureTypePrintData[] datas = new PlayerStructures.IStructureTypePrintData[printButtonList.Count];
        foreach(var data in building.AvailableStructures)
        {
            uiPrintIndex = data.structureSettings.uiPrintIndex - uiPrintObjUIPrintIndexOffset;

            if (!(0 <= uiPrintIndex && uiPrintIndex < datas.Length))
            {
                continue;
            }

            datas[uiPrintIndex] = data;
        }

        PlayerStructures.IStructureTypePrintData printData;
        UIPrintButton printButton;
        for (int i = 0; i < printButtonList.Count; i++)
        {
            printData = datas[i];
            printButton = printButtonList[i];

            // An empty slot gets a null structure and a hidden print button.
            if (printData == null)
            {
                printButton.SetStructure(null);
                SetActive(printButton.BtnPrint.gameObject, false);
                continue;
            }

            printButton.SetStructure(printData);
            // A locked structure is still given to its button, but the print button stays hidden.
            if (printData.unlocked)
            {
                SetActive(printButton.BtnPrint.gameObject, true);
            }
            else
            {
                SetActive(printButton.BtnPrint.gameObject, false);
            }
        }
    }

    /// <summary>
    /// Calls SetActive only when the state actually changes.
    /// </summary>
    void SetActive(GameObject go, bool active)
    {
        if(go.activeSelf != active)
        {
            go.SetActive(active);
        }
    }

    public override void SetUnit(IUnit unit)
    {
        // With gamepad input, the whole block is hidden and no building is set.
        if(MainLogic.KeyboardInput)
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
        // The subscriptions and the full rebuild happen only when the building changes; passing
        // the same building again does nothing here.
        if (newBuilding != building)
        {
            if (building != null)
            {
                building.OnAvailableStructuresChanged -= OnAvailableStructuresChangedHandler;
            }

            building = newBuilding;

            if (newBuilding != null)
            {
                newBuilding.OnAvailableStructuresChanged += OnAvailableStructuresChangedHandler;

                RebuildButtons();

                RefreshButtons();
            }
        }

        // Clearing the building closes an open pop-up and drops its resource subscription.
        if (newBuilding == null && _hoveredButton != null)
        {
            ButtonOnPointerExit(_hoveredButton);
        }
    }

    void ButtonOnClick(UIPrintButton printButton)
    {
        if (building == null)
        {
            return;
        }

        // A click with no hovered button first opens the pop-up, so that RefreshPopUp has a
        // hovered button to read.
        if (_hoveredButton == null)
        {
            ButtonOnPointerEnter(printButton);
        }

        // The reason is tested with bitwise AND, so it is treated as flags; for blinking, a
        // missing amplification takes precedence over missing resources.
        var queueReasonError = building.CanAddToPrintQueueReason(printButton.data);

        if(queueReasonError == BuildingPrintControllerBase.ECanAddToPrintQueueReason.Yes)
        {
            // After the print is queued, RefreshPopUp redraws the capacity and amplifier state.
            building.AddToPrintQueue(printButton.data, out var element);

            RefreshPopUp();
        }
        else
        {
            UIManager.instance.ShowPrintWarning(queueReasonError);

            if((queueReasonError & BuildingPrintControllerBase.ECanAddToPrintQueueReason.MissingAmplification) == BuildingPrintControllerBase.ECanAddToPrintQueueReason.MissingAmplification)
            {
                seqPrintamp.StartBlink();
            }
            else if ((queueReasonError & BuildingPrintControllerBase.ECanAddToPrintQueueReason.MissingResources) == BuildingPrintControllerBase.ECanAddToPrintQueueReason.MissingResources)
            {
                var resources = GameLogic.instance.player.resources;
                var cost = printButton.StructureSettings.printCost;
                var availableResources = resources.usableResources;

                // Each resource short of the print cost blinks both its global counter and the
                // matching pop-up cost, and a resource that now suffices stops its pop-up blink;
                // for example, with 50 of A against a cost of 80, A blinks, and if B covers its
                // cost, B's blink stops.
                if (availableResources.resourceA < cost.resourceA)
                {
                    UIManager.instance.UIResourcesManager.StartBlink(GameResources.UsableResourceType.UsableResourceA);
                    seqOmni.StartBlink();
                }
                else if (seqOmni.IsBlinking)
                {
                    seqOmni.StopBlink();
                }

                if (resources.usableResources.resourceB < cost.resourceB)
                {
                    UIManager.instance.UIResourcesManager.StartBlink(GameResources.UsableResourceType.UsableResourceB);
                    seqMulti.StartBlink();
                }
                else if (seqMulti.IsBlinking)
                {
                    seqMulti.StopBlink();
                }
            }
        }
    }

    public void ButtonOnPointerEnter(UIPrintButton printButton)
    {
        pnlPopUp.SetActive(true);

        RefreshTabHighlight();

        _hoveredButton = printButton;

        txtStructureName.text = printButton.StructureSettings.localizedName;
        // The short description key is built from the structure's localizationKey under
        // Descriptions, with a Short suffix.
        txtStructureDescr.text = ScriptLocalization.Get($"Descriptions/{printButton.StructureSettings.localizationKey}Short");

        string[] baseStatsArray = printButton.StructureSettings.GetBaseStatsArray();

        // Exactly three stat lines are written: a missing stat clears its line and stats past the
        // third are not shown, so txtStructureStatArray needs at least three entries.
        for (int i = 0; i < 3; i++)
        {
            if (i < baseStatsArray.Length)
            {
                txtStructureStatArray[i].text = baseStatsArray[i];
            }
            else
            {
                txtStructureStatArray[i].text = string.Empty;
            }
        }

        // Keeps the cost colors live while the button is hovered; ButtonOnPointerExit removes this
        // handler, and the direct call below paints the current state.
        GameLogic.instance.player.resources.usableResourcesChanged += RefreshPopUpResources;

        RefreshPopUpResources(GameLogic.instance.player.resources, GameLogic.instance.player.resources.usableResources);

        RefreshPopUp();
    }

    void RefreshPopUp()
    {
        StructureSettings settings = _hoveredButton.StructureSettings;

        // The required amplifier's data comes from the global Printamp structure settings, and a
        // null result is shown as not required.
        TechCenterAmplificationData data = GameLogic.instance.gameSettings.Structure(EStructure.Printamp).GetSubsettings<TechCenterSubsettings>().GetAmplificationData(settings.RequireAmplification);

        if (data == null)
        {
            txtPrintamp.fontMaterial = UIManager.instance.matBlue;
            txtPrintamp.text = ScriptLocalization.Get("Common/NotRequired");

            if (imgPrintamp.enabled)
            {
                imgPrintamp.enabled = false;
            }

            if (imgDeployed.enabled)
            {
                imgDeployed.enabled = false;
            }

            if (!imgNotRequired.enabled)
            {
                imgNotRequired.enabled = true;
            }
        }
        else
        {
            txtPrintamp.text = data.localizedName;
            imgPrintamp.sprite = data.smallIcon;

            if (!imgPrintamp.enabled)
            {
                imgPrintamp.enabled = true;
            }

            if (!imgDeployed.enabled)
            {
                imgDeployed.enabled = true;
            }

            if (imgNotRequired.enabled)
            {
                imgNotRequired.enabled = false;
            }

            // Shown in blue with the deployed mark when at least one amplifier of that type is
            // operational, and in red with the undeployed mark otherwise.
            if (GameLogic.instance.player.structures.operationalPrintAmplifications[data.Amplification] > 0)
            {
                txtPrintamp.fontMaterial = UIManager.instance.matBlue;
                imgDeployed.sprite = sprDeployed;
            }
            else
            {
                txtPrintamp.fontMaterial = UIManager.instance.matRed;
                imgDeployed.sprite = sprUndeployed;
            }
        }

        // The print time is truncated to whole seconds before formatting.
        int timeInSeconds = (int)settings.printTimeInSeconds;

        txtTime.text = timeInSeconds.SecondsToDigitime();

        txtCapacity.text = settings.structureCapacity.ToString();

        // Capacity turns red when the player's structure capacity cannot take this structure's
        // amount.
        if (GameLogic.instance.player.structures.CanAddToStructuresCapacity(settings.structureCapacity))
        {
            txtCapacity.fontMaterial = UIManager.instance.matBlue;
        }
        else
        {
            txtCapacity.fontMaterial = UIManager.instance.matRed;
        }
    }

    void RefreshPopUpResources(PlayerResources resources, UsableResources available)
    {
        // Returns when nothing is hovered or the hovered button has no settings.
        if (_hoveredButton == null || _hoveredButton.StructureSettings == null)
        {
            return;
        }

        UsableResources cost = _hoveredButton.StructureSettings.printCost;

        var availableResources = resources.usableResources;
        // A cost above the available amount is shown in red, otherwise in blue; N0 prints whole
        // numbers with group separators, so 1500 shows as 1,500 under an English culture.
        if (availableResources.resourceA < cost.resourceA)
        {
            txtOmni.fontSharedMaterial = UIManager.instance.matRed;
        }
        else
        {
            txtOmni.fontSharedMaterial = UIManager.instance.matBlue;
        }
        txtOmni.text = cost.resourceA.ToString("N0");

        if (resources.usableResources.resourceB < cost.resourceB)
        {
            txtMulti.fontSharedMaterial = UIManager.instance.matRed;
        }
        else
        {
            txtMulti.fontSharedMaterial = UIManager.instance.matBlue;
        }

        txtMulti.text = cost.resourceB.ToString("N0");
    }

    public void ButtonOnPointerExit(UIPrintButton printButton)
    {
        // Closing the pop-up also drops the resource subscription and stops all three blink
        // sequences, so none keeps running for a button that is no longer shown.
        pnlPopUp.SetActive(false);

        _hoveredButton = null;

        GameLogic.instance.player.resources.usableResourcesChanged -= RefreshPopUpResources;

        if (seqOmni.IsBlinking)
        {
            seqOmni.StopBlink();
        }

        if (seqMulti.IsBlinking)
        {
            seqMulti.StopBlink();
        }

        if (seqPrintamp.IsBlinking)
        {
            seqPrintamp.StopBlink();
        }
    }

    /// <summary>
    /// A change in the available structures lays out the grid again, re-tints the buttons and, if
    /// the pop-up is open, refreshes it for the hovered structure.
    /// </summary>
    void OnAvailableStructuresChangedHandler(BuildingPrintControllerBase building, IEnumerable<PlayerStructures.IStructureTypePrintData> availableStructureData)
    {
        RebuildButtons();

        RefreshButtons();

        if (pnlPopUp.activeSelf)
        {
            RefreshPopUp();
        }
    }
}
