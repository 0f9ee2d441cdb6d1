/*
 * Wraps one structure-action button. The constructor attaches the click callback, takes the
 * active-state image from an optional UIImageObject and applies the initial state. SetState then
 * shows the button unless the state is Hidden, lights the active image only for Active, and shows
 * the warning only for Disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[System.Serializable]
public class UIStructureAction
{
	public Image imgWarning;
	public Button btnAction;
	private GameObject pnlActive;
	/// <summary>
	/// Starts at Count so that the constructor's first SetState passes the equality check for any
	/// other state.
	/// </summary>
	public StructureController.ActState actState = StructureController.ActState.Count;

	public UIStructureAction(Image imgWarning, Button btnRef, StructureController.ActState state, UnityAction call)
	{
		btnAction = btnRef;
		btnAction.onClick.AddListener(call);
		UIImageObject imageObject = btnAction.GetComponent<UIImageObject>();
		if (imageObject != null)
		{
			pnlActive = imageObject.img.gameObject;
		}
		this.imgWarning = imgWarning;
		SetState(state);
	}

	public void SetState(StructureController.ActState state)
	{
		if (actState == state) return;

		btnAction.gameObject.SetActive(state != StructureController.ActState.Hidden);
		if (pnlActive != null)
		{
			pnlActive.SetActive(state == StructureController.ActState.Active);
		}
		imgWarning.enabled = state == StructureController.ActState.Disabled;
		actState = state;
	}
}
