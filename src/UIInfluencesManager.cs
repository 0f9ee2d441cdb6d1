/*
 * Runs the collapsible panel of influence toggles. Init pairs each toggle slot with an influence
 * type, restores the previously shown one, and sizes the panel. Later toggle changes come back
 * through tglInfluence_OnValueChanged, which updates activeInfluenceToggle, IsAnyInfluenceShown
 * and ShownInfluenceType. Show expands or collapses the panel through the size animator and shows
 * or hides the active influence without touching any toggle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIInfluencesManager : MonoBehaviour {
	[SerializeField]
	private Toggle tglAutoShow;
	[SerializeField]
	private UISizeAnimator uiSizeAnimator;
	[SerializeField]
	private RectTransform rctContainer;
	[SerializeField]
	private UIInfluenceDisplayToggle[] influenceToggles;
	private UIInfluenceDisplayToggle activeInfluenceToggle;
	private UIInfluenceDisplayToggle maintenanceToggle;
	[SerializeField]
	private float padding;
	public bool IsAnyInfluenceShown = true;
	public StructureInfluenceType ShownInfluenceType = StructureInfluenceType.Energy;

	public bool AutoShow {
		get { return tglAutoShow.isOn; }
	}

	public void Init (CommonInfluencesSettings influencesSettings) {
		if (influencesSettings != null) {
			int index = 0;
			// Slots follow enum order: index advances even when an influence has no settings, so
			// influenceToggles[n] pairs with the n-th enum value and a missing setting leaves its
			// slot unassigned.
			foreach (StructureInfluenceType influenceType in Enum.GetValues(typeof(StructureInfluenceType))) {
				InfluenceSettings influenceSettings = influencesSettings.InfluenceSettings(influenceType);
				if (influenceSettings == null)
				{
					index += 1;
					continue;
				}
				UIInfluenceDisplayToggle toggle = influenceToggles[index];
				// This is set before Assign attaches the listener, so restoring the shown toggle
				// neither calls the handler nor displays the influence yet.
				if (IsAnyInfluenceShown && influenceSettings.type == ShownInfluenceType) {
					toggle.TglInfluence.isOn = true;
					activeInfluenceToggle = toggle;
				}
				toggle.Assign(influenceSettings);

				// The maintenance toggle stays hidden until the maintenance event starts, and the
				// handler reveals it then.
				if (toggle.influenceType == StructureInfluenceType.Maintenance && !GameLogic.instance.maintenanceManager.EventStarted) {
					toggle.gameObject.SetActive(false);
					maintenanceToggle = toggle;
					GameLogic.instance.maintenanceManager.OnMaintenanceEventStarted += OnMaintenanceEventStarted_Handler;
				}

				index += 1;
			}
		}

		SetLayoutGroupWidth();

		// The panel starts collapsed, and Show expands it.
		uiSizeAnimator.SetState(UISizeAnimator.SizeStateName.Zero);
	}

	public void SetAutoShow(bool autoShow) {
		tglAutoShow.isOn = autoShow;
	}

	void SetLayoutGroupWidth() {
		// Set the widths for both toggle and panel state in order to make animation look nicer
		int childCount = rctContainer.childCount;
		float maxTextLength = 0f;
		for (int i = 0; i < childCount; i++) {
			UIInfluenceDisplayToggle influenceDisplay = rctContainer.GetChild(i).GetComponent<UIInfluenceDisplayToggle>();
			if (influenceDisplay != null) {
				maxTextLength = maxTextLength < influenceDisplay.TextLength ? influenceDisplay.TextLength : maxTextLength;
			}
		}
		// Example: a widest label of 120 with padding 30 gives 150, so state 0 becomes 150 by 0
		// and state 1 becomes 150 by 399.
		float width = maxTextLength + padding;
		uiSizeAnimator.stateList[0].targetSizeDelta = new Vector2(width, 0f);
		uiSizeAnimator.stateList[1].targetSizeDelta = new Vector2(width, 399);
	}

	public void Show(bool show) {
		if (show) {
			uiSizeAnimator.StartTransition(UISizeAnimator.SizeStateName.Normal);
			if (activeInfluenceToggle != null) {
				GameLogic.instance.player.structures.ShowInfluence(activeInfluenceToggle.influenceType);
			}
		} else {
			uiSizeAnimator.StartTransition(UISizeAnimator.SizeStateName.Zero);
			if (activeInfluenceToggle != null) {
				GameLogic.instance.player.structures.HideInfluence(activeInfluenceToggle.influenceType);
			}
		}
	}

	public void tglInfluence_OnValueChanged(bool show, UIInfluenceDisplayToggle caller) {
		if (show) {
			activeInfluenceToggle = caller;
			IsAnyInfluenceShown = true;
			ShownInfluenceType = caller.influenceType;
			GameLogic.instance.player.structures.ShowInfluence(caller.influenceType);
		} else {
			GameLogic.instance.player.structures.HideInfluence(caller.influenceType);
			IsAnyInfluenceShown = false;
			activeInfluenceToggle = null;
		}
	}

	public void ToggleInfluence(StructureInfluenceType influenceType) {
		// Includes inactive toggles, so a hidden maintenance toggle can still be switched. The
		// loop stops at the first match.
		UIInfluenceDisplayToggle[] influenceToggles = rctContainer.GetComponentsInChildren<UIInfluenceDisplayToggle>(true);
		for (int i = 0; i < influenceToggles.Length; i++) {
			if (influenceToggles[i].influenceType == influenceType) {
				if (influenceToggles[i].TglInfluence.isOn) {
					influenceToggles[i].TglInfluence.isOn = false;
				} else {
					// The old toggle is turned off first because its handler clears
					// activeInfluenceToggle, and the new toggle's handler then sets it. In the
					// reverse order the clearing would run last and drop the new toggle.
					if (activeInfluenceToggle != null) {
						activeInfluenceToggle.TglInfluence.isOn = false;
					}
					influenceToggles[i].TglInfluence.isOn = true;
				}
				break;
			}
		}
	}

	public void HideActiveInfluence() {
		if (activeInfluenceToggle != null) {
			// Turning it off runs the handler, which hides the influence and clears the active
			// toggle.
			activeInfluenceToggle.TglInfluence.isOn = false;
		}
	}

	private void OnMaintenanceEventStarted_Handler() {
		maintenanceToggle.gameObject.SetActive(true);
	}
}
