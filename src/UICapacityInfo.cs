/*
 * Shows a structure unit's capacity as a capacity sprite followed by the number, and hides the
 * block for structures whose capacity is zero.
 */
using UnityEngine;
using TMPro;

public class UICapacityInfo : UIUnitControlBlock
{
    [SerializeField]
    private TextMeshProUGUI txtCapacity;

    public override void SetUnit(IUnit unit)
    {
        SetCapacity(unit);
    }

    void SetCapacity(IUnit unit)
    {
        if (unit != null)
        {
            // Null units, or units whose settings are not StructureSettings, leave the text and
            // visibility as they were.
            var structureSettings = unit.settings as StructureSettings;
            if (structureSettings != null)
            {               
                if (structureSettings.structureCapacity == 0)
                {
                    gameObject.SetActive(false); //Disable capacity panel for structures that have capacity == 0
                }
                else
                {
                    txtCapacity.text = $"<sprite=\"Capacity\" index=0>{structureSettings.structureCapacity}";
                }
            }
        }
    }


}
