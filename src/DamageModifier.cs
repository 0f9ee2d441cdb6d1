/*
 * Maps damage type strings to multiplying factors set in the inspector, with a fallback factor for
 * any type that is not listed.
 */
using System;
using UnityEngine;

[Serializable]
public class DamageModifier
{
    [Serializable]
    private struct DamageFactor
    {
        public string type;
        public float factor;

        public DamageFactor(string type, float factor)
        {
            this.type = type;
            this.factor = factor;
        }
    }

    [SerializeField]
    private float defaultDamageFactor = 1f;

    [SerializeField]
    private DamageFactor[] damageFactors = new DamageFactor[] { };

    public float GetFactor(string type)
    {
        // This is a linear scan with exact string matching, so the first matching entry wins and
        // any later duplicates are ignored.
        foreach (DamageFactor damageFactor in damageFactors)
        {
            if (type == damageFactor.type)
                return damageFactor.factor;
        }

        return defaultDamageFactor;
    }
}
