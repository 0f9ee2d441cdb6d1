/*
 * Lets the user pick a value on a graph's x axis by pressing and dragging over a selector rect.
 * The indicator is hidden until the pointer goes down and follows the pointer horizontally. Each
 * move writes the matching axis value into the spawn time input field.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Controls the indicator in the slider.
/// </summary>
public class GPLSelectorController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {
    [SerializeField] private RectTransform _Indicator;
    [SerializeField] private RectTransform _Selector;
    [SerializeField] private WMG_Axis_Graph _Graph;
    [SerializeField] private InputField _InpSpawnTime;

    private void Awake() {
        Log.Assert(_Indicator != null, "Missing _Indicator reference.");
        Log.Assert(_Graph != null, "Missing _Graph reference.");
        Log.Assert(_InpSpawnTime != null, "Missing _InpSpawnTime reference.");
        Log.Assert(_Selector != null, "Missing _Selector reference.");
        _Indicator.gameObject.SetActive(false);
    }

    private void UpdateIndicatorPosition(PointerEventData eventData) {
        Vector3 input = _Selector.InverseTransformPoint(eventData.position.x, eventData.position.y, 0);

        // Local x 0 maps to the axis minimum and rect.xMax maps to the maximum. Positions beyond
        // either end are clamped to that end.
        float progress = input.x / _Selector.rect.xMax;
        progress = Mathf.Clamp(progress, 0, 1);

        Vector2 position = _Indicator.anchoredPosition;
        position.x = Mathf.Clamp(input.x, 0, _Selector.rect.xMax);
        _Indicator.anchoredPosition = position;

        // Example: an axis from 10 to 70 with progress 0.5 gives (70 - 10) * 0.5 + 10 = 40.
        _InpSpawnTime.text = ((_Graph.xAxis.AxisMaxValue - _Graph.xAxis.AxisMinValue) * progress + _Graph.xAxis.AxisMinValue).ToString();
    }

    public void OnPointerDown(PointerEventData eventData) {
        _Indicator.gameObject.SetActive(true);
        UpdateIndicatorPosition(eventData);
    }

    public void OnPointerUp(PointerEventData eventData) {
        _Indicator.gameObject.SetActive(false);
    }

    public void OnDrag(PointerEventData eventData) {
        UpdateIndicatorPosition(eventData);
    }
}
