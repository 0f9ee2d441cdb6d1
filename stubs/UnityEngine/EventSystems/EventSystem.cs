// Stand-in for the Unity engine: UnityEngine.EventSystems UIBehaviour (the base of the uGUI components),
// EventSystem (current, selection with select/deselect events, UpdateSelected sent to the selected object each
// frame, raycasts through the raycasters) and BaseRaycaster. There is no input module: pointer events reach the
// UI through ExecuteEvents, as the host sends them.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }

        // Called by CanvasGroup when a group above this object changes.
        protected virtual void OnCanvasGroupChanged() { }

        internal void CanvasGroupChanged() { OnCanvasGroupChanged(); }

        public bool IsDestroyed() { return this == null; }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        // Set by the host (StandInPlayer) when the pointer stands over the UI; never by the game.
        public static bool pointerOverGameObjectFromHost;

        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private bool m_sendNavigationEvents = true;
        [SerializeField] private int m_DragThreshold = 10;

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;

        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
            set
            {
                if (value == null) return;
                s_EventSystems.Remove(value);
                s_EventSystems.Insert(0, value);
            }
        }

        public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }
        public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }
        public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }
        public bool isFocused { get { return true; } }

        private BaseEventData baseEventDataCache
        {
            get
            {
                if (m_DummyData == null) m_DummyData = new BaseEventData(this);
                return m_DummyData;
            }
        }

        // Deselects the old object and selects the new one, sending them IDeselectHandler / ISelectHandler.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, baseEventDataCache); }

        // The raycast hits of every enabled raycaster, topmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in BaseRaycaster.all.ToArray())
            {
                if (raycaster == null || !raycaster.IsActive()) continue;
                raycaster.Raycast(eventData, raycastResults);
            }
            var ordered = new List<RaycastResult>(raycastResults);
            ordered.Sort((a, b) =>
            {
                if (a.module != b.module && a.module != null && b.module != null)
                {
                    int c = b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
                    if (c != 0) return c;
                }
                int s = b.sortingOrder.CompareTo(a.sortingOrder);
                if (s != 0) return s;
                s = b.depth.CompareTo(a.depth);
                return s != 0 ? s : a.distance.CompareTo(b.distance);
            });
            raycastResults.Clear();
            raycastResults.AddRange(ordered);
        }

        // Without an input module only the host knows whether the pointer stands over the UI.
        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
        public bool IsPointerOverGameObject(int pointerId) { return pointerOverGameObjectFromHost; }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_EventSystems.Contains(this)) s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_FirstSelected != null && m_CurrentSelected == null) SetSelectedGameObject(m_FirstSelected);
        }

        // The selected object gets UpdateSelected each frame (an InputField reads the typed text there).
        protected virtual void Update()
        {
            if (current != this) return;
            if (m_CurrentSelected != null) ExecuteEvents.Execute(m_CurrentSelected, baseEventDataCache, ExecuteEvents.updateSelectedHandler);
        }

        public override string ToString()
        {
            return "<b>Selected:</b>" + m_CurrentSelected;
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> all = new List<BaseRaycaster>();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority { get { return int.MinValue; } }
        public virtual int renderOrderPriority { get { return int.MinValue; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!all.Contains(this)) all.Add(this);
        }

        protected override void OnDisable()
        {
            all.Remove(this);
            base.OnDisable();
        }
    }
}
