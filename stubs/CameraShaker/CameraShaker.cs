// Stand-in for CameraShaker, an outside Unity camera-shake script that is not here. A shake keeps its
// strength, which dies away over the shake's duration; nothing moves on screen.
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
    public float DefaultDuration = 0.5f;

    /// <summary>Strength of the shake now: the last shake's magnitude, falling to 0 over DefaultDuration.</summary>
    public float CurrentMagnitude { get; private set; }
    float startMagnitude;
    float elapsed;

    public void DefaultShake(float magnitude)
    {
        startMagnitude = Mathf.Max(CurrentMagnitude, magnitude);
        CurrentMagnitude = startMagnitude;
        elapsed = 0f;
    }

    void Update()
    {
        if (CurrentMagnitude <= 0f)
            return;
        elapsed += Time.deltaTime;
        CurrentMagnitude = DefaultDuration > 0f ? startMagnitude * Mathf.Max(0f, 1f - elapsed / DefaultDuration) : 0f;
    }
}
