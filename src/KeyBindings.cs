using UnityEngine;

/// <summary>
/// Holds the game's default key bindings, one per EKeyBinding value in enum order. MainLogic gives
/// them to InputManager.Init, which merges them with the player's bindings from the profile; the
/// options window's Default button goes back to them.
/// </summary>
public class KeyBindings : MonoBehaviour
{
    [SerializeField]
    Binding[] _BindingArray = CreateDefaultBindingArray();

    public Binding[] BindingArray
    {
        get { return _BindingArray; }
    }

    /// <summary>
    /// The defaults of an RTS player: WASD moves the camera, digits select control groups and
    /// Control plus a digit saves them, F1-F4 recall map positions and Control plus F1-F4 saves
    /// them, F5 quick saves and F9 quick loads. Letters follow the action's name where they can
    /// (R repair, T tech/research, M move/relocate, U upgrade, P pause, L log...). Q, E, J and the
    /// arrows are left free for the camera's capture mode (J held with WASD/arrows/Q/E/PageUp/
    /// PageDown), BackQuote for the terminal and Escape/Return for Cancel/Submit. No two bindings
    /// share a key combination. The screenshot-mode keys are a capture tool outside the player's
    /// hotkey list, so they are not rebindable.
    /// </summary>
    public static Binding[] CreateDefaultBindingArray()
    {
        const KeyCode Ctrl = KeyCode.LeftControl;
        const KeyCode Shift = KeyCode.LeftShift;

        return new Binding[]
        {
            new Binding(EKeyBinding.None, false),

            new Binding(EKeyBinding.MoveCameraUp, true, KeyCode.W),
            new Binding(EKeyBinding.MoveCameraDown, true, KeyCode.S),
            new Binding(EKeyBinding.MoveCameraLeft, true, KeyCode.A),
            new Binding(EKeyBinding.MoveCameraRight, true, KeyCode.D),
            new Binding(EKeyBinding.FocusOnSelectedUnit, true, KeyCode.Space),
            new Binding(EKeyBinding.IndicateSelectedUnit, true, KeyCode.V),

            new Binding(EKeyBinding.SelectMothership, true, KeyCode.H),
            new Binding(EKeyBinding.SelectStellarBridge, true, KeyCode.B),
            new Binding(EKeyBinding.SelectFlyingStructure, true, KeyCode.F),
            new Binding(EKeyBinding.PreviousStructure, true, Shift, KeyCode.Tab),
            new Binding(EKeyBinding.NextStructure, true, KeyCode.Tab),

            new Binding(EKeyBinding.Relocate, true, KeyCode.M),
            new Binding(EKeyBinding.Repair, true, KeyCode.R),
            new Binding(EKeyBinding.RepairAll, true, Shift, KeyCode.R),
            new Binding(EKeyBinding.StopRepairAll, true, Ctrl, KeyCode.R),
            new Binding(EKeyBinding.ResumePause, true, KeyCode.P),
            new Binding(EKeyBinding.UpgradeTower, true, KeyCode.U),
            new Binding(EKeyBinding.SelfDestruct, true, KeyCode.Delete),
            new Binding(EKeyBinding.SetRallyPoint, true, KeyCode.Y),
            new Binding(EKeyBinding.FocusOnRallyPoint, true, Shift, KeyCode.Y),
            new Binding(EKeyBinding.FocusOnMeteoriteImpact, true, KeyCode.C),
            new Binding(EKeyBinding.TrapperSwitch, true, KeyCode.X),
            new Binding(EKeyBinding.DockTrap, true, Shift, KeyCode.X),

            new Binding(EKeyBinding.ResearchCenter, true, KeyCode.T),
            new Binding(EKeyBinding.Progress, true, KeyCode.G),
            new Binding(EKeyBinding.Database, true, KeyCode.I),
            new Binding(EKeyBinding.MessageLog, true, KeyCode.L),
            new Binding(EKeyBinding.InfluencePanel, true, KeyCode.N),
            new Binding(EKeyBinding.ResourcePanel, true, KeyCode.K),
            new Binding(EKeyBinding.StellarBridgePanel, true, KeyCode.O),
            new Binding(EKeyBinding.MinimapZoom, true, KeyCode.Z),
            new Binding(EKeyBinding.MinimapLockRotation, true, Shift, KeyCode.Z),

            new Binding(EKeyBinding.QuickSave, true, KeyCode.F5),
            new Binding(EKeyBinding.QuickLoad, true, KeyCode.F9),

            new Binding(EKeyBinding.SaveMapPosition1, true, Ctrl, KeyCode.F1),
            new Binding(EKeyBinding.GoToMapPosition1, true, KeyCode.F1),
            new Binding(EKeyBinding.SaveMapPosition2, true, Ctrl, KeyCode.F2),
            new Binding(EKeyBinding.GoToMapPosition2, true, KeyCode.F2),
            new Binding(EKeyBinding.SaveMapPosition3, true, Ctrl, KeyCode.F3),
            new Binding(EKeyBinding.GoToMapPosition3, true, KeyCode.F3),
            new Binding(EKeyBinding.SaveMapPosition4, true, Ctrl, KeyCode.F4),
            new Binding(EKeyBinding.GoToMapPosition4, true, KeyCode.F4),

            new Binding(EKeyBinding.SaveUnit1, true, Ctrl, KeyCode.Alpha1),
            new Binding(EKeyBinding.SelectUnit1, true, KeyCode.Alpha1),
            new Binding(EKeyBinding.SaveUnit2, true, Ctrl, KeyCode.Alpha2),
            new Binding(EKeyBinding.SelectUnit2, true, KeyCode.Alpha2),
            new Binding(EKeyBinding.SaveUnit3, true, Ctrl, KeyCode.Alpha3),
            new Binding(EKeyBinding.SelectUnit3, true, KeyCode.Alpha3),
            new Binding(EKeyBinding.SaveUnit4, true, Ctrl, KeyCode.Alpha4),
            new Binding(EKeyBinding.SelectUnit4, true, KeyCode.Alpha4),
            new Binding(EKeyBinding.SaveUnit5, true, Ctrl, KeyCode.Alpha5),
            new Binding(EKeyBinding.SelectUnit5, true, KeyCode.Alpha5),
            new Binding(EKeyBinding.SaveUnit6, true, Ctrl, KeyCode.Alpha6),
            new Binding(EKeyBinding.SelectUnit6, true, KeyCode.Alpha6),
            new Binding(EKeyBinding.SaveUnit7, true, Ctrl, KeyCode.Alpha7),
            new Binding(EKeyBinding.SelectUnit7, true, KeyCode.Alpha7),
            new Binding(EKeyBinding.SaveUnit8, true, Ctrl, KeyCode.Alpha8),
            new Binding(EKeyBinding.SelectUnit8, true, KeyCode.Alpha8),
            new Binding(EKeyBinding.SaveUnit9, true, Ctrl, KeyCode.Alpha9),
            new Binding(EKeyBinding.SelectUnit9, true, KeyCode.Alpha9),
            new Binding(EKeyBinding.SaveUnit0, true, Ctrl, KeyCode.Alpha0),
            new Binding(EKeyBinding.SelectUnit0, true, KeyCode.Alpha0),

            new Binding(EKeyBinding.ToggleScreenshotMode, false, KeyCode.F10),
            new Binding(EKeyBinding.TakeScreenshot, false, KeyCode.F12),
            new Binding(EKeyBinding.ToggleScreenshotPreview, false, KeyCode.F11)
        };
    }
}
