/*
 * Shows the selected unit's icon with focus, previous and next buttons. SetUnit unsubscribes from
 * the previous unit's type-specific event and the structure-printed event. It then picks an icon
 * by concrete type (tower level, portal parts, tech center deploy state, residential population,
 * prison trap selection) and subscribes, so later events replace the sprite. The previous and next
 * buttons show only when another structure of the same type exists, and they refresh whenever a
 * structure is printed. OnEnable rebuilds the tooltips with the current key bindings and, a frame
 * later, replays pointer enter on the button remembered under the pointer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIUnitImage : UIUnitControlBlock, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private Image image;

    [SerializeField]
    private Button btnFocus;
    [SerializeField]
    private Tooltip tltFocus;

    [SerializeField]
    private Button btnPrev;
    [SerializeField]
    private Tooltip tltPrev;

    [SerializeField]
    private Button btnNext;
    [SerializeField]
    private Tooltip tltNext;

    [SerializeField]
    private Sprite trapIcon;

    [SerializeField]
    private Sprite cribFloor2;
    [SerializeField]
    private Sprite cribFloor3;

    IUnit _unit;
    Button btnUnderPointer;

    private void Awake()
    {
        image.sprite = null;
        // Listeners are added once here, not per selection.
        btnFocus.onClick.AddListener(btnFocus_OnClick);
        btnPrev.onClick.AddListener(btnPrevious_OnClick);
        btnNext.onClick.AddListener(btnNext_OnClick);
    }

    void OnEnable()
    {
        //  Update tooltips
        System.Text.StringBuilder keyBinding = new System.Text.StringBuilder();
        // Each tooltip reads "label [binding]"; the same StringBuilder is passed to all three
        // binding lookups.
        tltFocus.localizedString = string.Format("{0} [{1}]", I2.Loc.ScriptLocalization.Get("Controls/FocusOnSelectedUnit"),
            InputManager.StringFromKeyBinding(keyBinding, EKeyBinding.FocusOnSelectedUnit));
        tltPrev.localizedString = string.Format("{0} [{1}]", I2.Loc.ScriptLocalization.Get("Buttons/PreviousOfType"),
            InputManager.StringFromKeyBinding(keyBinding, EKeyBinding.PreviousStructure));
        tltNext.localizedString = string.Format("{0} [{1}]", I2.Loc.ScriptLocalization.Get("Buttons/NextOfType"),
            InputManager.StringFromKeyBinding(keyBinding, EKeyBinding.NextStructure));

        StartCoroutine(ReselectPressedButton());
    }

    void OnDisable()
    {
        StopCoroutine(ReselectPressedButton());

        // The hovered button is kept while a unit is still selected, so re-enabling can restore
        // its hover state.
        if (UIManager.instance.selectedUnit == null)
            btnUnderPointer = null;
    }

    public void EventTrigger_PointerEnter(Button hoveredButton)
    {
        btnUnderPointer = hoveredButton;
    }

    public void EventTrigger_PointerExit()
    {
        btnUnderPointer = null;
    }

    IEnumerator ReselectPressedButton()
    {
        // Waits one frame after enabling before replaying the pointer enter.
        yield return null;

        // Hack to force selection on button which is under pointer but has no pointer enter from selection screen change
        if (btnUnderPointer != null)
            btnUnderPointer.OnPointerEnter(new PointerEventData(EventSystem.current));
    }

    public override void SetUnit(IUnit unit)
    {
        // Only the event matching the old unit's concrete type is removed, in the same type order
        // as the subscriptions below.
        if (_unit != null)
        {
            if (_unit is TowerController)
                (_unit as TowerController).levelChanged -= tower_OnLevelChanged;
            else if (_unit is PortalController)
                (_unit as PortalController).OnPartConstructed -= portal_OnPartConstructed;
            else if(_unit is TechCenterController)
                (_unit as TechCenterController).OnDeployStateChanged -= amp_OnDeployStateChanged;
            else if (_unit is ResidentialController)
                (_unit as ResidentialController).populationChanged -= RefreshCribPop;
            else if(_unit is PrisonController)
                (_unit as PrisonController).OnIsTrapSelectedChanged -= RefreshTrapSelected;

            GameLogic.instance.player.structures.OnStructurePrinted -= RefreshNavButtons;
        }

        _unit = unit;
        // Runs even for null, which hides both navigation buttons; the structure argument is
        // ignored by RefreshNavButtons.
        RefreshNavButtons(GameLogic.instance.player.structures, null);

        // Units without an icon take the transparent branch and get no structure-printed
        // subscription.
        if (_unit != null && _unit.settings.icon != null)
        {
            image.color = Color.white;

            GameLogic.instance.player.structures.OnStructurePrinted += RefreshNavButtons;

            if (_unit is TowerController)
            {
                TowerController tc = _unit as TowerController;
                tc.levelChanged += tower_OnLevelChanged;

                // Below max level the base icon shows; at max level the upgraded icon shows.
                if (tc.level < tc.maxLevel)
                    image.sprite = tc.towerSettings.icon;
                else
                    image.sprite = tc.towerSettings.upgradedIcon;
            }
            else if (_unit is PortalController)
            {
                PortalController pc = _unit as PortalController;
                pc.OnPartConstructed += portal_OnPartConstructed;

                // Shows the icon of the last constructed part, e.g. 2 parts built uses part index
                // 1; with none built, the unit's own icon shows.
                if (pc.partsConstructed > 0)
                    image.sprite = pc.GetPartSettings(pc.partsConstructed - 1).icon;
                else
                    image.sprite = pc.settings.icon;
            }
            else if (_unit is TechCenterController)
            {
                TechCenterController tc = _unit as TechCenterController;
                tc.OnDeployStateChanged += amp_OnDeployStateChanged;

                if (tc.DeployState == TechCenterController.EDeployState.Deployed)
                    image.sprite = tc.AmplificationData.icon;
                else
                    image.sprite = unit.settings.icon;
            }
            else if (_unit is ResidentialController)
            {
                ResidentialController crib = _unit as ResidentialController;
                crib.populationChanged += RefreshCribPop;
                RefreshCribPop(crib, crib.population);
            }
            else if (_unit is PrisonController)
            {
                PrisonController pc = _unit as PrisonController;
                pc.OnIsTrapSelectedChanged += RefreshTrapSelected;
                RefreshTrapSelected(pc, pc.IsTrapSelected);
            }
            else
            {
                image.sprite = _unit.settings.icon;
            }
        }
        else
        {
            // A fully transparent color keeps the empty image from drawing as a blank box.
            image.color = new Color(0, 0, 0, 0);
            image.sprite = null;
        }
    }

    public void portal_OnPartConstructed(PortalController pc)
    {
        image.sprite = pc.partSettings.icon;
    }

    public void tower_OnLevelChanged(TowerController tc, int i)
    {
        if (tc.level < tc.maxLevel)
            image.sprite = tc.towerSettings.icon;
        else
            image.sprite = tc.towerSettings.upgradedIcon;
    }

    public void amp_OnDeployStateChanged(TechCenterController tc, TechCenterController.EDeployState state)
    {
        // Only the Deployed state changes the sprite; other states leave the current icon.
        if (state == TechCenterController.EDeployState.Deployed)
        {
            image.sprite = tc.AmplificationData.icon;
        }
    }

    public void RefreshCribPop(ResidentialController crib, int pop)
    {
        // With a maximum of 10: population 0–4 shows the base icon, 5–9 the second floor and 10
        // the third floor.
        if (pop < crib.populationProducerSettings.maxPossiblePopulation * 0.5f)
            image.sprite = _unit.settings.icon;
        else if (pop < crib.populationProducerSettings.maxPossiblePopulation)
            image.sprite = cribFloor2;
        else
            image.sprite = cribFloor3;
    }

    public void RefreshTrapSelected(PrisonController pc, bool isTrapSelected)
    {
        if (isTrapSelected)
            image.sprite = trapIcon;
        else
            image.sprite = _unit.settings.icon;
    }

    void RefreshNavButtons(PlayerStructures ps, StructureController sc)
    {
        if (_unit is StructureController)
        {
            sc = _unit as StructureController;
            // When the next structure is the same one, it is the only one of its type, so both
            // buttons hide.
            bool hasOtherOfSameType = sc != ps.GetNextStructure(sc);

            btnNext.gameObject.SetActive(hasOtherOfSameType);
            btnPrev.gameObject.SetActive(hasOtherOfSameType);
        }
        else
        {
            btnPrev.gameObject.SetActive(false);
            btnNext.gameObject.SetActive(false);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Navigation buttons are fully opaque while the panel is hovered and drop to 20% alpha
        // when the pointer leaves.
        btnNext.targetGraphic.color = new Color(1, 1, 1, 1);
        btnPrev.targetGraphic.color = new Color(1, 1, 1, 1);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        btnNext.targetGraphic.color = new Color(1, 1, 1, .2f);
        btnPrev.targetGraphic.color = new Color(1, 1, 1, .2f);
    }

    public void btnFocus_OnClick()
    {
        if (_unit != null)
        {
            PrisonController pc = _unit as PrisonController;
            // With the trap selected, the camera focuses on the trap instead of the prison.
            if (pc != null && pc.IsTrapSelected)
                GameLogic.instance.mainCamera.SetPointOfInterestPosition(pc.trap.transform.position);
            else
                GameLogic.instance.mainCamera.SetPointOfInterestPosition(_unit.gameObject.transform.position);
        }
    }

    public void btnPrevious_OnClick()
    {
        // Cycling between units of the same type is handled by UIManager.
        UIManager.instance.SelectPreviousUnitOfSameType();
    }

    public void btnNext_OnClick()
    {
        UIManager.instance.SelectNextUnitOfSameType();
    }
}
