/*
 * Spins the object by the given degrees per second around each axis, in world or self space
 * depending on local, and pauses while loading or saving. ResetRotation sets the world rotation to
 * identity.
 */
using UnityEngine;

/// <summary>
/// Rotates the game object.
/// </summary>
public class RotateGameObject : MonoBehaviour {
    public float rot_speed_x;
    public float rot_speed_y;
    public float rot_speed_z;
    public bool local;

    private void Update() {
        if (GameLogic.isLoadingSaving) {
            return;
        }

        transform.Rotate(Time.deltaTime * new Vector3(rot_speed_x, rot_speed_y, rot_speed_z), local == false ? Space.World : Space.Self);
    }

    public void ResetRotation() {
        transform.rotation = Quaternion.identity;
    }
}
