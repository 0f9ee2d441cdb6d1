/*
 * A Button that also swaps the font material of a set of TextMeshPro labels to match its selection
 * state, then lets the base class run its normal transition. A null material for a state leaves
 * the labels unchanged, and null entries in the array are skipped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class ButtonHighlightedText : Button
{
	[SerializeField] private Material _Normal;
	[SerializeField] private Material _Pressed;
	[SerializeField] private Material _Highlighted;
	[SerializeField] private Material _Disabled;
	[SerializeField] private TextMeshProUGUI[] _TextArray;

	protected override void DoStateTransition (SelectionState state, bool instant)
	{
		// A state with no case here leaves the label materials as they are.
		switch (state)
		{
			case SelectionState.Disabled:
				UpdateTextMaterial(_Disabled);
			break;

			case SelectionState.Highlighted:
				UpdateTextMaterial(_Highlighted);
			break;

			case SelectionState.Normal:
				UpdateTextMaterial(_Normal);
			break;

			case SelectionState.Pressed:
				UpdateTextMaterial(_Pressed);
			break;
		}

		// Call this last incase any other script checks the font material state
		base.DoStateTransition (state, instant);
	}

	private void UpdateTextMaterial (Material NewMaterial)
	{
		if (_TextArray != null && NewMaterial != null)
		{
			for (int i = 0; i < _TextArray.Length; i++)
			{
				if (_TextArray[i] != null)
				{
					_TextArray[i].fontMaterial = NewMaterial;
				}
			}
		}
	}
}
