/*
 * Keeps a structure's selection, highlight, multiple-selection and interactive flags, raising each
 * event only when its flag or value actually changes. It also fills the action button states.
 * RefreshActionStates always tells the UI, while UpdateStates compares against a snapshot and
 * tells it only on a difference. An anchor child is kept upright above the pivot for the action
 * menu and alerts. Alerts are counted per alert, and the one with the highest priority is shown
 * from its pool. The minimap icon is created once and then switched in place between its flying
 * and ground forms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Selection, highlighting, the action buttons, alerts and the minimap icon of a structure.
/// </summary>
public abstract partial class StructureController
{
    #region Selection events

    public event Action<IUnit> isInteractiveChanged;
    public event Action<IUnit, bool> isSelectedChanged;
    public event Action<IUnit, bool> isHighlightedChanged;
    public event Action<IUnit, Color?> highlightColorChanged;
    public event Action<IUnit> destroyed;

    /// <summary>
    /// Raised when the structure joins or leaves a multiple selection.
    /// </summary>
    public event Action<StructureController, bool> isMuiltipleSelectedChanged;

    /// <summary>
    /// Raised after the action states were refreshed.
    /// </summary>
    public event System.Action OnActionStatesChanged;

    #endregion

    #region Selection state

    /// <summary>
    /// Cleared by the UI around a Select that should stay silent (re-selecting the same structure).
    /// </summary>
    public static bool playSelectSound { get; set; } = true;

    /// <summary>
    /// Starts false, so the first UpdateInteractive on a live structure that is out of the printer
    /// and not recycled raises isInteractiveChanged.
    /// </summary>
    bool _isInteractive;
    Color? _highlightColor;
    UnitHighlightingSwitchController _highlighter;
    object _miniMapIconRef;

    /// <summary>
    /// States of the action buttons, indexed by EAction.
    /// </summary>
    protected ActState[] actionStates;
    /// <summary>
    /// Reused by UpdateStates and reallocated only when the number of actions changes.
    /// </summary>
    ActState[] _actionStatesSnapshot;
    /// <summary>
    /// True only inside UpdateStates, so that RefreshActionStates, including overrides that call
    /// the base, stays silent there.
    /// </summary>
    bool _suppressActionStatesChanged;

    public ActState[] ActionStates { get { return actionStates; } }

    public bool isInteractive { get { return _isInteractive; } }

    public bool isSelected { get; private set; }

    public bool isHighlighted { get; private set; }

    public bool isMultipleSelected { get; private set; }

    public Color? highlightColor
    {
        get { return _highlightColor; }
        set
        {
            // Nullable comparison: going from null to a colour, or between colours, raises the
            // event; setting the same colour twice raises it once.
            if (_highlightColor != value)
            {
                _highlightColor = value;
                if (highlightColorChanged != null)
                    highlightColorChanged(this, value);
            }
        }
    }

    #endregion

    #region Setup

    void InitSelection()
    {
        CreateHighlighter();
        // Skipped when the height was already set, either by AwakeActionsPosition from an authored
        // anchor or through the setter. Otherwise the height is the top of the local bounds plus
        // the offset, e.g. 3 + 0.5 = 3.5.
        if (commonUnitSettingsOrNull != null && !_actionsPositionSet)
            actionsPositionLocalY = localBounds.max.y + commonUnitSettingsOrNull.onUnitActionVerticalOffset;
    }

    CommonUnitSettings commonUnitSettingsOrNull
    {
        get { return structureSettings != null ? structureSettings.commonUnitSettings : null; }
    }

    /// <summary>
    /// Makes the highlighting follow the selection and highlight state; created once.
    /// </summary>
    protected virtual void CreateHighlighter()
    {
        if (_highlighter == null)
            _highlighter = new UnitHighlightingSwitchController(this, gameObject);
    }

    void UpdateInteractive()
    {
        // A dead, printing or recycling structure can't be interacted with.
        bool interactive = IsAlive() && !isBeingPrinted && !isBeingRecycled;
        if (interactive != _isInteractive)
        {
            _isInteractive = interactive;
            if (isInteractiveChanged != null)
                isInteractiveChanged(this);
        }
    }

    #endregion

    #region Selection

    public virtual void Select()
    {
        if (isSelected)
            return;
        isSelected = true;
        // Runs before the event, so listeners already see the influence areas and action states of
        // the new selection.
        IsSelectedChangedInternal(true);
        if (isSelectedChanged != null)
            isSelectedChanged(this, true);
    }

    public virtual void Deselect()
    {
        if (!isSelected)
            return;
        isSelected = false;
        IsSelectedChangedInternal(false);
        if (isSelectedChanged != null)
            isSelectedChanged(this, false);
    }

    /// <summary>
    /// Selection changed: the influence reach, the destination marker and the actions follow it.
    /// </summary>
    protected virtual void IsSelectedChangedInternal(bool IsSelected)
    {
        if (structureInfluences != null)
        {
            if (IsSelected)
                structureInfluences.ShowInfluenceOutAreas();
            else
                structureInfluences.HideInfluenceOutAreas();
        }
        if (_destinationController != null)
            _destinationController.SetSelected(IsSelected);
        _healthBar.RefreshDisplay();
        RefreshActionStates();
    }

    public void Highlight()
    {
        if (isHighlighted)
            return;
        isHighlighted = true;
        if (isHighlightedChanged != null)
            isHighlightedChanged(this, true);
    }

    public void Dehighlight()
    {
        if (!isHighlighted)
            return;
        isHighlighted = false;
        if (isHighlightedChanged != null)
            isHighlightedChanged(this, false);
    }

    public void MultipleSelect()
    {
        if (isMultipleSelected)
            return;
        isMultipleSelected = true;
        if (isMuiltipleSelectedChanged != null)
            isMuiltipleSelectedChanged(this, true);
    }

    public void MultipleDeselect()
    {
        if (!isMultipleSelected)
            return;
        isMultipleSelected = false;
        if (isMuiltipleSelectedChanged != null)
            isMuiltipleSelectedChanged(this, false);
    }

    #endregion

    #region Action states

    /// <summary>
    /// Refreshes the actions every structure has (relocate, repair, self-destruct, the rally point
    /// of printers) and tells the UI. Subclasses set their own slots before calling the base.
    /// </summary>
    public virtual void RefreshActionStates()
    {
        if (actionStates == null)
            return;

        RefreshRelocateState();
        RefreshRepairState();
        RefreshRallyPointStates();
        // Self-destruct is either Enabled or Hidden, never Disabled; the HQ always hides it.
        actionStates[(int)EAction.SelfDestruct] = IsAlive() && !isBeingPrinted && !isBeingRecycled && !(this is HQController) ? ActState.Enabled : ActState.Hidden;

        // Inside UpdateStates the event is held back, and UpdateStates raises it itself if
        // something changed.
        if (!_suppressActionStatesChanged && OnActionStatesChanged != null)
            OnActionStatesChanged();
    }

    /// <summary>
    /// Re-evaluates the action states (resources and health change without events) and tells the
    /// UI only when one of them changed.
    /// </summary>
    public void UpdateStates()
    {
        if (actionStates == null)
            return;
        if (_actionStatesSnapshot == null || _actionStatesSnapshot.Length != actionStates.Length)
            _actionStatesSnapshot = new ActState[actionStates.Length];
        Array.Copy(actionStates, _actionStatesSnapshot, actionStates.Length);

        // The finally clears the flag even if a refresh throws; otherwise every later
        // RefreshActionStates would stay silent.
        _suppressActionStatesChanged = true;
        try
        {
            RefreshActionStates();
        }
        finally
        {
            _suppressActionStatesChanged = false;
        }

        // Stops at the first difference, so the UI gets at most one notification per call.
        for (int i = 0; i < actionStates.Length; i++)
        {
            if (actionStates[i] != _actionStatesSnapshot[i])
            {
                if (OnActionStatesChanged != null)
                    OnActionStatesChanged();
                return;
            }
        }
    }

    void RefreshRallyPointStates()
    {
        // Only printers touch the rally point slots; other structures leave them as they are.
        var printer = this as BuildingPrintControllerBase;
        if (printer == null)
            return;
        if (!IsAlive() || isBeingPrinted || isBeingRecycled)
        {
            actionStates[(int)EAction.SetRallyPoint] = ActState.Hidden;
            actionStates[(int)EAction.GoToRallyPoint] = ActState.Hidden;
        }
        else
        {
            actionStates[(int)EAction.SetRallyPoint] = ActState.Enabled;
            // Going to the rally point stays Disabled until the printer has one.
            actionStates[(int)EAction.GoToRallyPoint] = printer.RallyPoint.HasValue ? ActState.Enabled : ActState.Disabled;
        }
    }

    #endregion

    #region Actions position

    float _actionsPositionLocalY;
    bool _actionsPositionSet;

    /// <summary>
    /// Where the action menu and alerts of the structure show: above the structure's pivot, kept
    /// upright while it flies.
    /// </summary>
    public Vector3 actionsPosition
    {
        get
        {
            // The fallback above the pivot only applies before AwakeActionsPosition has created or
            // found the anchor.
            if (_actionsPosition != null)
                return _actionsPosition.position;
            return transform.position + Vector3.up * _actionsPositionLocalY;
        }
    }

    /// <summary>
    /// Height of the actions position above the structure's pivot.
    /// </summary>
    protected float actionsPositionLocalY
    {
        get { return _actionsPositionLocalY; }
        set
        {
            _actionsPositionLocalY = value;
            _actionsPositionSet = true;
            FixActionsPosition();
        }
    }

    void AwakeActionsPosition()
    {
        if (_actionsPosition != null)
        {
            // The authored anchor's height is measured in world space, so FixActionsPosition keeps
            // it at the same height above the pivot.
            _actionsPositionLocalY = _actionsPosition.position.y - transform.position.y;
            _actionsPositionSet = true;
        }
        else
        {
            // Without an authored anchor, the height is the top of the local bounds and an
            // unrotated child is created to carry it.
            _actionsPositionLocalY = localBounds.max.y;
            var anchor = new GameObject("ActionsPosition");
            anchor.transform.SetParent(transform, false);
            _actionsPosition = anchor.transform;
        }
        FixActionsPosition();
    }

    /// <summary>
    /// Puts the actions anchor straight above the pivot, unrotated, whatever the structure's tilt.
    /// </summary>
    public void FixActionsPosition()
    {
        if (_actionsPosition == null)
            return;
        // The anchor is a child, so it turns and shifts with the structure's tilt. Calling this
        // again puts it back straight above the pivot, and the identity rotation keeps alerts
        // upright.
        _actionsPosition.position = transform.position + Vector3.up * _actionsPositionLocalY;
        _actionsPosition.rotation = Quaternion.identity;
    }

    #endregion

    #region Alerts

    /// <summary>
    /// One entry per alert; count is the number of counted sources still showing it, or 1 for a
    /// plain alert.
    /// </summary>
    class AlertEntry
    {
        public CommonStructureSettings.Alert alert;
        public int count;
    }

    readonly List<AlertEntry> _alerts = new List<AlertEntry>();
    CommonStructureSettings.Alert _shownAlert;
    GameObject _shownAlertInstance;

    /// <summary>
    /// Shows alert above the structure. Counted alerts stack (several sources can raise the same
    /// one and each hides its own); plain ones are either on or off. The alert with the highest
    /// priority is the one shown.
    /// </summary>
    public void ShowAlert(CommonStructureSettings.Alert alert, bool counted)
    {
        if (alert == null)
            return;
        var entry = FindAlert(alert);
        if (entry == null)
        {
            entry = new AlertEntry { alert = alert, count = 0 };
            _alerts.Add(entry);
        }
        // Two counted shows give 2, and one counted hide leaves it shown with 1. A plain show
        // resets the count to 1 even after counted shows.
        entry.count = counted ? entry.count + 1 : 1;
        RefreshShownAlert();
    }

    public void HideAlert(CommonStructureSettings.Alert alert, bool counted)
    {
        var entry = FindAlert(alert);
        if (entry == null)
            return;
        // A plain hide clears the alert whatever its count.
        entry.count = counted ? entry.count - 1 : 0;
        if (entry.count <= 0)
            _alerts.Remove(entry);
        RefreshShownAlert();
    }

    public void RefreshAlert(CommonStructureSettings.Alert alert, bool show, bool counted)
    {
        // Acts only when the wanted state differs from the present one, so calling it repeatedly
        // with show true adds a counted alert only once.
        bool shown = FindAlert(alert) != null;
        if (show && !shown)
            ShowAlert(alert, counted);
        else if (!show && shown)
            HideAlert(alert, counted);
    }

    AlertEntry FindAlert(CommonStructureSettings.Alert alert)
    {
        foreach (var entry in _alerts)
        {
            if (entry.alert == alert)
                return entry;
        }
        return null;
    }

    void RefreshShownAlert()
    {
        CommonStructureSettings.Alert best = null;
        // A dead structure shows no alert, though its entries stay in the list.
        if (IsAlive())
        {
            foreach (var entry in _alerts)
            {
                // Strictly greater, so on equal priority the alert added first wins.
                if (best == null || entry.alert.priority > best.priority)
                    best = entry.alert;
            }
        }
        // The same alert keeps its instance instead of being taken from the pool again.
        if (best == _shownAlert)
            return;

        // Must run before _shownAlert is reassigned: it returns the instance to the old alert's
        // pool and clears _shownAlert.
        ReturnShownAlertInstance();
        _shownAlert = best;
        if (best != null && best.pool != null)
        {
            _shownAlertInstance = best.pool.TakeInstance(inactiveInstance =>
            {
                // Parented to the actions anchor, so the alert shows at the actions position; it
                // falls back to the structure root when there is no anchor.
                inactiveInstance.transform.SetParent(_actionsPosition != null ? _actionsPosition : transform, false);
                inactiveInstance.transform.localPosition = Vector3.zero;
            });
        }
    }

    void ReturnShownAlertInstance()
    {
        if (_shownAlertInstance != null)
        {
            // The instance goes back to the pool of the alert that made it, or is destroyed if
            // that alert has no pool.
            if (_shownAlert != null && _shownAlert.pool != null)
                _shownAlert.pool.ReturnInstance(_shownAlertInstance);
            else
                UnityEngine.Object.Destroy(_shownAlertInstance);
            _shownAlertInstance = null;
        }
        _shownAlert = null;
    }

    void ClearAlerts()
    {
        _alerts.Clear();
        ReturnShownAlertInstance();
    }

    #endregion

    #region Minimap

    /// <summary>
    /// Shows the structure on the minimap: a moving flying icon in the air, a building or tower
    /// icon on the ground, nothing while printed or dead.
    /// </summary>
    void UpdateMiniMapIcon()
    {
        if (!GameLogic.instanceExists || GameLogic.instance.miniMapRenderer == null)
            return;
        // No icon while dead, printing or without settings; an existing one is removed.
        if (!IsAlive() || isBeingPrinted || structureSettings == null)
        {
            HideOnMiniMap();
            return;
        }

        var miniMap = GameLogic.instance.miniMapRenderer;
        bool flying = !IsOnGround();
        var icon = flying ? MiniMapRenderer.EMiniMapIcon.FLYING_STRUCTURE : MiniMapRenderer.EMiniMapIcon.STRUCTURE;
        MiniMapRenderer.EArrayOffset offset;
        // Flying overrides the kind. On the ground, towers are checked before repair structures,
        // and everything else uses the building offset.
        if (flying)
            offset = MiniMapRenderer.EArrayOffset.FLYING_STRUCTURE;
        else if (this is TowerController)
            offset = MiniMapRenderer.EArrayOffset.TOWER;
        else if (this is RepairController)
            offset = MiniMapRenderer.EArrayOffset.FIXYCOIL;
        else
            offset = MiniMapRenderer.EArrayOffset.BUILDING;

        // The first call creates the icon; later calls switch the existing one in place, so
        // lifting off or landing only needs another call.
        if (_miniMapIconRef == null)
        {
            _miniMapIconRef = miniMap.ShowIcon(transform, radius, icon, offset, flying, structureSettings.MiniMapIconColor);
        }
        else
        {
            miniMap.SetDynamic(_miniMapIconRef, flying);
            miniMap.SetArrayOffset(_miniMapIconRef, offset);
            miniMap.SetIcon(_miniMapIconRef, icon);
        }
    }

    void HideOnMiniMap()
    {
        if (_miniMapIconRef != null)
        {
            if (GameLogic.instanceExists && GameLogic.instance.miniMapRenderer != null)
                GameLogic.instance.miniMapRenderer.RemoveIcon(_miniMapIconRef);
            _miniMapIconRef = null;
        }
    }

    #endregion
}
