/*
 * Sends a configurable message to the animator's game object when its state is entered or exited,
 * so ordinary components can react to animator states.
 */
using UnityEngine;

/// <summary>
/// USED IN Animator StateMachineBehaviour Script(ADD COMPONENT/StateMachineBehaviour)
/// </summary>
public class AnimatorMessageStateChange : StateMachineBehaviour
{
	private const string DEFAULT_ENTER_METHOD_NAME = "OnAnimatorStateEnter";
	private const string DEFAULT_EXIT_METHOD_NAME = "OnAnimatorStateExit";
	
	public string enterMethodName = DEFAULT_ENTER_METHOD_NAME;
	public string exitMethodName = DEFAULT_EXIT_METHOD_NAME;
	
	/// <summary>
	/// A null name is replaced by the default and written back through ref into the field. An empty
	/// name means no message is sent.
	/// </summary>
	private void MessageStateChange(Animator animator, AnimatorStateInfo stateInfo, ref string methodName, string defaultMethodName)
	{
		if (methodName == null)
			methodName = defaultMethodName;
		
		if (methodName.Length > 0)
			animator.SendMessage(methodName);
	}
	
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		MessageStateChange(animator, stateInfo, ref enterMethodName, DEFAULT_ENTER_METHOD_NAME);
	}
	
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		MessageStateChange(animator, stateInfo, ref exitMethodName, DEFAULT_EXIT_METHOD_NAME);
	}
}
