/*
 * While this animator state is active, its layer weight is zero and the hit trigger is cleared. On
 * exit, the weight read on the first entry is restored.
 */
using UnityEngine;

public class AnimatorHitIdle : StateMachineBehaviour
{
    private bool initialized;
    private float defaultWeight;
    private int hitID;

    private const string HIT_NAME = "hit";

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!initialized)
        {
            // The weight is captured only once, so later entries restore that first value.
            initialized = true;
            defaultWeight = animator.GetLayerWeight(layerIndex);
            hitID = Animator.StringToHash( HIT_NAME );
        }
        animator.SetLayerWeight(layerIndex, 0);
        animator.ResetTrigger(hitID);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetLayerWeight(layerIndex, defaultWeight);
    }
}
