/// <summary>
/// One value per action the player can reach with a key. The value is also the index of the
/// action's Binding in InputManager.BindingArray and of its row in the options window, so the
/// hotkey list shows the actions in this order (None first, and never listed).
/// </summary>
public enum EKeyBinding
{
    None,

    // Camera
    MoveCameraUp,
    MoveCameraDown,
    MoveCameraLeft,
    MoveCameraRight,
    FocusOnSelectedUnit,
    IndicateSelectedUnit,

    // Selection
    SelectMothership,
    SelectStellarBridge,
    SelectFlyingStructure,
    PreviousStructure,
    NextStructure,

    // Actions of the selected structure
    Relocate,
    Repair,
    RepairAll,
    StopRepairAll,
    ResumePause,
    UpgradeTower,
    SelfDestruct,
    SetRallyPoint,
    FocusOnRallyPoint,
    FocusOnMeteoriteImpact,
    TrapperSwitch,
    DockTrap,

    // Windows and panels
    ResearchCenter,
    Progress,
    Database,
    MessageLog,
    InfluencePanel,
    ResourcePanel,
    StellarBridgePanel,
    MinimapZoom,
    MinimapLockRotation,

    // Saving
    QuickSave,
    QuickLoad,

    // Map positions, saved and recalled in pairs
    SaveMapPosition1,
    GoToMapPosition1,
    SaveMapPosition2,
    GoToMapPosition2,
    SaveMapPosition3,
    GoToMapPosition3,
    SaveMapPosition4,
    GoToMapPosition4,

    // Control groups, saved and selected in pairs; the options window shows each pair under one
    // "SaveUnitX"/"SelectUnitX" text with the digit put in, so the names end in the group's digit.
    SaveUnit1,
    SelectUnit1,
    SaveUnit2,
    SelectUnit2,
    SaveUnit3,
    SelectUnit3,
    SaveUnit4,
    SelectUnit4,
    SaveUnit5,
    SelectUnit5,
    SaveUnit6,
    SelectUnit6,
    SaveUnit7,
    SelectUnit7,
    SaveUnit8,
    SelectUnit8,
    SaveUnit9,
    SelectUnit9,
    SaveUnit0,
    SelectUnit0,

    // Screenshot mode
    ToggleScreenshotMode,
    TakeScreenshot,
    ToggleScreenshotPreview
}
