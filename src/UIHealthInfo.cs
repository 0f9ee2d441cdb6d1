/*
 * Shows a unit's health in a slider and two text fields, and keeps them current through the unit's
 * healthValueChanged event. SetUnit hands the unit, cast to IHealth, to SetHealth, which moves the
 * subscription from the old source to the new one and redraws. Every redraw goes through
 * UpdateHealthValues, which shows zeros when there is no health source.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIHealthInfo : UIUnitControlBlock
{
    [SerializeField]
    private Slider sliHealth;

    [SerializeField]
    private TMP_ColorGradient healthyGradient;
    [SerializeField]
    private TMP_ColorGradient woundedGradient;

    [SerializeField]
    private TextMeshProUGUI txtMaxHealth;
    [SerializeField]
    private TextMeshProUGUI txtCurrentHealth;

    IHealth health;

    private void Awake()
    {
        // Starts from the zeroed display so no stale values show before a unit is assigned.
        UpdateHealthValues(null);
    }

    public override void SetUnit(IUnit unit)
    {
        SetHealth(unit as IHealth);
    }

    void SetHealth(IHealth newHealth)
    {
        // Reassigning the same source is skipped, so the handler is never subscribed twice.
        if (newHealth != health)
        {
            if (health != null)
                health.healthValueChanged -= OnHealthValueChanged;

            health = newHealth;

            if (newHealth != null)
                newHealth.healthValueChanged += OnHealthValueChanged;

            UpdateHealthValues(newHealth);
        }
    }

    void OnHealthValueChanged(IHealth health, float value)
    {
        UpdateHealthValues(health);
    }

    private void UpdateHealthValues(IHealth health)
    {
        if (health != null)
        {
            sliHealth.value = health.HealthRatio();

            // Rounding up keeps a living unit from reading 0, e.g. 0.3 shows "1" and 12.2 shows
            // "13".
            txtCurrentHealth.text = Mathf.CeilToInt(health.HealthValue()).ToString("F0");
            txtMaxHealth.text = string.Format("/{0}", Mathf.CeilToInt(health.MaxHealthValue()));

            // Any health below maximum switches to the wounded gradient; exactly full uses the
            // healthy one.
            if (health.HealthValue() < health.MaxHealthValue())
            {
                txtCurrentHealth.colorGradientPreset = woundedGradient;
            }
            else
            {
                txtCurrentHealth.colorGradientPreset = healthyGradient;
            }
            
        }
        else
        {
            sliHealth.value = 0;
            txtCurrentHealth.text = "0";
            txtCurrentHealth.colorGradientPreset = healthyGradient;
            txtMaxHealth.text = string.Format("/{0}", 0);
        }
    }
}
