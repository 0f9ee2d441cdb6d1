/*
 * Keeps an Image's sprite, color or material in step with the Toggle's on/off value, with
 * toggleType choosing which one. Awake subscribes the matching method to onValueChanged. Each of
 * those methods returns early while the component is disabled, so OnEnable compares the remembered
 * state with toggle.isOn and reapplies when they differ. The TextStyle choice only records the
 * state and changes no visuals.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Toggle))]
public class ToggleExtension : MonoBehaviour
{
	/// <summary>
	/// Starts as Uninitialized, the enum's first value, so the first OnEnable always applies the
	/// current value.
	/// </summary>
	private ExtensionState lastCalledBool;

	public enum ToggleType
	{
		ImageSprite,
		ImageColor,
		TextStyle,
		ImageMaterial
	}

	[Space(10)]
	public ToggleType toggleType;

	private bool _awake;

	public Image imgToggle;
	public Sprite spriteOn;
	public Sprite spriteOff;
	public Color colorOn = Color.white;
	public Color colorOff = Color.gray;
	public Material materialOn;
	public Material materialOff;

	private Toggle m_toggle;
	/// <summary>
	/// Looked up on first use and cached, so Awake and OnEnable can read it without their own
	/// lookup.
	/// </summary>
	public Toggle toggle
	{
		get
		{
			if(m_toggle == null)
			{
				m_toggle = GetComponent<Toggle>();
			}
			return m_toggle;
		}
	}

	public bool IsAwake { get { return _awake; } }

	private void Awake()
	{
		switch(toggleType)
		{
			case ToggleType.TextStyle:
				toggle.onValueChanged
					.AddListener(ToggleTextMaterial);
				break;
			case ToggleType.ImageSprite:
				toggle.onValueChanged
					.AddListener(ToggleImageSprite);
				break;
			case ToggleType.ImageColor:
				toggle.onValueChanged
					.AddListener(ToggleImageColor);
				break;
			case ToggleType.ImageMaterial:
				toggle.onValueChanged
					.AddListener(ToggleImageMaterial);
				break;
		}

		// IsAwake reads true only after the listener has been added.
		_awake = true;
	}
	void OnEnable()
	{
		// Reapplies on first enable, or when the value changed while disabled; e.g. last set true
		// but isOn now false calls the method with false.
		if(lastCalledBool == ExtensionState.Uninitialized || (lastCalledBool == ExtensionState.WasSetToFalse && toggle.isOn) || (lastCalledBool == ExtensionState.WasSetToTrue && !toggle.isOn))
		{
			switch(toggleType)
			{
				case ToggleType.TextStyle:
					ToggleTextMaterial(toggle.isOn);
					break;
				case ToggleType.ImageSprite:
					ToggleImageSprite(toggle.isOn);
					break;
				case ToggleType.ImageColor:
					ToggleImageColor(toggle.isOn);
					break;
				case ToggleType.ImageMaterial:
					ToggleImageMaterial(toggle.isOn);
					break;
			}
		}
	}

	public void ToggleImageSprite(bool isOn)
	{
		// Changes made while disabled are skipped here and caught up by OnEnable.
		if(!enabled)
			return;

		if(isOn)
		{
			imgToggle.sprite = spriteOn;
			lastCalledBool = ExtensionState.WasSetToTrue;
		}
		else
		{
			imgToggle.sprite = spriteOff;
			lastCalledBool = ExtensionState.WasSetToFalse;
		}

	}

	public void ToggleImageColor(bool isOn)
	{
		if(!enabled)
			return;

		if(isOn)
		{
			imgToggle.color = colorOn;
			lastCalledBool = ExtensionState.WasSetToTrue;
		}
		else
		{
			imgToggle.color = colorOff;
			lastCalledBool = ExtensionState.WasSetToFalse;
		}
	}

	/// <summary>
	/// Only records the state; no text or material is changed.
	/// </summary>
	public void ToggleTextMaterial(bool isOn)
	{
		if(!enabled)
			return;

		if(isOn)
		{
			lastCalledBool = ExtensionState.WasSetToTrue;
		}
		else
		{
			lastCalledBool = ExtensionState.WasSetToFalse;
		}
	}
	public void ToggleImageMaterial(bool isOn)
	{
		if(!enabled)
			return;

		if(isOn)
		{
			imgToggle.material = materialOn;
			lastCalledBool = ExtensionState.WasSetToTrue;
		}
		else
		{
			imgToggle.material = materialOff;
			lastCalledBool = ExtensionState.WasSetToFalse;
		}
	}
	private enum ExtensionState
	{
		Uninitialized,
		WasSetToTrue,
		WasSetToFalse
	}
}
