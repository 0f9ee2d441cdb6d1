/*
 * Records the object's local and world pose in Awake. Each time the component is enabled it
 * reapplies one of them, chosen by local, so the object returns to its starting placement.
 */
using UnityEngine;

/// <summary>
/// Sets the original position and rotation on enable.
/// </summary>
public class ResetTransform : MonoBehaviour {

    public bool local = true;

    private Vector3 position;
    private Vector3 localPosition;
    private Quaternion rotation;
    private Quaternion localRotation;

    private void Awake() {
        position = transform.position;
        localPosition = transform.localPosition;
        rotation = transform.rotation;
        localRotation = transform.localRotation;
    }

    private void OnEnable() {
        if (local) {
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
        } else {
            transform.position = position;
            transform.rotation = rotation;
        }
    }
}
