/*
 * Slides the main camera's RtsCamera point of interest to a target over cameraSlideTime real-time
 * seconds with cosine easing. MoveToPos starts or restarts a slide and raises cameraLockAll once
 * per slide. StopMoving and OnDisable lower the counter again, so every raise is matched. Update
 * drives the slide and disables the component once it is idle.
 */
using System;
using UnityEngine;

public class SmoothCameraMove : MonoBehaviour
{
	public float cameraSlideTime = 2f;

	private float cameraMoveTimer;

	private bool moving;

	private Vector3 startPos = Vector3.zero;

	private Vector3 targetPos = Vector3.zero;

	private RtsCamera rtsCam;

	private void Awake()
	{
		rtsCam = Camera.main.GetComponent<RtsCamera>();
	}

	private void OnDisable()
	{
		if (moving)
		{
			// Balances the increment from MoveToPos when the component is disabled mid-slide.
			rtsCam.cameraLockAll--;
			moving = false;
		}
	}

	private void Update()
	{
		if (moving)
		{
			MoveCameraTowardsPosition();
		}
		else
		{
			base.enabled = false;
		}
	}

	private void MoveCameraTowardsPosition()
	{
		// Unscaled time keeps the slide running when the time scale is zero.
		cameraMoveTimer += Time.unscaledDeltaTime;
		if (cameraMoveTimer < cameraSlideTime)
		{
			// Ease goes from 0 to 1 as (1 + cos(pi*t - pi)) / 2: t=0 gives 0, t=0.5 gives 0.5, and
			// t=1 gives 1.
			rtsCam.SetPointOfInterestPosition(Vector3.Lerp(startPos, targetPos, (1f + Mathf.Cos((float)Math.PI * (cameraMoveTimer / cameraSlideTime) - (float)Math.PI)) * 0.5f));
		}
		else
		{
			StopMoving();
		}
	}

	public void MoveToPos(Vector3 targetPosition)
	{
		startPos = rtsCam.PointOfInterest.transform.position;
		// The clamped target is where StopMoving finally snaps the point of interest.
		targetPos = rtsCam.GetClampedPointOfInterestPosition(targetPosition);
		cameraMoveTimer = 0f;
		// A repeated call mid-slide restarts from the current position without raising the lock
		// again.
		if (!moving)
		{
			rtsCam.cameraLockAll++;
			moving = true;
		}
		base.enabled = true;
	}

	public void StopMoving()
	{
		if (moving)
		{
			cameraMoveTimer = 0f;
			rtsCam.SetPointOfInterestPosition(targetPos);
			rtsCam.cameraLockAll--;
			moving = false;
		}
	}
}
