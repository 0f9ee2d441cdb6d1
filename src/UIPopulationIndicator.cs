/*
 * Maps a 0..1 value onto a fill range and a symmetric needle rotation.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPopulationIndicator : MonoBehaviour
{
    public Image imgFill;

    public RectTransform rotationTarget;

    public float minFill = 0.087f;

    public float maxFill = 0.915f;

    public float maxAngle = 148f;

    public void slider_OnValueChanged(float value)
    {
        value = Mathf.Clamp(value, 0f, 1f);
        imgFill.fillAmount = value * (maxFill - minFill) + minFill;
        // Worked example: 0 gives -148 degrees, 0.5 gives 0 degrees and a fill of about 0.501, and
        // 1 gives +148 degrees.
        rotationTarget.rotation = Quaternion.Euler(0f, 0f, value * maxAngle * 2f - maxAngle);
    }
}
