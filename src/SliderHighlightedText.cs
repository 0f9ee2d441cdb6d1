/*
 * A Slider that shows its value, rounded to a whole number, in a TextMeshPro label and restyles
 * itself per selection state. It swaps the material on a set of labels and the sprites of the fill
 * bar and a background Image. The value override refreshes the label only when the value actually
 * changes, before the base setter runs, and Awake fills the label once on creation.
 * DoStateTransition lets the base Slider transition run first and then applies that state's
 * material and sprites. A null material or sprite leaves that part unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SliderHighlightedText : Slider
{
	[Header("Text")]
	[Tooltip("Text used to display value of the slider.")]
	[SerializeField] private TextMeshProUGUI _TxtValue;
	[SerializeField] private Material _Normal;
	[SerializeField] private Material _Pressed;
	[SerializeField] private Material _Highlighted;
	[SerializeField] private Material _Disabled;
	[Tooltip("Array of text components that will have their material swaped.")]
	[SerializeField] private TextMeshProUGUI[] _TextArray;

	[Header("Fill Bar")]
	[SerializeField] private Sprite _FillBarNormal;
	[SerializeField] private Sprite _FillBarPressed;
	[SerializeField] private Sprite _FillBarHighlighted;
	[SerializeField] private Sprite _FillBarDisabled;

	[Header("Background")]
	[SerializeField] private Sprite _BackgroundNormal;
	[SerializeField] private Sprite _BackgroundPressed;
	[SerializeField] private Sprite _BackgroundHighlighted;
	[SerializeField] private Sprite _BackgroundDisabled;
	[SerializeField] private Image _Background;


	/// <summary>
	/// The value of the slider.
	/// </summary>
	public override float value { get { return base.value; } set { if (base.value != value) UpdateValueText(value); base.value = value; } }

	/// <summary>
	/// Last state applied, kept so that a switch from Pressed to Highlighted can be ignored while
	/// the left mouse button is still held.
	/// </summary>
	Selectable.SelectionState _PreviousState;

	// Recreation of the object will reset the vlaue
	// Intended to work when alt tabbing
	protected override void Awake()
    {
		base.Awake();
        // Goes through the overridden getter, which returns the base value.
        UpdateValueText(this.value);
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
	{
		// Attempting to fix bug where highlights after you are already using it
		if(_PreviousState == SelectionState.Pressed && 
			state == SelectionState.Highlighted &&
			Input.GetMouseButton(0))
		{
			// Returning here also skips recording the state and the base transition, so the
			// pressed look stays until a later transition gets through.
			return;
		}

		_PreviousState = state;

		base.DoStateTransition(state, instant);

		// States with no case here only get the base Slider transition.
		switch (state)
		{
			case SelectionState.Disabled:
				UpdateTextMaterial(_Disabled);
				UpdateFillBar(_FillBarDisabled);
				UpdateBackground(_BackgroundDisabled);
			break;

			case SelectionState.Highlighted:
				UpdateTextMaterial(_Highlighted);
				UpdateFillBar(_FillBarHighlighted);
				UpdateBackground(_BackgroundHighlighted);
			break;

			case SelectionState.Normal:
				UpdateTextMaterial(_Normal);
				UpdateFillBar(_FillBarNormal);
				UpdateBackground(_BackgroundNormal);
			break;

			case SelectionState.Pressed:
				UpdateTextMaterial(_Pressed);
				UpdateFillBar(_FillBarPressed);
				UpdateBackground(_BackgroundPressed);
			break;
		}
	}

	private void UpdateTextMaterial(Material NewMaterial)
	{
		if (_TextArray != null && NewMaterial != null)
		{
			for (int i = 0; i < _TextArray.Length; i++)
			{
				_TextArray[i].fontMaterial = NewMaterial;
			}
		}
	}

	private void UpdateFillBar(Sprite NewSprite)
	{
		if (fillRect != null && NewSprite != null)
		{
			// The Image is fetched from the fill rect on every state change; a fill rect without
			// an Image fails here.
			fillRect.GetComponent<Image>().sprite = NewSprite;
		}
	}

	private void UpdateBackground(Sprite NewSprite)
	{
		if (_Background != null && NewSprite != null)
		{
			_Background.sprite = NewSprite;
		}
	}

	private void UpdateValueText(float value)
	{
		if (_TxtValue != null)
		{
			// Mathf.RoundToInt rounds halves to the even integer, so 2.5 shows "2" and 3.5 shows
			// "4".
			_TxtValue.text = Mathf.RoundToInt(value).ToString();
		}
	}
}
