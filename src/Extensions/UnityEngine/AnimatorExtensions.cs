using System;
using UnityEngine;

namespace Extensions.UnityEngine
{
    /// <summary>
    /// Helpers for looking into an Animator's controller and for setting its playback time.
    /// </summary>
    public static class AnimatorExtensions
    {
        /// <summary>
        /// True when the animator's controller has a parameter with this name hash.
        /// </summary>
        public static bool HasParameter(this Animator animator, int nameHash)
        {
            AnimatorControllerParameter[] parameters = animator.parameters;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].nameHash == nameHash)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The controller's parameter of that name, or null.
        /// </summary>
        public static AnimatorControllerParameter FindParameter(this Animator animator, string name)
        {
            AnimatorControllerParameter[] parameters = animator.parameters;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].name == name)
                {
                    return parameters[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The first animation event of the controller's clips that calls the delegate's method
        /// (by name), or null.
        /// </summary>
        public static AnimationEvent FindEvent(this Animator animator, Delegate handler)
        {
            RuntimeAnimatorController controller = animator.runtimeAnimatorController;
            if (controller == null || handler == null)
            {
                return null;
            }
            string functionName = handler.Method.Name;
            AnimationClip[] clips = controller.animationClips;
            for (int i = 0; i < clips.Length; i++)
            {
                if (clips[i] == null)
                {
                    continue;
                }
                AnimationEvent[] events = clips[i].events;
                for (int j = 0; j < events.Length; j++)
                {
                    if (events[j].functionName == functionName)
                    {
                        return events[j];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the state playing on the base layer to the given time in seconds.
        /// </summary>
        public static void SetTime(this Animator animator, float time)
        {
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
            float normalizedTime = state.length > 0f ? time / state.length : 0f;
            animator.Play(state.fullPathHash, 0, normalizedTime);
        }
    }
}
