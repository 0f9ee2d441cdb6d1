/// <summary>
/// Controller radial menu of the game's windows, clockwise from the top: research, statistics
/// (progress), help database, message log and the influence panel. Taking one opens the window, or
/// closes it when it is open. Opened with the Back button.
/// </summary>
public class RadialWindowMenuCon : RadialMenuCon
{
    enum EWindow
    {
        Research,
        Progress,
        Database,
        MessageLog,
        Influences,
        Count
    }

    protected override string defaultOpenButton { get { return "Back"; } }

    protected override bool CanOpen()
    {
        return UIManager.instanceExists && UIManager.instance.isShown;
    }

    protected override void RefreshItems()
    {
        for (int i = 0; i < itemCount; i++)
            SetItem(i, i < (int)EWindow.Count, null);
    }

    protected override void ChooseItem(int index)
    {
        UIManager ui = UIManager.instance;
        switch ((EWindow)index)
        {
            case EWindow.Research: ui.ToggleUIResearchWindow(); break;
            case EWindow.Progress: ui.ToggleUIProgressWindow(); break;
            case EWindow.Database: ui.ToggleUIDatabaseWindow(); break;
            case EWindow.MessageLog: ui.ToggleUIMessageLogWindow(); break;
            case EWindow.Influences: ui.ToggleUIInfluencePanel(); break;
        }
    }
}
