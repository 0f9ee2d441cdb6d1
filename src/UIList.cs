/*
 * Builds rows from a hidden template through a pool. Add takes an inactive instance, parents it
 * under the container, activates it and fills it with data. Clear hands every row back to the
 * pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIList : MonoBehaviour
{

	[SerializeField]
	private UIListElement template;

	[SerializeField]
	private RectTransform rctContainer;

	private Pool pool;

	private List<UIListElement> rows = new List<UIListElement>();

	void Awake()
	{
		if(template != null)
		{
			// Hides the template so it does not show as a row itself.
			template.gameObject.SetActive(false);
			pool = PoolManager.instance.GetPool(gameObject.scene, template.gameObject);
		}
	}

	public void Clear()
	{
		foreach(UIListElement element in rows)
		{
			pool.ReturnInstance(element.gameObject);
		}
		rows.Clear();
	}

	public UIListElement Add(Dictionary<string, object> data = null)
	{
		// Returns null when the container is unset or no pool exists, which happens when there is
		// no template.
		if(rctContainer != null && pool != null)
		{
			UIListElement element = pool.TakeInactiveInstance().GetComponent<UIListElement>();

			// Passing false keeps the row's local layout values instead of its world position.
			element.transform.SetParent(rctContainer, false);
			element.gameObject.SetActive(true);

			if(data != null)
			{
				element.SetData(data);
			}

			rows.Add(element);

			return element;
		}

		return null;
	}
}
