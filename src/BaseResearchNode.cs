using UnityEngine;

public class BaseResearchNode : MonoBehaviour {
	
	public ResearchNode[] Children { get; private set; }

	/// <summary>
	/// Only direct children are scanned, so nested ResearchNodes belong to their own parent node.
	/// </summary>
	public virtual void Init(GamePlayerSettings.Difficulty Difficulty)
	{
		// The first pass counts matches to size the array exactly; the second fills it in
		// hierarchy order.
		int numChildren = 0;
		for (var i=0; i<transform.childCount; i++)
		{
			//	count child if it is a ResearchNode
			if (transform.GetChild(i).GetComponent<ResearchNode>() != null)
				++numChildren;
		}
		Children = new ResearchNode[numChildren];
		int idx = 0;
		for (var i=0; i<transform.childCount; i++)
		{
			//	add child if it is a ResearchNode
			ResearchNode child = transform.GetChild(i).GetComponent<ResearchNode>();
			if (child != null)
				Children[idx++] = child;
		}
	}
	
}
