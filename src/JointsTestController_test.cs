/*
 * Debug hooks that make every vertical, horizontal and all-axis aiming joint in the scene start
 * aiming at the target's ITargetable, or stop aiming. Each call searches the whole scene afresh,
 * so joints spawned later are also covered.
 */
using UnityEngine;

public class JointsTestController_test : MonoBehaviour
{
	public GameObject target;
	
	public void StartAim() {
		foreach( JointAimTargetVertical j in FindObjectsOfType< JointAimTargetVertical >() ) {
			// GetComponent runs once per joint, and a target without ITargetable passes null.
			j.StartAim( this.target.GetComponent< ITargetable >() );
		}
		foreach( JointAimTargetHorizontal j in FindObjectsOfType< JointAimTargetHorizontal >() ) {
			j.StartAim( this.target.GetComponent< ITargetable >() );
		}
		foreach( JointAimTargetAll j in FindObjectsOfType< JointAimTargetAll >() ) {
			j.StartAim( this.target.GetComponent< ITargetable >() );
		}
	}
	
	public void StopAim() {
		foreach( JointAimTargetVertical j in FindObjectsOfType< JointAimTargetVertical >() ) {
			j.StopAim();
		}
		foreach( JointAimTargetHorizontal j in FindObjectsOfType< JointAimTargetHorizontal >() ) {
			j.StopAim();
		}
		foreach( JointAimTargetAll j in FindObjectsOfType< JointAimTargetAll >() ) {
			j.StopAim();
		}
	}
}
