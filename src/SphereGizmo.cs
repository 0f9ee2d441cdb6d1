using UnityEngine;

/// <summary>
/// This class allows to represent spheres using gizmos
/// </summary>
public class SphereGizmo : MonoBehaviour
{
	/// <summary>
	/// Chooses which of the two callbacks draws, so the sphere is never drawn twice.
	/// </summary>
	public bool onlyShowOnSelected;
	public float size = 5f;
	public Color color = Color.yellow;

	#region MonoBehaviour methods
	/// <summary>
	/// On draw gizmos (on scene) this will draw the sphere gizmo
	/// </summary>
	void OnDrawGizmos()
	{
		if (!onlyShowOnSelected)
		{
			Gizmos.color = color;
			Gizmos.DrawSphere(transform.position, size);
		}
	}

	/// <summary>
	/// On draw gizmos (on select) this will draw the sphere gizmo
	/// </summary>
	void OnDrawGizmosSelected()
	{
		if (onlyShowOnSelected)
		{
			Gizmos.color = color;
			Gizmos.DrawSphere(transform.position, size);
		}
	}
	#endregion
}
