/*
 * Holds designer-set defaults shared by hives and lairs: a palette of colors, ranges for
 * generating further colors, highlight colors, a destruction decal prefab, a lair effect and two
 * sound clips, all exposed through read-only properties. The only runtime work is InitInternal,
 * which obtains a health bar pool from PoolManager for this object's scene, so healthBarPool stays
 * null until that call and also whenever no health bar prefab is assigned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CommonHiveSettings : BaseSettings {
    // general default colors of hives and lairs
    [SerializeField] private List<Color> _availableColors;

    [SerializeField, Header("Health")]
    private HealthBar _healthBarPrefab;

    [SerializeField, Tooltip("Decal created under the hive when it is destroyed."), Header("Decals")]
    private GameObject _ExplosionDecalPrefab;

    [SerializeField, Header("Lair effects")]
    private Effect _hyperactiveRangeEffect;

    [SerializeField, Header("Sounds")]
    private AudioClip _wartimeStartSound;
    [SerializeField]
    private AudioClip _defenseBreachSound;

    [SerializeField]
    private Vector2 _generatedColorSaturationMinMax = new Vector2(0f, 1f);
    [SerializeField]
    private Vector2 _generatedColorValueMinMax = new Vector2(1f, 1f);
    [SerializeField]
    private Vector2 _generatedColorAlphaMinMax = new Vector2(1f, 1f);

    [SerializeField, Header("Highlighting")]
    private Color _selectedHighlightColor = Color.red;
    [SerializeField]
    private Color _highlightedHighlightColor = Color.cyan;
    [SerializeField]
    private Color _actionHighlightColor = Color.yellow;

    // =========================
    // default settings accessor

    public IEnumerable<Color> availableColors { get { return _availableColors; } }

    public Vector2 generatedColorSaturationMinMax { get { return _generatedColorSaturationMinMax; } }

    public Vector2 generatedColorValueMinMax { get { return _generatedColorValueMinMax; } }

    public Vector2 generatedColorAlphaMinMax { get { return _generatedColorAlphaMinMax; } }

    // set from BaseSettings.InitInternal().
    public Pool healthBarPool { get; private set; }

    public GameObject ExplosionDecalPrefab { get { return _ExplosionDecalPrefab; } }

    public Color selectedHighlightColor { get { return _selectedHighlightColor; } }
    public Color highlightedHighlightColor { get { return _highlightedHighlightColor; } }
    public Color actionHighlightColor { get { return _actionHighlightColor; } }

    public Effect hyperactiveRangeEffect { get { return _hyperactiveRangeEffect; } }

    /// <summary>
    /// Only the clip's name is exposed, not the clip, and it is null when no clip is assigned, so
    /// callers must look sounds up by name and handle null.
    /// </summary>
    public string wartimeStartSound { get { return _wartimeStartSound != null ? _wartimeStartSound.name : null; } }
    public string defenseBreachSound { get { return _defenseBreachSound != null ? _defenseBreachSound.name : null; } }
    // ... default settings accessor

    // ========
    // internal

    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict) {
        if (_healthBarPrefab != null) {
            // The pool is requested for the scene this settings object lives in; with no prefab
            // assigned the property keeps its null default and consumers must check it.
            healthBarPool = PoolManager.instance.GetPool(gameObject.scene, _healthBarPrefab.gameObject);
        }
    }
}
