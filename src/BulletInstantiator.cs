/*
 * Maps every prefab under Resources/Bullets to a pool, keyed by prefab name. While a save is being
 * restored, it hands out inactive pooled instances by the saved prefab name and remembers them, so
 * OnLoadFinished can notify each one. The list is then dropped, so GetLoadingInstance must be
 * called before OnLoadFinished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BulletInstantiator
{
	#region Variables
	private const string PATH = "Bullets";

	/// <summary>
	/// The key is the Bullet prefab name.
	/// </summary>
	private Dictionary<string, Pool> _PoolDictinary;

	/// <summary>
	/// All instantiated bullets during loading.
	/// </summary>
	private List<BulletControllerBase> _BulletList;
	#endregion Variables

	#region Methods
	public BulletInstantiator(Scene Scene, PoolManager Pool)
	{
		_BulletList = new List<BulletControllerBase>();
		GameObject[] bulletArray = Resources.LoadAll<GameObject>(PATH);
		_PoolDictinary = new Dictionary<string, Pool>(bulletArray.Length);
		for (int i = 0; i < bulletArray.Length; i++)
		{
			// Two prefabs with the same name would make Add throw.
			_PoolDictinary.Add(bulletArray[i].name, Pool.GetPool(Scene, bulletArray[i]));
		}
	}

	public GameObject GetLoadingInstance(SaveLoadContextManager ctx)
	{
		Pool pool;
		if (_PoolDictinary.TryGetValue(ctx.ObjectData.PrefabName, out pool))
		{
			GameObject bulletGameObject = pool.TakeInactiveInstance();
			_BulletList.Add(bulletGameObject.GetComponent<BulletControllerBase>());
			return bulletGameObject;
		}
		Log.Warning("Trying to instantiate a bullet that doesn't exist in Resources folder.");
		return null;
	}

	public void OnLoadFinished()
	{
		for (int i = 0; i < _BulletList.Count; i++)
		{
			_BulletList[i].OnLoadFinished();
		}
		_BulletList = null;
	}
	#endregion Methods
}
