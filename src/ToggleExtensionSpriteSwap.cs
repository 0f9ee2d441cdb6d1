/*
 * Swaps a Toggle's whole sprite set between its on and off states. The serialized spriteSwapData
 * holds the set for the state not currently shown. UpdateSprites exchanges it with the image
 * sprite and toggle.spriteState whenever toggle.isOn equals spriteSwapDataIsForOnState. Awake runs
 * it for the starting value and then hooks it to every change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleExtensionSpriteSwap : MonoBehaviour
{
	[System.Serializable]
	public struct SpriteSwapData
	{
		public Sprite normalSprite;
		public Sprite highlightedSprite;
		public Sprite pressedSprite;
		public Sprite disabledSprite;

	}

	[SerializeField]
	private SpriteSwapData spriteSwapData;

	Toggle toggle;
	Image toggleImage;

	[SerializeField]
	private bool spriteSwapDataIsForOnState = true;


	void Awake()
	{
		toggle = GetComponent<Toggle>();
		if(toggle != null)
		{
			toggleImage = toggle.targetGraphic as Image;

			UpdateSprites();

			toggle.onValueChanged.AddListener(Toggle_onValueChanged);
		}
	}
	private void UpdateSprites()
	{
		if(toggle.isOn == spriteSwapDataIsForOnState)
		{
			// Flips the flag so the stored set now belongs to the other state; e.g. isOn true and
			// flag true swaps and sets the flag false, so a repeated true does nothing.
			spriteSwapDataIsForOnState = !toggle.isOn;
			// Captures the current sprites before they are overwritten, so the next swap can
			// restore them.
			SpriteSwapData tempSs = new SpriteSwapData();
			if(toggleImage != null)
			{
				tempSs.normalSprite = toggleImage.sprite;
			}

			tempSs.highlightedSprite = toggle.spriteState.highlightedSprite;

			tempSs.pressedSprite = toggle.spriteState.pressedSprite;

			tempSs.disabledSprite = toggle.spriteState.disabledSprite;

			if(toggleImage != null)
			{
				toggleImage.sprite = spriteSwapData.normalSprite;
			}

			SpriteState spriteState = new SpriteState();
			spriteState.highlightedSprite = spriteSwapData.highlightedSprite;

			spriteState.pressedSprite = spriteSwapData.pressedSprite;

			spriteState.disabledSprite = spriteSwapData.disabledSprite;

			toggle.spriteState = spriteState;

			spriteSwapData = tempSs;
		}
	}
	private void Toggle_onValueChanged(bool isOn)
	{
		UpdateSprites();
	}

}
