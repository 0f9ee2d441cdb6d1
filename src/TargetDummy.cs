/*
 * A target that always reports full health of 1 out of 1, is always alive and never damaged, and
 * ignores every damage, heal and health setter call. Its own game object serves as both the aim
 * target and the ITargetable game object.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
[AddComponentMenu("Scripts/<color=#22ccffff>Entity/Destructible/Target Dummy</color>")]
public class TargetDummy : MonoBehaviour, IHealth, ITargetable, ISaveLoad
{
    public event Action<IHealth, float> healthValueChanged;
    public event Action<IHealth> died;
    public event Action<IHealth, bool> isDamagedChanged;

    public bool isInvulnerable { get { return false; } set { } }

    public float HealthValue()
    {
        return 1f;
    }

    public void SetHealthValue(float value)
    {
       
    }

    public float MaxHealthValue()
    {
        return 1f;
    }

    public void SetMaxHealthValue(float value)
    {
        
    }

    public float HealthRatio()
    {
        return 1f;
    }

    public void Damage(Damage damage, ISaveLoad DamageSource = null)
    {
        
    }

    public void Damage(float amount, ISaveLoad DamageSource = null)
    {
        
    }

    public void Heal(float amount)
    {
        
    }

    public bool IsAlive()
    {
        return true;
    }

    public bool IsDamaged()
    {
        return false;
    }

    public GameObject aimTarget { get { return gameObject; } }

    public string targetTag { get { return ""; } }

    #region ISaveLoad Implementation

    /// <summary>
    /// Saves only the prefab name and asks the loader to skip this object, so LoadGame has nothing
    /// to restore.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Prefab(name);
        ctx.SkipOnLoad();
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        
    }
    #endregion ISaveLoad Implementation

    #region ITargetable Implementation

    GameObject ITargetable.gameObject
    {
        get { return gameObject; }
    }
    #endregion ITargetable Implementation
} // class TargetDummy
