using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The terminal's history display: shows the text it is given in a uGUI or TextMesh Pro text and
/// keeps the newest line in view by scrolling an enclosing scroll view to its bottom.
/// </summary>
public class TerminalOutputText : MonoBehaviour, ITerminalOutput
{
    [SerializeField]
    private Text _text;

    [SerializeField]
    private TMP_Text _tmpText;

    [SerializeField]
    private ScrollRect _scrollRect;

    private bool _componentsFound;

    public string text { get; private set; }

    public void Display(string text)
    {
        this.text = text ?? string.Empty;

        FindComponents();
        if (_text != null)
        {
            _text.text = this.text;
        }
        if (_tmpText != null)
        {
            _tmpText.text = this.text;
        }
        if (_scrollRect != null)
        {
            _scrollRect.verticalNormalizedPosition = 0f;
        }
    }

    private void FindComponents()
    {
        if (_componentsFound)
        {
            return;
        }
        _componentsFound = true;
        if (_text == null && _tmpText == null)
        {
            _text = GetComponentInChildren<Text>(true);
            if (_text == null)
            {
                _tmpText = GetComponentInChildren<TMP_Text>(true);
            }
        }
        if (_scrollRect == null)
        {
            _scrollRect = GetComponentInParent<ScrollRect>();
        }
    }
}
