using System;
using UnityEngine;

/// <summary>
/// Inspector-editable entry describing where one transform goes when switched between ground and
/// air parents.
/// </summary>
[Serializable]
public class ReparentData
{
	// to be reparented
	public Transform node;
	// should only reparent, not change pos and potential offsets remain during gameplay
	public bool ignorePositionAndRotation;

	public enum EReparentingTarget
	{
		Ground,
		Air,
	}

	[Serializable]
	public struct ParentData
	{
		public Transform parent;

		//local transform in reference to the specified parent
		public Vector3 localPosition;
		public Vector3 localRotation;
	}

	//local transforms and parents for different target types
	public ParentData ground;
	public ParentData air;
	
	/// <summary>
	/// Unknown enum values leave the node untouched. A missing node or missing target parent also
	/// makes this a no-op.
	/// </summary>
	public void Reparent(EReparentingTarget reparentTarget)
	{
		ParentData parentData;
		switch (reparentTarget)
		{
			case EReparentingTarget.Ground:
				parentData = ground;
				break;
			case EReparentingTarget.Air:
				parentData = air;
				break;
			default:
				return;
		}

		if (node != null && parentData.parent != null)
		{
			// worldPositionStays is false, so the node keeps its old local offsets under the new
			// parent until they are overwritten below.
			node.SetParent(parentData.parent, false);

			//only applied if not plain reparenting, but also position and rotation changes
			if (!ignorePositionAndRotation)
			{
				node.localPosition = parentData.localPosition;
				node.localRotation = Quaternion.Euler(parentData.localRotation);
			}
		}
	}

	/// <summary>
	/// Throws on a null array or a null element; callers must pass a fully populated array.
	/// </summary>
	public static void ReparentAll(ReparentData[] reparentDatas, EReparentingTarget reparentTarget)
	{
		foreach (ReparentData reparentData in reparentDatas)
		{
			reparentData.Reparent(reparentTarget);
		}
	}
}
