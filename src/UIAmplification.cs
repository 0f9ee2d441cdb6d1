/*
 * Drives the tech center's amplification panel, switching between an undeployed picker, a
 * deploying countdown and a deployed summary according to the tech center's DeployState. SetUnit
 * moves the event subscriptions to the new TechCenterController and to the player's structures,
 * then pulls the current state; after that, the subscribed handlers call Refresh or RefreshTimer,
 * or re-mark the buttons, as events arrive. Hovering or navigating to an amp button fills a pop-up
 * with that amp's structures and title, and clicking passes the amp's data to the sliding deploy
 * block. With a gamepad, ButtonY enters a selection mode that enables grid navigation and holds
 * one camera lock until the mode is left.
 */
using AL.SoundManager;
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAmplification : UIUnitControlBlock
{
    /// <summary>
    /// Common
    /// </summary>

    [Header("Common")]
    [SerializeField] GameObject pnlBuildings;

    [SerializeField] GameObject pnlPlaceholder;

    /// <summary>
    /// Undeployed
    /// </summary>

    [Header("Undeployed panel")]
    [SerializeField] GameObject pnlUndeployed;

    [SerializeField] UIAmpButton[] ampButtons;

    [SerializeField] GameObject pnlControllerInput;

    /// <summary>
    /// Deploying
    /// </summary>

    [Header("Deploying panel")]
    [SerializeField] GameObject pnlDeploying;

    [SerializeField] TextMeshProUGUI txtDeployingAmpName;

    [SerializeField] TextMeshProUGUI txtTimer;

    [SerializeField] Slider sliTimer;

    /// <summary>
    /// Deployed
    /// </summary>

    [Header("Deployed panel")]
    [SerializeField] GameObject pnlDeployed;

    [SerializeField] TextMeshProUGUI txtDeployedAmpName;


    /// <summary>
    /// Pop up deploy
    /// </summary>

    [Header("Deploy panel")]
    [SerializeField] UISlidingBlock uiSlidingBlock;

    /// <summary>
    /// Pop up
    /// </summary>

    [Header("Pop up")]
    [SerializeField] GameObject pnlPopUp;

    [SerializeField] TextMeshProUGUI txtAmpName;

    /// <summary>
    /// Set by SetUnit. Refresh and RefreshTimer are reached only from SetUnit after its null check,
    /// or from handlers subscribed on this object, so they can read it directly.
    /// </summary>
    TechCenterController _tcc = null;

    /// <summary>
    /// Button whose pop-up is open, or null when the pop-up is closed; while undeployed, Refresh
    /// uses it to keep the title line in step.
    /// </summary>
    UIAmpButton _shownBtn = null;

    /// <summary>
    /// Changed only by Controller_SetSelectionMode, which keeps the camera lock count paired with
    /// it.
    /// </summary>
    bool _selectionMode = false;

    [SerializeField] UIConsoleGridNavigator uiConsoleGridNavigator;

    [Header("Other")]
    [SerializeField] UIImageObject[] imgoBuildingsSmall = new UIImageObject[5];

    [SerializeField] UIImageObject[] imgoBuildings = new UIImageObject[5];

    [SerializeField] UIAmpStructure[] uiAmpStructures = new UIAmpStructure[5];

    void Awake()
    {
        // The navigator starts disabled because selection mode starts off; moving its selection
        // previews the newly selected button through Controller_OnSelectedChanged.
        uiConsoleGridNavigator.enabled = _selectionMode;

        uiConsoleGridNavigator.OnSelectedChanged += Controller_OnSelectedChanged;
    }

    void Update()
    {
        // Gamepad handling is skipped during load and save, when keyboard input is active, and
        // once an amplification is deploying or deployed, because Refresh hides the picker in
        // those states.
        if (GameLogic.isLoadingSaving)
        {
            return;
        }

        if (MainLogic.KeyboardInput)
        {
            return;
        }

        if (_tcc.DeployState != TechCenterController.EDeployState.NotDeployed)
        {
            return;
        }

        // In selection mode, ButtonY opens the deploy block for the button at the navigator's
        // Selected index and disables navigation, and ButtonB turns navigation back on without
        // leaving selection mode; both presses are ignored while any radial menu is shown.
        if (_selectionMode)
        {
            if (!RadialMenuCon.isAnyRadialMenuShown)
            {
                if (InputManager.GetControllerButtonDown("ButtonB"))
                {
                    uiConsoleGridNavigator.enabled = true;
                }

                if (InputManager.GetControllerButtonDown("ButtonY"))
                {
                    // Selected is used directly as an index into ampButtons, so the navigator must
                    // not report an index past the last button.
                    btnAmp_OnClick(ampButtons[uiConsoleGridNavigator.Selected]);

                    SoundManager.instance.PlaySoundEffect("small_button_click");

                    uiConsoleGridNavigator.enabled = false;
                }
            }
        }
        else
        {
            if (!RadialMenuCon.isAnyRadialMenuShown)
            {
                if (InputManager.GetControllerButtonDown("ButtonY"))
                {
                    Controller_SetSelectionMode(true);
                }
            }
        }
    }

    void Controller_SetSelectionMode(bool selection)
    {
        // Returning on an unchanged value keeps cameraLockAll balanced, because each real switch
        // on adds exactly one lock and each switch off removes one; for example, calls with true,
        // true, then false leave the count where it started.
        if (_selectionMode == selection)
        {
            return;
        }

        _selectionMode = selection;

        uiConsoleGridNavigator.enabled = _selectionMode;

        GameLogic.instance.mainCamera.cameraLockAll += _selectionMode ? 1 : -1;
    }

    void Controller_OnSelectedChanged(int selected)
    {
        // Closes the previous preview first, so that the pop-up state belongs to one button only,
        // then previews the newly selected one.
        if (_shownBtn != null)
        {
            btnAmp_OnPointerExit();
        }

        btnAmp_OnPointerEnter(ampButtons[selected]);
    }

    public override void SetUnit(IUnit unit)
    {
        // Detaches from the previous tech center and from the player's structures before
        // switching, so events from the old unit no longer reach this block.
        if (_tcc != null)
        {
            _tcc.OnDeployStateChanged -= OnDeployStateChanged;
            _tcc.isOperationalChanged -= isOperationalChanged;
            _tcc.OnDeploymentDataChanged -= OnDeploymentDataChanged;
            GameLogic.instance.player.structures.OnDeployedPrintAmplificationsChanged -= Printamp_OnDeployedPrintAmplificationsChanged;
        }

        _tcc = unit as TechCenterController;

        // Selection mode is left even when the new unit is not a tech center, which releases the
        // camera lock taken on entering it.
        if (_selectionMode)
        {
            Controller_SetSelectionMode(false);
        }

        if (_tcc == null)
        {
            return;
        }

        _tcc.OnDeployStateChanged += OnDeployStateChanged;
        _tcc.isOperationalChanged += isOperationalChanged;
        _tcc.OnDeploymentDataChanged += OnDeploymentDataChanged;
        GameLogic.instance.player.structures.OnDeployedPrintAmplificationsChanged += Printamp_OnDeployedPrintAmplificationsChanged;

        // The controller-input hints show only for gamepad input.
        pnlControllerInput.SetActive(!MainLogic.KeyboardInput);

        // Calls the handler directly with the current dictionary, so the buttons' deployment marks
        // are correct now and not only after the next change event.
        Printamp_OnDeployedPrintAmplificationsChanged(GameLogic.instance.player.structures, GameLogic.instance.player.structures.deployedPrintAmplifications);

        // A gamepad starts with the first button previewed and focused; with the keyboard, the
        // pop-up starts closed and follows the pointer.
        if (!MainLogic.KeyboardInput) btnAmp_OnPointerEnter(ampButtons[0]);
        else btnAmp_OnPointerExit();

        Refresh();

        RefreshTimer();
    }

    void isOperationalChanged(StructureController sc, bool b)
    {
        Refresh();

        // When the center stops operating, selection mode is dropped together with its camera
        // lock.
        if (!b && _selectionMode)
        {
            Controller_SetSelectionMode(false);
        }
    }

    void OnDeployStateChanged(TechCenterController tcc, TechCenterController.EDeployState state)
    {
        Refresh();
    }

    void OnDeploymentDataChanged(TechCenterController tcc)
    {
        RefreshTimer();
    }

    void Printamp_OnDeployedPrintAmplificationsChanged(PlayerStructures structures, Dictionary<ETechCenterAmplification, int> deployedAmpsDict)
    {
        for (int i = 0; i < ampButtons.Length; i++)
        {
            // The Dictionary indexer throws KeyNotFoundException for a missing key, so each
            // button's Amp must be present; a count above zero marks that button as deployed.
            ampButtons[i].SetDeployment(deployedAmpsDict[ampButtons[i].Amp] > 0);
        }
    }

    void Refresh()
    {
        TechCenterAmplificationData tcAmpData = null;

        switch (_tcc.DeployState)
        {
            case TechCenterController.EDeployState.NotDeployed:
                bool isOperational = _tcc.isOperational;

                // A non-operational center shows only the placeholder; with a gamepad the pop-up
                // follows the operational state, while with the keyboard it is left to pointer
                // hover.
                pnlPlaceholder.SetActive(!isOperational);
                if (!MainLogic.KeyboardInput)
                {
                    pnlPopUp.SetActive(isOperational);
                }
                pnlBuildings.SetActive(false);
                pnlUndeployed.SetActive(isOperational);
                pnlDeploying.SetActive(false);
                pnlDeployed.SetActive(false);

                if (isOperational)
                {
                    // Keeps the title line matching the button that is still previewed, or clears
                    // it when none is.
                    if (_shownBtn == null)
                    {
                        RefreshBaseInfo(null);
                    }
                    else
                    {
                        RefreshBaseInfo(_tcc.techCenterSubsettings.GetAmplificationData(_shownBtn.Amp));
                    }
                }
                break;

            case TechCenterController.EDeployState.Deploying:
            case TechCenterController.EDeployState.DeployingPaused:
                // Closing through btnAmp_OnPointerExit also clears _shownBtn and the title, not
                // just the panel; a gamepad also leaves selection mode, since the picker is hidden
                // in these states.
                if (pnlPopUp.activeSelf) btnAmp_OnPointerExit();
                if (!MainLogic.KeyboardInput) Controller_SetSelectionMode(false);

                // The amplification in progress is read from the tech center rather than from
                // _shownBtn, and its structures fill the small icon set.
                tcAmpData = _tcc.techCenterSubsettings.GetAmplificationData(_tcc.Amplification);

                SetStructureIcons(tcAmpData.Structures, imgoBuildingsSmall);

                pnlPlaceholder.SetActive(false);
                pnlPopUp.SetActive(false);
                pnlUndeployed.SetActive(false);
                pnlDeploying.SetActive(true);
                pnlDeployed.SetActive(false);

                txtDeployingAmpName.text = tcAmpData.localizedName;
                break;

            case TechCenterController.EDeployState.Deployed:
                if (pnlPopUp.activeSelf) btnAmp_OnPointerExit();

                tcAmpData = _tcc.techCenterSubsettings.GetAmplificationData(_tcc.Amplification);

                // The deployed state uses the full-size building icons and shows their panel.
                pnlBuildings.SetActive(true);
                SetStructureIcons(tcAmpData.Structures, imgoBuildings);

                pnlPlaceholder.SetActive(false);
                pnlPopUp.SetActive(false);
                pnlUndeployed.SetActive(false);
                pnlDeploying.SetActive(false);
                pnlDeployed.SetActive(true);

                txtDeployedAmpName.text = tcAmpData.localizedName;
                break;
        }
    }

    void RefreshTimer()
    {
        // The timer updates only in the two deploying states; in any other state it keeps its last
        // values on the hidden panel.
        if (_tcc.DeployState == TechCenterController.EDeployState.Deploying || _tcc.DeployState == TechCenterController.EDeployState.DeployingPaused)
        {
            // The int cast truncates toward zero, so 12.9 seconds left shows as 12.
            int seconds = (int)_tcc.deploymentTimeLeft;
            float ratio = _tcc.deploymentRatioDone;

            txtTimer.text = seconds.SecondsToDigitime();
            sliTimer.value = ratio;
        }
    }

    void RefreshBaseInfo(TechCenterAmplificationData ampData)
    {
        if (ampData == null)
        {
            txtAmpName.text = string.Empty;
            return;
        }

        // The {[GROUP]} placeholder in the localized template is replaced by the amp's localized
        // name.
        txtAmpName.text = ScriptLocalization.Get("UnitControl/BlueprintUnlocks").Replace("{[GROUP]}", ampData.localizedName);
    }

    /// <summary>
    /// Fills the image slots in order and hides the unused tail; with 3 structures and 5 slots,
    /// slots 0 to 2 are shown and slots 3 and 4 are hidden. More structures than slots logs an
    /// error and stops, with every slot already filled.
    /// </summary>
    void SetStructureIcons(IEnumerable<StructureSettings> structures, UIImageObject[] imgArray)
    {
        int counter = 0;
        UIImageObject imgO = null;

        foreach (StructureSettings structure in structures)
        {
            if (counter >= imgArray.Length)
            {
                Debug.LogError("Bad array length.");
                return;
            }

            imgO = imgArray[counter];

            imgO.ShowParentPanel(true);
            imgO.img.sprite = structure.smallIcon;
            // Expects a Tooltip component on each slot's image.
            imgO.img.GetComponent<Tooltip>().localizedString = structure.localizedName;

            counter++;
        }

        for (int i = counter; i < imgArray.Length; i++)
        {
            imgArray[i].ShowParentPanel(false);
        }
    }

    /// <summary>
    /// Uses the same slot filling as the image overload, but for the pop-up's structure rows, which
    /// also get a name text.
    /// </summary>
    void SetStructureIcons(IEnumerable<StructureSettings> structures, UIAmpStructure[] pnlArray)
    {
        int counter = 0;
        UIAmpStructure ampStructure = null;

        foreach (StructureSettings structure in structures)
        {
            if (counter >= pnlArray.Length)
            {
                Debug.LogError("Bad array length.");
                return;
            }

            ampStructure = pnlArray[counter];

            ampStructure.gameObject.SetActive(true);
            // The full icon shows only when the structure's unlocking research is complete;
            // otherwise the disabled icon is used.
            if (GameLogic.instance.ResearchManager.IsResearchComplete(structure.researchUnlock))
            {
                ampStructure.imgIcon.sprite = structure.icon;
            }
            else
            {
                ampStructure.imgIcon.sprite = structure.disabledIcon;
            }
            ampStructure.txtName.text = structure.localizedName;

            counter++;
        }

        for (int i = counter; i < pnlArray.Length; i++)
        {
            pnlArray[i].gameObject.SetActive(false);
        }
    }

    public void btnAmp_OnPointerEnter(UIAmpButton btnAmp)
    {
        // Hover events that arrive before a tech center is set are ignored, because the amp data
        // comes from its subsettings.
        if (_tcc == null)
        {
            return;
        }

        _shownBtn = btnAmp;
        pnlPopUp.SetActive(true);

        TechCenterAmplificationData tcAmpData = _tcc.techCenterSubsettings.GetAmplificationData(btnAmp.Amp);

        SetStructureIcons(tcAmpData.Structures, uiAmpStructures);
        RefreshBaseInfo(tcAmpData);

        // With a gamepad, the hovered button also takes UI focus.
        if (!MainLogic.KeyboardInput) btnAmp.BtnAmp.Select();
    }

    public void btnAmp_OnPointerExit()
    {
        pnlPopUp.SetActive(false);
        _shownBtn = null;
        RefreshBaseInfo(null);
    }

    public void btnAmp_OnClick(UIAmpButton amp)
    {
        // Clicks are ignored while the placeholder is up, which Refresh allows only when the
        // center is undeployed and not operational.
        if (pnlPlaceholder.activeSelf)
        {
            return;
        }

        // The sliding block receives the clicked amp's data to show the deploy pop-up.
        uiSlidingBlock.ShowAmp(_tcc.techCenterSubsettings.GetAmplificationData(amp.Amp));
    }
}
