/// <summary>
/// While a radar is being relocated, displays its range effect under the pointer destination
/// transform so the range follows the drop point. OnEnable builds it after base setup and OnDisable
/// hides and releases it before base teardown.
/// </summary>
public class UISceneInputHandlerMovingRadar : UISceneInputHandlerMoving {
    private EffectController rangeEffectController;

    public UISceneInputHandlerMovingRadar (UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, bool relocating) : base (ui, si, actionPlaceholderManager, relocating) {
    }
    
    protected RadarController radar {
        get {
            return structure as RadarController;
        }
    }

    public override void OnEnable () {
        base.OnEnable ();

        if (relocating && utilMoving.pointerDestinationTransform != null) {
            rangeEffectController = new EffectController (radar.gameObject, radar.radarSubsettings.rangeEffect);
            rangeEffectController.Show ();
            // Passing false keeps the effect's local offsets, placing it relative to the
            // destination marker rather than at its old world position.
            rangeEffectController.effect.transform.SetParent (utilMoving.pointerDestinationTransform, false);
        }
    }

    public override void OnDisable () {
        if (relocating && rangeEffectController != null) {
            rangeEffectController.Hide ();
            rangeEffectController = null;
        }

        base.OnDisable ();
    }
}
