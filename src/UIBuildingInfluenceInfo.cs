/*
 * Shows an influence radius rounded to a whole number: a radar's range, otherwise the first
 * outgoing influence radius of a building, and empty text for any other unit.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class UIBuildingInfluenceInfo : UIUnitControlBlock
{
    [SerializeField]
    TextMeshProUGUI txtRadius;

    void Awake()
    {

    }

    public override void SetUnit(IUnit unit)
    {
        if(unit is RadarController)
        {
            txtRadius.text = (unit as RadarController).radarSubsettings.radarRange.ToString("F0");
        }
        else
        {
            SetBuilding(unit as BuildingController);
        }
    }

    void SetBuilding(BuildingController building)
    {
        if (building != null)
        {
            // First() throws InvalidOperationException when the building has no outgoing
            // influences.
            txtRadius.text = building.structureSettings.influencesOut.First().radius.ToString("F0");
        }
        else
        {
            txtRadius.text = string.Empty;
        }
    }
}
