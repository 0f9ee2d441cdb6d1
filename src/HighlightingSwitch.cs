/*
 * Wraps a Highlighter, adding one when missing, with on/off, color and flashing controls that use
 * a fixed 0.15-second transition; _turnedOn tracks the constant state so a color change is
 * reapplied only while lit.
 */
using UnityEngine;

/// <summary>
/// Wrapper for highlighting
/// </summary>
public class HighlightingSwitch : MonoBehaviour
{
	HighlightingSystem.Highlighter h;
	[SerializeField]
	Color highlightColor = Color.red;
	bool _turnedOn = false;
	const float TRANSITION_TIME = 0.15f;

	void Awake()
	{
		h = gameObject.GetComponent<HighlightingSystem.Highlighter>();
		if (h == null)
			h = gameObject.AddComponent<HighlightingSystem.Highlighter>();
		// Starts each instance switched off so _turnedOn matches the highlighter from the outset.
		TurnOff();
	}

	public void TurnOn()
	{
		_turnedOn = true;
		h.ConstantOn(highlightColor, TRANSITION_TIME);
	}

	public void TurnOff()
	{
		_turnedOn = false;
		h.ConstantOff(TRANSITION_TIME);
	}

	public void SetColor(Color color)
	{
		highlightColor = color;
		if (_turnedOn)
			h.ConstantOn(highlightColor, TRANSITION_TIME);
	}

	public void SetFlashing(bool enabled, float? freq = null)
	{
		if (enabled)
		{
			Color end = highlightColor;
			// Flashing fades between the current color and the same color at zero alpha.
			end.a = 0f;
			if (freq != null)
				h.FlashingOn(highlightColor, end, freq.Value);
			else
				h.FlashingOn(highlightColor, end);
		}
		else
		{
			h.FlashingOff();
		}
	}

	public void TurnOffImediate()
	{
		_turnedOn = false;
		h.ConstantOffImmediate();
	}

	public void ReinitMaterials()
	{
		h.ReinitMaterials();
	}
}
