/*
 * Exposes a health bar's fill as a ratio stored directly in the referenced Slider's value.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour {

    [SerializeField]
    private Slider _sliHealth = null;

    public float ratio {
        get {
            return _sliHealth.value;
        }
        set {
            _sliHealth.value = value;
        }
    }

    void Awake() {
    }
}
