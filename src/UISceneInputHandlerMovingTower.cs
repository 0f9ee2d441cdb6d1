/// <summary>
/// While a tower is being relocated, shows the tower range effect from the common structure
/// settings under the pointer destination transform, so the range follows the drop point. OnEnable
/// creates it after base setup; OnDisable hides and clears it before base teardown.
/// </summary>
public class UISceneInputHandlerMovingTower : UISceneInputHandlerMoving {
    private EffectController rangeEffectController;

    public UISceneInputHandlerMovingTower (UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, bool relocating) : base (ui, si, actionPlaceholderManager, relocating) {
    }

    protected TowerController tower {
        get {
            return structure as TowerController;
        }
    }

    public override void OnEnable () {
        base.OnEnable ();

        if (relocating && utilMoving.pointerDestinationTransform != null) {
            rangeEffectController = new EffectController (tower.gameObject, tower.towerSettings.commonStructureSettings.towerRangeEffect);
            rangeEffectController.Show ();
            // When the effect object is null, reparenting is skipped but the controller is still
            // kept so OnDisable can call Hide on it.
            if (rangeEffectController.effect != null) {
                rangeEffectController.effect.transform.SetParent (utilMoving.pointerDestinationTransform, false);
            }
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
