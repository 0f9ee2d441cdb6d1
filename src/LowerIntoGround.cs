/*
 * After a delay, moves the object down its local y axis at speed units per second for time
 * seconds. It then raises loweredIntoGround and disables itself; enabling it again restarts the
 * timer.
 */
using System;
using UnityEngine;

/// <summary>
/// Lowers the game object.
/// </summary>
public class LowerIntoGround : MonoBehaviour {
    [Tooltip("Delay before falling start.")]
    public float delay = 1f;
    [Tooltip("Time to fall.")]
    public float time = 1f;
    [Tooltip("Falling speed.")]
    public float speed = 1f;
    public Action loweredIntoGround;

    private float runTime;

    private void Awake() {
        if (delay < 0f) delay = 0f;
        if (time < 0f) time = 0f;
        if (speed < 0f) speed = 0f;
    }

    private void OnEnable() {
        runTime = 0f;
    }

    private void Update() {
        if (GameLogic.isLoadingSaving) {
            return;
        }

        runTime += Time.deltaTime;

        if (runTime < delay) {
        } else if (runTime < delay + time) {
            // Example: speed 1 and time 2 sink the object about 2 units in total.
            transform.Translate(new Vector3(0f, -speed * Time.deltaTime, 0f));
        } else {
            if (loweredIntoGround != null) {
                loweredIntoGround();
            }
            this.enabled = false;
        }
    }
}
