/// <summary>
/// What a warning or message box is about. UIManager.ShowWarningBox places the box by it, and the
/// boxes close themselves when the state behind some types changes (research done, selection
/// changed, research window toggled). Count is the plain box tied to nothing.
/// </summary>
public enum WarningType
{
    UnitControl,
    Research,
    ResearchComplete,
    ResearchPlacement,
    Meteor,
    SelfDestroy,
    Count
}
