using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
/// <summary>
/// Makes it possible to match width or height via serialized var widthDefault and update on Update (this) instead of only on Awake (default behavior).
/// </summary>
public class CanvasScalerMatchUpdater : MonoBehaviour
{
	private CanvasScaler canvasScaler;
	public bool widthDefault = true;
	
	
	private void Awake()
	{
		canvasScaler = GetComponent<CanvasScaler>();
	}

	private void OnEnable()
	{
		// Runs once on enable so the match is right before the first frame, not only after the
		// first Update.
		Update();
	}

	private void Update()
	{
		// Reference aspect, e.g. 1920x1080 gives 1.78; a wider camera aspect than this flips which
		// axis is matched.
		float aspectWidth = canvasScaler.referenceResolution.x / canvasScaler.referenceResolution.y;

		Camera main = Camera.main;

		// With no main camera the previous match value is kept.
		if (main != null)
		{
			if (aspectWidth < main.aspect)
			{
				canvasScaler.matchWidthOrHeight = widthDefault ? 1 : 0;
			}
			else
			{
				canvasScaler.matchWidthOrHeight = widthDefault ? 0 : 1;
			}
		}
	}
}
