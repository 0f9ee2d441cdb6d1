/*
 * Animates a LayoutElement's preferred width and height toward a target size over transitionTime
 * seconds with cosine easing, then calls an optional callback. Transition records the current
 * preferred size as the start, stores the target and callback, and arms the timer. Update counts
 * the timer down with scaled time, writing interpolated sizes until it reaches zero.
 * TransitionImmediate writes the target size directly.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(LayoutElement))]
public class LayoutElementExtension : MonoBehaviour 
{
	private LayoutElement _le;
	/// <summary>
	/// Fetched on first use, so Transition works even when it is called before this object has run
	/// any of its own code.
	/// </summary>
	private LayoutElement layoutElement
	{
		get
		{
			if(_le == null)
			{
				_le = GetComponent<LayoutElement>();
			}
			return _le;
		}
	}
	
	private bool inTransition = false;
	private Vector2 startSize = Vector2.zero, endSize = Vector2.one;
	public TransitionCompleteDelegate TransitionComplete;
	public float transitionTime = .2f;
	private float timer = .2f;

	// Update is called once per frame
	private void Update () 
	{
		if(inTransition)
		{
			timer -= Time.deltaTime;
			// The timer runs from transitionTime down to 0, so the factor goes from 0.5*cos(π)+0.5
			// = 0 to 0.5*cos(0)+0.5 = 1, easing at both ends; e.g. transitionTime 0.2 and timer
			// 0.1 give cos(π/2) = 0 and a factor of 0.5.
			float amountToLerp = .5f * Mathf.Cos(timer/transitionTime * Mathf.PI) + .5f;

			// Only axes that actually change are written during the animation.
			if(startSize.x != endSize.x)
			{
				layoutElement.preferredWidth = Mathf.Lerp(startSize.x, endSize.x, amountToLerp);
			}
			
			if(startSize.y != endSize.y)
			{
				layoutElement.preferredHeight = Mathf.Lerp(startSize.y, endSize.y, amountToLerp);
			}

			// The last frame snaps both axes to the exact target, because the timer usually passes
			// below zero and the eased value there falls just short of 1.
			if(timer <= 0)
			{
				layoutElement.preferredWidth = endSize.x;
				layoutElement.preferredHeight = endSize.y;
							
				inTransition = false;
				if(TransitionComplete != null)
				{
					TransitionComplete();
				}
			}
		}
	}
	
	public void Transition (Vector2 targetSize, TransitionCompleteDelegate externalFunction = null)
	{
		startSize 			= new Vector2(layoutElement.preferredWidth, layoutElement.preferredHeight);
		endSize 			= targetSize;
		// Passing no callback clears any callback left from an earlier transition.
		TransitionComplete  = externalFunction;
		timer 				= transitionTime;
		inTransition 		= true;
	}

	public void TransitionImmediate (Vector2 targetSize)
	{
		layoutElement.preferredWidth = targetSize.x;
		layoutElement.preferredHeight = targetSize.y;
	}
}
