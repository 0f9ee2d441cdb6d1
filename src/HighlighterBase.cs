using UnityEngine;

/// <summary>
/// A base triggers script for making highlighters working on some specific conditions.
/// </summary>
public class HighlighterBase : MonoBehaviour
{
	/// <summary>
	/// Base for highlighting triggers. Subclasses must call base.Awake before using h.
	/// </summary>
	protected HighlightingSystem.Highlighter h;

	/// <summary>
	/// If checked then highlighter will be visible thought other objects.
	/// </summary>
	public bool seeThrough = true;

	/// <summary>
	/// Reuses a component already on the object, so repeated triggers share a single one.
	/// </summary>
	protected virtual void Awake()
	{
		h = GetComponent<HighlightingSystem.Highlighter>();
		if (h == null)
			h = gameObject.AddComponent<HighlightingSystem.Highlighter>();
	}

	protected virtual void OnEnable()
	{
		h.seeThrough = seeThrough;
	}

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
	}
	
	/// <summary>
	/// Copies inspector edits at edit time. The null check covers validation that runs before
	/// Awake.
	/// </summary>
	protected virtual void OnValidate()
	{
		if (h != null)
		{
			h.seeThrough = seeThrough;
		}
	}
}
