using System;

/// <summary>
/// Something with hit points that can be damaged, healed and killed. The damage source is the
/// saveable object that dealt it (a shooter, the maintenance manager...), or null.
/// </summary>
public interface IHealth
{
    /// <summary>
    /// Raised with the new health value each time it changes.
    /// </summary>
    event Action<IHealth, float> healthValueChanged;

    /// <summary>
    /// Raised once when health reaches zero.
    /// </summary>
    event Action<IHealth> died;

    /// <summary>
    /// While true, damage is ignored.
    /// </summary>
    bool isInvulnerable { get; set; }

    float HealthValue();
    void SetHealthValue(float value);
    float MaxHealthValue();

    /// <summary>
    /// HealthValue / MaxHealthValue, 0 to 1.
    /// </summary>
    float HealthRatio();

    void Damage(Damage damage, ISaveLoad DamageSource = null);
    void Damage(float amount, ISaveLoad DamageSource = null);
    void Heal(float amount);

    bool IsAlive();
}
