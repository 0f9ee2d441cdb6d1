/*
 * Runs the stack of alert panels for missile launch, flood, storm, volcano, meteor, corrosion and
 * damaged structures. Init must be called once: it subscribes to game events and then pushes the
 * current state, because events raised before it ran are not replayed. Every panel appears and
 * disappears through Show and Hide, which slide it and resize its layout element between
 * normalSize and hiddenSize, and Show does nothing after game over. The corrosion and damaged
 * panels share one list browser, each with its own index kept inside its list. The volcano and
 * meteor panels hide themselves after a delay that also waits out loading or saving.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UINotifications : MonoBehaviour
{
    /// <summary>
    /// World position of the meteor panel moved left by the panel width, 204 by default.
    /// </summary>
    public Vector3 PnlMeteorOffsetPos
    {
        get
        {
            return pnlMeteor.transform.position + Vector3.left * normalSize.x;
        }
    }

    /// <summary>
    /// Size given to a panel's layout element on Hide: the same width as normalSize but zero
    /// height, so a hidden panel takes no vertical room.
    /// </summary>
    [SerializeField]
    private Vector2 hiddenSize = new Vector2(204, 0);

    [SerializeField]
    private Vector2 normalSize = new Vector2(204, 64);

    [SerializeField]
    [Header("Missile")]
    private UIPanelSlide pnlMissile;

    [SerializeField]
    private LayoutElementExtension leeMissile;

    [SerializeField]
    private Button btnMissile;

    [SerializeField]
    [Header("Flood")]
    private UIPanelSlide pnlFlood;

    [SerializeField]
    private LayoutElementExtension leeFlood;

    [SerializeField]
    private Button btnFlood;

    [Header("Tornado")]
    [SerializeField]
    private UIPanelSlide pnlStorm;

    [SerializeField]
    private LayoutElementExtension leeStorm;

    [SerializeField]
    private Button btnStorm;

    [Header("Volcano")]
    [SerializeField]
    private UIPanelSlide pnlVolcano;

    [SerializeField]
    private LayoutElementExtension leeVolcano;

    /// <summary>
    /// Seconds the volcano panel stays up before HideVolcanoAlert removes it.
    /// </summary>
    [SerializeField]
    private float volcanoAlertWaitTime = 3f;

    [SerializeField]
    private Button btnVolcano;

    [Header("Meteor")]
    [SerializeField]
    private UIPanelSlide pnlMeteor;

    [SerializeField]
    private LayoutElementExtension leeMeteor;

    [SerializeField]
    private TextMeshProUGUI txtMeteorAlert;

    /// <summary>
    /// Seconds between the meteor countdown ending and the panel hiding.
    /// </summary>
    [SerializeField]
    private float meteorAlertWaitTime = 3f;

    [SerializeField]
    private Button btnMeteor;

    [SerializeField]
    [Header("Fog")]
    private UIPanelSlide pnlFog;

    [SerializeField]
    private LayoutElementExtension leeFog;

    [SerializeField]
    private TextMeshProUGUI txtCorrodingCount;

    [SerializeField]
    private Button btnMainCorroding;

    [SerializeField]
    private Button btnPreviousCorroding;

    [SerializeField]
    private Image imgCorroding;

    [SerializeField]
    private Button btnCorroding;

    [SerializeField]
    private Button btnNextCorroding;

    /// <summary>
    /// Index in the corroding list of the structure whose icon is shown;
    /// RefreshAlertWithStructureList keeps it in range.
    /// </summary>
    private int _corrodingIdx = 0;

    [Header("Damaged buildings")]
    [SerializeField]
    private UIPanelSlide pnlDamagedStructures;

    [SerializeField]
    private LayoutElementExtension leeDamagedStructures;

    [SerializeField]
    private TextMeshProUGUI txtDamagedCount;

    [SerializeField]
    private Button btnMainDamaged;

    [SerializeField]
    private Button btnPreviousDamaged;

    [SerializeField]
    private Image imgDamaged;

    [SerializeField]
    private Button btnDamaged;

    [SerializeField]
    private Button btnNextDamaged;

    /// <summary>
    /// Same role as _corrodingIdx, for the damaged structures list.
    /// </summary>
    private int _damagedIdx = 0;

    public void Init()
    {
        // Missile button
        btnMissile.onClick.AddListener(btnMissile_OnClick);
        // Subscribes before reading the current obliterator, so a later replacement is still seen.
        GameLogic.instance.player.structures.OnObliteratorChanged += RegisterObliterator;
        ObliteratorController controller = GameLogic.instance.player.structures.Obliterator;
        // A null controller hides the missile panel if it has moved; otherwise the current state
        // is pushed by hand, since no state change has fired yet.
        RegisterObliterator(controller);
        if (controller != null)
        {
            RefreshObliteratorState(controller, controller.obliteratorState);
        }

        // Flood button
        GameLogic.instance.Flood.OnFirstStructureDamagedByFlood += ShowFloodAlert;
        GameLogic.instance.Flood.OnFloodEnded += OnFloodEnded;
        btnFlood.onClick.AddListener(btnFlood_OnClick);

        // Covers flood damage that happened before this subscription existed.
        if (GameLogic.instance.Flood.WasStructureDamagedByFlood)
        {
            ShowFloodAlert();
        }

        // Tornado button
        GameLogic.instance.player.structures.OnStructureDamagedByStorm += ShowStormAlert;
        GameLogic.instance.ElectricStorm.OnStormEnded += OnStormEnded;
        btnStorm.onClick.AddListener(btnStorm_OnClick);

        if (GameLogic.instance.ElectricStorm.WasStructureDamagedByStorm)
        {
            ShowStormAlert();
        }

        // Volcano button
        GameLogic.instance.Volcano.OnStructureHitByVolcano += ShowVolcanoAlert;
        btnVolcano.onClick.AddListener(btnVolcano_OnClick);

        // Meteor button
        GameLogic.instance.MeteorManager.OnAlertCountdownShow += ShowMeteorAlert;
        // Passing the current flag shows the panel if a countdown is already running.
        ShowMeteorAlert(GameLogic.instance.MeteorManager.AlertCountdownShow);
        btnMeteor.onClick.AddListener(btnMeteor_OnClick);

        // Corroding button
        GameLogic.instance.maintenanceManager.OnCorrodingListChanged += CorrosionRefresh;
        // Fills the count, icon and visibility from the list as it stands now.
        CorrosionRefresh(GameLogic.instance.maintenanceManager.CorrodingList);

        btnMainCorroding.onClick.AddListener(btnMainCorroding_OnClick);
        btnPreviousCorroding.onClick.AddListener(btnPreviousCorroding_OnClick);
        btnCorroding.onClick.AddListener(btnCorroding_OnClick);
        btnNextCorroding.onClick.AddListener(btnNextCorroding_OnClick);

        // Damaged buildings button
        GameLogic.instance.player.structures.OnDamagedStructuresChanged += DamagedStructuresRefresh;
        DamagedStructuresRefresh(GameLogic.instance.player.structures.DamagedStructuresList);

        // Pairs with the game-over check in Show so no panel can come back once the game is over.
        UIManager.instance.OnGameOver += HideAll;

        btnMainDamaged.onClick.AddListener(btnMainDamaged_OnClick);
        btnPreviousDamaged.onClick.AddListener(btnPreviousDamaged_OnClick);
        btnDamaged.onClick.AddListener(btnDamaged_OnClick);
        btnNextDamaged.onClick.AddListener(btnNextDamaged_OnClick);
    }

    private void HideAll()
    {
        Hide(pnlMissile, leeMissile);
        Hide(pnlFlood, leeFlood);
        Hide(pnlStorm, leeStorm);
        Hide(pnlVolcano, leeVolcano);
        Hide(pnlMeteor, leeMeteor);
        Hide(pnlFog, leeFog);
        Hide(pnlDamagedStructures, leeDamagedStructures);
    }

    /// <summary>
    /// Panels only appear outside game over; events that arrive later are ignored here.
    /// </summary>
    private void Show(UIPanelSlide slide, LayoutElementExtension layel)
    {
        if (GameLogic.instance.gameState == GameLogic.GameState.GameOver)
            return;

        slide.StartSlide(true);
        layel.Transition(normalSize);
    }

    /// <summary>
    /// No position check here; callers test IsAtStartPosition or IsAtEndPosition when a repeated
    /// slide matters.
    /// </summary>
    private void Hide(UIPanelSlide slide, LayoutElementExtension layel)
    {
        slide.StartSlide(false);
        layel.Transition(hiddenSize);
    }

    #region StructuresRefresh

    /// <summary>
    /// Shared refresh for list panels. The panel is shown only when it is not already fully out and
    /// the list is non-empty; the count uses "N0" for digit grouping. An empty list hides the panel
    /// and resets idx to 0. A shrunken list pulls idx back to its last item, for example idx 4 with
    /// 3 items becomes 2, before RefreshAction redraws the icon.
    /// </summary>
    private void RefreshAlertWithStructureList(UIPanelSlide slide, LayoutElementExtension layel, TextMeshProUGUI txtCount, ref int idx, List<StructureController> structures, System.Action RefreshAction)
    {
        if (!slide.IsAtEndPosition && structures.Count > 0)
        {
            Show(slide, layel);
        }

        txtCount.text = structures.Count.ToString("N0");

        if (structures.Count == 0)
        {
            Hide(slide, layel);
            idx = 0;
        }
        else
        {
            if (structures.Count <= idx)
            {
                idx = structures.Count - 1;
            }
            RefreshAction();
        }
    }

    /// <summary>
    /// Steps back with wraparound, for example idx 0 with 3 items goes to -1 and then to 2, then
    /// redraws the icon, selects that structure and shows its indicator.
    /// </summary>
    private void btnPrevious_OnClick(ref int idx, List<StructureController> structures, System.Action RefreshAction)
    {
        idx--;

        if (idx < 0)
        {
            idx = structures.Count - 1;
        }

        RefreshAction();

        UIManager.instance.SelectUnit(structures[idx]);
        UIManager.instance.ShortcutsHandler.ShowUnitIndicator(structures[idx]);
    }

    /// <summary>
    /// Selects the structure and shows its indicator without moving the camera; an out-of-range idx
    /// does nothing.
    /// </summary>
    private void btnStructureIcon_OnClick(int idx, List<StructureController> structures)
    {
        if (0 <= idx && idx < structures.Count)
        {
            UIManager.instance.SelectUnit(structures[idx]);
            UIManager.instance.ShortcutsHandler.ShowUnitIndicator(structures[idx]);
        }
    }

    /// <summary>
    /// Like the icon click, but it moves the camera to the structure instead of showing the
    /// indicator.
    /// </summary>
    private void btnMainSelectorIcon_OnClick(int idx, List<StructureController> structures)
    {
        if (0 <= idx && idx < structures.Count)
        {
            UIManager.instance.SelectUnit(structures[idx]);
            GameLogic.instance.mainCamera.SetPointOfInterestPosition(structures[idx].transform.position);
        }
    }

    /// <summary>
    /// Steps forward with wraparound, for example idx 2 with 3 items goes to 3 and then to 0.
    /// </summary>
    private void btnNext_OnClick(ref int idx, List<StructureController> structures, System.Action RefreshAction)
    {
        idx++;

        if (idx >= structures.Count)
        {
            idx = 0;
        }

        RefreshAction();

        UIManager.instance.SelectUnit(structures[idx]);
        UIManager.instance.ShortcutsHandler.ShowUnitIndicator(structures[idx]);
    }

    /// <summary>
    /// An out-of-range idx leaves the previous sprite in place.
    /// </summary>
    private void RefreshIcon(int idx, Image imgIcon, List<StructureController> structures)
    {
        if (0 <= idx && idx < structures.Count)
        {
            imgIcon.sprite = structures[idx].settings.smallIcon;
        }
    }

    #endregion

    /// <summary>
    /// Handler for OnObliteratorChanged as well as the first call from Init. A new controller only
    /// gains a state subscription; the panel is not refreshed until its state changes.
    /// </summary>
    private void RegisterObliterator(ObliteratorController obliterator)
    {
        if (obliterator != null)
        {
            obliterator.OnStateChanged += RefreshObliteratorState;
        }
        else if (!pnlMissile.IsAtStartPosition)
        {
            Hide(pnlMissile, leeMissile);
        }
    }

    /// <summary>
    /// Only ReadyToLaunch shows the panel; any other state hides it if it has left its start
    /// position.
    /// </summary>
    private void RefreshObliteratorState(ObliteratorController obliterator, ObliteratorController.EState state)
    {
        if (state == ObliteratorController.EState.ReadyToLaunch)
        {
            Show(pnlMissile, leeMissile);
        }
        else if (!pnlMissile.IsAtStartPosition)
        {
            Hide(pnlMissile, leeMissile);
        }
    }

    /// <summary>
    /// The state is checked again because it may change between the panel showing and the click.
    /// </summary>
    private void btnMissile_OnClick()
    {
        ObliteratorController obliterator = GameLogic.instance.player.structures.Obliterator;
        if (obliterator == null || obliterator.obliteratorState != ObliteratorController.EState.ReadyToLaunch)
            return;

        UIManager.instance.SelectUnit(obliterator);
        // Passing true to the lookup also finds the UIObliterator when it sits on an inactive
        // child.
        UIManager.instance.UIUnitControlManager.GetComponentInChildren<UIObliterator>(true).StartDeploy();
    }

    #region Flood

    private void ShowFloodAlert()
    {
        Show(pnlFlood, leeFlood);
    }

    /// <summary>
    /// Hides only a fully shown panel, so a flood ending mid-slide leaves it as it is.
    /// </summary>
    private void OnFloodEnded()
    {
        if (pnlFlood.IsAtEndPosition)
        {
            Hide(pnlFlood, leeFlood);
        }
    }

    private void btnFlood_OnClick()
    {
        GameLogic.instance.mainCamera.SetPointOfInterestPosition(GameLogic.instance.Flood.FloodPosition);
    }

    #endregion

    #region Storm

    /// <summary>
    /// Starting only from the hidden position keeps repeated damage events from restarting the
    /// slide.
    /// </summary>
    private void ShowStormAlert()
    {
        if (pnlStorm.IsAtStartPosition)
        {
            Show(pnlStorm, leeStorm);
        }
    }

    private void OnStormEnded()
    {
        if (pnlStorm.IsAtEndPosition)
        {
            Hide(pnlStorm, leeStorm);
        }
    }

    private void btnStorm_OnClick()
    {
        GameLogic.instance.mainCamera.SetPointOfInterestPosition(GameLogic.instance.ElectricStorm.StormPosition);
    }

    #endregion

    #region Volcano

    /// <summary>
    /// Repeated hits while the panel is out neither restart it nor start more hide coroutines, so
    /// it hides volcanoAlertWaitTime after the first hit.
    /// </summary>
    private void ShowVolcanoAlert()
    {
        if (pnlVolcano.IsAtStartPosition)
        {
            Show(pnlVolcano, leeVolcano);
            StartCoroutine(HideVolcanoAlert());
        }
    }

    /// <summary>
    /// After the delay it keeps waiting while a load or save runs, and only then hides the panel.
    /// </summary>
    private IEnumerator HideVolcanoAlert()
    {
        yield return new WaitForSeconds(volcanoAlertWaitTime);

        while (GameLogic.isLoadingSaving)
        {
            yield return new WaitWhileLoadingSaving();
        }

        Hide(pnlVolcano, leeVolcano);
    }

    private void btnVolcano_OnClick()
    {
        GameLogic.instance.mainCamera.SetPointOfInterestPosition(GameLogic.instance.Volcano.RockPosition);
    }

    #endregion

    #region Meteor

    /// <summary>
    /// Rewrites the meteor text every frame: the time left as a clock string while the countdown is
    /// on, otherwise the localized generic alert word.
    /// </summary>
    private void Update()
    {
        // Meteor
        if (GameLogic.instance.MeteorManager.AlertCountdownShow)
        {
            txtMeteorAlert.text = GameLogic.instance.MeteorManager.TimeUntilImpact.SecondsToDigitime();
        }
        else
        {
            txtMeteorAlert.text = I2.Loc.ScriptLocalization.Get("Alerts/Alert");
        }
    }

    /// <summary>
    /// Turning the countdown off hides the panel meteorAlertWaitTime seconds later rather than at
    /// once, and only if the panel has moved.
    /// </summary>
    private void ShowMeteorAlert(bool show)
    {
        if (show)
        {
            Show(pnlMeteor, leeMeteor);
        }
        else if (!pnlMeteor.IsAtStartPosition)
        {
            StopCoroutine(HideMeteorAlert());
            StartCoroutine(HideMeteorAlert());
        }
    }

    private IEnumerator HideMeteorAlert()
    {
        yield return new WaitForSeconds(meteorAlertWaitTime);

        while (GameLogic.isLoadingSaving)
        {
            yield return new WaitWhileLoadingSaving();
        }

        Hide(pnlMeteor, leeMeteor);
    }

    /// <summary>
    /// Without an approximate impact point it shows a warning whose placeholder is replaced by the
    /// Radarbot's localized name; otherwise the camera moves to that point.
    /// </summary>
    private void btnMeteor_OnClick()
    {
        Vector3? impactPosition = GameLogic.instance.MeteorManager.ApproximateImpact;
        if (impactPosition == null)
        {
            UIManager.instance.ShowWarningBox(WarningType.Meteor, I2.Loc.ScriptLocalization.Get("Dialog/MissingStructure").Replace("{[STRUCTURE]}", GameLogic.instance.gameSettings.Structure(EStructure.Radarbot).localizedName));
            return;
        }

        GameLogic.instance.mainCamera.SetPointOfInterestPosition(impactPosition.Value);
    }

    #endregion

    #region Corrosion

    /// <summary>
    /// Handler for list changes: the list passed in sets the count, while the click handlers read
    /// the list again from maintenanceManager.
    /// </summary>
    private void CorrosionRefresh(List<StructureController> corrodingList)
    {
        RefreshAlertWithStructureList(pnlFog, leeFog, txtCorrodingCount, ref _corrodingIdx, corrodingList, RefreshCorrodingIcon);
    }

    private void btnMainCorroding_OnClick()
    {
        btnMainSelectorIcon_OnClick(_corrodingIdx, GameLogic.instance.maintenanceManager.CorrodingList);
    }

    private void btnPreviousCorroding_OnClick()
    {
        btnPrevious_OnClick(ref _corrodingIdx, GameLogic.instance.maintenanceManager.CorrodingList, RefreshCorrodingIcon);
    }

    private void btnCorroding_OnClick()
    {
        btnStructureIcon_OnClick(_corrodingIdx, GameLogic.instance.maintenanceManager.CorrodingList);
    }

    private void btnNextCorroding_OnClick()
    {
        btnNext_OnClick(ref _corrodingIdx, GameLogic.instance.maintenanceManager.CorrodingList, RefreshCorrodingIcon);
    }

    /// <summary>
    /// Given to the shared helpers as the callback that redraws this panel's icon after the index
    /// moves.
    /// </summary>
    private void RefreshCorrodingIcon()
    {
        RefreshIcon(_corrodingIdx, imgCorroding, GameLogic.instance.maintenanceManager.CorrodingList);
    }

    #endregion

    #region Damaged buildings

    /// <summary>
    /// Same flow as CorrosionRefresh, for the damaged structures list and its own index.
    /// </summary>
    private void DamagedStructuresRefresh(List<StructureController> damagedStructuresList)
    {
        RefreshAlertWithStructureList(pnlDamagedStructures, leeDamagedStructures, txtDamagedCount, ref _damagedIdx, damagedStructuresList, RefreshDamagedIcon);
    }

    private void btnMainDamaged_OnClick()
    {
        btnMainSelectorIcon_OnClick(_damagedIdx, GameLogic.instance.player.structures.DamagedStructuresList);
    }

    private void btnPreviousDamaged_OnClick()
    {
        btnPrevious_OnClick(ref _damagedIdx, GameLogic.instance.player.structures.DamagedStructuresList, RefreshDamagedIcon);
    }

    private void btnDamaged_OnClick()
    {
        btnStructureIcon_OnClick(_damagedIdx, GameLogic.instance.player.structures.DamagedStructuresList);
    }

    private void btnNextDamaged_OnClick()
    {
        btnNext_OnClick(ref _damagedIdx, GameLogic.instance.player.structures.DamagedStructuresList, RefreshDamagedIcon);
    }

    /// <summary>
    /// Redraw callback for the damaged panel, reading the list fresh each time.
    /// </summary>
    private void RefreshDamagedIcon()
    {
        RefreshIcon(_damagedIdx, imgDamaged, GameLogic.instance.player.structures.DamagedStructuresList);
    }

    #endregion
}
