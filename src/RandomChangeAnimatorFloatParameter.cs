/*
 * Moves a child animator's float parameter toward random targets in [min, max] with damping, then
 * waits a random time before picking the next target. Update and the coroutine take turns: Update
 * turns the component off when the target is reached, and the coroutine turns it back on with a
 * new target. Both pause while a game is loading or saving.
 */
using UnityEngine;
using System.Collections;

public class RandomChangeAnimatorFloatParameter : MonoBehaviour {
	[Header("Parameter")]
	[SerializeField] private string parameter = string.Empty;
	[SerializeField] private float min = 1f;
	[SerializeField] private float max = 2f;
	
	[Header("Change interval")]
	[SerializeField] private float minTime = 1f;
	[SerializeField] private float maxTime = 2f;

	[Header("Dampening")]
	[SerializeField] private float dampTime = 0.5f;

	private Animator animator;
	private int parameterID;

	private float nextValue = 1f;
	private float currentDampTime = 0.5f;

	void Awake() {
		// A zero or negative lower bound would make the wait empty, so it is reset to 1 second.
		if (minTime <= 0f) {
			minTime = 1f;
		}
		animator = GetComponentInChildren<Animator>();
		parameterID = Animator.StringToHash(parameter);
		animator.SetFloat(parameterID, Random.Range(min, max));

		nextValue = Random.Range(min, max);
	}

	void Update() {
		if (GameLogic.isLoadingSaving) {
			return;
		}
		if (Mathf.Approximately(animator.GetFloat(parameterID), nextValue)) {
			animator.SetFloat(parameterID, nextValue);
			// Turning the component off stops Update, but the coroutine started next keeps running
			// because it belongs to this MonoBehaviour.
			enabled = false;
			StartCoroutine(DelayedSetNextValueCoroutine());
		} else {
			animator.SetFloat(parameterID, nextValue, currentDampTime, Time.deltaTime); 
			// The damp time shrinks every frame, so each step closes more of the gap and the value
			// settles on the target.
			currentDampTime -= Time.deltaTime;
		}
	}

	IEnumerator DelayedSetNextValueCoroutine() {
		yield return new WaitForSeconds(Random.Range(minTime, maxTime));
		while (GameLogic.isLoadingSaving) {
			yield return new WaitWhileLoadingSaving();
		}

		currentDampTime = dampTime;

		nextValue = Random.Range(min, max);
		enabled = true;
	}
}
