/*
 * Drives level-based visibility of a model's parts. Children whose names end in Upgrade_N, and
 * optionally children named Bullet_Spawn_L_I, are collected, sorted by level and hidden by zeroing
 * their local scale. SetLevel clamps the requested level, hides the parts for the old level and
 * scales the new level's parts back to one. Cached offsets point at the first list entry of the
 * current level, and every lookup walks forward from there until the level changes, so the lists
 * must stay sorted. Bullet spawn queries for the current level fall back to the model root.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using static Extensions.UnityEngine.TransformExtensions;

public class ModelUpgradeManager
{
    Transform modelTransform;

    public ModelUpgradeManager(GameObject gameObject, EOptions options)
    {
        this.options = options;
        this.modelTransform = gameObject.transform;

        // Find weapon upgrades
        FindUpgrades();

        // Find bullet spawn points
        if ((options & EOptions.BulletSpawns) == EOptions.BulletSpawns)
        {
            FindBulletSpawns();
        }

        // Check weapon bullet spawn count
        if (upgradeList.Length == 0 || (bulletSpawnList != null && bulletSpawnList.Length == 0))
        {
            maxLevel = 0;
        }
        else
        {
            // The list is sorted ascending, so its last entry holds the highest level.
            int upgradeLevel = upgradeList[upgradeList.Length - 1].level;
            if(bulletSpawnList == null)
            {
                maxLevel = upgradeLevel;
            }
            else
            {
                int bulletSpawnLevel = bulletSpawnList[bulletSpawnList.Length - 1].level;
                maxLevel = Mathf.Min(upgradeLevel, bulletSpawnLevel);
            }
        }

        // Set default level
        level = -1;
        // Everything is hidden first. The level starts at -1 so that SetLevel(0) counts as a
        // change and shows level 0, while skipping the hide of a previous level.
        HideAllLevelTransforms();
        SetLevel(0);
    }

    // level [0..maxLevel]
    public int level { get; private set; }

    // maxLevel [0..math.Min(upgradeList.maxLevel, bulletSpawns.maxLevel)]
    public int maxLevel { get; private set; }

    public int maxWeaponIndex { get; private set; }

    public EOptions options
    {
        get; private set;
    }

    // Upgrades

    private const string UPGRADE_NAME_PATTERN = @"^.*Upgrade_(\d+)$";
    /// <summary>
    /// The upgrade pattern accepts any prefix before Upgrade_, so a name such as Turret_Upgrade_2
    /// gives level 2.
    /// </summary>
    private const int UPGRADE_NAME_PATTERN_LEVEL_GROUP_INDEX = 1;

    struct UpgradeData
    {
        public int level;
        public Transform transform;
    }

    UpgradeData[] upgradeList;

    void FindUpgrades()
    {
        var regex = new Regex(UPGRADE_NAME_PATTERN);
        var transforms = modelTransform.FindTransformsInChildren(regex);
        upgradeList = new UpgradeData[transforms.Length];

        for(int i = 0; i < transforms.Length; i++)
        {
            var tr = transforms[i];
            UpgradeData info;
            info.level = GetUpgradeLevel(tr.name, regex);
            info.transform = tr;
            upgradeList[i] = info;
        }

        // The offset lookups and the walks over each level depend on this ascending level order.
        Array.Sort(upgradeList, (a, b) => a.level - b.level);
    }

    // Bullet spawn points

    private const string BULLET_SPAWN_NAME_PATTERN = @"^Bullet_Spawn_(\d+)_(\d+)$";
    /// <summary>
    /// Bullet spawn names must match the pattern exactly, with the level and then the index; for
    /// example, Bullet_Spawn_1_0 is level 1, index 0.
    /// </summary>
    private const int BULLET_SPAWN_NAME_PATTERN_LEVEL_GROUP_INDEX = 1;
    private const int BULLET_SPAWN_NAME_PATTERN_INDEX_GROUP_INDEX = 2;

    struct BulletSpawnData
    {
        public int level;
        public int index;
        public Transform transform;
    }

    BulletSpawnData[] bulletSpawnList;

    void FindBulletSpawns()
    {
        var regex = new Regex(BULLET_SPAWN_NAME_PATTERN);
        var transforms = modelTransform.FindTransformsInChildren(regex);
        bulletSpawnList = new BulletSpawnData[transforms.Length];

        for (int i = 0; i < transforms.Length; i++)
        {
            var tr = transforms[i];
            BulletSpawnData info;
            info.level = GetBulletSpawnLevel(tr.name, regex);
            info.index = GetBulletSpawnIndex(tr.name, regex);
            info.transform = tr;
            bulletSpawnList[i] = info;
        }

        // Within a level, spawns are ordered by index.
        Array.Sort(bulletSpawnList, (a, b) =>
        {
            int cmp = a.level - b.level;
            if (cmp != 0) return cmp;
            return a.index - b.index;
        });
    }

    // Common

    int GetUpgradeLevel(string name, Regex regex)
    {
        return GetRegexIntValue(name, regex, UPGRADE_NAME_PATTERN_LEVEL_GROUP_INDEX);
    }

    int GetBulletSpawnLevel(string name, Regex regex)
    {
        return GetRegexIntValue(name, regex, BULLET_SPAWN_NAME_PATTERN_LEVEL_GROUP_INDEX);
    }

    int GetBulletSpawnIndex(string name, Regex regex)
    {
        return GetRegexIntValue(name, regex, BULLET_SPAWN_NAME_PATTERN_INDEX_GROUP_INDEX);
    }

    int GetRegexIntValue(string name, Regex regex, int group)
    {
        var match = regex.Match(name);
        var valueStr = match.Groups[group].Value;
        int value;
        // Returns -1 when the group holds nothing that parses as an int, such as a value too large
        // for int.
        if (int.TryParse(valueStr, out value))
            return value;
        return -1;
    }

    /// <summary>
    /// Returns the first position holding the level in the sorted list, or 0 when none does; for
    /// example, levels [0,0,1,2] and level 1 give 2.
    /// </summary>
    int GetUpgradeLevelOffset(int level)
    {
        for (int i = 0; i < upgradeList.Length; ++i)
        {
            if (upgradeList[i].level == level)
                return i;
        }
        return 0;
    }

    int GetBulletSpawnLevelOffset(int level)
    {
        if (bulletSpawnList != null)
        {
            for (int i = 0; i < bulletSpawnList.Length; ++i)
            {
                if (bulletSpawnList[i].level == level)
                    return i;
            }
        }
        return 0;
    }

    void HideAllLevelTransforms()
    {
        foreach (var info in upgradeList)
        {
            info.transform.localScale = Vector3.zero;
        }
        if (bulletSpawnList != null)
        {
            foreach (var info in bulletSpawnList)
            {
                info.transform.localScale = Vector3.zero;
            }
        }
    }

    void ShowCurrentLevelTransforms(bool show)
    {
        // Walks the contiguous entries for the current level from the cached offset and stops at
        // the first different level. When the level has no entries and the offset falls back to 0,
        // nothing changes unless entry 0 happens to match.
        for (int i = upgradeLevelOffset; i < upgradeList.Length; i++)
        {
            var info = upgradeList[i];
            if (info.level == level)
            {
                info.transform.localScale = show ? Vector3.one : Vector3.zero;
            }
            else
                break;
        }
        if(bulletSpawnList != null)
        {
            for (int i = bulletSpawnLevelOffset; i < bulletSpawnList.Length; ++i)
            {
                var info = bulletSpawnList[i];
                if (info.level == level)
                {
                    info.transform.localScale = show ? Vector3.one : Vector3.zero;
                }
                else
                    break;
            }
        }
    }

    int upgradeLevelOffset;
    int bulletSpawnLevelOffset;

    public void SetLevel(int newLevel)
    {
        // Example: with maxLevel 2, SetLevel(5) becomes 2 and SetLevel(-3) becomes 0; a request
        // that clamps to the current level does nothing.
        int clampedLevel = Mathf.Clamp(newLevel, 0, maxLevel);
        if (clampedLevel != level)
        {
            // The old level's parts are hidden before the level and offsets move, because
            // ShowCurrentLevelTransforms reads both.
            if (level >= 0)
                ShowCurrentLevelTransforms(false);
            level = clampedLevel;
            upgradeLevelOffset = GetUpgradeLevelOffset(level);
            if (bulletSpawnList != null)
            {
                bulletSpawnLevelOffset = GetBulletSpawnLevelOffset(level);
            }
            ShowCurrentLevelTransforms(true);
        }
    }

    // Additional API

    public int GetBulletSpawnCount()
    {
        // Counts the entries for the current level, so the result is 0 when bullet spawns were not
        // requested.
        int count = 0;
        if (bulletSpawnList != null)
        {
            for (int i = bulletSpawnLevelOffset; i < bulletSpawnList.Length; i++)
            {
                var info = bulletSpawnList[i];
                if (info.level == level)
                    count++;
                else
                    break;
            }
        }
        return count;
    }

    public Transform GetBulletSpawnPoint(int spawnPointIndex)
    {
        if (bulletSpawnList != null)
        {
            for (int i = bulletSpawnLevelOffset; i < bulletSpawnList.Length; i++)
            {
                var info = bulletSpawnList[i];
                if (info.level == level)
                {
                    if (info.index == spawnPointIndex)
                        return info.transform;
                }
                else
                    break;
            }
        }
        // Falls back to the model root when the index has no spawn at the current level or when
        // spawns were not requested.
        return modelTransform;
    }

    [System.Flags]
    public enum EOptions
    {
        Basic = 0,
        BulletSpawns = 1 << 0,
    }
}
