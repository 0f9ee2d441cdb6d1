/*
 * Extends the text-material button by also tinting a set of Images with a per-state color. The
 * image tint is applied first, then the base override swaps the label materials and finally the
 * Button transition runs. All four colors default to white, so a state left unset turns the images
 * white.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonHighlightedTextImage : ButtonHighlightedText
{
	[SerializeField] private Image[] _ImageArray;
	[SerializeField] private Color _NormalColor = Color.white;
	[SerializeField] private Color _PressedColor = Color.white;
	[SerializeField] private Color _HighlightedColor = Color.white;
	[SerializeField] private Color _DisabledColor = Color.white;

	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		switch (state)
		{
			case SelectionState.Disabled:
				UpdateImageAlpha(_DisabledColor);
			break;

			case SelectionState.Highlighted:
				UpdateImageAlpha(_HighlightedColor);
			break;

			case SelectionState.Normal:
				UpdateImageAlpha(_NormalColor);
			break;

			case SelectionState.Pressed:
				UpdateImageAlpha(_PressedColor);
			break;
		}

		// Call this last incase any other script checks the font material state
		base.DoStateTransition(state, instant);
	}

	/// <summary>
	/// Replaces the whole color of each non-null image, alpha included; a null array does nothing.
	/// </summary>
	private void UpdateImageAlpha(Color NewColor)
	{
		if (_ImageArray != null)
		{
			for (int i = 0; i < _ImageArray.Length; i++)
			{
				if (_ImageArray[i] != null)
				{
					_ImageArray[i].color = NewColor;
				}
			}
		}
	}
}
