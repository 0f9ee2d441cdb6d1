using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The research tree's scroll view: dragging pans the tree as in a ScrollRect, and scrolling (the
/// mouse wheel, or the d-pad through UIResearchWindow) zooms it. The zoom keeps the tree point
/// under the pointer in place, or the point in the middle of the view when the pointer is not over
/// it.
/// </summary>
public class UIResearchScrollRectExtension : ScrollRect
{
    [SerializeField]
    private float _minZoom = 0.5f;

    [SerializeField]
    private float _maxZoom = 1.5f;

    [Tooltip("Zoom factor of one scroll step; a scroll delta of 1 multiplies the scale by it.")]
    [SerializeField]
    private float _zoomPerStep = 1.1f;

    public override void OnScroll(PointerEventData data)
    {
        if (!IsActive() || content == null)
        {
            return;
        }

        float steps = data.scrollDelta.y;
        if (steps == 0f)
        {
            return;
        }

        float current = content.localScale.x;
        // For example, two steps at 1.1 per step scale 1.0 to 1.21.
        float target = Mathf.Clamp(current * Mathf.Pow(Mathf.Max(_zoomPerStep, 1f), steps), _minZoom, _maxZoom);
        if (Mathf.Approximately(target, current))
        {
            return;
        }

        RectTransform view = viewport != null ? viewport : transform as RectTransform;
        Vector3 focus = ZoomFocus(view, data.position);

        // The focus point's place in the content before the zoom is put back under the focus.
        Vector3 focusInContent = content.InverseTransformPoint(focus);
        content.localScale = new Vector3(target, target, content.localScale.z);
        Vector3 moved = content.TransformPoint(focusInContent);
        content.position = content.position + (focus - moved);

        StopMovement();
    }

    /// <summary>
    /// World position of the pointer when it is over the view, else of the view's centre.
    /// </summary>
    private Vector3 ZoomFocus(RectTransform view, Vector2 screenPosition)
    {
        if (view == null)
        {
            return content.position;
        }

        Canvas canvas = GetComponentInParent<Canvas>();
        Camera eventCamera = (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay) ? canvas.worldCamera : null;

        Vector2 local;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(view, screenPosition, eventCamera, out local) || !view.rect.Contains(local))
        {
            local = view.rect.center;
        }
        return view.TransformPoint(new Vector3(local.x, local.y, 0f));
    }
}
