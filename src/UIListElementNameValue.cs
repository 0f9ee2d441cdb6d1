/*
 * Row with a name label and a value label, filled through the "name" and "value" keys.
 */
using UnityEngine;
using TMPro;

public class UIListElementNameValue : UIListElement
{

	[SerializeField]
	private TextMeshProUGUI txtName;

	[SerializeField]
	private TextMeshProUGUI txtValue;

	void Awake()
	{
		// Clears both labels so a fresh row shows no leftover text.
		SetName(string.Empty);
		SetValue(string.Empty);
	}

	public override void SetData(string name, object value)
	{
		if(name == "name")
		{
			// Values that are not strings are ignored, as are any other keys.
			if(value is string)
			{
				SetName(value as string);
			}
		}
		else if(name == "value")
		{
			if(value is string)
			{
				SetValue(value as string);
			}
		}
	}

	public void SetName(string text)
	{
		if(txtName != null)
		{
			txtName.text = text;
		}
	}

	public void SetValue(string text)
	{
		if(txtValue != null)
		{
			txtValue.text = text;
		}
	}

}
