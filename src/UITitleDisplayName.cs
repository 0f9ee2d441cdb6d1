/*
 * Shows the selected unit's localized name as a title. For a PrisonController it follows
 * OnIsTrapSelectedChanged and shows the trap label while the trap is selected.
 */
using TMPro;
using UnityEngine;

public class UITitleDisplayName : UIUnitControlBlock
{
    [SerializeField]
    private TextMeshProUGUI text;

    private IUnit _unit;

    private void Awake()
    {
        text.text = string.Empty;
    }

    public override void SetUnit(IUnit unit)
    {
        // The old prison is unsubscribed before the reference is replaced, so it can no longer
        // rewrite this title.
        if (_unit is PrisonController)
            (_unit as PrisonController).OnIsTrapSelectedChanged -= IsTrapSelectedRefresh;

        _unit = unit;
        if(_unit is PrisonController)
        {
            PrisonController pc = _unit as PrisonController;

            pc.OnIsTrapSelectedChanged += IsTrapSelectedRefresh;
            // Called once directly so the title matches the current trap state without waiting for
            // an event.
            IsTrapSelectedRefresh(pc, pc.IsTrapSelected);
        }
        else if (_unit != null)
            text.text = _unit.settings.localizedName;
        else
            text.text = string.Empty;
    }

    void IsTrapSelectedRefresh(PrisonController pc, bool isTrapSelected)
    {
        if(isTrapSelected)
            text.text = I2.Loc.ScriptLocalization.Get("UnitNames/Trap");
        else
            text.text = pc.settings.localizedName;
    }
}
