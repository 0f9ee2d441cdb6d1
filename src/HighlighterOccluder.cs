/*
 * Flags the shared Highlighter as an occluder whenever this component is enabled.
 */
using UnityEngine;

public class HighlighterOccluder : HighlighterBase
{
	protected override void OnEnable()
	{
		base.OnEnable();
		h.occluder = true;
	}
}
