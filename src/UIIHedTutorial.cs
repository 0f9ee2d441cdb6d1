/*
 * Drives the tutorial browser inside the UIIHeadWindow. It shows a column of group toggles, each
 * revealing a list of tutorial item buttons, plus buttons that switch the tutorial off or reset
 * it. Init wires the on/off buttons, initializes each group that has a Group with its item array,
 * and initializes every item except the hidden template. It then hooks the two grid navigators.
 * With controller input, Update switches between group selection, driven by
 * tutorialGroupNavigator, and tutorial selection, driven by tutorialNavigator, and
 * isInTutorialSelect records which mode is live. Keyboard input skips both the mode handling and
 * the delayed selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class UIIHedTutorial : UIIHedDatabase
{
	[SerializeField]
	private Button _BtnDisableTutorial;
	[SerializeField]
	private Button _BtnResetTutorial;

	[SerializeField]
	private GameObject _TutorialPanelInstantiator;
	[SerializeField] 
	private TutorialGroup[] _TutorialGroupArray;

	[SerializeField] 
	private UIIHedTutorialItemDB _Template;

	[SerializeField]
	private UIConsoleGridNavigator tutorialGroupNavigator;
	[SerializeField]
	private Toggle[] _TutorialGroupToggleArray;

	[SerializeField]
	private UIConsoleGridNavigator tutorialNavigator;
	[SerializeField]
	private Scrollbar verticalScrollbar;
	/// <summary>
	/// Filled only when ButtonA enters a group, from the buttons active under tutorialNavigator at
	/// that moment, and indexed by tutorialNavigator.Selected.
	/// </summary>
	private Button[] _TutorialButtonArray;
	private bool isInTutorialSelect;

	public bool IsInTutorialSelect {
		get { return isInTutorialSelect; }
	}

	void OnEnable() {
		if (!MainLogic.KeyboardInput) {
			StartCoroutine(SelectWithDelay());
		}
	}

	void OnDisable() {
		StopCoroutine(SelectWithDelay());
	}

	public IEnumerator SelectWithDelay() {
		// Waits one frame so the selection lands after the enabling frame, then reselects the
		// button or the group toggle, depending on which mode was live when the panel was last
		// left, since isInTutorialSelect keeps its value across disable.
		yield return null;

		if (isInTutorialSelect) {
			Button button = _TutorialButtonArray[tutorialNavigator.Selected];
			button.interactable = false;
			button.interactable = true;
			button.Select();
		} else {
			Toggle toggle = _TutorialGroupToggleArray[tutorialGroupNavigator.Selected];
			toggle.interactable = false;
			toggle.interactable = true;
			toggle.Select();
		}
	}

	public override void Init (UIIHeadWindow IHedWindow)
	{
		base.Init (IHedWindow);
		//Btn
		if( _BtnDisableTutorial != null && _BtnResetTutorial != null)
		{
			// Exactly one of the two buttons is visible: disable while the tutorial is on, reset
			// while it is off. The confirm callbacks swap them back.
			var isTutorialOn = GameLogic.instance.IHeadManager.IsTutorialOn();
			_BtnDisableTutorial.gameObject.SetActive(isTutorialOn);
			_BtnResetTutorial.gameObject.SetActive(!isTutorialOn);
			_BtnDisableTutorial.onClick.AddListener(() => 
				UIManager.instance.ShowMessageBox(WarningType.Count, ScriptLocalization.Get("Dialog/DisableTutorial"),
					ScriptLocalization.Get("Dialog/Yes"), ScriptLocalization.Get("Dialog/No"), ConfirmDisableTutorial));
			_BtnResetTutorial.onClick.AddListener(() => 
				UIManager.instance.ShowMessageBox(WarningType.Count, ScriptLocalization.Get("Dialog/ResetTutorial"),
					ScriptLocalization.Get("Dialog/Yes"), ScriptLocalization.Get("Dialog/No"), ConfirmResetTutorial));
		}

		//Groups
		if(_TutorialPanelInstantiator != null && _TutorialGroupArray != null)
		{
			for (int j = 0; j < _TutorialGroupArray.Length; j++)
			{
				if(_TutorialGroupArray[j].Group != null)
				{
					// Only the first group (j == 0) starts toggled open, and entries without a
					// Group reference are skipped.
					_TutorialGroupArray[j].Group.Init(IHedWindow, _TutorialGroupArray[j].TutorialArray, j == 0);
				}
			}
		}

		if(_Template != null)
		{
			// Items are found as siblings of the template under its parent. Each non-template item
			// gets the first child of the panel instantiator as the parent to search for its
			// panel, and the template itself is hidden.
			Transform containerTransform = _Template.transform.parent;
			for (int i = 0; i < containerTransform.childCount; i++)
			{
				UIIHedTutorialItemDB temp = containerTransform.GetChild(i).GetComponent<UIIHedTutorialItemDB>();
				if(temp != null)
				{
					if(temp != _Template)
					{
						temp.Init(IHedWindow, _TutorialPanelInstantiator.transform.GetChild(0).gameObject);
					}
					else
					{
						_Template.gameObject.SetActive(false);
					}
				}
			}
		}

		tutorialGroupNavigator.OnSelectedChanged += Controller_OnSelectedGroupChanged;
		tutorialNavigator.OnSelectedChanged += Controller_OnSelectedButtonChanged;
		// Starts in group mode, so only the group navigator reacts until ButtonA enters a group.
		tutorialNavigator.enabled = false;
	}

	void Update() {
		if (MainLogic.KeyboardInput) {
			return;
		}

		if (InputManager.GetControllerButtonDown("ButtonA")) {
			if (isInTutorialSelect) {
				_TutorialButtonArray[tutorialNavigator.Selected].onClick.Invoke();
			} else {
				// The group's toggle is turned on first so that its items are shown before the
				// active buttons are gathered. If none are active, the mode stays on groups.
				_TutorialGroupToggleArray[tutorialGroupNavigator.Selected].isOn = true;
				_TutorialButtonArray = tutorialNavigator.GetComponentsInChildren<Button>(false);
				if (_TutorialButtonArray.Length > 0) {
					tutorialGroupNavigator.enabled = false;
					tutorialNavigator.enabled = true;
					tutorialNavigator.ElementCount = _TutorialButtonArray.Length;
					tutorialNavigator.ResetSelected();
					_TutorialButtonArray[tutorialNavigator.Selected].Select();
					isInTutorialSelect = true;
				}
			}
		}
		// ButtonB leaves tutorial selection and returns focus to the group toggle that was
		// selected.
		if (isInTutorialSelect && InputManager.GetControllerButtonDown("ButtonB")) {
			tutorialNavigator.enabled = false;
			tutorialGroupNavigator.enabled = true;
			_TutorialGroupToggleArray[tutorialGroupNavigator.Selected].Select();
			isInTutorialSelect = false;
		}
	}

	private void Controller_OnSelectedGroupChanged(int selected) {
		_TutorialGroupToggleArray[selected].Select();
	}

	private void Controller_OnSelectedButtonChanged(int selected) {
		_TutorialButtonArray[selected].Select();

		// A size of 1 means everything fits, so no scrolling is needed. Otherwise the value comes
		// from the index: with size 0.5, elementViewCount is 2, and for 5 buttons index 0 gives
		// -0.5 + 2 = 1.5, clamped to 1 (top), index 2 gives -0.5 + 2 * 0.5 = 0.5, and index 4
		// gives -0.5, clamped to 0 (bottom).
		if (verticalScrollbar.size < 1) {
			float elementViewCount = 1 / (1 - verticalScrollbar.size);
			float toValue = -0.5f * (elementViewCount - 1) + elementViewCount * (1f - selected / (_TutorialButtonArray.Length - 1f));
			verticalScrollbar.value = Mathf.Clamp(toValue, 0, 1);
		}
	}

	/// <summary>
	/// Called back by the message box, and only a confirmed answer swaps the buttons and changes
	/// the tutorial state.
	/// </summary>
	private void ConfirmResetTutorial(bool confirm)
	{
		if(confirm)
		{
			_BtnDisableTutorial.gameObject.SetActive(true);
			_BtnResetTutorial.gameObject.SetActive(false);
			GameLogic.instance.IHeadManager.ResetTutorial();
		}
	}

	private void ConfirmDisableTutorial(bool confirm)
	{
		if(confirm)
		{
			_BtnDisableTutorial.gameObject.SetActive(false);
			_BtnResetTutorial.gameObject.SetActive(true);
			GameLogic.instance.IHeadManager.TurnTutorialOff();
		}
	}

	/// <summary>
	/// Binds a group component to the items it controls. TutorialArray is hidden in the inspector
	/// and handed to the group in Init.
	/// </summary>
	[Serializable]
	private class TutorialGroup
	{
		[HideInInspector]
		public string inspectorName;
		public UIIHedTutorialGroup Group;
		public EIHeadType[] TypeArray;
		[HideInInspector]
		public UIIHedTutorialItemDB[] TutorialArray;
	}
}
