using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A selection of several structures (drag select, shift-click, a saved control group) that the UI
/// handles as one unit. One of its structures is the selected one: the UI selects it, the action
/// panel and the camera follow it and relocation handles the structures one after the other from
/// it. The merged action states tell what the whole group can do.
///
/// Holders count their use with Reference/Dereference. While at least one reference is held the
/// unit follows its structures: a structure that dies, is destroyed or stops being interactive
/// leaves the group. With no reference left it lets go of the structures' events. A new unit has
/// no reference; whoever makes one references it at once.
/// </summary>
public class MultipleStructuresUnit : IUnit, ISaveLoad
{
    #region Static state

    /// <summary>
    /// Units that are referenced, so Cleanup can let go of them when the scene ends.
    /// </summary>
    static readonly List<MultipleStructuresUnit> _referencedUnits = new List<MultipleStructuresUnit>();

    /// <summary>
    /// Units made by a game load; their structures are checked once the whole save is loaded.
    /// </summary>
    static readonly List<MultipleStructuresUnit> _loadedUnits = new List<MultipleStructuresUnit>();

    /// <summary>
    /// True between OnLoadStarted and OnLoadFinished; while set, structures are not checked or
    /// hooked, since their state is not loaded yet.
    /// </summary>
    static bool _loading;

    /// <summary>
    /// Called by GameLogic before a save is loaded.
    /// </summary>
    public static void OnLoadStarted()
    {
        _loading = true;
        _loadedUnits.Clear();
    }

    /// <summary>
    /// Called by GameLogic once every saved object is loaded: the loaded units drop structures that
    /// are gone and start following the rest.
    /// </summary>
    public static void OnLoadFinished()
    {
        _loading = false;
        var loadedUnits = _loadedUnits.ToArray();
        _loadedUnits.Clear();
        foreach (var unit in loadedUnits)
        {
            unit.FinishLoading();
        }
        // Units referenced during the load (control groups) waited for this point to follow their
        // structures.
        foreach (var unit in _referencedUnits.ToArray())
        {
            unit.Hook();
        }
    }

    /// <summary>
    /// Called when the game scene ends: every unit still referenced lets go of its structures, so
    /// nothing of this scene outlives it.
    /// </summary>
    public static void Cleanup()
    {
        var units = _referencedUnits.ToArray();
        _referencedUnits.Clear();
        _loadedUnits.Clear();
        _loading = false;
        foreach (var unit in units)
        {
            unit.Unhook();
            unit._references = 0;
        }
    }

    /// <summary>
    /// Most structures one unit may hold (MultipleStructuresSettings); no limit without settings.
    /// </summary>
    static int maxStructuresCount
    {
        get
        {
            if (GameLogic.instanceExists && GameLogic.instance.gameSettings != null && GameLogic.instance.gameSettings.multipleStructures != null)
            {
                return GameLogic.instance.gameSettings.multipleStructures.maxMultipleStructuresCount;
            }
            return int.MaxValue;
        }
    }

    #endregion

    #region Fields

    List<StructureController> _structures = new List<StructureController>();
    IList<StructureController> _structuresReadOnly;
    int _selectedIndex = -1;
    int _references;
    bool _hooked;

    readonly StructureController.ActState[] _mergedActionStates = new StructureController.ActState[(int)StructureController.EAction.Count];
    bool _actionStatesDirty = true;
    bool _refreshingActionStates;

    bool _isSelected;
    bool _isHighlighted;
    Color? _highlightColor;

    /// <summary>
    /// Counts selection changes, so a change made by a listener is not announced a second time.
    /// </summary>
    int _selectionChangeCount;

    #endregion

    #region Construction

    public MultipleStructuresUnit()
    {
    }

    /// <summary>
    /// A copy holding the same structures with the same one selected. It starts without a
    /// reference and without listeners, so later changes of either unit leave the other as it is.
    /// </summary>
    public MultipleStructuresUnit(MultipleStructuresUnit other)
    {
        if (other != null)
        {
            foreach (var structure in other._structures)
            {
                if (structure != null)
                {
                    _structures.Add(structure);
                }
            }
            int otherSelected = other._selectedIndex;
            _selectedIndex = _structures.Count == 0 ? -1 : Mathf.Clamp(otherSelected, 0, _structures.Count - 1);
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// The selected structure changed (null and -1 when the unit became empty).
    /// </summary>
    public event Action<MultipleStructuresUnit, StructureController, int> OnSelectedStructureChanged;

    /// <summary>
    /// A structure joined the unit at the given index.
    /// </summary>
    public event Action<MultipleStructuresUnit, IList<StructureController>, StructureController, int> OnStructuresStructureAdded;

    /// <summary>
    /// A structure left the unit from the given index; the later ones moved down by one.
    /// </summary>
    public event Action<MultipleStructuresUnit, IList<StructureController>, StructureController, int> OnStructuresStructureRemoved;

    /// <summary>
    /// Raised after each change of the structure list.
    /// </summary>
    public event Action<MultipleStructuresUnit, IList<StructureController>> OnStructuresChanged;

    /// <summary>
    /// The merged action states were refreshed or changed.
    /// </summary>
    public event Action<MultipleStructuresUnit> OnActionStatesChanged;

    public event Action<IUnit> isInteractiveChanged;
    public event Action<IUnit, bool> isSelectedChanged;
    public event Action<IUnit, bool> isHighlightedChanged;
    public event Action<IUnit, Color?> highlightColorChanged;

    /// <summary>
    /// Raised when the last structure left the unit.
    /// </summary>
    public event Action<IUnit> destroyed;

    #endregion

    #region Properties

    public IList<StructureController> structures
    {
        get { return _structuresReadOnly ?? (_structuresReadOnly = _structures.AsReadOnly()); }
    }

    public int selectedIndex { get { return _selectedIndex; } }

    public StructureController selectedStructure
    {
        get { return 0 <= _selectedIndex && _selectedIndex < _structures.Count ? _structures[_selectedIndex] : null; }
    }

    /// <summary>
    /// What the group can do, indexed by StructureController.EAction; see MergeActionState.
    /// </summary>
    public StructureController.ActState[] mergedActionStates
    {
        get
        {
            if (_actionStatesDirty)
            {
                MergeActionStates();
            }
            return _mergedActionStates;
        }
    }

    #endregion

    #region Reference counting

    public void Reference()
    {
        _references++;
        if (_references == 1)
        {
            if (!_referencedUnits.Contains(this))
            {
                _referencedUnits.Add(this);
            }
            if (!_loading)
            {
                Hook();
            }
        }
    }

    public void Dereference()
    {
        if (_references <= 0)
        {
            Debug.LogWarning("MultipleStructuresUnit dereferenced more often than referenced.");
            return;
        }
        _references--;
        if (_references == 0)
        {
            Unhook();
            _referencedUnits.Remove(this);
        }
    }

    /// <summary>
    /// Starts following the structures: those already gone leave the unit first.
    /// </summary>
    void Hook()
    {
        if (_hooked || _references == 0)
        {
            return;
        }
        RemoveGoneStructures();
        _hooked = true;
        foreach (var structure in _structures)
        {
            Subscribe(structure);
        }
        _actionStatesDirty = true;
    }

    void Unhook()
    {
        if (!_hooked)
        {
            return;
        }
        _hooked = false;
        foreach (var structure in _structures)
        {
            Unsubscribe(structure);
        }
    }

    void Subscribe(StructureController structure)
    {
        if (structure == null)
        {
            return;
        }
        structure.died += Structure_died;
        structure.destroyed += Structure_destroyed;
        structure.isInteractiveChanged += Structure_isInteractiveChanged;
        structure.OnActionStatesChanged += Structure_OnActionStatesChanged;
    }

    void Unsubscribe(StructureController structure)
    {
        // A destroyed structure still holds its delegates as a plain C# object, so they are removed
        // whatever Unity says about it.
        if (ReferenceEquals(structure, null))
        {
            return;
        }
        structure.died -= Structure_died;
        structure.destroyed -= Structure_destroyed;
        structure.isInteractiveChanged -= Structure_isInteractiveChanged;
        structure.OnActionStatesChanged -= Structure_OnActionStatesChanged;
    }

    static bool IsGone(StructureController structure)
    {
        return structure == null || !structure.IsAlive() || !structure.isInteractive;
    }

    void RemoveGoneStructures()
    {
        for (int i = _structures.Count - 1; i >= 0; i--)
        {
            if (IsGone(_structures[i]))
            {
                RemoveStructureAt(i);
            }
        }
    }

    void FinishLoading()
    {
        _structures.RemoveAll(x => x == null);
        if (_structures.Count == 0)
        {
            _selectedIndex = -1;
        }
        else
        {
            _selectedIndex = Mathf.Clamp(_selectedIndex, 0, _structures.Count - 1);
        }
        if (_references > 0)
        {
            Hook();
        }
        _actionStatesDirty = true;
    }

    #endregion

    #region Structures

    /// <summary>
    /// Adds a live, interactive structure that is not in the unit yet, as long as the unit is not
    /// full. The first structure added becomes the selected one.
    /// </summary>
    public void AddStructure(StructureController structure)
    {
        if (structure == null || _structures.Contains(structure) || !structure.IsAlive() || !structure.isInteractive)
        {
            return;
        }
        if (_structures.Count >= maxStructuresCount)
        {
            return;
        }

        bool wasInteractive = isInteractive;
        _structures.Add(structure);
        int index = _structures.Count - 1;
        if (_hooked)
        {
            Subscribe(structure);
        }

        if (OnStructuresStructureAdded != null)
        {
            OnStructuresStructureAdded(this, structures, structure, index);
        }

        if (_selectedIndex < 0)
        {
            SetSelectedIndex(0);
        }

        StructuresChanged(wasInteractive);
    }

    public void AddStructures(IEnumerable<StructureController> structures)
    {
        if (structures == null)
        {
            return;
        }
        // Copied first, so a caller's set that changes while structures are added does not break
        // the walk.
        foreach (var structure in new List<StructureController>(structures))
        {
            AddStructure(structure);
        }
    }

    public void RemoveStructure(StructureController structure)
    {
        int index = _structures.IndexOf(structure);
        if (index >= 0)
        {
            RemoveStructureAt(index);
        }
    }

    /// <summary>
    /// Removes the structure at index. The selection stays on the same structure when another one
    /// leaves; when the selected one leaves, the one that moves into its place (or the new last
    /// one) is selected.
    /// </summary>
    void RemoveStructureAt(int index)
    {
        bool wasInteractive = isInteractive;
        StructureController structure = _structures[index];
        if (_hooked)
        {
            Unsubscribe(structure);
        }
        _structures.RemoveAt(index);

        int oldSelectedIndex = _selectedIndex;
        int newSelectedIndex = oldSelectedIndex;
        if (index < oldSelectedIndex)
        {
            newSelectedIndex = oldSelectedIndex - 1;
        }
        else if (index == oldSelectedIndex)
        {
            newSelectedIndex = Mathf.Min(index, _structures.Count - 1);
        }
        // Set before the removal is announced, so listeners see a valid selection; the change is
        // announced after, unless a listener selected another structure meanwhile.
        _selectedIndex = newSelectedIndex;
        int changeCount = _selectionChangeCount;

        if (OnStructuresStructureRemoved != null)
        {
            OnStructuresStructureRemoved(this, structures, structure, index);
        }

        if (changeCount == _selectionChangeCount && (newSelectedIndex != oldSelectedIndex || index == oldSelectedIndex))
        {
            _selectionChangeCount++;
            if (OnSelectedStructureChanged != null)
            {
                OnSelectedStructureChanged(this, selectedStructure, _selectedIndex);
            }
        }

        StructuresChanged(wasInteractive);
    }

    void StructuresChanged(bool wasInteractive)
    {
        if (OnStructuresChanged != null)
        {
            OnStructuresChanged(this, structures);
        }

        _actionStatesDirty = true;
        if (_hooked)
        {
            MergeActionStates(true);
        }

        if (wasInteractive != isInteractive && isInteractiveChanged != null)
        {
            isInteractiveChanged(this);
        }

        // The last structure left: nothing remains to act on.
        if (wasInteractive && _structures.Count == 0 && destroyed != null)
        {
            destroyed(this);
        }
    }

    public void SelectStructure(StructureController structure)
    {
        int index = _structures.IndexOf(structure);
        if (index >= 0)
        {
            SelectStructureAt(index);
        }
    }

    /// <summary>
    /// Selects the structure at index; an index out of range or the current one changes nothing.
    /// </summary>
    public void SelectStructureAt(int index)
    {
        if (index < 0 || index >= _structures.Count || index == _selectedIndex)
        {
            return;
        }
        SetSelectedIndex(index);
    }

    void SetSelectedIndex(int index)
    {
        _selectedIndex = index;
        _selectionChangeCount++;
        if (OnSelectedStructureChanged != null)
        {
            OnSelectedStructureChanged(this, selectedStructure, _selectedIndex);
        }
    }

    void Structure_died(IHealth health)
    {
        RemoveStructure(health as StructureController);
    }

    void Structure_destroyed(IUnit unit)
    {
        RemoveStructure(unit as StructureController);
    }

    void Structure_isInteractiveChanged(IUnit unit)
    {
        if (!unit.isInteractive)
        {
            RemoveStructure(unit as StructureController);
        }
    }

    void Structure_OnActionStatesChanged()
    {
        if (_refreshingActionStates)
        {
            return;
        }
        _actionStatesDirty = true;
        MergeActionStates(true);
    }

    #endregion

    #region Action states

    /// <summary>
    /// Refreshes the action states of every structure, merges them and tells the UI.
    /// </summary>
    public void RefreshActionStates()
    {
        _refreshingActionStates = true;
        try
        {
            foreach (var structure in _structures.ToArray())
            {
                if (structure != null)
                {
                    structure.RefreshActionStates();
                }
            }
        }
        finally
        {
            _refreshingActionStates = false;
        }

        MergeActionStates();
        if (OnActionStatesChanged != null)
        {
            OnActionStatesChanged(this);
        }
    }

    /// <summary>
    /// Called every frame by the action panel: after a change of the group everything is refreshed;
    /// otherwise the structures re-check their states (resources and health change without events)
    /// and the UI hears only of a change of the merged states.
    /// </summary>
    public void RefreshActionStatesOrUpdateStates()
    {
        if (_actionStatesDirty)
        {
            RefreshActionStates();
            return;
        }

        _refreshingActionStates = true;
        try
        {
            foreach (var structure in _structures.ToArray())
            {
                if (structure != null)
                {
                    structure.UpdateStates();
                }
            }
        }
        finally
        {
            _refreshingActionStates = false;
        }
        MergeActionStates(true);
    }

    void MergeActionStates()
    {
        MergeActionStates(false);
    }

    /// <summary>
    /// Recomputes the merged states; with notifyOnChange the UI is told when one of them changed.
    /// </summary>
    void MergeActionStates(bool notifyOnChange)
    {
        bool changed = false;
        for (int action = 0; action < _mergedActionStates.Length; action++)
        {
            StructureController.ActState state = MergeActionState((StructureController.EAction)action);
            if (_mergedActionStates[action] != state)
            {
                _mergedActionStates[action] = state;
                changed = true;
            }
        }
        _actionStatesDirty = false;

        if (notifyOnChange && changed && OnActionStatesChanged != null)
        {
            OnActionStatesChanged(this);
        }
    }

    /// <summary>
    /// Relocation takes the whole group, so one structure that can't lift disables it (Active wins,
    /// while the group is being placed). The other actions are offered when at least one structure
    /// offers them: Enabled before Active before Disabled. Pause and resume are the mines' mining
    /// switch. Actions of one structure only (upgrade, traps, meteors, rally points) are hidden.
    /// </summary>
    StructureController.ActState MergeActionState(StructureController.EAction action)
    {
        switch (action)
        {
            case StructureController.EAction.Upgrade:
            case StructureController.EAction.FocusOnMeteor:
            case StructureController.EAction.FocusOnTrap:
            case StructureController.EAction.DockPrisonTrap:
            case StructureController.EAction.SetRallyPoint:
            case StructureController.EAction.GoToRallyPoint:
                return StructureController.ActState.Hidden;
        }

        bool anyEnabled = false, anyActive = false, anyDisabled = false;
        foreach (var structure in _structures)
        {
            if (structure == null || structure.ActionStates == null)
            {
                continue;
            }
            if ((action == StructureController.EAction.Pause || action == StructureController.EAction.Resume) && !(structure is MineController))
            {
                continue;
            }
            switch (structure.ActionStates[(int)action])
            {
                case StructureController.ActState.Enabled:
                    anyEnabled = true;
                    break;
                case StructureController.ActState.Active:
                    anyActive = true;
                    break;
                case StructureController.ActState.Disabled:
                    anyDisabled = true;
                    break;
            }
        }

        if (action == StructureController.EAction.Relocate)
        {
            if (anyActive)
                return StructureController.ActState.Active;
            if (anyDisabled)
                return StructureController.ActState.Disabled;
            return anyEnabled ? StructureController.ActState.Enabled : StructureController.ActState.Hidden;
        }

        if (anyEnabled)
            return StructureController.ActState.Enabled;
        if (anyActive)
            return StructureController.ActState.Active;
        if (anyDisabled)
            return StructureController.ActState.Disabled;
        return StructureController.ActState.Hidden;
    }

    #endregion

    #region Group actions

    /// <summary>
    /// Each action works on a copy of the list, since a structure may leave the unit while it acts.
    /// </summary>
    StructureController[] StructuresSnapshot()
    {
        return _structures.ToArray();
    }

    public void EnableMinigAllStructures()
    {
        foreach (var structure in StructuresSnapshot())
        {
            var mine = structure as MineController;
            if (mine != null && mine.canMine)
            {
                mine.EnableMining();
            }
        }
        RefreshActionStates();
    }

    public void DisableMiningAllStructures()
    {
        foreach (var structure in StructuresSnapshot())
        {
            var mine = structure as MineController;
            if (mine != null && mine.canMine)
            {
                mine.DisableMining();
            }
        }
        RefreshActionStates();
    }

    /// <summary>
    /// Asks for repair of every structure that can be repaired and is not repaired yet.
    /// </summary>
    public void RequestStartRepairAllStructures()
    {
        foreach (var structure in StructuresSnapshot())
        {
            if (structure != null && structure.IsAlive() && !structure.isBeingRepaired && structure.CanBeRepairedReason() == StructureController.ECanBeRepairedReason.Yes)
            {
                structure.RequestStartRepair();
            }
        }
        RefreshActionStates();
    }

    public void RequestStopRepairAllStructures()
    {
        foreach (var structure in StructuresSnapshot())
        {
            if (structure != null && structure.isBeingRepaired)
            {
                structure.RequestStopRepair();
            }
        }
        RefreshActionStates();
    }

    /// <summary>
    /// Every working repair building of the group starts repairing all it reaches.
    /// </summary>
    public void StartRepairAllAllStructures()
    {
        foreach (var structure in StructuresSnapshot())
        {
            var repair = structure as RepairController;
            if (repair != null && repair.isOperational)
            {
                repair.StartRepairAll();
            }
        }
        RefreshActionStates();
    }

    public void StopRepairAllAllStructures()
    {
        foreach (var structure in StructuresSnapshot())
        {
            var repair = structure as RepairController;
            if (repair != null)
            {
                repair.StopRepairAll();
            }
        }
        RefreshActionStates();
    }

    /// <summary>
    /// Self-destroys every structure that offers it (the HQ does not).
    /// </summary>
    public void SelfDestroyAllStructures()
    {
        foreach (var structure in StructuresSnapshot())
        {
            if (structure != null && structure.IsAlive() && structure.ActionStates != null &&
                structure.ActionStates[(int)StructureController.EAction.SelfDestruct] == StructureController.ActState.Enabled)
            {
                structure.SelfDestroy();
            }
        }
    }

    #endregion

    #region IUnit

    public string name { get { return "MultipleStructures"; } }

    /// <summary>
    /// The unit stands where its selected structure stands.
    /// </summary>
    public GameObject gameObject
    {
        get
        {
            var structure = selectedStructure;
            return structure != null ? structure.gameObject : null;
        }
    }

    /// <summary>
    /// The unit's own settings (Units/MultipleStructures): the selection panel shows the blocks of their unit type.
    /// </summary>
    public UnitSettings settings
    {
        get
        {
            return GameLogic.instance.gameSettings.multipleStructures;
        }
    }

    public float radius
    {
        get
        {
            var structure = selectedStructure;
            return structure != null ? structure.radius : 0f;
        }
    }

    public Vector3 actionsPosition
    {
        get
        {
            var structure = selectedStructure;
            return structure != null ? structure.actionsPosition : Vector3.zero;
        }
    }

    /// <summary>
    /// The unit can be acted on while it holds a structure.
    /// </summary>
    public bool isInteractive { get { return _structures.Count > 0; } }

    public bool isSelected { get { return _isSelected; } }

    public bool isHighlighted { get { return _isHighlighted; } }

    /// <summary>
    /// Given to every structure of the unit.
    /// </summary>
    public Color? highlightColor
    {
        get { return _highlightColor; }
        set
        {
            if (_highlightColor != value)
            {
                _highlightColor = value;
                foreach (var structure in _structures)
                {
                    if (structure != null)
                    {
                        structure.highlightColor = value;
                    }
                }
                if (highlightColorChanged != null)
                {
                    highlightColorChanged(this, value);
                }
            }
        }
    }

    /// <summary>
    /// The UI selects the unit's selected structure and marks the others itself; the unit only
    /// keeps its own state.
    /// </summary>
    public void Select()
    {
        if (!_isSelected)
        {
            _isSelected = true;
            if (isSelectedChanged != null)
            {
                isSelectedChanged(this, true);
            }
        }
    }

    public void Deselect()
    {
        if (_isSelected)
        {
            _isSelected = false;
            if (isSelectedChanged != null)
            {
                isSelectedChanged(this, false);
            }
        }
    }

    public void Highlight()
    {
        foreach (var structure in _structures)
        {
            if (structure != null)
            {
                structure.Highlight();
            }
        }
        if (!_isHighlighted)
        {
            _isHighlighted = true;
            if (isHighlightedChanged != null)
            {
                isHighlightedChanged(this, true);
            }
        }
    }

    public void Dehighlight()
    {
        foreach (var structure in _structures)
        {
            if (structure != null)
            {
                structure.Dehighlight();
            }
        }
        if (_isHighlighted)
        {
            _isHighlighted = false;
            if (isHighlightedChanged != null)
            {
                isHighlightedChanged(this, false);
            }
        }
    }

    #endregion

    #region ISaveLoad

    /// <summary>
    /// Holders are not saved: they take their references again after the load.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        _structures.RemoveAll(x => x == null);
        ctx.Custom("_structures", _structures);
        ctx.Custom("_selectedIndex", _selectedIndex);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        _structures = (List<StructureController>)ctx.Custom("_structures", _structures);
        if (_structures == null)
        {
            _structures = new List<StructureController>();
        }
        _structuresReadOnly = null;
        _selectedIndex = (int)ctx.Custom("_selectedIndex");
        _actionStatesDirty = true;

        if (_loading)
        {
            _loadedUnits.Add(this);
        }
        else
        {
            FinishLoading();
        }
    }

    #endregion
}
