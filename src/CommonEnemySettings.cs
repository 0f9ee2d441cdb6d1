/*
 * Holds the enemy settings that all enemy types share: the freeze-effect material and curve, a
 * pool for health bars, the maximum attack time, three highlight colours and the minimap icon
 * colour. The inspector fills the serialized fields, and the properties expose them read-only.
 * EnemySettings forwards its highlight and minimap colours to an instance of this class. The
 * health-bar pool is the only value computed at run time, and it is created in InitInternal.
 */
using AL.SoundManager;
using System.Collections.Generic;
using UnityEngine;

public class CommonEnemySettings : BaseSettings
{
    [Header("Damage types")]
    [SerializeField]
    private Material _freezeEffectMaterial;
    [SerializeField]
    private AnimationCurve _freezeEffectAffectRatio;

    [Header("Health")]
    [SerializeField]
    private HealthBar _healthBarPrefab;

    [SerializeField]
    [Header("Attacking")]
    private float _maxAttackTime = 60f;

    [Header("Highlighting")]
    [SerializeField]
    private Color _selectedHighlightColor = Color.red;

    [SerializeField]
    private Color _highlightedHighlightColor = Color.cyan;

    [SerializeField]
    private Color _actionHighlightColor = Color.yellow;

    [Header("MiniMap")]
    [SerializeField]
    private Color _MiniMapIconColor = Color.white;

    public Material freezeEffectMaterial
    {
        get
        {
            return _freezeEffectMaterial;
        }
    }

    public AnimationCurve freezeEffectAffectRatio
    {
        get
        {
            return _freezeEffectAffectRatio;
        }
    }

    public Pool healthBarPool
    {
        get;
        private set;
    }

    public float maxAttackTime
    {
        get
        {
            return _maxAttackTime;
        }
    }

    public Color selectedHighlightColor
    {
        get
        {
            return _selectedHighlightColor;
        }
    }

    public Color highlightedHighlightColor
    {
        get
        {
            return _highlightedHighlightColor;
        }
    }

    public Color actionHighlightColor
    {
        get
        {
            return _actionHighlightColor;
        }
    }

    public Color MiniMapIconColor
    {
        get
        {
            return _MiniMapIconColor;
        }
    }

    /// <summary>
    /// Looks up the health-bar pool for the scene that this settings object lives in. If no
    /// health-bar prefab is assigned, no pool is requested and healthBarPool stays null, so callers
    /// must handle a missing pool.
    /// </summary>
    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        if (_healthBarPrefab != null)
        {
            healthBarPool = PoolManager.instance.GetPool(base.gameObject.scene, _healthBarPrefab.gameObject);
        }
    }
}
