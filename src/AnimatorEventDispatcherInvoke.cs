/*
 * Passes animator state enter and exit callbacks on to an EventDispatcher on the animator's
 * object, which invokes them by name. An empty name skips the call, and the dispatcher is looked
 * up once and then kept.
 */
using UnityEngine;

public class AnimatorEventDispatcherInvoke : StateMachineBehaviour {
	[Tooltip("If value is empty there is no invoking.")]
	public string enterEventName = string.Empty;

	[Tooltip("If value is empty there is no invoking.")]
	public string exitEventName = string.Empty;

	private bool searched = false;

	private EventDispatcher eventDispatcher;
	
	void InvokeEvent(Animator animator, AnimatorStateInfo stateInfo, string eventName) {
		if (eventName.Length > 0) {
			// The lookup runs only on the first non-empty event. A missing dispatcher is kept as
			// null, so one added later is never found.
			if (!searched) {
				searched = true;
				eventDispatcher = animator.GetComponent<EventDispatcher>();
			}
			if (eventDispatcher != null) {
				eventDispatcher.EventDispatcherInvokeByName(eventName);
			}
		}
	}

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		InvokeEvent(animator, stateInfo, enterEventName);
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		InvokeEvent(animator, stateInfo, exitEventName);
	}
}
