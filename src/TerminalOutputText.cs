using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The terminal's history display: shows the text it is given in a UI text and keeps the newest
/// line in view by scrolling an enclosing scroll view to its bottom.
/// </summary>
public class TerminalOutputText : MonoBehaviour, ITerminalOutput
{
    [SerializeField]
    private Text _text;

    [SerializeField]
    private ScrollRect _scrollRect;

    public string text { get; private set; }

    public void Display(string text)
    {
        this.text = text ?? string.Empty;

        if (_text == null)
        {
            _text = GetComponentInChildren<Text>(true);
        }
        if (_text != null)
        {
            _text.text = this.text;
        }

        if (_scrollRect == null)
        {
            _scrollRect = GetComponentInParent<ScrollRect>();
        }
        if (_scrollRect != null)
        {
            _scrollRect.verticalNormalizedPosition = 0f;
        }
    }
}
