/*
 * Moves the object back and forth along one axis between min and max with SmoothStep easing. A
 * progress value t between 0 and 1 advances at a rate set by speed and reverses at each end. The
 * value property reads and writes the chosen coordinate in local or world space. If the object is
 * found away from where t places it, Update clamps it into range and estimates t again from its
 * position.
 */
using UnityEngine;

/// <summary>
/// Moves the game object between min and max position.
/// </summary>
public class SpringGameObject : MonoBehaviour {
    public enum Direction { X, Y, Z }

    public Direction direction;
    public float min;
    public float max;
    public float speed;
    public bool local = true;
    public bool movingToMax = true;
    /// <summary>
    /// Eased progress, where 0 is min and 1 is max.
    /// </summary>
    private float t;

    public float value {
        get {
            switch (direction) {
                case Direction.X:
                    return local == true ? this.transform.localPosition.x : this.transform.position.x;
                case Direction.Y:
                    return local == true ? this.transform.localPosition.y : this.transform.position.y;
                case Direction.Z:
                    return local == true ? this.transform.localPosition.z : this.transform.position.z;
            }
            return local == true ? this.transform.localPosition.x : this.transform.position.x;
        }
        private set {
            Vector3 localPosition = this.transform.localPosition;
            Vector3 position = this.transform.position;

            switch (direction) {
                case Direction.X:
                    if (local) {
                        localPosition.x = value;
                    } else {
                        position.x = value;
                    }
                    break;
                case Direction.Y:
                    if (local) {
                        localPosition.y = value;
                    } else {
                        position.y = value;
                    }
                    break;
                case Direction.Z:
                    if (local) {
                        localPosition.z = value;
                    } else {
                        position.z = value;
                    }
                    break;
                default:
                    if (local) {
                        localPosition.x = value;
                    } else {
                        position.x = value;
                    }
                    break;
            }

            if (local) {
                this.transform.localPosition = localPosition;
            } else {
                this.transform.position = position;
            }
        }
    }

    private void Awake() {
        // Keeps min from exceeding max. If min was larger, both become max, and Update then never
        // moves the object because it requires min below max.
        min = Mathf.Min(min, max);

        if (speed <= 0f) {
            speed = 0.1f;
        }

        CheckInBounds();

        t = TApproximation();
    }

    private void OnEnable() {
        CheckInBounds();

        t = TApproximation();
    }

    private void Update() {
        if (GameLogic.isLoadingSaving) {
            return;
        }

        if (min < max) {
            if (value != Mathf.SmoothStep(min, max, t)) {
                CheckInBounds();

                // Set t
                t = TApproximation();
            }

            // Each leg takes (max - min) / speed seconds. For example, min 0, max 2 and speed 1
            // change t by 0.5 per second, so a leg lasts 2 seconds.
            float tIncrement = speed / (max - min);

            t += tIncrement * Time.deltaTime * (movingToMax == false ? -1 : 1);

            if (t <= 0f) {
                t = 0f;
                movingToMax = true;
            } else if (1f <= t) {
                t = 1f;
                movingToMax = false;
            }

            value = Mathf.SmoothStep(min, max, t);
        }
    }

    /// <summary>
    /// Gives the linear fraction of the current position, not an inverse of SmoothStep. For
    /// example, min 0, max 4 and value 1 give t 0.25, which SmoothStep maps to 0.625, so the next
    /// Update moves the object to about that point.
    /// </summary>
    private float TApproximation() {
        return Mathf.Abs(value - min) / (max - min);
    }

    private void CheckInBounds() {
        // Min Max by Clamp
        value = Mathf.Clamp(value, min, max);
    }
}
