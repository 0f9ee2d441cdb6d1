/*
 * Pulses the glow power of a TextMeshProUGUI label up and down between two values while the
 * component is enabled. Awake copies the label's current font material into a separate glow
 * material with the configured color, offset, inner and outer values and the GLOW_ON keyword set.
 * OnEnable reruns Awake, resets the timer and puts the glow copy on the label. Update moves the
 * timer back and forth between zero and the duration using unscaled time, so the pulse keeps
 * running when Time.timeScale is zero. OnDisable restores the original material, and OnDestroy
 * destroys the copy.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class AnimateTextmeshProUGUIGlow : MonoBehaviour
{
	public Material DefaultMaterial { get; private set; }
	public Material GlowMaterial { get; private set; }

	[SerializeField, ColorUsage(true, false)] private Color _GlowColor = Color.black;
	[SerializeField, Range(-1f, 1f)] private float _GlowOffset;
	[SerializeField, Range(0f, 1f)] private float _GlowInner;
	[SerializeField, Range(0f, 1f)] private float _GlowOuter;
	[SerializeField, Range(0f, 1f)] private float _GlowPowerMin;
	[SerializeField, Range(0f, 1f)] private float _GlowPowerMax;

	[SerializeField] private float _animationDuration;

	TextMeshProUGUI _Txt;
	float _time;
	bool _increasingGlow;

	/// <summary>
	/// Shared by all instances and looked up only once; -1 means the ID has not been fetched yet.
	/// </summary>
	static int _glowInnerID = -1;

	private void Awake()
	{
		if (_glowInnerID == -1) _glowInnerID = Shader.PropertyToID("_GlowInner");
		_Txt = GetComponent<TextMeshProUGUI>();
		DefaultMaterial = _Txt.fontMaterial;
		// OnEnable calls Awake again, so the copy from the previous call is destroyed before a new
		// one is made, leaving one copy per component.
		if (GlowMaterial != null) Destroy(GlowMaterial);
		GlowMaterial = new Material(DefaultMaterial);
		GlowMaterial.SetColor(ShaderUtilities.ID_GlowColor, _GlowColor);
		GlowMaterial.SetFloat(ShaderUtilities.ID_GlowOffset, _GlowOffset);
		GlowMaterial.SetFloat(_glowInnerID, _GlowInner);
		GlowMaterial.SetFloat(ShaderUtilities.ID_GlowOuter, _GlowOuter);
		GlowMaterial.SetFloat(ShaderUtilities.ID_GlowOffset, _GlowOffset);
		GlowMaterial.EnableKeyword("GLOW_ON");
	}

	private void OnEnable()
	{
		Awake();
		_time = 0f;
		_increasingGlow = true;
		_Txt.fontMaterial = GlowMaterial;
		GlowMaterial.SetFloat(ShaderUtilities.ID_GlowPower, _GlowPowerMin);
	}

	private void OnDisable()
	{
		_Txt.fontMaterial = DefaultMaterial;
	}

	private void OnDestroy()
	{
		if (GlowMaterial != null) Destroy(GlowMaterial);
	}

	private void Update()
	{
		if (_increasingGlow)
		{
			_time += Time.unscaledDeltaTime;
			// The timer is clamped at each end and its direction flips, so one full up-and-down
			// cycle takes twice the duration.
			if (_time >= _animationDuration)
			{
				_time = _animationDuration;
				_increasingGlow = false;
			}
		}
		else
		{
			_time -= Time.unscaledDeltaTime;
			if (_time <= 0)
			{
				_time = 0f;
				_increasingGlow = true;
			}
		}

		// Linear map of the timer onto the power range, e.g. min 0.2, max 0.8, duration 2 and time
		// 0.5 give 0.6 * 0.25 + 0.2 = 0.35.
		float Power = (_GlowPowerMax - _GlowPowerMin) * (_time / _animationDuration) + _GlowPowerMin;
		GlowMaterial.SetFloat(ShaderUtilities.ID_GlowPower, Power);
	}
}
