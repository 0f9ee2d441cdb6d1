/*
 * Moves a pooled object along a curved path from source to target while its child particle systems
 * play, then hands it back for destruction. A static updater group, shared by every instance,
 * calls UpdaterUpdate while this element's flag is on, and OnEnable and OnDisable toggle that flag
 * and the particles together. Progress t runs from 0 to 1, and each position comes from
 * AnimationVertical.GetPosition with the combined vertical scale. Once t reaches 1 the component
 * disables itself, and a coroutine waits destroyAfter seconds, then waits out any loading or
 * saving, before it resets the scale ratio and calls the base Destroy.
 */
using UnityEngine;
using System.Collections;
using MathExt.Curves;

public class CurveEmitter : PooledMonoBehaviour, Updater.IElement
{
	public Vector3 source;
	public Vector3 target;
	public AnimationCurve curve;
	public float verticalScale = 1;
	public float speed = 10;
	public float destroyAfter = 5f;

	private float _verticalScaleRatio = 1f;
	public float verticalScaleRatio { get { return _verticalScaleRatio; } set { _verticalScaleRatio = value; } }

	private ParticleSystem[] particleSystems;
	private float t;

	static Updater.IGroup<CurveEmitter> _UpdaterGroup;
	Updater.IElementState<CurveEmitter> _UpdaterElementState;

	void Awake()
	{
		// Created on the first Awake only, then reused by all later instances.
		if (_UpdaterGroup == null)
			_UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<CurveEmitter>();
		_UpdaterElementState = _UpdaterGroup.CreateElementState(this);

		particleSystems = GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem ps in particleSystems)
		{
			// Particles stay stopped until OnEnable has placed the emitter at the start of the
			// path.
			ps.Stop();
		}
	}

	void OnEnable()
	{
		_UpdaterElementState.Enabled = true;

		t = 0;
		transform.position = GetPosition(0);
		foreach(ParticleSystem ps in particleSystems)
		{
			ps.Play();
		}
	}

	void OnDisable()
	{
		_UpdaterElementState.Enabled = false;

		foreach(ParticleSystem ps in particleSystems)
		{
			ps.Stop();
		}
	}

	#region Updater.IElement implementation
	public void UpdaterUpdate(Updater.Time time)
	{
		// This branch runs on the update after t reaches 1, so the end position is shown for one
		// frame before the particles stop.
		if (t >= 1f)
		{
			t = 1;

			transform.position = GetPosition(t);
			foreach(ParticleSystem ps in particleSystems)
			{
				ps.Stop();
			}

			enabled = false;
			// Coroutines keep running on a disabled component, so the delayed destroy still
			// completes after enabled is set false above.
			StartCoroutine(DelayedDestroy());
		}
		else
		{
			float dist = Vector3.Distance(source, target);
			// The step is divided by an estimated path length of dist times (1 + vertical scale),
			// so taller arcs progress more slowly. With speed 10, dist 10 and scale 1, the step is
			// 0.5 per second and the trip takes 2 seconds.
			float delta = speed / (verticalScale * _verticalScaleRatio * dist + dist) * time.deltaTime;
			t += delta;
			t = Mathf.Min(1f, t);

			transform.position = GetPosition(t);
		}
	}
	
	public void UpdaterLateUpdate(Updater.Time time)
	{
	}
	#endregion

	private Vector3 GetPosition(float t)
	{
		return AnimationVertical.GetPosition(source, target, curve, t, verticalScale * _verticalScaleRatio);
	}

	private IEnumerator DelayedDestroy()
	{
		yield return new WaitForSeconds(destroyAfter);
		while (GameLogic.isLoadingSaving)
			yield return new WaitWhileLoadingSaving();

		// Reset before release so a reused emitter starts with the default ratio unless its
		// spawner sets another.
		_verticalScaleRatio = 1f;
		base.Destroy();
	}
}
