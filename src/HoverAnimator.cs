using UnityEngine;

/// <summary>
/// Sways the element along x around the position it had when enabled, using unscaled time.
/// </summary>
public class HoverAnimator : MonoBehaviour 
{
	private float timer;

	private Vector2 startPos = Vector2.zero;
	public float fullMoveDuration = 1f;             //the time it should take to move from one side to the other
	public float maxOffsetFromStartPos = 5f;        //how far from the starting position in the x axis it should lerp in and out

	private void OnEnable()
	{
		// The rest position is captured on enable and restored on disable, so moving the element
		// while it is enabled is lost.
		startPos = (this.transform as RectTransform).anchoredPosition;
	}
	
	private void OnDisable()
	{
		(this.transform as RectTransform).anchoredPosition = startPos;
		timer = 0;
	}

	private void LateUpdate()
	{
		timer += Time.unscaledDeltaTime;
		
		if(fullMoveDuration > 0)
		{
			(this.transform as RectTransform).anchoredPosition = startPos + Vector2.left * maxOffsetFromStartPos * Mathf.Cos( Mathf.PI * (timer/fullMoveDuration) );
		}
		else
		{
			(this.transform as RectTransform).anchoredPosition = startPos;
		}
	}
}
