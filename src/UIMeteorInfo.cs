/*
 * Swaps a placeholder for a live countdown to the meteor impact while the meteor alert is shown
 * and the selected structure is operational. Both the global alert event and the structure's
 * operational event feed the same show/hide method.
 */
using UnityEngine;

public class UIMeteorInfo : UIUnitControlBlock
{
    [SerializeField]
    private GameObject pnlPlaceholder;
    [SerializeField]
    private GameObject pnlCountdown;
    [SerializeField]
    private TMPro.TextMeshProUGUI txtCountdown;

    private bool inDanger;
    private StructureController structure;

    private void Update()
    {
        if (GameLogic.isLoadingSaving)
            return;

        // The countdown text is rewritten every frame only while the panel is shown, and never
        // during loading or saving.
        if (inDanger)
            RefreshCountdown();
    }

    public override void SetUnit(IUnit unit)    
    {
        // The alert handler is removed before anything else, so it stays attached only while a
        // structure is selected and is never doubled.
        GameLogic.instance.MeteorManager.OnAlertCountdownShow -= OnAlertCountdownShow;

        if (structure != null)
        {
            structure.isOperationalChanged -= Structure_isOperationalChanged;
        }

        structure = unit as StructureController;
        if(structure != null)
        {
            GameLogic.instance.MeteorManager.OnAlertCountdownShow += OnAlertCountdownShow;
            structure.isOperationalChanged += Structure_isOperationalChanged;
            // The current alert state is applied at once rather than waiting for the next change.
            OnAlertCountdownShow(GameLogic.instance.MeteorManager.AlertCountdownShow);
        }
    }

    private void Structure_isOperationalChanged(StructureController sc, bool operational)
    {
        OnAlertCountdownShow(GameLogic.instance.MeteorManager.AlertCountdownShow);
    }

    private void RefreshCountdown()
    { 
        txtCountdown.text = GameLogic.instance.MeteorManager.TimeUntilImpact.SecondsToDigitime();
    }

    /// <summary>
    /// Requires a selected structure. The handler is only subscribed while one is set.
    /// </summary>
    public void OnAlertCountdownShow(bool show)
    {
        // Don't show remaining time to Meteor Strike if building isn't operational
        show &= structure.isOperational;
        pnlPlaceholder.SetActive(!show);
        pnlCountdown.SetActive(show);
        inDanger = show;
    }
}
