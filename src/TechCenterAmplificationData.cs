/*
 * Describes one amplification a tech center can deploy: its prefab, icons, localization key,
 * resource cost, deployment time and the structures tied to it. Init is run from
 * TechCenterSubsettings. It fetches a pool for the prefab, clamps the cost and time, and swaps
 * each listed structure for the result of baseSettings.Resolve.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class TechCenterAmplificationData
{
    [SerializeField] private ETechCenterAmplification _Amplification;
    [SerializeField] private GameObject _prefab;
    [SerializeField] private Sprite _icon;
    [SerializeField] private Sprite _smallIcon;
    [SerializeField] private string _localizationKey = string.Empty;
    [SerializeField] private UsableResources _deploymentCost = UsableResources.zero;
    /// <summary>
    /// Read by TechCenterController as the total duration of a deployment; Init clamps it so it is
    /// never negative.
    /// </summary>
    [SerializeField] private float _deploymentTimeInSec = 1.0f;
    [SerializeField] private StructureSettings[] _StructuresList = new StructureSettings[0];


    public ETechCenterAmplification Amplification { get { return _Amplification; } }
    public GameObject prefab { get { return _prefab; } }
    public string localizedName { get { return ScriptLocalization.Get(string.Format("UnitNames/{0}", _localizationKey)); } }
    public Sprite icon { get { return _icon; } }
    public Sprite smallIcon { get { return _smallIcon; } }
    public UsableResources deploymentCost { get { return _deploymentCost; } }
    public float deploymentTime { get { return _deploymentTimeInSec; } }
    public IEnumerable<StructureSettings> Structures {get {return _StructuresList;}}
    public Pool prefabPool { get; private set; }

    /// <summary>
    /// The pool is requested only when a prefab is set and a PoolManager exists; otherwise
    /// prefabPool stays null and the controller skips showing a model.
    /// </summary>
    public void Init(Scene scene, TechCenterSubsettings techCenterSubsettings, BaseSettings baseSettings, Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        if (prefab != null && PoolManager.instanceExists)
        {
            prefabPool = PoolManager.instance.GetPool(scene, prefab);
        }

        // Turns a null key into an empty string, so localizedName formats "UnitNames/" rather than
        // working from null.
        if (string.IsNullOrEmpty(_localizationKey))
        {
            _localizationKey = string.Empty;
        }
        // Passes the cost and UsableResources.zero through EachMax, which keeps the cost from
        // going below zero.
        _deploymentCost = UsableResources.EachMax(UsableResources.zero, _deploymentCost);
        // Clamps the duration at zero; for example, an inspector value of -2 becomes 0.
        _deploymentTimeInSec = Mathf.Max(0.0f, _deploymentTimeInSec);

        
        // Each entry is passed with prefabToInstanceDict to baseSettings.Resolve and overwritten
        // in place. After Init, Structures yields the resolved entries rather than the serialized
        // ones.
        if(_StructuresList != null)
        {
            for (int i = 0; i < _StructuresList.Length; i++)
            {
                _StructuresList[i] = baseSettings.Resolve<StructureSettings>(prefabToInstanceDict, _StructuresList[i]);
            }
            
        }
        
    }
}
