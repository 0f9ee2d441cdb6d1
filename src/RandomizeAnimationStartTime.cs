/*
 * At Start, plays the named state on layer 0 of every Animator on this object and its children,
 * each from a random normalized time between 0 and 1.
 */
using UnityEngine;

public class RandomizeAnimationStartTime : MonoBehaviour {
	Animator[] animators;
	public string clipName = "All";

	// Use this for initialization
	void Start () {
		this.animators = GetComponentsInChildren<Animator>();
		for( int i = 0; i < this.animators.Length; i++ ) {
			this.animators[ i ].Play( this.clipName, 0, Random.value );
		}
	}
}
