/*
 * Shows the panel blocks configured for the selected unit's UnitType and registers cancel input
 * while a unit is selected. Awake builds the type-to-blocks map and hides every listed block. Init
 * may run before Unity's Awake, so it calls Awake itself, guarded by the awoken flag, then calls
 * Init once on each distinct block. SetUnit hides the old unit's blocks, shows the new unit's and
 * toggles the cancel handler.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIUnitControlManager : MonoBehaviour
{
    public Vector3 CenterPos { get { return centerTransform.position; } }
    [SerializeField] private Transform centerTransform;
    [SerializeField] private GameObject pnlBaseInfoParent;

    [SerializeField]
    [Header("Block show control:")]
    private UnitTypeToBlocks[] unitTypeToBlocksList;
    private IUnit unit;
    private Dictionary<UnitType, UIUnitControlBlock[]> unitTypeToBlocksMap;
    private UIManager userInterface;

    bool _isInputControlRegistered = false;

    bool awoken = false;

    private void Awake()
    {
        // The map is built once, whether Init or Unity calls Awake first.
        if (awoken)
            return;
        awoken = true;

        unitTypeToBlocksMap = GetUnitTypeToBlocksMap(unitTypeToBlocksList);
    }

    public void Init(UIManager ui)
    {
        Awake();

        userInterface = ui;
        pnlBaseInfoParent.SetActive(true);

        //  Init all blocks
		HashSet<UIUnitControlBlock> set = new HashSet<UIUnitControlBlock>();
		// A block may be listed under several unit types; the set makes each block's Init run
		// once.
		foreach (var blocks in unitTypeToBlocksMap.Values)
		{
			foreach (var b in blocks)
			{
				if (set.Contains(b) == false)
					set.Add(b);
			}
		}

		foreach (var b in set)
			b.Init(userInterface);
    }

    static Dictionary<UnitType, UIUnitControlBlock[]> GetUnitTypeToBlocksMap(UnitTypeToBlocks[] list)
    {
        Dictionary<UnitType, UIUnitControlBlock[]> ret = new Dictionary<UnitType, UIUnitControlBlock[]>();

        // hide all blocks
        foreach (var element in list)
			foreach (var block in element.blocks)
			{
				if (block.gameObject.activeSelf == true)
					block.gameObject.SetActive(false);
			}

        // With duplicate unit types, the first entry wins; later entries' blocks stay hidden and
        // are never shown.
        foreach (var element in list)
            if (ret.ContainsKey(element.unitType) == false)
                ret.Add(element.unitType, element.blocks);

        return ret;
    }

    void HideForUnit(IUnit unit)
    {
        UIUnitControlBlock[] blocks = null;
        // Units with no settings, or whose type has no entry, show no blocks.
        if (unit.settings != null && unitTypeToBlocksMap.TryGetValue(unit.settings.unitType, out blocks))
        {
            foreach (var block in blocks)
            {
                // Passing null first lets blocks drop their event subscriptions to the old unit
                // before they are hidden.
                block.SetUnit(null);
                block.gameObject.SetActive(false);
            }
        }
    }

    void ShowForUnit(IUnit unit)
    {
        UIUnitControlBlock[] blocks = null;
        if (unit.settings != null && unitTypeToBlocksMap.TryGetValue(unit.settings.unitType, out blocks))
        {
            foreach (var block in blocks)
            {
                // Activated before SetUnit, so a block that has never been active runs its Awake
                // first and cannot reset the display after receiving the unit.
                block.gameObject.SetActive(true);
                block.SetUnit(unit);
            }
        }
    }

    public void SetUnit(IUnit newUnit)
    {
        if (unit != null)
            HideForUnit(unit);

        unit = newUnit;

        if (newUnit != null)
            ShowForUnit(newUnit);

        // The cancel handler is registered only while a unit is selected.
        SetInputControl(newUnit != null);
    }

    void InputControl()
    {
        // Cancel always deselects; the controller B button deselects only while no radial menu is
        // open.
        if (InputManager.GetButtonDown("Cancel"))
            userInterface.DeselectUnit();
        else if (RadialMenuCon.isAnyRadialMenuShown == false )
        {
            if (InputManager.GetControllerButtonDown("ButtonB"))
                userInterface.DeselectUnit();
        }
    }

    void SetInputControl(bool setControl)
    {
        if (setControl)
        {
            if (_isInputControlRegistered == false)
            {
                // An undeployed HQ registers no handler, and the flag stays false so a later
                // SetUnit can register one.
                if( this.unit is HQController && !((HQController)this.unit).deployed )
                {
                    return;
                }

                UIManager.SubmitCancelControlAdd(InputControl);
                _isInputControlRegistered = true;
            }
        }
        else
        {
            if (_isInputControlRegistered == true)
            {
                UIManager.SubmitCancelControlRemove(InputControl);
                _isInputControlRegistered = false;
            }
        }
    }

    /// <summary>
    /// One inspector entry mapping a UnitType to the blocks shown for it.
    /// </summary>
    [System.Serializable]
    struct UnitTypeToBlocks
    {
        public string name;
        public UnitType unitType;
        public UIUnitControlBlock[] blocks;

        public UnitTypeToBlocks(string name, UnitType unitType)
        {
            this.name = name;
            this.unitType = unitType;
            this.blocks = null;
        }
    }
}
