// Stand-in for TextMesh Pro (namespace TMPro), an outside Unity package that is not here: the input field.
// It works as uGUI's InputField: selecting or clicking it focuses it; while focused and interactable it takes the
// typed text of each frame (backspace deletes, Enter submits), keeps the character limit and raises its events.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected string m_Text = string.Empty;

        public SubmitEvent onSubmit = new SubmitEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();

        bool m_Focused;
        int m_CaretPosition;

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; ShowText(); }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; ShowText(); }
        }

        /// <summary>Most characters the field takes; 0 means no limit. Setting it cuts the text.</summary>
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Mathf.Max(0, value); text = m_Text; }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit)
                    v = v.Substring(0, m_CharacterLimit);
                bool changed = v != m_Text;
                m_Text = v;
                m_CaretPosition = Mathf.Min(m_CaretPosition, m_Text.Length);
                ShowText();
                if (changed)
                    onValueChanged.Invoke(m_Text);
            }
        }

        public bool isFocused
        {
            get { return m_Focused; }
        }

        public int caretPosition
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
                return;
            // Focus starts at once, with the caret at the end. TMP_InputField instead activates on
            // its next update and by default selects all the text when it gains focus.
            m_Focused = true;
            m_CaretPosition = m_Text.Length;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused)
                return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            onDeselect.Invoke(m_Text);
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            ActivateInputField();
        }

        protected override void OnDisable()
        {
            m_Focused = false;
            base.OnDisable();
        }

        /// <summary>Takes this frame's typed characters while focused.</summary>
        protected virtual void LateUpdate()
        {
            if (!m_Focused)
                return;
            if (!IsInteractable())
            {
                DeactivateInputField();
                return;
            }
            string typed = Input.inputString;
            if (string.IsNullOrEmpty(typed))
                return;
            // Only backspace, Enter or Return, and printable characters act here, and Enter always
            // submits. TMP_InputField also handles arrow keys, forward delete, selection, copy and
            // paste, and inserts a line break on Enter when its line type is multi-line newline.
            foreach (char c in typed)
            {
                if (c == '\b')
                {
                    if (m_CaretPosition > 0)
                    {
                        m_CaretPosition--;
                        text = m_Text.Remove(m_CaretPosition, 1);
                    }
                }
                else if (c == '\n' || c == '\r')
                {
                    onSubmit.Invoke(m_Text);
                    DeactivateInputField();
                    return;
                }
                else if (c >= ' ' && (m_CharacterLimit == 0 || m_Text.Length < m_CharacterLimit))
                {
                    int at = m_CaretPosition;
                    text = m_Text.Insert(at, c.ToString());
                    m_CaretPosition = at + 1;
                }
            }
        }

        void ShowText()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_Text;
            if (m_Placeholder != null)
                m_Placeholder.enabled = m_Text.Length == 0;
        }
    }
}
