using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
/// <summary>
/// Sets the alpha hit test threshold of the image; skipped if the texture can not be read.
/// </summary>
public class ImageEventAlphaTreshold : MonoBehaviour
{
	[SerializeField]
	[Range(0f, 1f)]
	[Tooltip("Minimum alpha a pixel can have for the event to be accepted")]
	private float alphaTreshold = 1f;

	private void Awake()
	{
		Image image = GetComponent<Image>();
		try
		{
			// Reading a pixel throws when the texture is not readable; the threshold is then left
			// unset so hit testing stays on the whole rectangle.
			image.sprite.texture.GetPixel(0, 0);
			// Inverted: a treshold of 1 gives a minimum of 0, so every pixel is clickable; 0.2
			// gives 0.8.
			image.alphaHitTestMinimumThreshold = 1 - alphaTreshold;
		}
		catch (UnityException)
		{
		}
	} //Awake
}
