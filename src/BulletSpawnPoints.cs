/*
 * Finds the child transforms named Bullet_Spawn_N once at construction, stores each in slot N − 1,
 * and answers lookups by that 1-based number.
 */
using System;
using System.Text.RegularExpressions;
using Extensions.UnityEngine;
using UnityEngine;
using Random = System.Random;

public class BulletSpawnPoints
{
    private GameObject gameObject;
    private Transform[] bulletSpawns;

    private const string BULLET_SPAWN_NAME_PATTERN = @"^Bullet_Spawn_(\d+)$";
    private const int BULLET_SPAWN_NAME_PATTERN_INDEX_GROUP_INDEX = 1;

    public BulletSpawnPoints(GameObject gameObject)
    {
        this.gameObject = gameObject;

        FindBulletSpawns();

    }

    public Transform GetBulletSpawnPoint(int index)
    {
        // Numbers are 1-based: index 1 reads slot 0, while 0 or anything above the match count
        // returns null.
        int arrIndex = index - 1;

        if (0 <= arrIndex && arrIndex < bulletSpawns.Length)
        {
            return bulletSpawns[arrIndex];
        }
        return null;
    }
    
    private void FindBulletSpawns()
    {
        Transform root = gameObject.transform;
        if (root == null)
        {
            bulletSpawns = new Transform[0];
            return;
        }

        Regex regex = new Regex(BULLET_SPAWN_NAME_PATTERN);

        Transform[] matched = root.FindTransformsInChildren(regex);

        // The array is sized by the match count, so numbers must run from 1 without gaps; with
        // Bullet_Spawn_1, _2 and _5, slot 2 stays null and _5 is dropped.
        bulletSpawns = new Transform[matched.Length];

        for (int i = 0; i < matched.Length; i++)
        {
            Transform transform = matched[i];

            int index = GetRegexIntValue(transform.name, regex, BULLET_SPAWN_NAME_PATTERN_INDEX_GROUP_INDEX) - 1;

            if (0 <= index && index < bulletSpawns.Length)
            {
                bulletSpawns[index] = transform;
            }
        }
    }
    
    private int GetRegexIntValue(string name, Regex regex, int group)
    {
        Match match = regex.Match(name);
        string value = match.Groups[group].Value;

        if (int.TryParse(value, out int result))
        {
            return result;
        }

        // A value that fails to parse (for example, too large for int) yields -1, becoming -2
        // after the caller's subtraction, which the range check rejects.
        return - 1;
    }
}
