using UnityEngine;

/// <summary>
/// Scriptable object holding class for text properties font size and color.
/// </summary>
[CreateAssetMenu(fileName = "name_txtstl.asset", menuName = "Text Style", order = 1000)]
public class TextStyleAsset : ScriptableObject
{
	/// <summary>
	/// Read-only to code; values are set in the inspector, so shared styles change in one asset.
	/// </summary>
	[Header("Character")] [SerializeField] private int _fontSize = 14;

	[Header("Other")] [SerializeField] private Color _color = Color.white;

	public int fontSize { get { return _fontSize; } }

	public Color color { get { return _color; } }
}
