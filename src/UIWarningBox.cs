/*
 * Shows a short warning popup at a given position and fades it in and out through a UIFader. It
 * hides itself after delayTime, on a click, or when an event tied to the warning type fires.
 * ResearchPlacement warnings listen for the research window toggling; all other types listen for
 * the selected unit changing.
 */
using AL.SoundManager;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UIWarningBox : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] RectTransform pnlBox;
    [SerializeField] VerticalLayoutGroup vlgBox;
    [SerializeField] TextMeshProUGUI txtBody;
    [SerializeField] float delayTime = 3;
    [SerializeField] float maxWidth = 310;
    [SerializeField] UIFader fader;

    bool _isShown;
    float _timer;

	WarningType _type = WarningType.Count;

	public void Init()
    {
        // Sets alpha to 0; with the fader's setInactiveIfAlphaIsZero this also deactivates its
        // object.
        fader.ResetFade(0);
    }

    private void Update()
    {
        if (_isShown)
        {
            // Unscaled time lets the popup still expire while the game's time scale is 0.
            _timer -= Time.unscaledDeltaTime;
            if (_timer <= 0)
            {
                Hide();
            }
        }
    }

    public void Show(WarningType type, Vector3 position, string body)
    {
	    // Both handlers are removed before one is added, so repeated Shows never stack
	    // subscriptions; removing an absent handler does nothing.
	    UIManager.instance.researchWindowActiveChanged -= ResearchWindowToggled;
	    UIManager.instance.selectedUnitChanged -= SelectedUnitChanged;
	    _type = type;
        transform.position = position;
         txtBody.text = body;

		if(_type == WarningType.ResearchPlacement) UIManager.instance.researchWindowActiveChanged += ResearchWindowToggled;
		else UIManager.instance.selectedUnitChanged += SelectedUnitChanged;// note: for unit events exponentialy many messages are created

		if (!pnlBox.gameObject.activeSelf) pnlBox.gameObject.SetActive(true);
        txtBody.CalculateLayoutInputHorizontal();
        // Width is the padding plus the text's preferred width, capped at maxWidth. With 10 + 10
        // padding and 400 of text this gives min(310, 420) = 310.
        pnlBox.sizeDelta = new Vector2(Mathf.Min(maxWidth, vlgBox.padding.left + vlgBox.padding.right + txtBody.preferredWidth), pnlBox.sizeDelta.y);

        // Meteor warnings are shifted left by half the box width.
        if (_type == WarningType.Meteor) transform.position += Vector3.left * (pnlBox.sizeDelta.x * 0.5f);

        // Subtracts the 0.1 s fade time from the display time.
        _timer = delayTime - 0.1f;
        // A Show while already shown only updates the text, position and timer, without a second
        // fade-in.
        if (!_isShown)
        {
            fader.AddFadeTask(0, 1, 0.1f, 0.0f, null);
            _isShown = true;
        }
        SoundManager.instance.PlaySoundEffect("popup_warning");
    }

	// Deregister events
	private void SelectedUnitChanged(IUnit unit)
	{
		Hide();
	}

	private void ResearchWindowToggled(bool isOn)
	{
		Hide();
	}

    public void Hide()
    {
	    // Uses the current _type to remove the handler that Show added for it.
	    if(_type == WarningType.ResearchPlacement) UIManager.instance.researchWindowActiveChanged -= ResearchWindowToggled;
		else UIManager.instance.selectedUnitChanged -= SelectedUnitChanged;
        
		// Guards against queueing a second fade-out, so Hide is harmless to call again.
		if (_isShown)
        {
            fader.AddFadeTask(1, 0, 0.1f, 0.0f, null);
            _isShown = false;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Hide();
    }
}
