/*
 * Shows a shared tooltip while the pointer is over this UI element. Entering passes the fixed text
 * or the looked-up text to the tooltip manager, and leaving or disabling the element hides it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    [Space(20)]
    public string localizationKey = string.Empty;
    public string localizedString = string.Empty;

    private TooltipManager _tooltipManager;

    private TooltipManager TooltipManager {
        get {
            if (_tooltipManager == null) {
                _tooltipManager = UIManager.instance.TooltipManager;
            }
            return _tooltipManager;
        }
    }

    private bool _isPointerOverObject;

    public bool IsPointerOverObject {
        get { return _isPointerOverObject; }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        _isPointerOverObject = true;
        // An empty key means the fixed text is shown as it is. Any other key is looked up, and the
        // fixed text is ignored.
        if (localizationKey == string.Empty) {
            TooltipManager.ShowTooltip(localizedString);
        } else {
            TooltipManager.ShowTooltip(I2.Loc.ScriptLocalization.Get(localizationKey));
        }

    }

    public void OnPointerExit(PointerEventData eventData) {
        _isPointerOverObject = false;
        TooltipManager.HideTooltip();
    }

    void OnDisable() {
        _isPointerOverObject = false;
        // Uses the field instead of the property, so disabling an element that was never hovered
        // does not fetch the manager.
        if (_tooltipManager != null) {
            _tooltipManager.HideTooltip();
        }
    }
}
