/*
 * Pulses a UI Image's alpha between disabledAlpha and enabledAlpha while the component is enabled.
 * OnEnable starts at the dim end, Update moves a signed offset through each cycle, and
 * StopBlinking lets the current cycle finish before the component disables itself.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageBlink : MonoBehaviour
{
    [Range(0, 1)]
    public float disabledAlpha;

    Image image;

    /// <summary>
    /// Signed offset from enabledAlpha, kept between minus and plus the span: negative while
    /// brightening, positive while dimming.
    /// </summary>
    float currentAlphaModifier;

    /// <summary>
    /// Halts blinking process when it returns to disabled alpha value
    /// </summary>
    bool stop;
    [Tooltip("Time from disabled alpha value to alpha value of 1")]
    public float speed = 1;
    [Range(0, 1)]
    public float enabledAlpha = 1;

    void Awake()
    {
        image = GetComponent<Image>();
    }

    void OnEnable()
    {
        SetAlpha(disabledAlpha);
        var activeAmount = enabledAlpha - disabledAlpha;
        currentAlphaModifier = -activeAmount;
    }

    void Update()
    {
        var activeAmount = enabledAlpha - disabledAlpha;

        if (stop && currentAlphaModifier == -activeAmount)
        {
            enabled = false;
            return;
        }

        // A zero or negative span leaves alpha untouched.
        if (activeAmount > 0)
        {
            // For example, with alphas 0.2 and 1 and speed 1, a 0.5 second frame adds 0.4, moving
            // the offset from -0.8 to -0.4 and alpha from 0.2 to 0.6.
            var value = (Time.deltaTime / this.speed) * activeAmount;

            currentAlphaModifier += value;

            while (activeAmount < currentAlphaModifier)
            {
                if (!stop)
                {
                    // Past the dim end, wrap back one full cycle.
                    currentAlphaModifier -= 2 * activeAmount;
                }
                else
                {
                    SetAlpha(disabledAlpha);
                    enabled = false;
                    return;
                }
            }

            if (currentAlphaModifier < 0)
                SetAlpha(enabledAlpha + currentAlphaModifier);
            else
                SetAlpha(enabledAlpha - currentAlphaModifier);
        }
    }

    void OnDisable()
    {
        SetAlpha(disabledAlpha);
        stop = false;
    }


    void SetAlpha(float alpha)
    {
        image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
    }

    /// <summary>
    /// call this to start flashing
    /// </summary>
    public void StartBlinking()
    {
        stop = false;
        enabled = true;
    }

    /// <summary>
    /// call this to stop flashing
    /// </summary>
    public void StopBlinking()
    {
        stop = true;
    }
}
