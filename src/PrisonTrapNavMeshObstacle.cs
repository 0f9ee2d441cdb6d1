/*
 * Animates the radius of a child capsule NavMeshObstacle between zero and a maximum over a fixed
 * time, raising an event at each end. Init creates or resizes the obstacle at full radius,
 * disables it, and disables this component. Grow or Shrink then enables the component so Update
 * changes the radius each frame, skipping frames while the game is loading or saving. The
 * component's enabled flag doubles as the resizing state, and Update clears it once a limit is
 * reached.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class PrisonTrapNavMeshObstacle : MonoBehaviour
{
	public event Action<PrisonTrapNavMeshObstacle> OnMinSizeReached;
	public event Action<PrisonTrapNavMeshObstacle> OnMaxSizeReached;

	[SerializeField]
	private float resizeTime = 3;

	public bool isMaxSize { get; private set; }
	public bool isMinSize { get; private set; }
	public bool isResizing { get { return enabled == true; } }
	public bool isGrowing { get { return isResizing && grow; } }
	public bool isShrinking { get { return isResizing && !grow; } }

	private bool grow = true;
	/// <summary>
	/// A constant rate, so a full sweep takes resizeTime seconds; for example, radius 6 and
	/// resizeTime 3 give 2 units per second.
	/// </summary>
	private float resizeSpeed { get { return _maxRadius / resizeTime; } }
	private float _maxRadius;
	private NavMeshObstacle _navObstacle;


	public void Init(float radius)
	{
		_maxRadius = radius;
		CreateOrUpdateNavObstacle(radius);
		DisableNavObstacle();
		isMinSize = false;
		isMaxSize = true;
		grow = true;
		enabled = false;
	}

	private void Update()
	{
		if (GameLogic.isLoadingSaving) return;

		if (grow)
		{
			float targetRadius = Mathf.Min(_navObstacle.radius + resizeSpeed * Time.deltaTime, _maxRadius);
			_navObstacle.radius = targetRadius;
			isMinSize = false;
			if (targetRadius >= _maxRadius)
			{
				_navObstacle.radius = _maxRadius;
				isMaxSize = true;
				enabled = false;
				if (OnMaxSizeReached != null) OnMaxSizeReached(this);
			}
		}
		else
		{
			// Shrinking stops at this floor rather than reaching zero gradually, then snaps the
			// radius to 0 below.
			float minRadius = 0.2f;
			float targetRadius = Mathf.Max(minRadius, _navObstacle.radius - resizeSpeed * Time.deltaTime);
			_navObstacle.radius = targetRadius;
			isMaxSize = false;
			if (targetRadius <= minRadius)
			{
				_navObstacle.radius = 0;
				isMinSize = true;
				enabled = false;
				if (OnMinSizeReached != null) OnMinSizeReached(this);
			}
		}
	}

	public void Grow()
	{
		grow = true;
		enabled = true;
	}

	public void Shrink()
	{
		grow = false;
		enabled = true;
	}

	public void StopResizing()
	{
		enabled = false;
	}

	public void EnableNavObstacle()
	{
		_navObstacle.enabled = true;
	}

	public void DisableNavObstacle()
	{
		_navObstacle.enabled = false;
	}

	public void SetMinSize()
	{
		_navObstacle.radius = 0;
	}

	public void SetMaxSize()
	{
		_navObstacle.radius = _maxRadius;
	}

	private void CreateOrUpdateNavObstacle(float radius)
	{
		if (_navObstacle == null)
		{
			// Only created once; later calls just set the radius of the existing child obstacle.
			var go = new GameObject("GroundOpenCloseObstacle");
			go.transform.SetParent(transform, false);
			_navObstacle = go.AddComponent<NavMeshObstacle>();
			_navObstacle.carving = false;
			_navObstacle.shape = NavMeshObstacleShape.Capsule; // to connect holes
			_navObstacle.height = _navObstacle.radius * 2f;
		}

		_navObstacle.radius = radius;
	}
}
