using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awakes and immediately destroys itself.
/// Purpose: Apply a TextStyleAsset (Scriptable Object) styling to TextMeshPro / Text on the same object.
/// </summary>
[ExecuteInEditMode]
public class TextStyle : MonoBehaviour
{
	[Header("Style")] public TextStyleAsset style;
	[Header("Character")] public bool ignoreFontSize;
	[Header("Other")] public bool ignoreColor;

	private Text text;
	private TextMeshProUGUI tmPro;
	
	void Awake()
	{
		// Edit mode does nothing, so the component stays on the object and can be edited in the
		// inspector.
		if (Application.isPlaying)
		{
			text = GetComponent<Text>();
			tmPro = GetComponent<TextMeshProUGUI>();

			UpdateText();
			
			// Removes only this component after styling once; later style asset changes do not
			// reach this text at runtime.
			Destroy(this);
		}
	}

	private void UpdateText()
	{
		if (text != null || tmPro != null)
		{
			if (style != null)
			{
				// When both text kinds are present only the TextMeshPro one is styled.
				if (tmPro != null)
				{
					if (!ignoreFontSize)
					{
						tmPro.fontSize = style.fontSize;
					}

					if (!ignoreColor)
					{
						tmPro.color = style.color;
					}
				}
				else if (text != null)
				{
					if (!ignoreFontSize)
					{
						text.fontSize = style.fontSize;
					}

					if (!ignoreColor)
					{
						text.color = style.color;
					}
				}
			}
		}
	}
}
