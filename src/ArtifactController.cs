using System;
using UnityEngine;

/// <summary>
/// A relic lying in the world. It is a unit the player can point at (the hover panel shows its
/// "Artifacts/{Type}" name) and click: selecting it collects it, which the ArtifactManager counts
/// and reports, and the relic leaves the world. Relics are made and saved by the ArtifactManager.
/// </summary>
public class ArtifactController : MonoBehaviour, IIdentifiable, IUnit, ISaveLoad
{
    [Tooltip("Kind of relic; names the localization term \"Artifacts/<Type>\".")]
    [SerializeField]
    private string _type = string.Empty;

    [Tooltip("Footprint radius of the relic.")]
    [SerializeField]
    private float _radius = 1f;

    private ArtifactManager _manager;
    private HighlightingSwitch _highlightSwitch;
    private bool _collected;
    private bool _isHighlighted;
    private Color? _highlightColor;

    public string Type { get { return _type; } }

    public bool collected { get { return _collected; } }

    /// <summary>
    /// Called by the ArtifactManager on every relic it makes, before the relic is shown.
    /// </summary>
    public void Init(ArtifactManager manager, string type)
    {
        _manager = manager;
        if (type != null)
        {
            _type = type;
        }
        _highlightSwitch = GetComponent<HighlightingSwitch>();
    }

    private void OnDestroy()
    {
        if (destroyed != null)
        {
            destroyed(this);
        }
    }

    #region IUnit

    /// <summary>
    /// Relics have no unit settings; the hover panel handles them by type.
    /// </summary>
    public UnitSettings settings { get { return null; } }

    public float radius { get { return _radius; } }

    public Vector3 actionsPosition { get { return transform.position; } }

    public bool isInteractive { get { return !_collected && gameObject.activeInHierarchy; } }

    /// <summary>
    /// Collecting happens on select, so a relic never stays selected.
    /// </summary>
    public bool isSelected { get { return false; } }

    public bool isHighlighted { get { return _isHighlighted; } }

    public Color? highlightColor
    {
        get { return _highlightColor; }
        set
        {
            if (_highlightColor != value)
            {
                _highlightColor = value;
                if (_highlightSwitch != null && _highlightColor.HasValue)
                {
                    _highlightSwitch.SetColor(_highlightColor.Value);
                }
                if (highlightColorChanged != null)
                {
                    highlightColorChanged(this, _highlightColor);
                }
            }
        }
    }

    public event Action<IUnit> destroyed;
    public event Action<IUnit> isInteractiveChanged;
    public event Action<IUnit, bool> isSelectedChanged { add { } remove { } }
    public event Action<IUnit, bool> isHighlightedChanged;
    public event Action<IUnit, Color?> highlightColorChanged;

    /// <summary>
    /// Selecting a relic collects it.
    /// </summary>
    public void Select()
    {
        Collect();
    }

    public void Deselect()
    {
    }

    public void Highlight()
    {
        if (_collected || _isHighlighted)
        {
            return;
        }
        _isHighlighted = true;
        if (_highlightSwitch != null)
        {
            _highlightSwitch.TurnOn();
        }
        if (isHighlightedChanged != null)
        {
            isHighlightedChanged(this, true);
        }
    }

    public void Dehighlight()
    {
        highlightColor = null;
        if (!_isHighlighted)
        {
            return;
        }
        _isHighlighted = false;
        if (_highlightSwitch != null)
        {
            _highlightSwitch.TurnOff();
        }
        if (isHighlightedChanged != null)
        {
            isHighlightedChanged(this, false);
        }
    }

    #endregion

    /// <summary>
    /// Counts the relic with the manager, tells listeners that it can no longer be acted on, lets
    /// go of the selection and takes the relic out of the world. A relic is collected once.
    /// </summary>
    public void Collect()
    {
        if (_collected)
        {
            return;
        }
        _collected = true;

        if (_isHighlighted)
        {
            Dehighlight();
        }
        if (_highlightSwitch != null)
        {
            _highlightSwitch.TurnOffImediate();
        }

        if (_manager != null)
        {
            _manager.ArtifactCollected(this);
        }

        if (isInteractiveChanged != null)
        {
            isInteractiveChanged(this);
        }

        if (UIManager.instanceExists && UIManager.instance.selectedUnit == (IUnit)this)
        {
            UIManager.instance.DeselectUnit();
        }

        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    #region ISaveLoad

    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Prefab(name, true);
        // A relic collected this frame is already gone for the game.
        if (_collected)
        {
            ctx.SkipOnLoad(true);
            return;
        }
        ctx.Custom("_type", _type);
        ctx.Trans("transform", transform, true, true, false);
        ctx.Custom("active", gameObject.activeSelf);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        _type = (string)ctx.Custom("_type");
        ctx.Trans("transform", transform, true, true, false);
        gameObject.SetActive((bool)ctx.Custom("active"));
    }

    #endregion
}
