/*
 * An effect whose only setup is to reset its local position and rotation on init, so it sits at
 * its parent's origin.
 */
using UnityEngine;
using Extensions.UnityEngine;

public class GenericEffect : Effect
{
	protected override void AwakeEffect()
	{
		
	}

	protected override void InitEffect(GameObject target)
	{
		transform.localPosition = new Vector3(0, 0, 0);
		transform.localRotation = Quaternion.identity;
	}

	protected override void DeinitEffect()
	{

	}
}
