/*
 * Extra settings for the rhino, kept on the same object as its EnemySettings, which
 * RequireComponent guarantees. RhinoController reads the charge-attack sound from here, and the
 * name is returned, or null when no clip is assigned. Init ignores its arguments and only caches
 * that EnemySettings.
 */
using AL.SoundManager;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(EnemySettings))]
public class RhinoSubsetting : BaseSubsettings
{
    [Header("Enemy Sounds")]
    [SerializeField]
    private AudioClip _onChargeAttackSound;

    public string onChargeAttackSound
    {
        get
        {
            return (!(_onChargeAttackSound == null)) ? _onChargeAttackSound.name : null;
        }
    }

    public EnemySettings enemySettings { get; private set; }

    public override void Init(BaseSettings baseSettings, Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        enemySettings = GetComponent<EnemySettings>();
    }
}
