using System;

/// <summary>
/// Controller radial menu of the influence overlays (air, energy, repair...): one item per
/// influence kind in its enum order, shown when the game has settings for it (maintenance only
/// once its event has started). Taking one switches that overlay on, or off when it is the one
/// shown, as its toggle on the influence panel does. Opened with the right stick button.
/// </summary>
public class RadialInfluenceMenuCon : RadialMenuCon
{
    static readonly StructureInfluenceType[] _InfluenceTypes = (StructureInfluenceType[])Enum.GetValues(typeof(StructureInfluenceType));

    protected override string defaultOpenButton { get { return "RightThumbstick"; } }

    protected override bool CanOpen()
    {
        return GameLogic.instance != null && UIManager.instanceExists && UIManager.instance.UIInfluencesManager != null;
    }

    protected override void RefreshItems()
    {
        CommonInfluencesSettings influences = GameLogic.instance.gameSettings.influences;
        for (int i = 0; i < itemCount; i++)
        {
            InfluenceSettings settings = null;
            if (i < _InfluenceTypes.Length && influences != null)
                settings = influences.InfluenceSettings(_InfluenceTypes[i]);

            bool shown = settings != null;
            if (shown && _InfluenceTypes[i] == StructureInfluenceType.Maintenance)
                shown = GameLogic.instance.maintenanceManager.EventStarted;
            SetItem(i, shown, shown ? settings.InfluenceIcon : null);
        }
    }

    protected override void ChooseItem(int index)
    {
        if (index < _InfluenceTypes.Length)
            UIManager.instance.UIInfluencesManager.ToggleInfluence(_InfluenceTypes[index]);
    }
}
