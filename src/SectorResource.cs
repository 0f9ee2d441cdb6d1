using System;
using UnityEngine;

/// <summary>
/// The visible resource deposit of a sector: the unit the player points at, selects and lands a
/// mine on. The amounts live in the Sector; this shows them (emission, tooltip, highlight, mine
/// target effect) and stops being interactive while a mine sits on it.
/// </summary>
[RequireComponent(typeof(HighlightingSwitch))]
public class SectorResource : MonoBehaviour, IIdentifiable, IUnit
{
	private const string EMISSION_COLOR_NAME = "_EmissionColor";

	[SerializeField]
	[Tooltip("Renderer of the deposit; the first child renderer when empty.")]
	private Renderer _resourceRenderer;

	[SerializeField]
	[Tooltip("Footprint radius in meters; taken from the colliders when zero.")]
	private float _radius;

	[SerializeField]
	[Tooltip("Fog shown over the deposit until the player discovers it.")]
	private ParticleSystem[] _fogParticles = new ParticleSystem[0];

	private bool _awaked;
	private UnitHighlightingSwitchController _HighlightingController;
	private Material _emissionMaterial;
	private Color _baseEmissionColor = Color.white;
	private bool _isInteractive = true;
	private bool _showTooltip = true;
	private bool _tooltipShown;
	private ShowCounter _selectShowCounter;
	private ShowCounter _highlightShowCounter;
	private Color? _highlightColor;
	private GameObject _mineTargetEffect;
	private Pool _mineTargetEffectPool;
	private int _mineTargetEffectShowCount;

	#region Properties

	public Sector sector { get; private set; }

	public GameResourceSettings resourceSettings { get { return sector != null ? sector.resourceSettings : null; } }

	public Renderer resourceRenderer { get { return _resourceRenderer; } }

	/// <summary>
	/// The pointer tooltip (name and amount) is shown only while this is true; SectorManager turns
	/// it off while resources flash.
	/// </summary>
	public bool showTooltip
	{
		get { return _showTooltip; }
		set
		{
			_showTooltip = value;
			if (!_showTooltip)
			{
				HideTooltip();
			}
		}
	}

	#endregion

	#region Init

	private void Awake()
	{
		if (_awaked)
		{
			return;
		}
		_awaked = true;

		if (_resourceRenderer == null)
		{
			_resourceRenderer = GetComponentInChildren<Renderer>();
		}

		// The renderer's own material copy, so emission changes stay on this deposit.
		if (_resourceRenderer != null)
		{
			_emissionMaterial = _resourceRenderer.material;
			if (_emissionMaterial != null && _emissionMaterial.HasProperty(EMISSION_COLOR_NAME))
			{
				_baseEmissionColor = _emissionMaterial.GetColor(EMISSION_COLOR_NAME);
			}
		}

		_HighlightingController = new UnitHighlightingSwitchController(this, gameObject);
	}

	/// <summary>
	/// Binds the deposit to its sector, which holds the settings and the amounts. A deposit with a
	/// mine already on it (after a load) starts non-interactive.
	/// </summary>
	public void Init(Sector sector)
	{
		Awake();

		this.sector = sector;
		SetIsInteractive(sector == null || sector.MineOnResource == null);
	}

	#endregion

	#region Resources

	/// <summary>
	/// Whole units of the sector's resource that are left.
	/// </summary>
	public int GetResourceCount()
	{
		var settings = resourceSettings;
		if (settings == null)
		{
			return 0;
		}
		if (settings.IsUsableResource())
		{
			return (int)GameResources.GetUsableResource(sector.usableResources, settings.resourceType);
		}
		return (int)GameResources.GetCollectableResource(sector.collectableResources, settings.resourceType);
	}

	/// <summary>
	/// Scales the material's emission from its original colour: 1 is full glow, 0 none. A ratio
	/// that is not a number (nothing over nothing) counts as full.
	/// </summary>
	public void SetEmission(float ratio)
	{
		if (_emissionMaterial == null)
		{
			return;
		}
		if (float.IsNaN(ratio) || float.IsInfinity(ratio))
		{
			ratio = 1f;
		}
		_emissionMaterial.SetColor(EMISSION_COLOR_NAME, _baseEmissionColor * Mathf.Max(0f, ratio));
	}

	public void SetFlashing(bool enable, float? freq = null)
	{
		if (_HighlightingController != null)
		{
			_HighlightingController.SetFlashing(enable, freq);
		}
	}

	/// <summary>
	/// The fog goes for good once the deposit is known (its minimap icon shown).
	/// </summary>
	public void DisableFogParticles()
	{
		if (_fogParticles == null)
		{
			return;
		}
		foreach (var particles in _fogParticles)
		{
			if (particles != null)
			{
				particles.Stop(true);
				particles.Clear(true);
				particles.gameObject.SetActive(false);
			}
		}
	}

	#endregion

	#region Mine target effect

	/// <summary>
	/// Reference counted: several selected mines can target the same deposit, and the effect is
	/// taken from the pool on the first show and returned on the last hide.
	/// </summary>
	public void ShowMineTargetEffect(Pool pool)
	{
		if (pool == null)
		{
			return;
		}
		_mineTargetEffectShowCount++;
		if (_mineTargetEffect == null)
		{
			_mineTargetEffectPool = pool;
			_mineTargetEffect = pool.TakeInstance(transform.position, transform.rotation);
		}
	}

	public void HideMineTargetEffect(Pool pool)
	{
		if (pool == null || _mineTargetEffectShowCount <= 0)
		{
			return;
		}
		_mineTargetEffectShowCount--;
		if (_mineTargetEffectShowCount == 0)
		{
			ReturnMineTargetEffect();
		}
	}

	private void ReturnMineTargetEffect()
	{
		if (_mineTargetEffect != null && _mineTargetEffectPool != null)
		{
			_mineTargetEffectPool.ReturnInstance(_mineTargetEffect);
		}
		_mineTargetEffect = null;
		_mineTargetEffectPool = null;
		_mineTargetEffectShowCount = 0;
	}

	#endregion

	#region Interaction

	public void SetIsInteractive(bool isInteractive)
	{
		if (_isInteractive != isInteractive)
		{
			_isInteractive = isInteractive;
			if (!_isInteractive)
			{
				HideTooltip();
			}
			if (isInteractiveChanged != null)
			{
				isInteractiveChanged(this);
			}
		}
	}

	/// <summary>
	/// Unity sends these while the pointer is over the deposit's collider.
	/// </summary>
	private void OnMouseEnter()
	{
		if (_showTooltip && _isInteractive && resourceSettings != null && UIManager.instanceExists)
		{
			UIManager.instance.ShowResourceTooltip(transform, resourceSettings.localizedName, GetResourceCount());
			_tooltipShown = true;
		}
	}

	private void OnMouseExit()
	{
		HideTooltip();
	}

	private void HideTooltip()
	{
		if (_tooltipShown)
		{
			_tooltipShown = false;
			if (UIManager.instanceExists)
			{
				UIManager.instance.HideResourceTooltip();
			}
		}
	}

	private void OnDestroy()
	{
		HideTooltip();
		ReturnMineTargetEffect();

		if (destroyed != null)
		{
			destroyed(this);
		}
	}

	#endregion

	#region IUnit

	public UnitSettings settings { get { return resourceSettings; } }

	public float radius
	{
		get
		{
			if (_radius > 0f)
			{
				return _radius;
			}
			// The widest horizontal half-extent of the colliders.
			float result = 0f;
			foreach (var collider in GetComponentsInChildren<Collider>(true))
			{
				var extents = collider.bounds.extents;
				result = Mathf.Max(result, Mathf.Max(extents.x, extents.z));
			}
			return result;
		}
	}

	public Vector3 actionsPosition
	{
		get
		{
			if (_resourceRenderer == null)
			{
				return transform.position;
			}
			var bounds = _resourceRenderer.bounds;
			return new Vector3(bounds.center.x, bounds.max.y, bounds.center.z);
		}
	}

	public bool isInteractive { get { return _isInteractive; } }

	public bool isSelected { get { return _selectShowCounter.isShown; } }

	public bool isHighlighted { get { return _highlightShowCounter.isShown; } }

	public Color? highlightColor
	{
		get { return _highlightColor; }
		set
		{
			if (_highlightColor != value)
			{
				_highlightColor = value;
				if (highlightColorChanged != null)
				{
					highlightColorChanged(this, _highlightColor);
				}
			}
		}
	}

	public event Action<IUnit> isInteractiveChanged;
	public event Action<IUnit, bool> isSelectedChanged;
	public event Action<IUnit, bool> isHighlightedChanged;
	public event Action<IUnit, Color?> highlightColorChanged;
	public event Action<IUnit> destroyed;

	public void Select()
	{
		if (_selectShowCounter.Show() && isSelectedChanged != null)
		{
			isSelectedChanged(this, true);
		}
	}

	public void Deselect()
	{
		if (_selectShowCounter.Hide() && isSelectedChanged != null)
		{
			isSelectedChanged(this, false);
		}
	}

	public void Highlight()
	{
		if (_highlightShowCounter.Show() && isHighlightedChanged != null)
		{
			isHighlightedChanged(this, true);
		}
	}

	/// <summary>
	/// The last dehighlight also drops a custom highlight colour.
	/// </summary>
	public void Dehighlight()
	{
		if (_highlightShowCounter.Hide())
		{
			highlightColor = null;
			if (isHighlightedChanged != null)
			{
				isHighlightedChanged(this, false);
			}
		}
	}

	#endregion

	#region IIdentifiable

	string IIdentifiable.name { get { return name; } }

	GameObject IIdentifiable.gameObject { get { return gameObject; } }

	#endregion
}
