using UnityEngine;
using HighlightingSystem;

/// <summary>
/// Example of HighlightingSwitch usage
/// </summary>
public class HighlighterForwarder : MonoBehaviour
{
	public HighlightingSwitch highlighterSwitch;

	// Use this for initialization
	void Start()
	{
	}

	/// <summary>
	/// Unity sends this only if the object has a collider.
	/// </summary>
	public void OnMouseEnter()
	{
		if (highlighterSwitch != null)
			highlighterSwitch.TurnOn();
	}

	public void OnMouseExit()
	{
		if (highlighterSwitch != null)
			highlighterSwitch.TurnOff();
	}
}
