/*
 * Shows how much resource is left in a mine's current sector as a count and a slider, with a
 * placeholder panel while the mine cannot mine there. SetUnit moves the mine-ability subscription
 * to the new unit and sets the panels from the current ability. The event then switches panels,
 * and Update re-reads the sector every frame while mining is possible. Units that are not mines
 * show 0/0.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UICountWithSlider : UIUnitControlBlock
{
    public GameObject pnlPlaceholder;
    public TextMeshProUGUI txtPlaceholder;

    public GameObject pnlActive;
    public TextMeshProUGUI txtCount;
    public Slider sliRatio;

    public TMP_ColorGradient blueGradient;
    public TMP_ColorGradient orangeGradient;

    private IUnit _unit;

    public override void SetUnit(IUnit unit)
    {
        //check if unit is null, if it is do not unregister
        if (_unit != null)
        {
            //now check if it is MineController, we only subscribe to this event on MineController
            if (_unit is MineController)
            {
                (_unit as MineController).canMineCurrentSectorResourceChanged -= OnMineAbilityChanged;
            }
        }
        _unit = unit;
        if (_unit is MineController)
        {
            var mc = _unit as MineController;
            mc.canMineCurrentSectorResourceChanged += OnMineAbilityChanged;
            //get initial value
            RefreshPanels(mc.canMineCurrentSectorResource);
        }
        else
        {
            // Non-mine units show 0/0 and leave both panels as they were.
            sliRatio.maxValue = 0;
            Refresh(0);
        }
    }

    void Update()
    {
        if (GameLogic.isLoadingSaving)
        {
            return;
        }

        if (_unit != null)
        {
            if (_unit is MineController)
            {
                // Amounts are polled each frame, since the only event subscribed here reports the
                // mine's ability and not the amounts.
                if ((_unit as MineController).canMineCurrentSectorResource)
                {
                    RefreshSectorInfo((_unit as MineController).sector);
                }
            }
        }
    }

    private void RefreshPanels(bool isActive)
    {
        // The placeholder is shown exactly when the active panel is not, and each SetActive runs
        // only when the state differs.
        if (pnlPlaceholder.activeSelf == isActive)
            pnlPlaceholder.SetActive(!isActive);
        if (pnlActive.activeSelf != isActive)
            pnlActive.SetActive(isActive);

        if (isActive)
        {
            RefreshSectorInfo((_unit as MineController).sector);
        }
    }

    private void RefreshSectorInfo(Sector sector)
    {
        if (sector == null)
        {
            sliRatio.maxValue = 0;
            Refresh(0);
            return;
        }

        // A sector with both usable and collectable resources ends up showing the collectable
        // values, because that block runs second. With neither kind, the slider and text keep
        // their last values.
        if (sector.hasUsableResources)
        {
            sliRatio.maxValue = (int)GameResources.GetUsableResource(sector.usableResourcesMax, sector.resourceSettings.resourceType);
            Refresh((int)GameResources.GetUsableResource(sector.usableResources, sector.resourceSettings.resourceType));
        }
        if (sector.hasCollectableResources)
        {
            sliRatio.maxValue = (int)GameResources.GetCollectableResource(sector.collectableResourcesMax, sector.resourceSettings.resourceType);
            Refresh((int)GameResources.GetCollectableResource(sector.collectableResources, sector.resourceSettings.resourceType));
        }
    }

    public void OnMineAbilityChanged(MineController mc, bool canMineCurrentSectorResource)
    {
        RefreshPanels(canMineCurrentSectorResource);
    }

    private void Refresh(int value)
    {
        // A count below the maximum is wrapped in the orange material. So 40 of 100 shows an
        // orange 40 before /100, while 100 of 100 shows a plain 100/100.
        if (value < sliRatio.maxValue)
        {
            txtCount.text =
            $"<material=\"Gidole Orange Standard\">{value:F0}</material>/{sliRatio.maxValue:F0}";
        }
        else
        {
            txtCount.text = $"{value:F0}/{sliRatio.maxValue:F0}";
        }

        sliRatio.value = value;

    }
}
