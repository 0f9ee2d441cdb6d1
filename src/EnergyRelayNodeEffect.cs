using UnityEngine;

/// <summary>
/// Marker of one node (an energy source or relay) of the player's energy network. PlayerEnergy
/// takes it from its pool when the structure lands, puts it at the structure's connection point and
/// shows it while the connections are shown. It wears the active material of its static settings
/// while the structure sends influences and the inactive one otherwise. IsUsed is true while the
/// instance stands for a structure; an instance resting in the pool is not restored by a load.
/// </summary>
public class EnergyRelayNodeEffect : MonoBehaviour, ISaveLoad
{
    public enum State
    {
        Idle,
        Influencing,
    }

    [Tooltip("Materials for the two states; taken from this object or its parents when unset.")]
    [SerializeField]
    private EnergyRelayNodeEffectStaticSettings _staticSettings;

    [Tooltip("Renderers that are switched on and off and get the state's material; all child renderers when empty.")]
    [SerializeField]
    private Renderer[] _renderers;

    private State _state = State.Idle;
    private bool _shown;
    private bool _isUsed;

    /// <summary>
    /// Set by PlayerEnergy when the instance is taken from or given back to its pool. An instance
    /// given back is hidden and reset to idle, so it comes out of the pool clean.
    /// </summary>
    public bool IsUsed
    {
        get { return _isUsed; }
        set
        {
            _isUsed = value;
            if (!_isUsed)
            {
                _shown = false;
                _state = State.Idle;
                Apply();
            }
        }
    }

    private EnergyRelayNodeEffectStaticSettings staticSettings
    {
        get
        {
            if (_staticSettings == null)
            {
                _staticSettings = GetComponentInParent<EnergyRelayNodeEffectStaticSettings>();
            }
            return _staticSettings;
        }
    }

    private Renderer[] renderers
    {
        get
        {
            if (_renderers == null || _renderers.Length == 0)
            {
                _renderers = GetComponentsInChildren<Renderer>(true);
            }
            return _renderers;
        }
    }

    private void Awake()
    {
        Apply();
    }

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }

    public void SetState(State state)
    {
        if (_state != state)
        {
            _state = state;
            ApplyMaterial();
        }
    }

    public void Show()
    {
        _shown = true;
        ApplyVisibility();
    }

    public void Hide()
    {
        _shown = false;
        ApplyVisibility();
    }

    private void Apply()
    {
        ApplyMaterial();
        ApplyVisibility();
    }

    private void ApplyMaterial()
    {
        EnergyRelayNodeEffectStaticSettings settings = staticSettings;
        if (settings == null)
        {
            return;
        }
        Material material = _state == State.Influencing ? settings.activeMaterial : settings.inactiveMaterial;
        if (material == null)
        {
            return;
        }
        foreach (Renderer effectRenderer in renderers)
        {
            if (effectRenderer != null)
            {
                effectRenderer.sharedMaterial = material;
            }
        }
    }

    private void ApplyVisibility()
    {
        foreach (Renderer effectRenderer in renderers)
        {
            if (effectRenderer != null)
            {
                effectRenderer.enabled = _shown;
            }
        }
    }

    #region ISaveLoad

    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Prefab(name, true);
        // An instance waiting in the pool belongs to no structure; the pool makes new ones after a
        // load.
        if (!_isUsed)
        {
            ctx.SkipOnLoad(true);
            return;
        }
        ctx.Custom("_state", _state);
        ctx.Custom("_shown", _shown);
        ctx.Custom("position", transform.position);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        _isUsed = true;
        _state = (State)ctx.Custom("_state");
        _shown = (bool)ctx.Custom("_shown");
        transform.position = (Vector3)ctx.Custom("position");
        Apply();
    }

    #endregion
}
