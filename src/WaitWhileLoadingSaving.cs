/*
 * Coroutine wait that keeps running while the game is loading or saving.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WaitWhileLoadingSaving : IEnumerator {
	public object Current {
		get { return null; }
	}
	
	public bool MoveNext() {
		return GameLogic.isLoadingSaving;
	}
 
	public void Reset(){}
}
