using UnityEngine;

/// <summary>
/// Line between two nodes of the player's energy network. PlayerEnergy takes it from its pool when
/// two relays (or a source and a relay) are in range of each other, connects it between their
/// connection points and shows it while the connections are shown; a two-way pair shares one line.
/// It wears the active material of its static settings while both ends send influences and the
/// inactive one otherwise. IsUsed is true while the instance links two structures; an instance
/// resting in the pool is not restored by a load.
/// </summary>
public class EnergyRelayConnectionEffect : MonoBehaviour, ISaveLoad
{
    public enum State
    {
        Idle,
        Influencing,
    }

    [Tooltip("Materials for the two states; taken from this object or its parents when unset.")]
    [SerializeField]
    private EnergyRelayConnectionEffectStaticSettings _staticSettings;

    [Tooltip("Line drawn between the two connection points; the first child line renderer when unset.")]
    [SerializeField]
    private LineRenderer _line;

    [Tooltip("Renderers that are switched on and off and get the state's material; all child renderers when empty.")]
    [SerializeField]
    private Renderer[] _renderers;

    private State _state = State.Idle;
    private bool _shown;
    private bool _isUsed;
    private Vector3 _from;
    private Vector3 _to;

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

    private EnergyRelayConnectionEffectStaticSettings staticSettings
    {
        get
        {
            if (_staticSettings == null)
            {
                _staticSettings = GetComponentInParent<EnergyRelayConnectionEffectStaticSettings>();
            }
            return _staticSettings;
        }
    }

    private LineRenderer line
    {
        get
        {
            if (_line == null)
            {
                _line = GetComponentInChildren<LineRenderer>(true);
            }
            return _line;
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

    /// <summary>
    /// Stretches the line from one connection point to the other. The object itself sits at the
    /// start and looks toward the end, so effects parented to it follow the line.
    /// </summary>
    public void Connect(Vector3 from, Vector3 to)
    {
        _from = from;
        _to = to;
        ApplyEnds();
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

    private void ApplyEnds()
    {
        transform.position = _from;
        Vector3 direction = _to - _from;
        if (direction.sqrMagnitude > 0f)
        {
            transform.rotation = Quaternion.LookRotation(direction);
        }

        LineRenderer lineRenderer = line;
        if (lineRenderer != null)
        {
            lineRenderer.useWorldSpace = true;
            lineRenderer.positionCount = 2;
            lineRenderer.SetPosition(0, _from);
            lineRenderer.SetPosition(1, _to);
        }
    }

    private void ApplyMaterial()
    {
        EnergyRelayConnectionEffectStaticSettings settings = staticSettings;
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
        // An instance waiting in the pool links nothing; the pool makes new ones after a load.
        if (!_isUsed)
        {
            ctx.SkipOnLoad(true);
            return;
        }
        ctx.Custom("_state", _state);
        ctx.Custom("_shown", _shown);
        ctx.Custom("_from", _from);
        ctx.Custom("_to", _to);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        _isUsed = true;
        _state = (State)ctx.Custom("_state");
        _shown = (bool)ctx.Custom("_shown");
        _from = (Vector3)ctx.Custom("_from");
        _to = (Vector3)ctx.Custom("_to");
        ApplyEnds();
        Apply();
    }

    #endregion
}
