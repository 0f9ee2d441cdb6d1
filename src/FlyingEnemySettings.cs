/*
 * Extends the enemy settings with a flying-height variance and an optional flying sound, exposed
 * as the clip's name or null when no clip is assigned.
 */
using UnityEngine;

public class FlyingEnemySettings : EnemySettings
{
    [Header("Sounds")]
    [SerializeField]
    private AudioClip _flyingSound;

    [SerializeField]
    [Header("Flying")]
    private float _flyingHeightVariance = 2f;

    public float flyingHeightVariance
    {
        get
        {
            return _flyingHeightVariance;
        }
    }

    public string flyingSound
    {
        get
        {
            return (!(_flyingSound == null)) ? _flyingSound.name : null;
        }
    }
}
