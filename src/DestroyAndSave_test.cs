/*
 * Destroys the target when the destroy flag is set, first dealing IHealth damage equal to its
 * health value if killBeforeDestroy is on, then quick-saves the game one frame later.
 */
using UnityEngine;

public class DestroyAndSave_test : MonoBehaviour
{
    public bool destroy = false;
    public GameObject target = null;
    bool save = false;
    public bool killBeforeDestroy = true;

    void Update()
    {
        if (target == null)
            destroy = false;
        if (destroy)
        {
            destroy = false;
            IHealth health = target.GetComponent<IHealth>();
            if (health != null && killBeforeDestroy) health.Damage(health.HealthValue());
            Destroy(target);
            // The save waits for the next Update because Destroy only removes the object at the
            // end of the current frame.
            save = true;
        }
        else if (save)
        {
            save = false;
            GameLogic.instance.QuickSave();
        }
    }
}
