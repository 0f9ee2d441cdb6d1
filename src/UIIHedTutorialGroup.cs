/*
 * Manages one tutorial group. Its toggle opens or closes the group, showing or hiding the group's
 * items and an arrow. When the group is opened, it sizes and resets a scrollbar according to how
 * far the visible items overflow the view. Init stores the item array that the handler walks and
 * attaches the handler to the toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class UIIHedTutorialGroup : MonoBehaviour
{
	[SerializeField]
	private Toggle _tglTutorialGroup;
	[SerializeField]
	private GameObject _Arrow;
	[SerializeField]
	private RectTransform rctTutorialButtons;
	[SerializeField]
	private GridLayoutGroup glgTutorialButtons;
	[SerializeField]
	private Scrollbar scbTutorialButtons;
	private UIIHedTutorialItemDB[] _TutorialArray;

	void OnEnable() {
		// Call handler to calculate size of content when tutorial panel opens.
		if (_tglTutorialGroup != null && _tglTutorialGroup.isOn) {
			OnTutorialGroupValueChanged_Handler(true);
		}
	}

	public void Init (UIIHeadWindow IHedWindow, UIIHedTutorialItemDB[] TutorialArray, bool isOn)
	{
		_TutorialArray = TutorialArray;
		if(_tglTutorialGroup != null && _Arrow != null)
		{
			_tglTutorialGroup.isOn = isOn;
			_tglTutorialGroup.onValueChanged.AddListener(OnTutorialGroupValueChanged_Handler);
			if(!isOn)
			{
				// A closed group hides its items right away, while an open one is left to OnEnable
				// or the next toggle change.
				OnTutorialGroupValueChanged_Handler(false);
			}
		}
		scbTutorialButtons.onValueChanged.AddListener((v) => VerticalScrollbar_OnValueChanged(v));
		scbTutorialButtons.gameObject.SetActive(false);
	}

	public void ToggleOn() {
		_tglTutorialGroup.isOn = true;
	}

	/// <summary>
	/// Moves the grid up by the unseen part of its height: value 1 gives 0 (top) and value 0 gives
	/// the full overflow. Max keeps the offset from going negative when the grid is shorter than
	/// the view.
	/// </summary>
	void VerticalScrollbar_OnValueChanged (float newValue) {
		(glgTutorialButtons.transform as RectTransform).anchoredPosition 
		= new Vector2(0, Mathf.Max(0, (1 - newValue) * ((glgTutorialButtons.transform as RectTransform).sizeDelta.y - rctTutorialButtons.rect.height)));
	}

	void OnTutorialGroupValueChanged_Handler(bool isOn)
	{
		_Arrow.SetActive(isOn);
		if(_TutorialArray != null)
		{
			int tutorialCount = 0;
			for (int i = 0; i < _TutorialArray.Length; i++)
			{
				_TutorialArray[i].ShowItem(isOn);
				// Counts only items still active after ShowItem, since ShowItem may keep some
				// hidden.
				if (_TutorialArray[i].gameObject.activeSelf) {
					tutorialCount += 1;
				}
			}

			if(isOn) {
				float viewHeight = rctTutorialButtons.rect.height;
				// Example: 4 items with cell height 40 and spacing 10 give 4 * 50 - 10 = 190, so
				// in a 150-high view the scrollbar size is about 0.79 and the scrollbar is shown.
				float contentHeight = tutorialCount * (glgTutorialButtons.cellSize.y + glgTutorialButtons.spacing.y) - glgTutorialButtons.spacing.y;
				if (viewHeight < contentHeight) {
					scbTutorialButtons.size = viewHeight / contentHeight;
					scbTutorialButtons.gameObject.SetActive(true);
				} else {
					scbTutorialButtons.size = 1;
					scbTutorialButtons.gameObject.SetActive(false);
				}
				// Every time the group is opened, scrolling resets to the top.
				scbTutorialButtons.value = 1;
			}
		}
	}
}
