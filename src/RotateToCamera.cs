/*
 * Turns the object every frame so its forward axis points along the line from the main camera
 * through the object. Each locked axis keeps its current Euler angle. It runs in LateUpdate and
 * pauses while loading or saving.
 */
using UnityEngine;

/// <summary>
/// Turns the object towards the camera.
/// </summary>
public class RotateToCamera : MonoBehaviour {
    public bool lock_x;
    public bool lock_y;
    public bool lock_z;
    public bool local;

    private void LateUpdate() {
        if (GameLogic.isLoadingSaving) {
            return;
        }

        var lookat_vector = this.transform.position - Camera.main.transform.position;
        if (local) {
            if (this.transform.parent != null) {
                // The direction is expressed in the parent's space so it can be applied as a local
                // rotation. Without a parent, the world direction is used as it is.
                lookat_vector = -this.transform.parent.InverseTransformDirection(-lookat_vector.normalized);
            }
            var lookAtRotation = Quaternion.LookRotation(lookat_vector);
            var final_euler = lookAtRotation.eulerAngles;
            var localRotationEuler = this.transform.localRotation.eulerAngles;

            this.transform.localRotation = Quaternion.Euler(lock_x ? localRotationEuler.x : final_euler.x,
                lock_y ? localRotationEuler.y : final_euler.y,
                lock_z ? localRotationEuler.z : final_euler.z);
        } else {
            var lookAtRotation = Quaternion.LookRotation(lookat_vector);
            var final_euler = lookAtRotation.eulerAngles;
            var rotationEuler = this.transform.rotation.eulerAngles;

            this.transform.rotation = Quaternion.Euler(lock_x ? rotationEuler.x : final_euler.x,
                lock_y ? rotationEuler.y : final_euler.y,
                lock_z ? rotationEuler.z : final_euler.z);
        }
    }
}
