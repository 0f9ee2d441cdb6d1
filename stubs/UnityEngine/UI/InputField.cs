// Stand-in for the Unity engine: uGUI InputField (text with character limit and validation, onValueChanged,
// onEndEdit; focus on select or click; while focused it takes the frame's typed text from Input.inputString on
// UpdateSelected: backspace deletes, Enter ends a single-line edit, Escape cancels and restores the text).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = string.Empty;

        private OnValidateInput m_OnValidateInput;
        private bool m_HasFocus;
        private bool m_WasCanceled;
        private string m_OriginalText = string.Empty;
        private int m_CaretPosition;
        private int m_AnchorPosition;

        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        /// <summary>
        /// Unity switches contentType to Custom when inputType or characterValidation is set; these
        /// setters in this stub change only their own field.
        /// </summary>
        public InputType inputType { get { return m_InputType; } set { m_InputType = value; } }
        public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; } }
        public LineType lineType { get { return m_LineType; } set { m_LineType = value; } }
        public bool multiLine { get { return m_LineType != LineType.SingleLine; } }
        public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }
        public bool isFocused { get { return m_HasFocus; } }
        public bool wasCanceled { get { return m_WasCanceled; } }

        // The content type presets the validation and the line type.
        public ContentType contentType
        {
            get { return m_ContentType; }
            // Unity also sets inputType and the keyboard type from the content type, for example
            // Password for Password and Pin; this stub sets only the validation and the line type.
            set
            {
                m_ContentType = value;
                switch (value)
                {
                    case ContentType.IntegerNumber: case ContentType.Pin: m_CharacterValidation = CharacterValidation.Integer; break;
                    case ContentType.DecimalNumber: m_CharacterValidation = CharacterValidation.Decimal; break;
                    case ContentType.Alphanumeric: m_CharacterValidation = CharacterValidation.Alphanumeric; break;
                    case ContentType.Name: m_CharacterValidation = CharacterValidation.Name; break;
                    case ContentType.EmailAddress: m_CharacterValidation = CharacterValidation.EmailAddress; break;
                    case ContentType.Custom: return;
                    default: m_CharacterValidation = CharacterValidation.None; break;
                }
                if (value != ContentType.Standard && value != ContentType.Autocorrected) m_LineType = LineType.SingleLine;
                UpdateLabel();
            }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit);
            }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public int caretPosition
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); m_AnchorPosition = m_CaretPosition; }
        }

        public int selectionAnchorPosition { get { return m_AnchorPosition; } set { m_AnchorPosition = Mathf.Clamp(value, 0, m_Text.Length); } }
        public int selectionFocusPosition { get { return m_CaretPosition; } set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); } }

        // Invalid characters are dropped and the limit applied; a change is shown and reported.
        private void SetText(string value, bool sendCallback)
        {
            if (value == null) value = string.Empty;
            if (m_CharacterValidation != CharacterValidation.None)
            {
                var sb = new System.Text.StringBuilder();
                foreach (char c in value)
                {
                    char v = Validate(sb.ToString(), sb.Length, c);
                    if (v != 0) sb.Append(v);
                }
                value = sb.ToString();
            }
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            m_CaretPosition = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
            m_AnchorPosition = Mathf.Clamp(m_AnchorPosition, 0, m_Text.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        // The character as the validation lets it in, or 0 when it is refused.
        protected char Validate(string text, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer:
                    if (char.IsDigit(ch)) return ch;
                    return ch == '-' && pos == 0 && text.IndexOf('-') < 0 ? ch : (char)0;
                case CharacterValidation.Decimal:
                    if (char.IsDigit(ch)) return ch;
                    if (ch == '-' && pos == 0 && text.IndexOf('-') < 0) return ch;
                    return (ch == '.' || ch == ',') && text.IndexOf('.') < 0 && text.IndexOf(',') < 0 ? ch : (char)0;
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) ? ch : (char)0;
                case CharacterValidation.Name:
                    if (char.IsLetter(ch)) return pos == 0 || text[pos - 1] == ' ' ? char.ToUpper(ch) : char.ToLower(ch);
                    return (ch == ' ' || ch == '\'') && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'' ? ch : (char)0;
                case CharacterValidation.EmailAddress:
                    if (char.IsLetterOrDigit(ch)) return ch;
                    if (ch == '@') return text.IndexOf('@') < 0 ? ch : (char)0;
                    return "!#$%&'*+-/=?^_`{|}~.".IndexOf(ch) >= 0 ? ch : (char)0;
            }
            return ch;
        }

        // Focus starts an edit with the whole text selected.
        public void ActivateInputField()
        {
            // Unity only marks the field to be activated in its next LateUpdate and, on touch
            // platforms, opens the on-screen keyboard; this stub takes focus at once and always
            // selects the whole text.
            if (!IsActive() || !IsInteractable() || m_HasFocus) return;
            m_HasFocus = true;
            m_WasCanceled = false;
            m_OriginalText = m_Text;
            m_AnchorPosition = 0;
            m_CaretPosition = m_Text.Length;
        }

        // Ends the edit (restoring the text when it was cancelled) and reports it to onEndEdit.
        public void DeactivateInputField()
        {
            if (!m_HasFocus) return;
            m_HasFocus = false;
            if (m_WasCanceled) SetText(m_OriginalText, true);
            m_AnchorPosition = m_CaretPosition;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        /// <summary>
        /// Unity's InputField also overrides pointer down and drag to place the caret and drag a
        /// selection at the pointer; this stub does neither, so a click only gives focus.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            ActivateInputField();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!m_HasFocus) return;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                m_WasCanceled = true;
                DeactivateInputField();
                eventData.Use();
                return;
            }
            // Unity reads key events from the IMGUI event queue and also handles arrows, Home and
            // End, Delete and copy and paste; this stub reads only Input.inputString, so only
            // typed text, backspace and Enter change the text.
            foreach (char c in Input.inputString)
            {
                if (!m_HasFocus) break;
                if (c == '\b') Backspace();
                else if (c == '\n' || c == '\r')
                {
                    if (m_LineType == LineType.MultiLineNewline) Insert('\n');
                    else DeactivateInputField();
                }
                else if (!char.IsControl(c) || c == '\t') Append(c);
            }
            eventData.Use();
        }

        private bool DeleteSelection()
        {
            if (m_AnchorPosition == m_CaretPosition) return false;
            int start = Math.Min(m_AnchorPosition, m_CaretPosition);
            int end = Math.Max(m_AnchorPosition, m_CaretPosition);
            m_Text = m_Text.Remove(start, end - start);
            m_CaretPosition = m_AnchorPosition = start;
            return true;
        }

        private void Backspace()
        {
            if (m_ReadOnly) return;
            if (!DeleteSelection())
            {
                if (m_CaretPosition == 0) return;
                m_Text = m_Text.Remove(m_CaretPosition - 1, 1);
                m_CaretPosition = m_AnchorPosition = m_CaretPosition - 1;
            }
            UpdateLabel();
            m_OnValueChanged.Invoke(m_Text);
        }

        private void Append(char c)
        {
            if (m_ReadOnly) return;
            string before = m_AnchorPosition == m_CaretPosition ? m_Text : m_Text.Remove(Math.Min(m_AnchorPosition, m_CaretPosition), Math.Abs(m_CaretPosition - m_AnchorPosition));
            int pos = Math.Min(m_AnchorPosition, m_CaretPosition);
            if (m_OnValidateInput != null) c = m_OnValidateInput(before, pos, c);
            else if (m_CharacterValidation != CharacterValidation.None) c = Validate(before, pos, c);
            if (c == 0) return;
            Insert(c);
        }

        private void Insert(char c)
        {
            if (m_ReadOnly) return;
            bool deleted = DeleteSelection();
            if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit)
            {
                if (!deleted) return;
                UpdateLabel();
                m_OnValueChanged.Invoke(m_Text);
                return;
            }
            m_Text = m_Text.Insert(m_CaretPosition, c.ToString());
            m_CaretPosition = m_AnchorPosition = m_CaretPosition + 1;
            UpdateLabel();
            m_OnValueChanged.Invoke(m_Text);
        }
    }
}
