/*
 * Abstract base for a component, at most one per object, with a two-stage lifecycle. AwakeEffect
 * runs at most once. InitEffect binds to a target and DeinitEffect releases it. Awake binds to the
 * parent object when autoInit is set, and Init binds to a given target. Each skips if the effect
 * is already initialized.
 */
using UnityEngine;
using Extensions.UnityEngine;

[DisallowMultipleComponent]
public abstract class Effect : MonoBehaviour
{
	private bool awaked = false;

	protected abstract void AwakeEffect();

	protected abstract void InitEffect(GameObject target);

	protected abstract void DeinitEffect();

	private bool _autoInit = true;

	public bool autoInit
	{
		get { return _autoInit; }
		set { _autoInit = value; }
	}

	public GameObject target { get; private set; }
	
	public bool isInitialized { get; private set; }

	private void Awake()
	{
		if (!awaked)
		{
			awaked = true;
			AwakeEffect();
		}

		if (autoInit && !isInitialized)
		{
			target = transform.parent != null ? transform.parent.gameObject : null;
			InitEffect(target);
			isInitialized = true;
		}
	}

	public void Init(GameObject target)
	{
		// Init can run on an inactive pooled object before Unity calls Awake, so AwakeEffect is
		// guarded by awaked here as well.
		if (!awaked)
		{
			awaked = true;
			AwakeEffect();
		}

		if (!isInitialized)
		{
			this.target = target;
			InitEffect(target);
			isInitialized = true;
		}
	}

	public void Deinit()
	{
		if (isInitialized)
		{
			isInitialized = false;
			DeinitEffect();
		}

		target = null;
	}

	void OnDestroy()
	{
		Deinit();
	}
}
