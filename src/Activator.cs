/*
 * Fades a renderer's emission color from startValue toward endValue after emission is set, then
 * turns itself off. Start keeps the material instance and its base emission color, and Update
 * rescales that color each frame.
 */
using UnityEngine;

public class Activator : MonoBehaviour {

	public bool emission = false; 
	public float startValue = 0f; 
	public float endValue = 1f; 
	public float transitionTime = 10f; 
	
	private float _value;
	private Color _color = Color.white;
	private Material mat; 
	
	// Use this for initialization
	void Start () {
		//set values
		Renderer ren = GetComponent<Renderer>();
		mat = ren.material;
		_color = mat.GetColor("_EmissionColor");
		_value = startValue;
		mat.SetColor("_EmissionColor", _color * Mathf.LinearToGammaSpace(startValue));
	}
	
	// Update is called once per frame
	void Update () {
		
		if (emission){
			// The value rises by 1/transitionTime per second: with transitionTime 10 it goes from
			// 0 to 1 in 10 s. Min clamps it to exactly endValue, which lets the equality check
			// below match.
			_value = Mathf.Min(_value + Time.deltaTime/transitionTime,endValue);
			mat.SetColor("_EmissionColor", _color * Mathf.LinearToGammaSpace(_value));
			if (_value == endValue){
				gameObject.GetComponent<Activator>().enabled = false; 
			}
		}
		
	}
}
