/*
 * Runs a RotateGameObject and a UVTextureAnimator only while a renderer on this object is visible.
 * Start looks both up once and disables them straight away, and the visibility messages then
 * enable and disable them again. Each component is checked on its own, so either can be missing
 * without affecting the other.
 */
using UnityEngine;

public class LokvanjVisibilityToggler : MonoBehaviour
{
    public GameObject rotatorGameObject;
    public GameObject uvAnimatorGameObject;

    RotateGameObject rotator;
    UVTextureAnimator uvAnimator;

    void Start()
    {
        if (rotatorGameObject != null)
        {
            rotator = rotatorGameObject.GetComponent<RotateGameObject>();
        }

        if (uvAnimatorGameObject != null)
        {
            uvAnimator = uvAnimatorGameObject.GetComponent<UVTextureAnimator>();
        }

        if (rotator != null)
        {
            rotator.enabled = false;
        }

        if (uvAnimator != null)
        {
            uvAnimator.enabled = false;
        }
    }

    public void OnBecameVisible()
    {
        if (rotator != null)
        {
            rotator.enabled = true;
        }

        if (uvAnimator != null)
        {
            uvAnimator.enabled = true;
        }
    }

    public void OnBecameInvisible()
    {
        if (rotator != null)
        {
            rotator.enabled = false;
        }

        if (uvAnimator != null)
        {
            uvAnimator.enabled = false;
        }
    }
}
