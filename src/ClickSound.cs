/*
 * Plays a named UI sound through the sound manager when this object is clicked, but only while a
 * Selectable on the same object is interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using AL.SoundManager;

public class ClickSound : MonoBehaviour, IPointerClickHandler {
	enum UISound {
		SmallButton,
		BigButton,
		Toggle,
		Slider,
		Research,
		ResearchTree,
		StellarActivation,
		MiniZoom,
	}

	[SerializeField] UISound sound;

	Selectable selectable;
	string _soundName = "small_button_click";
	/// <summary>
	/// Awake indexes this array by the enum's integer value, so the entries must stay in the same
	/// order as UISound and an added enum member needs a name here.
	/// </summary>
	string[] soundNames = {
		"small_button_click",
		"big_button_click",
		"checkbox",
		"selection",
		"research_started",
		"research_tree",
		"engage_stellar_gate",
		"map_zoom",
	};

	void Awake () {
		selectable = GetComponent<Selectable>();
		_soundName = soundNames[(int)sound];
	}

	public void OnPointerClick(PointerEventData eventData) {
		// An object with no Selectable never plays a sound.
		if (selectable != null && selectable.interactable) {
			SoundManager.instance.PlaySoundEffect(_soundName);
		}
	}
}
