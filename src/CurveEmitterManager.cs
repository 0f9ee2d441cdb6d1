/*
 * Spawns pooled curve emitters that fly from the nearest attachment point to each registered
 * target, one every emitInterval seconds per target. AddTarget, RemoveTarget and ClearTargets edit
 * the target list. They switch the component on when the first target arrives and off when the
 * list empties, so Update runs only while there is work. Each target has its own countdown, which
 * starts at zero, so a new target gets an emitter on the next Update. Spawning needs the pool
 * found in Awake, and without it SpawnCurveEmitter does nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MathExt.Curves;

public class CurveEmitterManager : MonoBehaviour 
{
	[SerializeField] private Transform[] attachments;
	[SerializeField] private float emitInterval = 4;
	[SerializeField] private CurveEmitter curveEmitterPrefab;

    private Pool curveEmitterPool;

    private List<TargetData> _targets = new List<TargetData>();
	public IEnumerable<Transform> targets { get { return _targets.Select(x => x.target); } }
	public int targetsCount { get { return _targets.Count; } }

	private void Awake()
	{
		if (curveEmitterPrefab != null && PoolManager.instanceExists)
            curveEmitterPool = PoolManager.instance.GetPool(gameObject.scene, curveEmitterPrefab.gameObject);

		// Stays off until AddTarget adds the first target.
		enabled = false;
	}

	private void Update()
	{
		// While loading or saving, the countdowns pause along with spawning.
		if (GameLogic.isLoadingSaving)
			return;

		for(int i=0; i<_targets.Count; i++) { TargetData targetData = _targets[i];
			targetData.timeToNextEmitterSpawn -= Time.deltaTime;
			if (targetData.timeToNextEmitterSpawn <= 0)
			{
				// The countdown restarts at the full interval rather than carrying over the
				// overshoot: with interval 4, a target spawns about every 4 seconds.
				targetData.timeToNextEmitterSpawn = emitInterval;
				SpawnCurveEmitter(targetData);
			}
			// TargetData is a struct, so the edited copy must be written back, or the countdown
			// would never change.
			_targets[i] = targetData;
		}
	}

	public void AddTarget(Transform target, float scaleRatio = 1)
	{
		TargetData td;
		td.target = target;
		td.timeToNextEmitterSpawn = 0f;
		td.scaleRatio = scaleRatio;
		_targets.Add(td);

        // Reports the new count of entries, including duplicates.
        AchievementManager.instance.SetAmount(EAchievement.GoFixycoilGo, targetsCount);

		if (_targets.Count == 1)
			enabled = true;
	}

	public void RemoveTarget(Transform target)
	{
		// Removes every entry for this transform, so a target added twice goes away in one call.
		_targets.RemoveAll(targetData => targetData.target == target);
		if (_targets.Count == 0)
			enabled = false;
	}

	public void ClearTargets()
	{
		_targets.Clear();
		enabled = false;
	}

	#region private
	private struct TargetData
	{
		public Transform target;
		public float timeToNextEmitterSpawn;
		public float scaleRatio;
	}

    private void SpawnCurveEmitter(TargetData targetData)
    {
        if (curveEmitterPool != null)
        {
            GameObject go = curveEmitterPool.TakeInactiveInstance();
            go.transform.SetParent(transform);
            CurveEmitter curveEmitter = go.GetComponent<CurveEmitter>();
            if (curveEmitter != null)
            {
                curveEmitter.source = GetClosestAttachment(targetData.target).position;
                curveEmitter.target = targetData.target.position;
                curveEmitter.verticalScaleRatio = targetData.scaleRatio;
                // The fields are set before SetActive, so the emitter's OnEnable starts from this
                // source and target.
                curveEmitter.enabled = true;
            }
            go.SetActive(true);
        }
    }

	private Transform GetClosestAttachment(Transform target)
	{
		// With no attachments, the manager's own transform is the source. Because the comparison
		// is <=, a tie goes to the later attachment.
		Transform ret = transform;
		float distance = float.PositiveInfinity;
		foreach(Transform t in attachments)
		{
			float dist = Vector3.Distance(target.position, t.position);
			if (dist <= distance)
			{
				distance = dist;
				ret = t;
			}
		}
		return ret;
	}
	#endregion
}
