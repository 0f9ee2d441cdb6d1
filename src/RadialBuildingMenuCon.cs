using System.Collections.Generic;

/// <summary>
/// Controller radial menu of what the selected printing building can print: its unlocked structure
/// types in print order fill the ring, and taking one adds it to the building's print queue, or
/// shows why it can't be added (full queue, missing resources...). Opened with the left bumper.
/// </summary>
public class RadialBuildingMenuCon : RadialMenuCon
{
    readonly List<PlayerStructures.IStructureTypePrintData> _itemData = new List<PlayerStructures.IStructureTypePrintData>();

    protected override string defaultOpenButton { get { return "LeftBumper"; } }

    static BuildingPrintControllerBase SelectedBuilding
    {
        get { return UIManager.instanceExists ? UIManager.instance.selectedUnit as BuildingPrintControllerBase : null; }
    }

    protected override bool CanOpen()
    {
        BuildingPrintControllerBase building = SelectedBuilding;
        return building != null && building.isInteractive;
    }

    protected override void RefreshItems()
    {
        _itemData.Clear();
        BuildingPrintControllerBase building = SelectedBuilding;
        if (building != null)
        {
            foreach (PlayerStructures.IStructureTypePrintData data in building.AvailableStructures)
            {
                if (data.unlocked)
                    _itemData.Add(data);
            }
            _itemData.Sort((a, b) => a.uiPrintIndex.CompareTo(b.uiPrintIndex));
        }

        for (int i = 0; i < itemCount; i++)
        {
            bool shown = i < _itemData.Count;
            SetItem(i, shown, shown ? _itemData[i].structureSettings.icon : null);
        }
    }

    protected override void ChooseItem(int index)
    {
        BuildingPrintControllerBase building = SelectedBuilding;
        if (building == null || index >= _itemData.Count)
            return;

        PlayerStructures.IStructureTypePrintData data = _itemData[index];
        BuildingPrintControllerBase.ECanAddToPrintQueueReason reason = building.CanAddToPrintQueueReason(data);
        if (reason == BuildingPrintControllerBase.ECanAddToPrintQueueReason.Yes)
        {
            BuildingPrintControllerBase.PrintQueueElement element;
            building.AddToPrintQueue(data, out element);
        }
        else
        {
            UIManager.instance.ShowPrintWarning(reason);
        }
    }
}
