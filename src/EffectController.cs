/*
 * Reference-counts requests to show one pooled effect on a target. The first Show takes an
 * inactive instance from the pool of the target's scene, initializes it on the target and
 * activates it if allowed. The last Hide deinitializes the instance and returns it to the pool.
 * Activate and Deactivate toggle the instance without touching the count. Clear returns the
 * instance and zeroes the count.
 */
using System;
using UnityEngine;

public class EffectController
{
	public bool isShown => showCount > 0;

	public int showCount { get; private set; }

	public bool isActivated { get; private set; }
	
	public GameObject target { get; private set; }

	public Effect effect { get; private set; }
	
	public Action<Effect> OnPreInit;

	private Pool effectPool;

	public EffectController(GameObject target, Effect effectPrefab)
	{
		isActivated = true;
		
		if (target != null && effectPrefab != null)
		{
			this.target = target;
			effectPool = PoolManager.instance.GetPool(target.scene, effectPrefab.gameObject);
		}
	}

	private EffectController()
	{
		
	}
	
	/// <summary>
	/// Each access creates a new controller without a pool, so Show and Hide only count and never
	/// create an effect.
	/// </summary>
	public static EffectController dummy => new EffectController();

	public bool Show()
	{
		if (showCount == 0 && effectPool != null)
		{
			effect = InstantiateEffect();
		}

		showCount++;
		// Returns true only for the call that takes the count from 0 to 1, e.g. counts 1, 2, 3
		// give true, false, false.
		return showCount == 1;
	}

	public bool Hide()
	{
		if (showCount > 0)
		{
			showCount--;

			if (showCount == 0)
			{
				if (effect != null)
				{
					effect.Deinit();
					effectPool.ReturnInstance(effect.gameObject);
					effect = null;
				}
				
				return true;
			}
		}

		return false;
	}
	
	public void Refresh()
	{
		if (effect != null)
		{
			effect.Deinit();
			effectPool.ReturnInstance(effect.gameObject);
			
			effect = null;
			
			// The count is unchanged, so the fresh instance takes over the existing Show requests.
			effect = InstantiateEffect();
		}
	}

	public void Activate()
	{
		isActivated = true;
		
		if (effect != null)
			effect.gameObject.SetActive(true);
	}

	public void Deactivate()
	{
		isActivated = false;
		
		if (effect != null)
			effect.gameObject.SetActive(false);
	}

	public void Clear()
	{
		if (effectPool != null && effect != null)
		{
			effect.Deinit();
			effectPool.ReturnInstance(effect.gameObject);
			effect = null;
		}

		showCount = 0;
	}
	
	private Effect InstantiateEffect()
	{
		var effectObj = effectPool.TakeInactiveInstance();

		var e = effectObj.GetComponent<Effect>();

		if (e != null)
		{
			OnPreInit?.Invoke(e);
			
			e.Init(target);

			if (isActivated)
				effectObj.SetActive(true);
		}

		return e;
	}
}
