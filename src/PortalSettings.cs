/*
 * Configures a portal building: sound names for each of four stages, the parts built with
 * resources over time, the influences that apply once the portal is activated, the final-battle
 * countdown and the minimum gap between missing-resource alerts. InitInternal runs the base
 * initialization first. It then derives each part's per-second construction speed from its cost
 * and time, and clamps the countdown at zero. Collections are exposed as IEnumerable over the
 * serialized arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

public class PortalSettings : BuildingSettings
{
    [Header("Portal sounds")]
    [SerializeField]
    private AudioClip _stage1CompleteSound;
    [SerializeField]
    private AudioClip _stage2CompleteSound;
    [SerializeField]
    private AudioClip _stage3CompleteSound;
    [SerializeField]
    private AudioClip _stage4CompleteSound;
    [SerializeField]
    private AudioClip _stage1PoweredSound;
    [SerializeField]
    private AudioClip _stage2PoweredSound;
    [SerializeField]
    private AudioClip _stage3PoweredSound;
    [SerializeField]
    private AudioClip _stage4PoweredSound;
    [SerializeField]
    private AudioClip _stagePoweredSound;
    [SerializeField]
    private AudioClip _portaActiveSound;

    public string stage1CompleteSound
    {
        get { return _stage1CompleteSound != null ? _stage1CompleteSound.name : null; }
    }

    public string stage2CompleteSound
    {
        get { return _stage2CompleteSound != null ? _stage2CompleteSound.name : null; }
    }

    public string stage3CompleteSound
    {
        get { return _stage3CompleteSound != null ? _stage3CompleteSound.name : null; }
    }

    public string stage4CompleteSound
    {
        get { return _stage4CompleteSound != null ? _stage4CompleteSound.name : null; }
    }

    public string stage1PoweredSound
    {
        get { return _stage1PoweredSound != null ? _stage1PoweredSound.name : null; }
    }

    public string stage2PoweredSound
    {
        get { return _stage2PoweredSound != null ? _stage2PoweredSound.name : null; }
    }

    public string stage3PoweredSound
    {
        get { return _stage3PoweredSound != null ? _stage3PoweredSound.name : null; }
    }

    public string stage4PoweredSound
    {
        get { return _stage4PoweredSound != null ? _stage4PoweredSound.name : null; }
    }

    public string stagePoweredSound
    {
        get { return _stagePoweredSound != null ? _stagePoweredSound.name : null; }
    }

    public string portaActiveSound
    {
        get { return _portaActiveSound != null ? _portaActiveSound.name : null; }
    }

    /// <summary>
    /// One buildable portal part, tied to a collectable resource type, whose total construction
    /// cost is spread over a construction time in seconds.
    /// </summary>
    [Serializable]
    public class Part
    {
        [SerializeField]
        private GameResources.CollectableResourceType _resourceType;

        [SerializeField]
        private Sprite _icon;

        [Header("Construction")]
        [SerializeField]
        private string _localizationKey = string.Empty;

        [SerializeField]
        private UsableResources _constructionCost = UsableResources.zero;

        [SerializeField]
        public int _constructionTimeInSec = 1;

        /// <summary>
        /// Not serialized; it holds zero until Init has run.
        /// </summary>
        private UsableResources _constructionSpeedPerSec = UsableResources.zero;

        public GameResources.CollectableResourceType resourceType { get{ return _resourceType; } }
        /// <summary>
        /// Builds the key from the UnitNames/ prefix and performs a fresh lookup on every access.
        /// </summary>
        public string localizedName { get{ return ScriptLocalization.Get(string.Format("UnitNames/{0}", _localizationKey)); } }
        public Sprite icon { get{ return _icon; } }
        public UsableResources constructionCost { get{ return _constructionCost; } }
        public float constructionTime { get{ return _constructionTimeInSec; } }
        public UsableResources constructionSpeedPerSec { get{ return _constructionSpeedPerSec; } }

        /// <summary>
        /// Derives the per-second spend as cost divided by time, so a cost of 120 over 60 seconds
        /// gives 2 per second. Any of resources A, B and C that comes out NaN or not positive is
        /// replaced by 1. A zero cost is one such case, so the rate for those three never stays at
        /// zero.
        /// </summary>
        public void Init()
        {
            _constructionSpeedPerSec = _constructionCost / constructionTime;
            if (float.IsNaN(_constructionSpeedPerSec.resourceA) || _constructionSpeedPerSec.resourceA <= 0)
            {
                _constructionSpeedPerSec.resourceA = 1;
            }
            if (float.IsNaN(_constructionSpeedPerSec.resourceB) || _constructionSpeedPerSec.resourceB <= 0)
            {
                _constructionSpeedPerSec.resourceB = 1;
            }
            if (float.IsNaN(_constructionSpeedPerSec.resourceC) || _constructionSpeedPerSec.resourceC <= 0)
            {
                _constructionSpeedPerSec.resourceC = 1;
            }
        }
    }

    [Header("Parts")]
    [SerializeField]
    private Part[] _parts;

    [Header("Extra icons")]
    [SerializeField]
    private Sprite _disabled4StageIcon;

    [Header("Influences when activated")]
    [SerializeField]
    private StructureInfluenceType[] _activatedEssentialInfluencesIn = new StructureInfluenceType[0];
    /// <summary>
    /// By default only Repair is accepted as a non-essential incoming influence once the portal is
    /// activated.
    /// </summary>
    [SerializeField]
    private StructureInfluenceType[] _activatedNonessentialInfluencesIn = new[]{StructureInfluenceType.Repair};
    [SerializeField]
    private StructureInfluenceOut[] _activatedInfluencesOut = new StructureInfluenceOut[0];

    [Header("Active (Final battle)")]
    [SerializeField]
    private float _activeCountdownInSec = 5 * 60;

    [Tooltip("Minimum delay between two insuficient resources alerts in seconds.")]
    [SerializeField]
    [Header("Messages")]
    private int _missingResourcesAlertTime = 300;

    public IEnumerable<StructureInfluenceType> activatedEssentialInfluencesIn { get{ return _activatedEssentialInfluencesIn; } }
    public IEnumerable<StructureInfluenceType> activatedNonessentialInfluencesIn { get{ return _activatedNonessentialInfluencesIn; } }
    public IEnumerable<StructureInfluenceOut> activatedInfluencesOut { get{ return _activatedInfluencesOut; } }

    public IEnumerable<Part> parts { get{ return _parts; } }

    public float activeCountdown { get{ return _activeCountdownInSec; } }
    public int missingResourcesAlertTime { get{ return _missingResourcesAlertTime; } }

    public Sprite disabled4StageIcon { get{ return _disabled4StageIcon; } }

    /// <summary>
    /// Runs the base initialization first, then has every part compute its construction speed.
    /// _parts must be assigned, because its Length is read directly.
    /// </summary>
    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        base.InitInternal(prefabToInstanceDict);

        for (var partIndex = 0; partIndex < _parts.Length; partIndex++)
        {
            _parts[partIndex].Init();
        }

        // Keeps a negative inspector value from reaching activeCountdown; for example, -10 becomes
        // 0.
        _activeCountdownInSec = Mathf.Max(0, _activeCountdownInSec);
    }
}
