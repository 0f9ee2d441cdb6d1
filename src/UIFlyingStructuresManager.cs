using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The flying structures bar: one icon slot per structure that may be in the air at once (the
/// player's flying limit), filled with the structures flying now in the order they took off. An
/// icon shows whether its structure is selected and whether it is on its way; clicking it selects
/// the structure and brings the camera to it. The bar slides in and out with the control groups
/// panel (UIControlGroupManager drives UIPanelSlide).
/// </summary>
public class UIFlyingStructuresManager : MonoBehaviour
{
    [SerializeField]
    UIPanelSlide _UIPanelSlide;
    [SerializeField]
    [Tooltip("Icon slots in display order; the UIFlyingIcons under this object when empty.")]
    UIFlyingIcon[] _Icons;

    UIManager _UIManager;
    PlayerStructures _Structures;
    readonly List<StructureController> _ShownStructures = new List<StructureController>();

    public UIPanelSlide UIPanelSlide
    {
        get
        {
            if (_UIPanelSlide == null)
                _UIPanelSlide = GetComponent<UIPanelSlide>();
            return _UIPanelSlide;
        }
    }

    public void Init(UIManager ui, PlayerStructures structures)
    {
        if (_Structures != null)
            Unsubscribe();

        _UIManager = ui;
        _Structures = structures;

        if (_Icons == null || _Icons.Length == 0)
            _Icons = GetComponentsInChildren<UIFlyingIcon>(true);

        for (int i = 0; i < _Icons.Length; i++)
        {
            int slot = i;
            _Icons[i].btnStruct.onClick += (button) => Icon_OnClick(slot);
        }

        _Structures.flyingStructuresChanged += FlyingStructures_Changed;
        _Structures.flyingStructuresStructureAdded += FlyingStructures_StructureAddedOrRemoved;
        _Structures.flyingStructuresStructureRemoved += FlyingStructures_StructureAddedOrRemoved;
        _Structures.OnMaxFlyingStructuresLimitChanged += MaxFlyingStructuresLimit_Changed;

        RebuildIcons();
    }

    private void OnDestroy()
    {
        if (_Structures != null)
            Unsubscribe();
    }

    private void Unsubscribe()
    {
        _Structures.flyingStructuresChanged -= FlyingStructures_Changed;
        _Structures.flyingStructuresStructureAdded -= FlyingStructures_StructureAddedOrRemoved;
        _Structures.flyingStructuresStructureRemoved -= FlyingStructures_StructureAddedOrRemoved;
        _Structures.OnMaxFlyingStructuresLimitChanged -= MaxFlyingStructuresLimit_Changed;
    }

    private void FlyingStructures_Changed(PlayerStructures structures, IList<StructureController> flyingStructures)
    {
        RebuildIcons();
    }

    private void FlyingStructures_StructureAddedOrRemoved(PlayerStructures structures, IList<StructureController> flyingStructures, StructureController structure, int index)
    {
        RebuildIcons();
    }

    private void MaxFlyingStructuresLimit_Changed(PlayerStructures structures, int limit)
    {
        RebuildIcons();
    }

    /// <summary>
    /// Slots up to the flying limit are shown, empty or filled; slots past it are hidden.
    /// </summary>
    private void RebuildIcons()
    {
        _ShownStructures.Clear();
        _ShownStructures.AddRange(_Structures.flyingStructures);

        int slots = Mathf.Min(_Icons.Length, Mathf.Max(_Structures.MaxFlyingStructuresLimit, _ShownStructures.Count));
        for (int i = 0; i < _Icons.Length; i++)
        {
            UIFlyingIcon icon = _Icons[i];
            bool slotShown = i < slots;
            if (icon.gameObject.activeSelf != slotShown)
                icon.gameObject.SetActive(slotShown);

            StructureController structure = i < _ShownStructures.Count ? _ShownStructures[i] : null;
            icon.SetActive(structure != null);
            icon.btnStruct.SetStructureSettings(structure != null ? structure.structureSettings : null);
            if (icon.tltStructure != null)
                icon.tltStructure.localizedString = structure != null ? structure.structureSettings.localizedName : string.Empty;
        }

        RefreshStates();
    }

    private void Update()
    {
        if (_Structures == null || GameLogic.isLoadingSaving)
            return;

        RefreshStates();
    }

    /// <summary>
    /// Selection and movement change without an event of the flying list, so they are read each
    /// frame.
    /// </summary>
    private void RefreshStates()
    {
        for (int i = 0; i < _Icons.Length; i++)
        {
            StructureController structure = i < _ShownStructures.Count ? _ShownStructures[i] : null;
            bool selected = structure != null && (structure.isSelected || structure.isMultipleSelected);
            bool moving = structure != null && structure.destination.HasValue;
            _Icons[i].Select(selected);
            _Icons[i].SetLanding(moving);
        }
    }

    private void Icon_OnClick(int slot)
    {
        if (slot >= _ShownStructures.Count)
            return;

        StructureController structure = _ShownStructures[slot];
        if (structure == null)
            return;

        _UIManager.SelectUnit(structure);
        if (GameLogic.instance != null && GameLogic.instance.mainCamera != null)
            GameLogic.instance.mainCamera.SetPointOfInterestPosition(structure.transform.position);
    }
}
