/*
 * Drives a sliding unit-control panel that shows one of three subpanels, chosen by the concrete
 * type of the unit it is given: tower upgrade stats, prison trap-target selection, or tech-center
 * amplification deployment. SetUnit unsubscribes from the previous unit's events, stores the new
 * unit, picks the control type, subscribes to resource or enemy-unlock events, and activates the
 * matching panel. Confirm and cancel, whether from buttons, Submit/Cancel or controller A/B, go
 * through btnConfirm_OnClick and btnCancel_OnClick, which act on the unit and slide the panel
 * back. Submit/Cancel handling is registered with UIManager only while the panel is sliding out or
 * sits at its end position. Trap selection mode enables a grid navigator and adds to a shared
 * camera lock counter that must stay balanced.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISlidingBlock : UIUnitControlBlock
{
    /// <summary>
    /// Picks which subpanel SetPanels shows; None hides all three.
    /// </summary>
    private enum EControlType
    {
        None,
        Tower,
        Trapper,
        Amp
    }

    [Header("Common")] [SerializeField] private UIPanelSlide uiPanelSlide;
    public UIPanelSlide UIPanelSlider => uiPanelSlide;

    [SerializeField] private GameObject pnlTowerUpgrade;
    [SerializeField] private GameObject pnlTrapTarget;

    [SerializeField] private Button btnConfirm;
    [SerializeField] private Button btnCancel;

    /// <summary>
    /// Current unit. Its concrete type decides which event subscriptions exist, so change it only
    /// through SetUnit, which removes the old handlers first.
    /// </summary>
    private IUnit _unit;
    private EControlType _controlType = EControlType.None;

    [Header("Amp")] [SerializeField] private GameObject pnlAmplification;
    [SerializeField] private TMPro.TextMeshProUGUI txtAmpName;
    [SerializeField] private TMPro.TextMeshProUGUI txtDeployCost;
    [SerializeField] private TMPro.TextMeshProUGUI txtDeployTime;
    [SerializeField] private UIImageObject[] imgArray;

    /// <summary>
    /// Set by ShowAmp; RefreshForAmp does nothing while this is null.
    /// </summary>
    private TechCenterAmplificationData _amp;

    [Header("Tower")] [SerializeField] private TMPro.TextMeshProUGUI txtFireRate;
    [SerializeField] private TMPro.TextMeshProUGUI txtDamage;
    [SerializeField] private TMPro.TextMeshProUGUI txtRange;
    [SerializeField] private TMPro.TextMeshProUGUI txtAreaOfEffect;

    [SerializeField] private TMPro.TextMeshProUGUI txtUpgradedFireRate;
    [SerializeField] private TMPro.TextMeshProUGUI txtUpgradedDamage;
    [SerializeField] private TMPro.TextMeshProUGUI txtUpgradedRange;
    [SerializeField] private TMPro.TextMeshProUGUI txtUpgradedAreaOfEffect;
    [SerializeField] private TMPro.TextMeshProUGUI txtSpecial;

    [SerializeField] private GameObject pnlFireRate;
    [SerializeField] private GameObject pnlRange;
    [SerializeField] private GameObject pnlAreaOfEffect;
    [SerializeField] private GameObject pnlSpecial;

    [SerializeField] private TMPro.TextMeshProUGUI txtTime;
    [SerializeField] private UIUsableResources upgradeResources;
    [SerializeField] private UIBlinkSequencer seqResourceA;
    [SerializeField] private UIBlinkSequencer seqResourceB;

    [Header("Trapison")] [SerializeField] private TMPro.TextMeshProUGUI txtMonstro;

    /// <summary>
    /// Index into btnTrapTargets. A value equal to trapTargetCount means the "anyone" button, which
    /// the grid navigator treats as its last element.
    /// </summary>
    private int selected;
    /// <summary>
    /// If there are more capturable enemy types than buttons, SetMonstroButtons logs an error and
    /// stops filling.
    /// </summary>
    [SerializeField] private UITrapButton[] btnTrapTargets = new UITrapButton[9];
    /// <summary>
    /// Number of buttons SetMonstroButtons filled on its last run.
    /// </summary>
    private int trapTargetCount;

    [SerializeField] private UIConsoleGridNavigator uiConsoleGridNavigator;
    [SerializeField] private UITrapButton trapAnyoneBtn;

    private UITrapButton _selectedTrapTarget;

    /// <summary>
    /// When set, its name takes priority over the selected target's name in txtMonstro.
    /// </summary>
    private EnemySettings _hoveredMonstro = null;

    /// <summary>
    /// Keeps InputControl from being added to UIManager twice or removed when it was never added.
    /// </summary>
    private bool _isInputControlRegistered = false;

    /// <summary>
    /// While true, the grid navigator is enabled and the camera lock counter holds one extra count
    /// from this panel.
    /// </summary>
    private bool _selectionMode = false;

    private string Anyone => I2.Loc.ScriptLocalization.Get("UnitControl/Anyone");

    private void OnDisable()
    {
        // Removes Submit/Cancel handling so a disabled panel stops reacting to those inputs.
        SetInputControl(false);
    }

    private void Awake()
    {
        btnConfirm.onClick.AddListener(btnConfirm_OnClick);
        btnCancel.onClick.AddListener(btnCancel_OnClick);

        // Navigator events are ignored unless selection mode is on.
        uiConsoleGridNavigator.OnSelectedChanged += Controller_OnSelectedMonstroChanged;
    }

    private void Update()
    {
        if (GameLogic.isLoadingSaving)
            return;
        // Only controller input for an upgraded prison is handled here. Pressing Y while the panel
        // is at its start position slides it out and enters selection mode; pressing Y at the end
        // position marks the highlighted element as the target locally, and the prison itself is
        // only changed on confirm.
        if (MainLogic.KeyboardInput || _controlType != EControlType.Trapper || _unit == null ||
            (_unit as PrisonController == null) || !(_unit as PrisonController).IsUpgraded) return;
        if (!RadialMenuCon.isAnyRadialMenuShown && InputManager.GetControllerButtonDown("ButtonY"))
        {
            if (uiPanelSlide.IsAtEndPosition)
            {
                // Clamps an out-of-range index onto the "anyone" button, e.g. with 3 targets,
                // selected 5 becomes 3.
                if (selected >= trapTargetCount)
                {
                    selected = trapTargetCount;
                    SetMonstroTarget(trapAnyoneBtn);
                }
                else
                {
                    SetMonstroTarget(btnTrapTargets[selected]);
                }

                AL.SoundManager.SoundManager.instance.PlaySoundEffect("small_button_click");
            }
            else if (uiPanelSlide.IsAtStartPosition)
            {
                StartSlide(true);
                Controller_SetSelectionMode(true);
            }
        }
    }

    public override void SetUnit(IUnit unit)
    {
        // Handlers are removed using the same type tests that added them, so each subscription
        // made below has a matching removal.
        if (_unit != null)
        {
            if (_unit as TowerController != null)
            {
                GameLogic.instance.player.resources.usableResourcesChanged -= TowerRefreshResources;
                (_unit as TowerController).OnActionStatesChanged -= TowerRefreshActionStates;
            }
            else if (_unit as PrisonController != null)
            {
                GameLogic.instance.enemyManager.OnEnemyTypeUnlocked -= RefreshForTrap;
            }
            else if (_unit as TechCenterController != null)
            {
                GameLogic.instance.player.resources.usableResourcesChanged -= RefreshForAmp;
            }
        }

        _unit = unit;

        // Leaves selection mode before switching units so the camera lock count this panel added
        // is given back.
        if (_selectionMode) Controller_SetSelectionMode(false);
        if (_unit == null)
        {
            _controlType = EControlType.None;
            SetPanels();
            return;
        }

        // Snaps the panel to its start position; this also removes input control.
        ResetPosition(true);

        if (_unit as TowerController != null)
        {
            _controlType = EControlType.Tower;

            GameLogic.instance.player.resources.usableResourcesChanged += TowerRefreshResources;
            (_unit as TowerController).OnActionStatesChanged += TowerRefreshActionStates;

            // Colours the upgrade costs at once rather than waiting for the first resource change.
            TowerRefreshResources(GameLogic.instance.player.resources,
                GameLogic.instance.player.resources.usableResources);
        }
        else if (_unit as PrisonController != null)
        {
            _controlType = EControlType.Trapper;

            GameLogic.instance.enemyManager.OnEnemyTypeUnlocked += RefreshForTrap;
            RefreshForTrap();
        }
        else if (_unit as TechCenterController != null)
        {
            // Amp content is filled in later, when ShowAmp is called.
            _controlType = EControlType.Amp;

            GameLogic.instance.player.resources.usableResourcesChanged += RefreshForAmp;
        }

        SetPanels();
    }

    /// <summary>
    /// idx comes from the navigator, whose ElementCount is trapTargetCount + 1, so idx ==
    /// trapTargetCount is the "anyone" button. This only highlights and hovers; the target is set
    /// by Update or a button press.
    /// </summary>
    private void Controller_OnSelectedMonstroChanged(int idx)
    {
        if (!_selectionMode) return;
        selected = idx;

        if (selected >= trapTargetCount)
        {
            HoverMonstro(null);
            trapAnyoneBtn.btnMonstro.Select();
        }
        else
        {
            HoverMonstro(btnTrapTargets[selected].Monstro);
            btnTrapTargets[selected].btnMonstro.Select();
        }
    }

    private void Controller_SetSelectionMode(bool selection)
    {
        // The early return keeps the camera lock counter from being raised or lowered twice for
        // one state change.
        if (_selectionMode == selection) return;
        _selectionMode = selection;
        uiConsoleGridNavigator.enabled = _selectionMode;
        GameLogic.instance.mainCamera.cameraLockAll += _selectionMode ? 1 : -1;
    }

    private void SetPanels()
    {
        SetPanelActive(pnlTowerUpgrade, _controlType == EControlType.Tower);
        SetPanelActive(pnlTrapTarget, _controlType == EControlType.Trapper);
        SetPanelActive(pnlAmplification, _controlType == EControlType.Amp);
    }

    /// <summary>
    /// Calls SetActive only when the state actually differs.
    /// </summary>
    private void SetPanelActive(GameObject pnl, bool active)
    {
        if (pnl.activeSelf != active)
            pnl.SetActive(active);
    }

    /// <summary>
    /// Stores the amplification, colours its cost, fills its name, time and structure icons, then
    /// slides the panel out.
    /// </summary>
    public void ShowAmp(TechCenterAmplificationData tcad)
    {
        _amp = tcad;
        btnConfirm.interactable = true;

        RefreshForAmp(GameLogic.instance.player.resources, GameLogic.instance.player.resources.usableResources);
        txtAmpName.text = tcad.localizedName;
        txtDeployTime.text = _amp.deploymentTime.SecondsToDigitime();
        txtDeployCost.text = _amp.deploymentCost.resourceC.ToString("N0");

        // Fills one icon slot per structure and hides the rest, e.g. 5 slots and 2 structures show
        // slots 0–1 and hide 2–4. With more structures than slots it logs an error and returns
        // before hiding slots or sliding.
        int i = 0;
        UIImageObject imgObj = null;

        foreach (StructureSettings s in _amp.Structures)
        {
            if (i >= imgArray.Length)
            {
                Debug.LogError("Bad array length.");
                return;
            }

            imgObj = imgArray[i];
            imgObj.ShowParentPanel(true);
            imgObj.img.sprite = s.smallIcon;
            imgObj.img.GetComponent<Tooltip>().localizedString = s.localizedName;
            i++;
        }

        for (; i < imgArray.Length; i++)
        {
            imgArray[i].ShowParentPanel(false);
        }

        StartSlide(true);
    }

    private void RefreshForAmp(PlayerResources pres, UsableResources ures)
    {
        if (_amp == null)
            return;

        // Red when resourceC is below the cost and blue glow otherwise, so an exact match counts
        // as affordable.
        if (ures.resourceC < _amp.deploymentCost.resourceC)
            txtDeployCost.fontMaterial = UIManager.instance.matRed;
        else
            txtDeployCost.fontMaterial = UIManager.instance.matBlueGlow;
    }

    /// <summary>
    /// Subscribed only while _unit is a tower. When nextLevelData is null the colours are left
    /// unchanged.
    /// </summary>
    private void TowerRefreshResources(PlayerResources pres, UsableResources ures)
    {
        TowerController tower = _unit as TowerController;
        if (tower.nextLevelData == null)
            return;

        if (ures.resourceA < tower.nextLevelData.cost.resourceA)
            upgradeResources.txtUsableResourceA.SetFontMaterial(UIManager.instance.matRed);
        else upgradeResources.txtUsableResourceA.SetFontMaterial(UIManager.instance.matBlueGlow);
        if (ures.resourceB < tower.nextLevelData.cost.resourceB)
            upgradeResources.txtUsableResourceB.SetFontMaterial(UIManager.instance.matRed);
        else upgradeResources.txtUsableResourceB.SetFontMaterial(UIManager.instance.matBlueGlow);
    }

    private void TowerRefreshActionStates()
    {
        TowerController tower = _unit as TowerController;
        // When the tower can no longer upgrade, ignoring resources, confirm is disabled and the
        // panel slides closed.
        if (!tower.CanUpgradeWithoutResourceCheck())
        {
            btnConfirm.interactable = false;
            StartSlide(false);
        }
    }

    private void RefreshForTower()
    {
        TowerController tower = _unit as TowerController;
        // Returns at max level and leaves the previous texts unchanged.
        if (tower == null || tower.level >= tower.maxLevel)
            return;

        btnConfirm.interactable = tower.CanUpgradeWithoutResourceCheck();

        // Optional rows are hidden first; each tower kind below turns back on only the rows it
        // uses.
        pnlRange.SetActive(false);
        pnlSpecial.SetActive(false);
        pnlAreaOfEffect.SetActive(false);

        if (tower is TowerGunsController)
        {
            TowerGunsController.GunsLevelData levelData = tower.levelData as TowerGunsController.GunsLevelData;
            TowerGunsController.GunsLevelData nextLevelData = tower.nextLevelData as TowerGunsController.GunsLevelData;

            txtDamage.text = $"{levelData.maxDamage:N0}";
            txtUpgradedDamage.text = $"{nextLevelData.maxDamage:N0}";

            pnlFireRate.SetActive(true);
            txtFireRate.text = $"{levelData.fireRate:N0}";
            txtUpgradedFireRate.text = $"{nextLevelData.fireRate:N0}";

            // The range row is shown only when the upgrade changes the radius.
            if (tower.levelData.attackRangeRadius != nextLevelData.attackRangeRadius)
            {
                pnlRange.SetActive(true);
                txtRange.text = $"{levelData.attackRangeRadius:N0}";
                txtUpgradedRange.text = $"{nextLevelData.attackRangeRadius:N0}";
            }

            // Plasmator and Mortizer show the sphere radius of their bullets; if a damage area is
            // not a sphere, that text is left as it was.
            if (tower.towerSettings.StructureType == EStructure.Plasmator)
            {
                pnlAreaOfEffect.SetActive(true);
                if (levelData.bulletPrefab.damageArea is BulletDamageAreaSphere)
                {
                    txtAreaOfEffect.text =
                        $"{(levelData.bulletPrefab.damageArea as BulletDamageAreaSphere).radius:N0}";
                }

                if (nextLevelData.bulletPrefab.damageArea is BulletDamageAreaSphere)
                {
                    txtUpgradedAreaOfEffect.text =
                        $"{(nextLevelData.bulletPrefab.damageArea as BulletDamageAreaSphere).radius:N0}";
                }
            }
            else if (tower.towerSettings.StructureType == EStructure.Frostyfier)
            {
                pnlSpecial.SetActive(true);
                // Each ratio comes from the first freeze damager on the bullet, or 0 when it has
                // none.
                float levelFreezeRatio = GetFreezeSpeedReductionRatio(levelData.bulletPrefab.damagers);
                float nextLevelFreezeRatio = GetFreezeSpeedReductionRatio(nextLevelData.bulletPrefab.damagers);

                // A zero current ratio would divide by zero, so the row is hidden. Otherwise 0.2
                // going to 0.3 gives (0.3 / 0.2 − 1) × 100 = 50, shown as "+50%".
                if (levelFreezeRatio == 0f)
                {
                    pnlSpecial.SetActive(false);
                }
                else
                {
                    txtSpecial.text = string.Format("+{0:N0}%", ((nextLevelFreezeRatio / levelFreezeRatio - 1f) * 100f));
                }
            }
            else if (tower.towerSettings.StructureType == EStructure.Mortizer)
            {
                pnlAreaOfEffect.SetActive(true);
                if (levelData.bulletPrefab.damageArea is BulletDamageAreaSphere)
                {
                    txtAreaOfEffect.text =
                        $"{(levelData.bulletPrefab.damageArea as BulletDamageAreaSphere).radius:N0}";
                }

                if (nextLevelData.bulletPrefab.damageArea is BulletDamageAreaSphere)
                {
                    txtUpgradedAreaOfEffect.text =
                        $"{(nextLevelData.bulletPrefab.damageArea as BulletDamageAreaSphere).radius:N0}";
                }
            }
        }
        else
        {
            // Non-gun towers show damage only, with the fire-rate row hidden.
            txtDamage.text = $"{tower.levelData.maxDamage:N0}";
            txtUpgradedDamage.text = $"{tower.nextLevelData.maxDamage:N0}";
            pnlFireRate.SetActive(false);
        }

        txtTime.text = tower.nextLevelData.upgradeTime.SecondsToDigitime();

        upgradeResources.SetUsableResources(tower.nextLevelData.cost);
        upgradeResources.transform.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns the speed reduction ratio of the first freeze damager found, or 0 if the list has
    /// none.
    /// </summary>
    private float GetFreezeSpeedReductionRatio(IEnumerable<BulletDamager> damagers)
    {
        foreach (var damager in damagers)
        {
            if (damager is BulledDamagerFreeze)
            {
                EnemyBuffFreeze.Parameters param = (damager as BulledDamagerFreeze).freeze;
                return param.speedReductionRatio;
            }
        }
        return 0f;
    }

    /// <summary>
    /// Matches the OnEnemyTypeUnlocked signature so a newly unlocked type rebuilds the buttons.
    /// </summary>
    private void RefreshForTrap(EnemyManager em, EnemySettings es)
    {
        RefreshForTrap();
    }

    private void RefreshForTrap()
    {
        btnConfirm.interactable = true;
        SetMonstroButtons(GameLogic.instance.enemyManager.unlockedEnemyTypes);
    }

    /// <summary>
    /// With no prison target, the "anyone" button is selected first; otherwise the matching button
    /// is selected as it is filled. Only capturable types get buttons, so indices count capturable
    /// types, not positions in the unlocked list.
    /// </summary>
    private void SetMonstroButtons(IEnumerable<EnemySettings> monstros)
    {
        int i = 0;
        EnemySettings targetedEs = null;
        if ((_unit as PrisonController).targetedEnemyType == null)
        {
            SetMonstroTarget(trapAnyoneBtn);
        }
        else
        {
            targetedEs = (_unit as PrisonController).targetedEnemyType;
        }

        foreach (EnemySettings es in monstros)
        {
            if (!GameLogic.instance.player.CreatureCapture.IsCreatureCapturable(es.EnemyType))
            {
                continue;
            }

            if (i >= btnTrapTargets.Length)
            {
                Debug.LogError("Bad array length.");
                return;
            }

            btnTrapTargets[i].SetBtnMonstro(es);
            if (targetedEs == es)
            {
                selected = i;
                SetMonstroTarget(btnTrapTargets[i]);
            }

            i++;
        }

        trapTargetCount = i;
        // Keeps selected pointing at the "anyone" element, one past the last target.
        if (_selectedTrapTarget == trapAnyoneBtn)
        {
            selected = trapTargetCount;
        }

        // The extra element is the "anyone" button.
        uiConsoleGridNavigator.ElementCount = trapTargetCount + 1;

        for (; i < btnTrapTargets.Length; i++)
        {
            btnTrapTargets[i].Hide();
        }

        // Text precedence is hovered type, then selected target, then the localized "anyone"
        // label.
        if (_hoveredMonstro != null)
        {
            txtMonstro.text = _hoveredMonstro.localizedName;
        }
        else if (_selectedTrapTarget == null || _selectedTrapTarget.Monstro == null)
        {
            txtMonstro.text = Anyone;
        }
        else
        {
            txtMonstro.text = _selectedTrapTarget.Monstro.localizedName;
        }
    }

    public void HoverMonstro(EnemySettings es)
    {
        _hoveredMonstro = es;
        // A null type shows the "anyone" label.
        if (es == null)
        {
            txtMonstro.text = Anyone;
        }
        else
        {
            txtMonstro.text = es.localizedName;
        }
    }

    /// <summary>
    /// Falls back to the selected target's name, or the "anyone" label when nothing or the "anyone"
    /// button is selected.
    /// </summary>
    public void UnhoverMonstro()
    {
        _hoveredMonstro = null;
        if (_selectedTrapTarget == null || _selectedTrapTarget.Monstro == null)
        {
            txtMonstro.text = Anyone;
        }
        else
        {
            txtMonstro.text = _selectedTrapTarget.Monstro.localizedName;
        }
    }

    /// <summary>
    /// Changes only the button highlight and the local selection; the prison receives it on
    /// confirm.
    /// </summary>
    public void SetMonstroTarget(UITrapButton trapButton)
    {
        if (_selectedTrapTarget != null)
        {
            _selectedTrapTarget.Deselect();
        }

        _selectedTrapTarget = trapButton;

        if (_selectedTrapTarget != null)
        {
            _selectedTrapTarget.SetSelected();
        }
    }

    public void SlideIn()
    {
        // Tower stats and confirm state are recomputed every time the panel is opened.
        if (_unit as TowerController != null)
        {
            RefreshForTower();
            btnConfirm.interactable = (_unit as TowerController).CanUpgradeWithoutResourceCheck();
        }

        StartSlide(true);
    }


    private void InputControl()
    {
        // Cancel wins when both are pressed in the same frame. Controller A is ignored while a
        // radial menu is shown, but keyboard Submit is not.
        if (InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonB"))
            btnCancel_OnClick();
        else if (InputManager.GetButtonDown("Submit") ||
                 !RadialMenuCon.isAnyRadialMenuShown && InputManager.GetControllerButtonDown("ButtonA"))
            btnConfirm_OnClick();
    }

    /// <summary>
    /// Opening for a prison first rebuilds the trap buttons and clears any hover. Input control
    /// follows the slide direction.
    /// </summary>
    void StartSlide(bool slideToEndPosition)
    {
        StopBlinks();
        if (slideToEndPosition && _unit as PrisonController != null)
        {
            RefreshForTrap();
            UnhoverMonstro();
        }

        uiPanelSlide.StartSlide(slideToEndPosition);
        SetInputControl(slideToEndPosition);
    }

    /// <summary>
    /// Moves instantly; input control is registered only when placed at the end position.
    /// </summary>
    public void ResetPosition(bool toStartPosition)
    {
        StopBlinks();
        uiPanelSlide.ResetPosition(toStartPosition);
        SetInputControl(!toStartPosition);
    }

    private void SetInputControl(bool setControl)
    {
        if (setControl)
        {
            if (!_isInputControlRegistered)
            {
                UIManager.SubmitCancelControlAdd(InputControl);
                _isInputControlRegistered = true;
            }
        }
        else
        {
            if (_isInputControlRegistered)
            {
                UIManager.SubmitCancelControlRemove(InputControl);
                _isInputControlRegistered = false;
            }
        }
    }

    private void StopBlinks()
    {
        if (seqResourceA.IsBlinking) seqResourceA.StopBlink();
        if (seqResourceB.IsBlinking) seqResourceB.StopBlink();
    }

    /// <summary>
    /// Each unit type does its action and then the panel slides closed. An early return keeps the
    /// panel open when resources are short.
    /// </summary>
    public void btnConfirm_OnClick()
    {
        if (_unit as TowerController != null)
        {
            TowerController tower = _unit as TowerController;
            if (tower.nextLevelData == null)
                return;

            bool canUpgrade = true;
            // Both resources are checked separately so each one that is short blinks, in the panel
            // and in the resource bar.
            UsableResources current = GameLogic.instance.player.resources.usableResources;
            if (current.resourceA < tower.nextLevelData.cost.resourceA)
            {
                seqResourceA.StartBlink();
                UIManager.instance.UIResourcesManager.StartBlink(GameResources.UsableResourceType.UsableResourceA);
                canUpgrade = false;
            }

            if (current.resourceB < tower.nextLevelData.cost.resourceB)
            {
                seqResourceB.StartBlink();
                UIManager.instance.UIResourcesManager.StartBlink(GameResources.UsableResourceType.UsableResourceB);
                canUpgrade = false;
            }

            if (canUpgrade)
            {
                (_unit as TowerController).Upgrade(false);
            }
            else
            {
                // Don't start unit control slide to close in this case.
                return; // Don't start unit control slide to close in this case.
            }
        }
        else if (_unit as PrisonController != null)
        {
            (_unit as PrisonController).TargetEnemy(_selectedTrapTarget.Monstro);
            // Leaves selection mode after committing so the camera lock is given back.
            Controller_SetSelectionMode(false);
        }
        else if (_unit as TechCenterController != null)
        {
            TechCenterController.ECanStartDeployingReason reason =
                (_unit as TechCenterController).CanStartDeployingReason(_amp.Amplification);
            // The reason is a flag set; only MissingResources blocks here, and it shows a warning
            // and blinks resource C instead of deploying.
            if ((reason & TechCenterController.ECanStartDeployingReason.MissingResources) ==
                TechCenterController.ECanStartDeployingReason.MissingResources)
            {
                UIManager.instance.ShowWarningBox(WarningType.UnitControl,
                    I2.Loc.ScriptLocalization.Get("Dialog/MissingResources"));
                UIManager.instance.UIResourcesManager.StartBlink(GameResources.UsableResourceType.UsableResourceC);
                return;
            }
            else
            {
                (_unit as TechCenterController).StartDeploying(_amp.Amplification);
            }
        }

        StartSlide(false);
    }

    public void btnCancel_OnClick()
    {
        // Cancel closes the panel and, for a prison, also leaves selection mode without changing
        // the prison's target.
        StartSlide(false);
        if (_unit as PrisonController != null)
        {
            Controller_SetSelectionMode(false);
        }
    }
}
