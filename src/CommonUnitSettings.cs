/*
 * Holds inspector-set values that units share: prefabs for action effects, pooled prefabs for
 * click effects, highlight colors and vertical offsets for action display. Each value is read-only
 * through its own property. Two properties also gather the effect prefabs into arrays, so callers
 * can walk over every effect of one kind. InitInternal does nothing here, because every value is
 * read straight from the serialized fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommonUnitSettings : BaseSettings
{
    /// <summary>
    /// The six GameObject effects below are also returned, in this order, by
    /// pointerActionEffectPrefabs.
    /// </summary>
    [SerializeField]
    [Header("Action Effects")]
    private GameObject _relocateYesActionEffect;

    [SerializeField]
    private GameObject _relocateHyperactiveYesActionEffect;

    [SerializeField]
    private GameObject _recycleYesActionEffect;

    [SerializeField]
    private GameObject _relocateMineOnResourceYesActionEffect;

    [SerializeField]
    private GameObject _relocateNoActionEffect;

    [SerializeField]
    private GameObject _missileTargetEffect;

    /// <summary>
    /// The three pooled effects below are also returned, in this order, by
    /// pointerClickActionEffectPrefabs.
    /// </summary>
    [SerializeField]
    [Header("Pointer Click Action Effects")]
    private PooledMonoBehaviour _relocateYesClickActionEffect;

    [SerializeField]
    private PooledMonoBehaviour _recycleYesClickActionEffect;

    [SerializeField]
    private PooledMonoBehaviour _relocateMineOnResourceYesClickActionEffect;

    /// <summary>
    /// These defaults apply only until the asset sets its own colors in the inspector.
    /// </summary>
    [Header("Highlighting")]

    [SerializeField]
    private Color _selectedHighlightColor = Color.red;

    [SerializeField]
    private Color _highlightedHighlightColor = Color.cyan;

    [SerializeField]
    private Color _actionHighlightColor = Color.yellow;

    /// <summary>
    /// The defaults are 2, 2 and 1.5; the values are only exposed through the getters below.
    /// </summary>
    [Header("Action")]

    [SerializeField]
    private float _onUnitActionVerticalOffset = 2f;

    [SerializeField]
    private float _offUnitActionVerticalOffset = 2f;

    [SerializeField]
    private float _healthBarActionVerticalOffset = 1.5f;

    #region Highlighting

    public Color selectedHighlightColor
    {
        get { return _selectedHighlightColor; }
    }

    public Color highlightedHighlightColor
    {
        get { return _highlightedHighlightColor; }
    }

    public Color actionHighlightColor
    {
        get { return _actionHighlightColor; }
    }

    #endregion Highlighting

    #region Action

    public float onUnitActionVerticalOffset
    {
        get { return _onUnitActionVerticalOffset; }
    }

    public float offUnitActionVerticalOffset
    {
        get { return _offUnitActionVerticalOffset; }
    }

    public float healthBarActionVerticalOffset
    {
        get { return _healthBarActionVerticalOffset; }
    }

    public GameObject relocateYesActionEffect
    {
        get { return _relocateYesActionEffect; }
    }

    public GameObject relocateHyperactiveYesActionEffect
    {
        get { return _relocateHyperactiveYesActionEffect; }
    }

    public GameObject recycleYesActionEffect
    {
        get { return _recycleYesActionEffect; }
    }

    public GameObject relocateMineOnResourceYesActionEffect
    {
        get { return _relocateMineOnResourceYesActionEffect; }
    }

    public GameObject relocateNoActionEffect
    {
        get { return _relocateNoActionEffect; }
    }

    public GameObject missileTargetEffect
    {
        get { return _missileTargetEffect; }
    }

    public IEnumerable<GameObject> pointerActionEffectPrefabs
    {
        get
        {
            // A new array is built on every read, so changing it has no effect on later reads.
            // Unassigned fields show up as entries that compare equal to null.
            return new GameObject[] {
                relocateYesActionEffect,
                relocateHyperactiveYesActionEffect,
                recycleYesActionEffect,
                relocateMineOnResourceYesActionEffect,
                relocateNoActionEffect,
                missileTargetEffect
            };
        }
    }

    public PooledMonoBehaviour relocateYesClickActionEffect
    {
        get { return _relocateYesClickActionEffect; }
    }

    public PooledMonoBehaviour recycleYesClickActionEffect
    {
        get { return _recycleYesClickActionEffect; }
    }

    public PooledMonoBehaviour relocateMineOnResourceYesClickActionEffect
    {
        get { return _relocateMineOnResourceYesClickActionEffect; }
    }

    public IEnumerable<PooledMonoBehaviour> pointerClickActionEffectPrefabs
    {
        get
        {
            // A new array is built on every read, just like pointerActionEffectPrefabs, with
            // null-equal entries for any unassigned field.
            return new PooledMonoBehaviour[] {
                relocateYesClickActionEffect,
                recycleYesClickActionEffect,
                relocateMineOnResourceYesClickActionEffect
            };
        }
    }

    #endregion Action

    /// <summary>
    /// There is no per-instance setup, since every value is read directly from the serialized
    /// fields.
    /// </summary>
    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        
    }
}
