/*
 * Tracks a component's current and maximum health, clamps changes to the range 0 to max, and
 * announces them through C# events and inspector UnityEvents. Damage and Heal go through the
 * private SetHealthValue. It fires damaged or healed first, then the range and isDamaged
 * notifications, then the value event, and finally death when health reaches zero. Health ranges
 * split the health ratio into bands by ascending upper limits, and moving into a new band fires
 * that band's onRangeEnter. OnEnable refills health through Reset.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class Health : MonoBehaviour {

    /// <summary>
    /// One band of the health ratio. It covers ratios above the previous band's upperLimit up to
    /// its own, and onRangeEnter fires when the ratio moves into it.
    /// </summary>
    [Serializable]
    public class HealthRange {
        public UnityEngine.Events.UnityEvent onRangeEnter;
        [Range(0.0f, 1.0f)]
        public float upperLimit;
    }

    [SerializeField]
    float maxHealth = 1.0f;
    [SerializeField]
    float health = 1.0f;

    event Action<float> _healthValueChanged;
    public event Action<float> healthValueChanged {
        add {
            _healthValueChanged += value;
        }
        remove {
            _healthValueChanged -= value;
        }
    }

    event Action<float> _damaged;
    public event Action<float> damaged {
        add {
            _damaged += value;
        }
        remove {
            _damaged -= value;
        }
    }

    event Action<float> _healed;
    public event Action<float> healed {
        add {
            _healed += value;
        }
        remove {
            _healed -= value;
        }
    }

    event Action _died;
    public event Action died {
        add {
            _died += value;
        }
        remove {
            _died -= value;
        }
    }

    event Action<bool> _isDamagedChanged;
    public event Action<bool> isDamagedChanged {
        add {
            _isDamagedChanged += value;
        }
        remove {
            _isDamagedChanged -= value;
        }
    }

    [Header("Events")]
    public UnityEngine.Events.UnityEvent onReset;
    public UnityEngine.Events.UnityEvent onDamaged;
    public UnityEngine.Events.UnityEvent onHealed;
    public UnityEngine.Events.UnityEvent onDied;
    public HealthRange[] healthRanges;

    public DamageModifier damageModifier {
        get;
        set;
    }

    /// <summary>
    /// Blocks only decreases made through Damage or Heal; the public SetHealthValue can still lower
    /// health while this is set.
    /// </summary>
    public bool isInvulnerable {
        get;
        set;
    }

    void Awake() {
        int i = 0;
        float limit = 0.0f;
        // Raises any upper limit that is below the one before it, so limits never decrease. The
        // last limit is then forced to 1.0 so every ratio falls in some band. For example, limits
        // 0.3, 0.2, 0.8 become 0.3, 0.3, 1.0.
        foreach (var healthRange in healthRanges) {
            if (healthRange.upperLimit < limit ) {
                healthRange.upperLimit = limit;
            }
            limit = healthRange.upperLimit;
            i++;
        }

        if (healthRanges != null && healthRanges.Length > 0) {
            healthRanges[healthRanges.Length - 1].upperLimit = 1.0f;
        }
    }

    void OnEnable() {
        this.Reset();
    }

    public void Reset() {
        float prevHealth = health;
        health = maxHealth;
        this.onReset.Invoke();
        // onReset always fires, but the range and value events fire only when health actually
        // changed, so not when health was already full.
        if (prevHealth != maxHealth) {
            if (healthRanges != null && healthRanges.Length > 0) {
                healthRanges[GetRangeIndex(HealthRatio())].onRangeEnter.Invoke();
            }
            if (_healthValueChanged != null) {
                _healthValueChanged(health);
            }
        }
    }

    public float HealthValue() {
        return health;
    }

    public void SetHealthValue(float value) {
        SetHealthValue(value, false);
    }

    public float MaxHealthValue() {
        return maxHealth;
    }

    public void SetMaxHealthValue(float value) {
        if (value != maxHealth) {
            float prevHealthRatio = this.HealthRatio();
            // Health is clamped to the new maximum before the maximum is stored, so lowering max
            // from 10 to 6 with health 8 leaves health at 6. The ratio taken above lets the range
            // and isDamaged events compare the before and after states.
            health = Mathf.Clamp(health, 0.0f, value);
            maxHealth = value;
            InvokeEventsOnHealthChange(prevHealthRatio);
        }
    }

    public float HealthRatio() {
        // Returning 0 for a dead unit also avoids dividing by a zero maxHealth.
        if (IsAlive()) {
            return health / maxHealth;
        } else {
            return 0.0f;
        }
    }

    public void Damage(Damage damage) {
        Damage(damage.GetModifiedAmount(damageModifier));
    }

    public void Damage(float amount) {
        // Zero or negative amounts are ignored, so damage cannot heal and healing cannot hurt.
        if (amount > 0.0f) {
            this.SetHealthValue(this.health - amount, true);
        }
    }

    public void Heal(float amount) {
        if (amount > 0.0f) {
            this.SetHealthValue(this.health + amount, true);
        }
    }

    public bool IsAlive() {
        return (health > 0.0f && maxHealth > 0.0f);
    }

    public bool IsDamaged() {
        // A zero maximum counts as damaged even though health equals it.
        return (health < maxHealth || maxHealth == 0.0f);
    }

    public int GetRangeIndex() {
        return GetRangeIndex(HealthRatio());
    }
    public HealthRange GetRange() {
        var index = GetRangeIndex();
        // GetRangeIndex gives -1 for an empty healthRanges array, which is the only case that
        // returns null here.
        if (0 <= index) {
            return healthRanges[index];
        }
        return null;
    }

    private void SetHealthValue(float value, bool damageOrHeal) {
        // Once health or max is zero nothing changes here, so a dead unit can be neither damaged
        // nor healed until Reset.
        if (IsAlive()) {
            if (damageOrHeal && isInvulnerable && value < health) {
                return;
            }
            float prevHealth = health;
            // Clamping puts overkill damage at 0 and overheal at maxHealth. A value that ends up
            // unchanged fires no events.
            float effectiveValue = Mathf.Clamp(value, 0.0f, maxHealth);
            if (effectiveValue != health) {
                float prevHealthRatio = this.HealthRatio();
                // Health is assigned before any event, so handlers that read HealthValue or
                // HealthRatio see the new value.
                health = effectiveValue;
                if (damageOrHeal) {
                    if (effectiveValue < prevHealth) {
                        if (_damaged != null) {
                            // The damaged delta is negative: going from 10 to 7 passes -3.
                            _damaged(effectiveValue - prevHealth);
                        }
                        this.onDamaged.Invoke();
                    } else if (prevHealth < effectiveValue) {
                        if (_healed != null) {
                            // The healed delta is positive: going from 7 to 10 passes 3.
                            _healed(effectiveValue - prevHealth);
                        }
                        this.onHealed.Invoke();
                    }
                }
                InvokeEventsOnHealthChange(prevHealthRatio);
                if (_healthValueChanged != null) {
                    _healthValueChanged(health);
                }
                // The IsAlive guard stops every later call, so the death events fire at most once
                // until Reset.
                if (health == 0.0f) {
                    if (_died != null) {
                        _died();
                    }
                    this.onDied.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Returns the first band whose upper limit is at least the ratio, falls back to the last band,
    /// and returns -1 when there are no bands. For example, limits 0.3 and 1.0 give index 0 for 0.3
    /// and index 1 for 0.31.
    /// </summary>
    private int GetRangeIndex(float ratio) {
        int index = -1;
        foreach (var healthRange in healthRanges) {
            index += 1;
            if (ratio <= healthRange.upperLimit) {
                break;
            }
        }
        return index;
    }

    private void InvokeEventsOnHealthChange(float prevHealthRatio) {
        float ratio = HealthRatio();
        if (prevHealthRatio != ratio) {
            if (_isDamagedChanged != null) {
                // isDamagedChanged fires true only when leaving a full ratio of 1.0, and false
                // only when coming back to 1.0 or above from below it.
                if (prevHealthRatio == 1.0f) {
                    if (ratio < 1.0f) {
                        _isDamagedChanged(true);
                    }
                } else if (ratio >= 1.0f) {
                    _isDamagedChanged(false);
                }
            }
            if (healthRanges != null && healthRanges.Length > 0) {
                int prevIndex = GetRangeIndex(prevHealthRatio);
                int index = GetRangeIndex(ratio);
                // Only a change of band fires onRangeEnter, so moves inside one band stay silent.
                if (prevIndex != index) {
                    healthRanges[index].onRangeEnter.Invoke();
                }
            }
        }

    }

}
