/*
 * Pins the object to the world pose it had when last enabled, reapplying it every frame except
 * while loading or saving.
 */
using UnityEngine;

public class KeepPositionAndRotation : MonoBehaviour {
    private Vector3 position;
    private Quaternion rotation;

    private void OnEnable() {
        position = transform.position;
        rotation = transform.rotation;
    }

    private void Update() {
        if (GameLogic.isLoadingSaving) {
            return;
        }

        transform.position = position;
        transform.rotation = rotation;
    }
}
