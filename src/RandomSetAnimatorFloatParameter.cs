/*
 * Each time the component is enabled, sets the named float parameter on the animator to a random
 * value in [min, max]. Awake stores the animator and hash before the first OnEnable.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class RandomSetAnimatorFloatParameter : MonoBehaviour {
	[SerializeField] private string parameter = string.Empty;
	[SerializeField] private float min = 0.5f;
	[SerializeField] private float max = 1f;
	
	private Animator animator;
	private int parameterID;
	
	void Awake() {
		animator = GetComponentInChildren<Animator>();
		parameterID = Animator.StringToHash(parameter);
	}
	
	void OnEnable() {
		if (animator != null) {
			animator.SetFloat(parameterID, Random.Range(min, max));
		}
	}
}
