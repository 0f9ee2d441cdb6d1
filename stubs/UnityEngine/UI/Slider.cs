// Stand-in for the Unity engine: uGUI Slider (value clamped to min/max, whole numbers, normalizedValue,
// onValueChanged, fill and handle anchors, dragging and move keys), Scrollbar (value and size in 0..1, handle
// anchors, dragging) and ScrollRect (normalized positions from the content's bounds in the viewport, moving the
// content, scroll wheel and drag, clamping, scrollbars kept in step, onValueChanged). No inertia or elastic spring:
// content out of bounds snaps back.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// UIAxis reads and writes one axis of a vector (0 is x, 1 is y), sets a rect's anchors along
    /// that axis and turns a pointer into a 0..1 fraction of a rect. Slider and Scrollbar map their
    /// value onto the anchors of their fill and handle, and read drags through that fraction.
    /// ScrollRect compares the content's corners, taken into viewport space, with the viewport to
    /// get and set its normalized position. It clamps after a drag or scroll and pushes size and
    /// value into its scrollbars in LateUpdate, while the scrollbars' onValueChanged feeds back
    /// into SetNormalizedPosition.
    /// </summary>
    internal static class UIAxis
    {
        public static float Get(Vector2 v, int axis) { return axis == 0 ? v.x : v.y; }

        public static Vector2 Set(Vector2 v, int axis, float value)
        {
            if (axis == 0) v.x = value; else v.y = value;
            return v;
        }

        // Sets the anchors of rect along axis to min..max (0..1 of the parent), leaving the other axis.
        public static void SetAnchors(RectTransform rect, int axis, float min, float max)
        {
            if (rect == null) return;
            rect.anchorMin = Set(rect.anchorMin, axis, min);
            rect.anchorMax = Set(rect.anchorMax, axis, max);
        }

        // Where the pointer stands in rect along axis, 0 at its low edge and 1 at its high edge.
        public static bool PointerFraction(RectTransform rect, PointerEventData eventData, int axis, out float fraction)
        {
            fraction = 0f;
            Vector2 local;
            if (rect == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, eventData.pressEventCamera, out local))
                return false;
            Rect r = rect.rect;
            float size = axis == 0 ? r.width : r.height;
            if (size <= 0f) return false;
            fraction = ((axis == 0 ? local.x - r.xMin : local.y - r.yMin)) / size;
            return true;
        }
    }

    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; UpdateVisuals(); } }
        public float minValue { get { return m_MinValue; } set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value); UpdateVisuals(); } } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value); UpdateVisuals(); } } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers != value) { m_WholeNumbers = value; Set(m_Value); UpdateVisuals(); } } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public virtual float value
        {
            get { return m_WholeNumbers ? (float)Math.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        public float normalizedValue
        {
            get
            {
                if (Mathf.Approximately(minValue, maxValue)) return 0f;
                return Mathf.InverseLerp(minValue, maxValue, value);
            }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }

        private int axis { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; } }
        private bool reverseValue { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }

        private float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) v = (float)Math.Round(v);
            return v;
        }

        protected virtual void Set(float input) { Set(input, true); }

        // Clamps (and rounds) the value; a change moves fill and handle and is reported to onValueChanged.
        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        // The fill spans from its start edge to the value; the handle sits at the value.
        private void UpdateVisuals()
        {
            // Unity sets fillAmount instead when the fill is an Image of type Filled; this stub
            // always moves the fill's anchors, so such a fill is resized rather than cut.
            float n = normalizedValue;
            if (reverseValue) UIAxis.SetAnchors(m_FillRect, axis, 1f - n, 1f);
            else UIAxis.SetAnchors(m_FillRect, axis, 0f, n);
            float h = reverseValue ? 1f - n : n;
            UIAxis.SetAnchors(m_HandleRect, axis, h, h);
        }

        private bool MayDrag(PointerEventData eventData)
        {
            return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
        }

        private void UpdateDrag(PointerEventData eventData)
        {
            RectTransform area = m_HandleRect != null ? m_HandleRect.parent as RectTransform : (m_FillRect != null ? m_FillRect.parent as RectTransform : null);
            float fraction;
            if (!UIAxis.PointerFraction(area, eventData, axis, out fraction)) return;
            fraction = Mathf.Clamp01(fraction);
            normalizedValue = reverseValue ? 1f - fraction : fraction;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            // Unity leaves the value alone when the press lands on the handle, and keeps the grab
            // offset for the drag that follows; here every press and drag sets the value straight
            // from the pointer, so a handle grabbed off its centre jumps under the pointer.
            UpdateDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            UpdateDrag(eventData);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData.useDragThreshold = false;
        }

        // Move keys along the slider's axis step the value (a tenth of the range, or 1 for whole numbers).
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            float step = wholeNumbers ? 1f : (maxValue - minValue) * 0.1f;
            int sign = 0;
            if (axis == 0 && eventData.moveDir == MoveDirection.Left) sign = -1;
            else if (axis == 0 && eventData.moveDir == MoveDirection.Right) sign = 1;
            else if (axis == 1 && eventData.moveDir == MoveDirection.Down) sign = -1;
            else if (axis == 1 && eventData.moveDir == MoveDirection.Up) sign = 1;
            if (sign == 0)
            {
                base.OnMove(eventData);
                return;
            }
            Set(value + (reverseValue ? -sign : sign) * step);
        }
    }

    /// <summary>
    /// Unity's Scrollbar also pages toward a press on the track while the button is held, and steps
    /// its value with move keys; this stub overrides neither, so a press beside the handle does not
    /// move it and move keys go to Selectable's own handling.
    /// </summary>
    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        [SerializeField] private int m_NumberOfSteps;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        private float m_GrabOffset;

        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; UpdateVisuals(); } }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); } }
        public int numberOfSteps { get { return m_NumberOfSteps; } set { m_NumberOfSteps = value; Set(m_Value); UpdateVisuals(); } }
        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float value
        {
            get
            {
                float v = m_Value;
                if (m_NumberOfSteps > 1) v = (float)Math.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                return v;
            }
            set { Set(value); }
        }

        private int axis { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; } }
        private bool reverseValue { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }

        private void Set(float input) { Set(input, true); }

        private void Set(float input, bool sendCallback)
        {
            float old = value;
            // This stub clamps the stored value to 0..1 here, while Unity stores the input
            // unclamped and clamps only where it places the handle.
            m_Value = Mathf.Clamp01(input);
            if (old == value) return;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        // The handle covers size of the track, placed by value in what is left.
        private void UpdateVisuals()
        {
            float start = value * (1f - size);
            if (reverseValue) UIAxis.SetAnchors(m_HandleRect, axis, 1f - start - size, 1f - start);
            else UIAxis.SetAnchors(m_HandleRect, axis, start, start + size);
        }

        private bool MayDrag(PointerEventData eventData)
        {
            return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
        }

        private RectTransform track { get { return m_HandleRect != null ? m_HandleRect.parent as RectTransform : null; } }

        // The handle keeps the point where it was grabbed under the pointer.
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            float fraction;
            m_GrabOffset = 0f;
            if (!UIAxis.PointerFraction(track, eventData, axis, out fraction)) return;
            float start = value * (1f - size);
            float handleStart = reverseValue ? 1f - start - size : start;
            if (fraction >= handleStart && fraction <= handleStart + size) m_GrabOffset = fraction - (handleStart + size * 0.5f);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            float fraction;
            if (!UIAxis.PointerFraction(track, eventData, axis, out fraction)) return;
            float free = 1f - size;
            if (free <= 0f) return;
            float handleStart = fraction - m_GrabOffset - size * 0.5f;
            float v = Mathf.Clamp01(handleStart / free);
            Set(reverseValue ? 1f - v : v);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData.useDragThreshold = false;
        }
    }

    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        /// <summary>
        /// No property of this stub takes a ScrollbarVisibility, so the scrollbars are never hidden
        /// and the viewport never grows into their space as Unity can do.
        /// </summary>
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_Velocity;
        private bool m_Dragging;
        private Vector2 m_PointerStartLocal;
        private Vector3 m_ContentStartPosition;
        private Vector2 m_PrevPosition;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
        public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        /// <summary>
        /// Nothing here computes velocity from a drag or applies it: it only returns what was set,
        /// and StopMovement, a left-button potential drag and OnDisable reset it to zero, whereas
        /// Unity fills it while dragging.
        /// </summary>
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        public Scrollbar horizontalScrollbar
        {
            get { return m_HorizontalScrollbar; }
            set
            {
                if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
                m_HorizontalScrollbar = value;
                if (m_HorizontalScrollbar != null && IsActive()) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set
            {
                if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                m_VerticalScrollbar = value;
                if (m_VerticalScrollbar != null && IsActive()) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

        private void SetHorizontalNormalizedPosition(float value) { SetNormalizedPosition(value, 0); }
        private void SetVerticalNormalizedPosition(float value) { SetNormalizedPosition(value, 1); }

        // The content's rect in the viewport's local space.
        private bool ContentBounds(out Vector2 min, out Vector2 max)
        {
            min = max = Vector2.zero;
            RectTransform view = viewRect;
            if (m_Content == null || view == null) return false;
            Rect r = m_Content.rect;
            bool first = true;
            for (int i = 0; i < 4; i++)
            {
                Vector3 corner = new Vector3(i < 2 ? r.xMin : r.xMax, (i % 2) == 0 ? r.yMin : r.yMax, 0f);
                Vector3 p = view.InverseTransformPoint(m_Content.TransformPoint(corner));
                if (first)
                {
                    min = max = new Vector2(p.x, p.y);
                    first = false;
                }
                else
                {
                    min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                    max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
                }
            }
            return true;
        }

        // 0 with the content's low edge at the view's low edge, 1 with its high edge at the view's high edge.
        private float GetNormalizedPosition(int axis)
        {
            Vector2 cmin, cmax;
            if (!ContentBounds(out cmin, out cmax)) return 0f;
            Rect v = viewRect.rect;
            float viewMin = axis == 0 ? v.xMin : v.yMin;
            float viewSize = axis == 0 ? v.width : v.height;
            float contentMin = UIAxis.Get(cmin, axis);
            float hidden = UIAxis.Get(cmax, axis) - contentMin - viewSize;
            if (hidden <= 0f) return viewMin > contentMin + 0.001f ? 1f : 0f;
            return (viewMin - contentMin) / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            Vector2 cmin, cmax;
            if (!ContentBounds(out cmin, out cmax)) return;
            Rect v = viewRect.rect;
            float viewMin = axis == 0 ? v.xMin : v.yMin;
            float viewSize = axis == 0 ? v.width : v.height;
            float contentMin = UIAxis.Get(cmin, axis);
            float hidden = UIAxis.Get(cmax, axis) - contentMin - viewSize;
            // Content that fits in the view has nowhere to scroll.
            if (hidden <= 0f) return;
            float delta = viewMin - value * hidden - contentMin;
            if (Mathf.Abs(delta) < 0.001f) return;
            MoveContent(UIAxis.Set(Vector2.zero, axis, delta));
            UpdateScrollbars();
        }

        // Moves the content by delta given in the viewport's local space.
        private void MoveContent(Vector2 delta)
        {
            RectTransform view = viewRect;
            Vector3 worldDelta = view.TransformPoint(new Vector3(delta.x, delta.y, 0f)) - view.TransformPoint(Vector3.zero);
            m_Content.position = m_Content.position + worldDelta;
        }

        // Brings the content back within the view on the scrolling axes (unless unrestricted).
        private void Clamp()
        {
            if (m_MovementType == MovementType.Unrestricted || m_Content == null) return;
            for (int axis = 0; axis < 2; axis++)
            {
                float n = GetNormalizedPosition(axis);
                Vector2 cmin, cmax;
                ContentBounds(out cmin, out cmax);
                Rect v = viewRect.rect;
                float hidden = UIAxis.Get(cmax, axis) - UIAxis.Get(cmin, axis) - (axis == 0 ? v.width : v.height);
                if (hidden <= 0f) continue;
                if (n < 0f) SetNormalizedPosition(0f, axis);
                else if (n > 1f) SetNormalizedPosition(1f, axis);
            }
        }

        // Scrollbar size is the visible share of the content, value the normalized position.
        private void UpdateScrollbars()
        {
            Vector2 cmin, cmax;
            if (!ContentBounds(out cmin, out cmax)) return;
            Rect v = viewRect.rect;
            if (m_HorizontalScrollbar != null)
            {
                float contentSize = cmax.x - cmin.x;
                m_HorizontalScrollbar.size = contentSize > 0f ? Mathf.Clamp01(v.width / contentSize) : 1f;
                m_HorizontalScrollbar.value = Mathf.Clamp01(horizontalNormalizedPosition);
            }
            if (m_VerticalScrollbar != null)
            {
                float contentSize = cmax.y - cmin.y;
                m_VerticalScrollbar.size = contentSize > 0f ? Mathf.Clamp01(v.height / contentSize) : 1f;
                m_VerticalScrollbar.value = Mathf.Clamp01(verticalNormalizedPosition);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            m_PrevPosition = normalizedPosition;
        }

        protected override void OnDisable()
        {
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        // Each frame: clamp, keep the scrollbars in step and report a changed position.
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            if (!m_Dragging) Clamp();
            UpdateScrollbars();
            Vector2 position = normalizedPosition;
            if (position != m_PrevPosition)
            {
                m_PrevPosition = position;
                m_OnValueChanged.Invoke(position);
            }
        }

        public void StopMovement() { m_Velocity = Vector2.zero; }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            Vector2 delta = data.scrollDelta;
            // Scrolling up shows what is above: the content moves down.
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0f;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0f;
            }
            // Unity adds the scaled delta to the content's anchoredPosition, while this stub moves
            // the content by it in the viewport's local space; the two agree only while the
            // content's parent and the viewport share scale and rotation.
            MoveContent(delta * m_ScrollSensitivity);
            Clamp();
            UpdateScrollbars();
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocal)) return;
            m_ContentStartPosition = m_Content.position;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out local)) return;
            Vector2 delta = local - m_PointerStartLocal;
            if (!m_Horizontal) delta.x = 0f;
            if (!m_Vertical) delta.y = 0f;
            m_Content.position = m_ContentStartPosition;
            MoveContent(delta);
            // With Elastic movement, Unity damps a drag past the edges with a rubber-band
            // resistance; here the content follows the pointer one to one until the drag ends.
            if (m_MovementType == MovementType.Clamped) Clamp();
            UpdateScrollbars();
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
            Clamp();
        }
    }
}
