using UnityEngine;

/// <summary>
/// Rotates the game object using unscaled time.
/// </summary>
public class RotateGameObjectUnscaledTime : MonoBehaviour {
    public float rot_speed_x;
    public float rot_speed_y;
    public float rot_speed_z;
    public bool local;

    /// <summary>
    /// Unscaled time keeps it spinning when Time.timeScale is 0. It also keeps spinning during
    /// loading or saving.
    /// </summary>
    private void Update() {
        transform.Rotate(Time.unscaledDeltaTime * new Vector3(rot_speed_x, rot_speed_y, rot_speed_z), local == false ? Space.World : Space.Self);
    }
}
