/*
 * While its animator state runs, sinks the animator's game object by speed units per second until
 * time seconds have passed. It then snaps the object back to its start position and sends it
 * OnAnimatorLoweredIntoGround. OnStateEnter must run first, because it captures the object and the
 * start position.
 */
using UnityEngine;

public class AnimatorLowerIntoGround : StateMachineBehaviour
{
	private const string METHOD_NAME = "OnAnimatorLoweredIntoGround";
		
	[Tooltip("Time to fall.")]
	public float time = 1f;
	[Tooltip("Falling speed.")]
	public float speed = 1f;
	
	private GameObject root;
	
	private Vector3 startPosition;
	
	private float fallingTime = 0f;
	
	void OnEnable()
	{
		fallingTime = 0f;
	}
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		root = animator.gameObject;
		startPosition = root.transform.position;
		fallingTime = 0f;
	}
 
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		if(fallingTime < time)
		{
			fallingTime += Time.deltaTime;
			root.transform.Translate(new Vector3(0f,- speed * Time.deltaTime,0f));
			// The last frame can push fallingTime past time, for example 0.98 + 0.05 = 1.03 with
			// time 1, so the reset and message happen once and the outer check stops any further
			// sinking.
			if(time <= fallingTime)
			{
				root.transform.position = startPosition;
				root.SendMessage(METHOD_NAME);
			}
		}
    }
}
