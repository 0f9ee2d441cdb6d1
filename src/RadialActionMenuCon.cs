using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controller radial menu of the selected structure's actions (relocate, repair, upgrade, pause...):
/// the actions the structure shows now fill the ring in action order, and taking one does what its
/// button on the structure panel does, warnings included. Opened with the right bumper.
/// </summary>
public class RadialActionMenuCon : RadialMenuCon
{
    [SerializeField]
    [Tooltip("Icon of each action, indexed by StructureController.EAction; optional.")]
    Sprite[] _ActionIcons = new Sprite[0];

    readonly List<StructureController.EAction> _itemActions = new List<StructureController.EAction>();

    protected override string defaultOpenButton { get { return "RightBumper"; } }

    protected override bool CanOpen()
    {
        return ActionStructure != null;
    }

    protected override void RefreshItems()
    {
        _itemActions.Clear();
        StructureController structure = ActionStructure;
        if (structure != null && structure.ActionStates != null)
        {
            StructureController.ActState[] states = structure.ActionStates;
            for (int i = 0; i < states.Length && i < (int)StructureController.EAction.Count; i++)
            {
                if (states[i] != StructureController.ActState.Hidden)
                    _itemActions.Add((StructureController.EAction)i);
            }
        }

        for (int i = 0; i < itemCount; i++)
        {
            bool shown = i < _itemActions.Count;
            SetItem(i, shown, shown ? ActionIcon(_ActionIcons, _itemActions[i]) : null);
        }
    }

    protected override void ChooseItem(int index)
    {
        if (index < _itemActions.Count)
            TriggerStructureAction(_itemActions[index]);
    }

    internal static Sprite ActionIcon(Sprite[] icons, StructureController.EAction action)
    {
        int index = (int)action;
        return icons != null && index < icons.Length ? icons[index] : null;
    }

    /// <summary>
    /// The structure whose actions are offered: the selected one, or the focused one of a selected
    /// group.
    /// </summary>
    internal static StructureController ActionStructure
    {
        get
        {
            if (!UIManager.instanceExists)
                return null;
            UIManager ui = UIManager.instance;
            if (ui.selectedStructure != null)
                return ui.selectedStructure;
            return ui.selectedMultipleStructures != null ? ui.selectedMultipleStructures.selectedStructure : null;
        }
    }

    /// <summary>
    /// Runs an action through the structure panel (UIStructureActions), as its button would; the
    /// panel knows the selected structure or group even while it is hidden in controller mode.
    /// </summary>
    internal static void TriggerStructureAction(StructureController.EAction action)
    {
        UIStructureActions actions = UIManager.instance.UIUnitControlManager.GetComponentInChildren<UIStructureActions>(true);
        if (actions == null)
            return;

        switch (action)
        {
            case StructureController.EAction.Relocate: actions.TriggerRelocate(); break;
            case StructureController.EAction.Repair: actions.TriggerRepair(); break;
            case StructureController.EAction.Upgrade: actions.TriggerUpgradeTower(); break;
            case StructureController.EAction.RepairAll: actions.TriggerRepairAll(); break;
            case StructureController.EAction.StopRepairAll: actions.TriggerStopRepairAll(); break;
            case StructureController.EAction.FocusOnMeteor: actions.TriggerFocusOnMeteorImpact(); break;
            case StructureController.EAction.FocusOnTrap: actions.TriggerFocusOnTrap(); break;
            case StructureController.EAction.DockPrisonTrap: actions.TriggerDockTrap(); break;
            case StructureController.EAction.Pause: actions.TriggerPause(); break;
            case StructureController.EAction.Resume: actions.TriggerResume(); break;
            case StructureController.EAction.SetRallyPoint: actions.TriggerSetRallyPoint(); break;
            case StructureController.EAction.GoToRallyPoint: actions.TriggerFocusOnRallyPoint(); break;
            case StructureController.EAction.SelfDestruct: actions.TriggerSelfDestruct(); break;
        }
    }
}
