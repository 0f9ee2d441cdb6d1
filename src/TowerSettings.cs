/*
 * Extends structure settings with tower upgrade unlocking, icons, attack tags and a fire sound,
 * and takes the tower's level data from the prefab's TowerController during GetPrefabSettings. The
 * stat methods turn those levels, plus maxHealth from the base class, into localized display
 * strings: GetStatNames and GetStatValues produce matching four-line blocks, and GetStatDescr
 * grades each stat as low, medium or high. Every stat method needs levels to be loaded first.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using System.Linq;

public class TowerSettings : StructureSettings
{
    [Header("Upgrades")]
    [SerializeField]
    bool _startTowerUpgradeUnlocked;
    [SerializeField]
    EResearch _researchUnlockTowerUpgrade;
    [SerializeField]
    Sprite _upgradedIcon;

    [Header("Progress")]
    [SerializeField]
    Sprite _progressDisabledIcon;

    [Header("Tags")]
    [SerializeField]
    [Tooltip("Empty list means that the tower attacks all tags.")]
    string[] _attackTargetTags;

    [Header("Tower Sounds")]
    [SerializeField]
    AudioClip _onFireSound;

    public TowerSettings() : base() { }

    // Readonly properties
    public bool startTowerUpgradeUnlocked => _startTowerUpgradeUnlocked;
    public EResearch researchUnlockTowerUpgrade => _researchUnlockTowerUpgrade;
    public Sprite upgradedIcon => _upgradedIcon;
    public Sprite progressDisableIcon => _progressDisabledIcon;
    public string[] attackTargetTags => _attackTargetTags;
    /// <summary>
    /// Gives the clip's name, or null when no clip is assigned.
    /// </summary>
    public string onFireSound => _onFireSound == null ? null : _onFireSound.name;

    public override Color MiniMapIconColor => commonStructureSettings.MiniMapIconTowersColor;
    
    // Tower levels

    public IEnumerable<TowerController.LevelData> levels { get; private set; }
    
    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        base.InitInternal(prefabToInstanceDict);
    }
    
    protected override void GetPrefabSettings()
    {
        base.GetPrefabSettings();
        TowerController towerController = prefab.GetComponent<TowerController>();
        levels = towerController.levels;
    }
    
    /// <summary>
    /// Only the first level is read, because of the break; with no levels the three entries stay
    /// null. N0 rounds to whole numbers with group separators, so a damage of 1250.4 shows as
    /// 1,250.
    /// </summary>
    public override string[] GetBaseStatsArray()
    {
        string[] array = new string[3];

        foreach( TowerController.LevelData levelData in levels )
        {
            array[0] = string.Format("{0} {1:N0}", ScriptLocalization.Get("Common/Damage"), levelData.maxDamage);
            array[1] = string.Format("{0} {1:N0}", ScriptLocalization.Get("Common/Range"), levelData.attackRangeRadius);
            array[2] = string.Format("{0} {1:N0}", ScriptLocalization.Get("Common/FireRate"), levelData.fireRate);
            break;
        }

        return array;
    }
    /// <summary>
    /// Same first-level values keyed by localized names; with no levels the dictionary is empty,
    /// and Add throws if two names localize to the same text.
    /// </summary>
    public override Dictionary<string, string> GetBaseStatsDictionary()
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();

        foreach( TowerController.LevelData levelData in levels )
        {
            dict.Add(ScriptLocalization.Get("Common/Damage"), string.Format("{0:N0}", levelData.maxDamage));
            dict.Add(ScriptLocalization.Get("Common/Range"), string.Format("{0:N0}", levelData.attackRangeRadius));
            dict.Add(ScriptLocalization.Get("Common/FireRate"), string.Format("{0:N0}", levelData.fireRate));
            break;
        }

        return dict;
    }
    /// <summary>
    /// Line order matches GetStatValues: health, damage, range, fire rate.
    /// </summary>
    public override string GetStatNames()
    {
        return string.Format("{0}\n{1}\n{2}\n{3}", ScriptLocalization.Get("Common/Health"), ScriptLocalization.Get("Common/Damage"),
            ScriptLocalization.Get("Common/Range"), ScriptLocalization.Get("Common/FireRate"));

    }
    /// <summary>
    /// Builds one line per stat; values across levels are joined by an arrow sprite tag, so damages
    /// 20 and 35 give 20, the tag, then 35. Health comes from maxHealth and does not change per
    /// level. With no levels all four lines are empty.
    /// </summary>
    public override string GetStatValues()
    {
        string health = string.Empty;
        string damage = string.Empty;
        string range = string.Empty;
        string fireRate = string.Empty;

        foreach( TowerController.LevelData levelData in levels )
        {
            if( health == string.Empty ) health = maxHealth.ToString("N0");

            if( damage == string.Empty ) damage = levelData.maxDamage.ToString("N0");
            else damage = string.Format("{0}<sprite=\"ArrowSprite\" index=0>{1:N0}", damage, levelData.maxDamage);

            if( range == string.Empty ) range = levelData.attackRangeRadius.ToString("N0");
            else range = string.Format("{0}<sprite=\"ArrowSprite\" index=0>{1:N0}", range, levelData.attackRangeRadius);

            // Every fire rate goes through PerMinute, so all levels are shown in the same unit.
            if( fireRate == string.Empty ) fireRate = levelData.fireRate.PerMinute();
            else fireRate = string.Format("{0}<sprite=\"ArrowSprite\" index=0>{1}", fireRate, levelData.fireRate.PerMinute());
        }

        return string.Format("{0}\n{1}\n{2}\n{3}", health, damage, range, fireRate);
    }
    public override string GetStatDescr()
    {
        // First throws when levels is empty.
        TowerController.LevelData levelData = levels.First();
        // Each threshold is the lowest value of the next grade: maxHealth 99 is Low, 100 is
        // Medium, 140 is High; the other stats follow the same pattern with their own limits.
        string HP = maxHealth < 100 ? ScriptLocalization.Get("Common/Low")
            : maxHealth < 140 ? ScriptLocalization.Get("Common/Medium") : ScriptLocalization.Get("Common/High");

        string damage = levelData.maxDamage < 20 ? ScriptLocalization.Get("Common/Low")
            : levelData.maxDamage < 50 ? ScriptLocalization.Get("Common/Medium") : ScriptLocalization.Get("Common/High");

        string range = levelData.attackRangeRadius < 60 ? ScriptLocalization.Get("Common/Low")
            : levelData.attackRangeRadius < 85 ? ScriptLocalization.Get("Common/Medium") : ScriptLocalization.Get("Common/High");

        // Fire rate is graded on the raw value, not on the per-minute text shown by GetStatValues.
        string fireRate = levelData.fireRate < 14 ? ScriptLocalization.Get("Common/Low")
            : levelData.fireRate < 18 ? ScriptLocalization.Get("Common/Medium") : ScriptLocalization.Get("Common/High");

        return string.Format("{0}\n{1}\n{2}\n{3}", HP, damage, range, fireRate);
    }
}
