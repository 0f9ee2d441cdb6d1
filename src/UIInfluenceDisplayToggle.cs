/*
 * One toggle in the influence list. Assign fills its label, icon and influence type, and routes
 * its value changes to the UIInfluencesManager held by UIManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class UIInfluenceDisplayToggle : MonoBehaviour {
	[SerializeField]
	private TextMeshProUGUI txtInfluence;
	[SerializeField]
	private Image imgInfluence;
	public StructureInfluenceType influenceType { get; private set; }
	private Toggle tglInfluence;
	private bool awoken = false;

	public Toggle TglInfluence {
		get { return tglInfluence; }
	}

	/// <summary>
	/// Forces TextMeshPro to recompute its horizontal layout so that preferredWidth reflects the
	/// current text.
	/// </summary>
	public float TextLength {
		get {
			txtInfluence.CalculateLayoutInputHorizontal();
			return txtInfluence.preferredWidth;
		}
	}

	/// <summary>
	/// The guard lets Assign call this explicitly, and any later call then does nothing. The toggle
	/// starts off.
	/// </summary>
	void Awake () {
		if (awoken) {
			return;
		} else {
			awoken = true;
		}

		tglInfluence = GetComponent<Toggle>();
		if (tglInfluence != null) {
			tglInfluence.isOn = false;
		}
	}

	public void Assign(InfluenceSettings influenceSettings) {
		Awake();
		influenceType = influenceSettings.type;

		if (tglInfluence != null) {
			tglInfluence.onValueChanged.AddListener(Toggle_onValueChanged);
		}
		if (txtInfluence != null) {
			txtInfluence.text = influenceSettings.localizedName;
		}
		if (imgInfluence != null) {
			imgInfluence.sprite = influenceSettings.InfluenceIcon;
		}
	}

	void Toggle_onValueChanged(bool isOn) {
		UIManager.instance.UIInfluencesManager.tglInfluence_OnValueChanged(isOn, this);
	}
}
