/*
 * A serializable damage value that pairs a type key with an amount. It can be scaled by a float
 * from either side, and reduced through a DamageModifier's per-type factor.
 */
using System;
using UnityEngine;

[Serializable]
public struct Damage
{
    public string type;
    public float amount;

    public Damage(string type, float amount)
    {
        this.type = type;
        this.amount = amount;
    }

    public static Damage empty
    {
        get { return new Damage() { type = String.Empty, amount = 0 }; }
    }

    public static Damage operator *(Damage damage, float ratio)
    {
        return new Damage(damage.type, damage.amount * ratio);
    }

    public static Damage operator *(float ratio, Damage damage)
    {
        return damage * ratio;
    }

    public float GetModifiedAmount(DamageModifier modifier)
    {
        // With amount 10 and a factor of 0.5 this returns 5; a null modifier returns the amount
        // unchanged.
        if (modifier != null)
            return modifier.GetFactor(type) * amount;

        return amount;
    }
}
