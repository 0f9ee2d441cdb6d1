/*
 * Creates one inactive hologram instance per type from the inspector list during Init, and shows
 * or hides them by type. Each instance is parented under the rotation offset with its configured
 * local position and scale and identity rotation. Its animator is set to run on unscaled time, and
 * its whole hierarchy is moved to the hologram layer. A type with no instance falls back to the
 * default hologram.
 */
using System.Collections.Generic;
using UnityEngine;
using Extensions.UnityEngine;


public class UIIHeadHolograms : MonoBehaviour
{
    #region private structures

    /// <summary>
    /// One inspector entry per hologram. Scale defaults to zero, so an entry left unset produces an
    /// invisible instance.
    /// </summary>
    [System.Serializable]
    private class IHedHologramPrefab
    {
        [HideInInspector]
        public string inspectorName = string.Empty;
        public GameObject HologramPrefab;
        public EIHedHologram Type;
        public Vector3 position = Vector3.zero;
        public Vector3 scale = Vector3.zero;
    }
    #endregion

    #region dev vars
    [SerializeField]
    private GameObject _RotationOffset;
    [SerializeField]
    private IHedHologramPrefab[] _HologramPrefabArray;
    #endregion

    #region private vars
    private Dictionary<EIHedHologram, GameObject> _HologramModelDictionary;

    [SerializeField]
    private EIHedHologram _DefaultHologram = EIHedHologram.Message;
    #endregion

    #region public methods
    public void Init()
    {
        _HologramModelDictionary = new Dictionary<EIHedHologram, GameObject>();

        if (_HologramPrefabArray != null)
        {
            for (int i = 0; i < _HologramPrefabArray.Length; i++)
            {
                // Only the first entry for each type is used; later duplicates and entries without
                // a prefab are skipped.
                if (!_HologramModelDictionary.ContainsKey(_HologramPrefabArray[i].Type) && _HologramPrefabArray[i].HologramPrefab != null)
                {
                    GameObject obj = GameObjectExtensions.InstantiateInactive(_HologramPrefabArray[i].HologramPrefab);

                    obj.transform.parent = _RotationOffset.transform;
                    obj.transform.localScale = _HologramPrefabArray[i].scale;
                    obj.transform.localPosition = _HologramPrefabArray[i].position;
                    obj.transform.localRotation = Quaternion.identity;

                    _HologramModelDictionary.Add(_HologramPrefabArray[i].Type, obj);

                    Animator objAnimator = obj.GetComponentInChildren<Animator>();
                    if (objAnimator != null)
                    {
                        // Unscaled time keeps the hologram animating while the game's time scale
                        // is changed, for example when paused.
                        objAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
                    }

                    SetHologramLayer(obj);
                }
            }
        }

        // The array is cleared after use, so calling Init again yields an empty dictionary and no
        // holograms.
        _HologramPrefabArray = null;
    }

    public void ShowHologram(EIHedHologram Type)
    {
        GameObject obj;
        if (_HologramModelDictionary.TryGetValue(Type, out obj))
        {
            obj.SetActive(true);
        }
        else if (_HologramModelDictionary.TryGetValue(_DefaultHologram, out obj))
        {
            obj.SetActive(true);
        }
    }

    public void HideHologram(EIHedHologram Type)
    {
        GameObject obj;
        if (_HologramModelDictionary.TryGetValue(Type, out obj))
        {
            obj.SetActive(false);
        }
        else if (_HologramModelDictionary.TryGetValue(_DefaultHologram, out obj))
        {
            obj.SetActive(false);
        }
    }
    #endregion

    #region private methods

    /// <summary>
    /// Recurses through every descendant so the whole model renders on the hologram layer, not just
    /// its root.
    /// </summary>
    void SetHologramLayer(GameObject Obj)
    {
        Obj.layer = WorldUtils.HologramLayer;

        for (int i = 0; i < Obj.transform.childCount; i++)
        {
            SetHologramLayer(Obj.transform.GetChild(i).gameObject);
        }
    }
    #endregion
}
