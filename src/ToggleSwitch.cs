/*
 * Links two Toggles so that one is on exactly when the other is off. When hideIfOff is set, it
 * also enables only the on toggle's graphic.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSwitch : MonoBehaviour
{

	[SerializeField]
	private Toggle toggleOn;

	[SerializeField]
	private Toggle toggleOff;

	[SerializeField]
	private bool hideIfOff = true;

	void Awake()
	{
		if(toggleOn != null)
		{
			toggleOn.onValueChanged.AddListener(toggleOn_onValueChanged);
		}
		if(toggleOff != null)
		{
			toggleOff.onValueChanged.AddListener(toggleOff_onValueChanged);
		}

	}
	void Start()
	{
		// Forces the pair into opposite states at start, following toggleOn.
		toggleOff.isOn = !toggleOn.isOn;
		UpdateActive();
	}

	private void UpdateActive()
	{
		if(hideIfOff)
		{
			if(toggleOn.targetGraphic != null)
			{
				toggleOn.targetGraphic.enabled = toggleOn.isOn;
			}
			if(toggleOff.targetGraphic != null)
			{
				toggleOff.targetGraphic.enabled = toggleOff.isOn;
			}
		}
	}

	private void toggleOn_onValueChanged(bool isOn)
	{
		// Sets the partner only when both match; its own handler then sees them already opposite,
		// which stops the callbacks bouncing back and forth.
		if(toggleOff.isOn == isOn)
		{
			toggleOff.isOn = !isOn;
		}
		UpdateActive();
	}
	private void toggleOff_onValueChanged(bool isOn)
	{
		if(toggleOn.isOn == isOn)
		{
			toggleOn.isOn = !isOn;
		}
		UpdateActive();
	}
}
