/*
 * Switches up to two cached Animator components on when a renderer on this object becomes visible
 * to any camera, and off when it becomes invisible, through Unity's OnBecameVisible and
 * OnBecameInvisible messages.
 */
using UnityEngine;

public class AnimatorVisibilityToggler : MonoBehaviour
{
    public GameObject gameObjectWithAnimator;
    public GameObject gameObjectWithAnimator2;
    Animator anim;
    Animator anim2;
    void Start()
    {
        if (gameObjectWithAnimator != null)
        {
            anim = gameObjectWithAnimator.GetComponent<Animator>();
        }

        if (gameObjectWithAnimator2 != null)
        {
            anim2 = gameObjectWithAnimator2.GetComponent<Animator>();
        }
    }
    public void OnBecameVisible()
    {
        // If there is no first Animator, the second is never toggled, because the method returns
        // before it reaches the second.
        if(anim == null)
        {
            return;
        }

        anim.enabled = true;

        if (anim2 == null)
        {
            return;
        }

        anim2.enabled = true;
    }

    public void OnBecameInvisible()
    {
        if (anim == null)
        {
            return;
        }

        anim.enabled = false;


        if (anim2 == null)
        {
            return;
        }

        anim2.enabled = false;
    }
}
