using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's cache of ready-made resource deposits (the object tagged "ResourcesPool"): its
/// children are SectorResource instances of the resource prefabs. While the map is generated,
/// SectorManager takes deposits from here before it makes new ones, then destroys this object
/// with whatever was not taken.
/// </summary>
public class ResourceGenerator : MonoBehaviour
{
	private Dictionary<string, Queue<SectorResource>> _cachedResources;

	private void Awake()
	{
		if (_cachedResources != null)
		{
			return;
		}

		_cachedResources = new Dictionary<string, Queue<SectorResource>>();
		foreach (var resource in GetComponentsInChildren<SectorResource>(true))
		{
			var key = PrefabName(resource.name);
			Queue<SectorResource> queue;
			if (!_cachedResources.TryGetValue(key, out queue))
			{
				queue = new Queue<SectorResource>();
				_cachedResources.Add(key, queue);
			}
			queue.Enqueue(resource);
		}
	}

	/// <summary>
	/// A cached deposit made from the settings' prefab, taken out of the cache (unparented and
	/// active), or null when none is left.
	/// </summary>
	public SectorResource GetResource(GameResourceSettings resourceSettings)
	{
		Awake();

		if (resourceSettings == null || resourceSettings.prefab == null)
		{
			return null;
		}

		Queue<SectorResource> queue;
		if (!_cachedResources.TryGetValue(PrefabName(resourceSettings.prefab.name), out queue))
		{
			return null;
		}

		while (queue.Count > 0)
		{
			var resource = queue.Dequeue();
			// A deposit destroyed since the cache was read is skipped.
			if (resource != null)
			{
				// Taken out of this object first, so destroying the cache later leaves it alone.
				resource.transform.SetParent(null, true);
				resource.gameObject.SetActive(true);
				return resource;
			}
		}
		return null;
	}

	/// <summary>
	/// The prefab's name without what Unity appends to copies: "Ore (2)" and "Ore(Clone)" are
	/// both "Ore".
	/// </summary>
	private static string PrefabName(string name)
	{
		const string CLONE = "(Clone)";
		name = name.Trim();
		if (name.EndsWith(CLONE))
		{
			name = name.Substring(0, name.Length - CLONE.Length).TrimEnd();
		}
		if (name.EndsWith(")"))
		{
			int open = name.LastIndexOf(" (");
			int number;
			if (open >= 0 && int.TryParse(name.Substring(open + 2, name.Length - open - 3), out number))
			{
				name = name.Substring(0, open);
			}
		}
		return name;
	}
}
