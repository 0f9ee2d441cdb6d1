/*
 * Base row: the dictionary overload forwards each key/value pair to the per-key SetData.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class UIListElement : MonoBehaviour
{
	public abstract void SetData(string name, object value);
	public virtual void SetData(Dictionary<string, object> data)
	{
		foreach(KeyValuePair<string, object> pair in data)
		{
			SetData(pair.Key, pair.Value);
		}
	}
}
