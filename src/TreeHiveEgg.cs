/*
 * An egg on a tree hive that plays a spawn trigger animation and can turn its animator on or off.
 * Turning it off normally waits until the base layer is back in its Idle state, using a coroutine.
 * Turning it on cancels any pending disable. Saving and loading write nothing for the egg.
 */
using System.Collections;
using UnityEngine;

public class TreeHiveEgg : MonoBehaviour, ISaveLoad
{
    [SerializeField]
    private Transform _spawnTransform;
    public Transform spawnTransform { get { return _spawnTransform; } }

    [SerializeField]
    private Animator animator;

    /// <summary>
    /// Holds the pending disable, so later enable or disable calls can cancel it.
    /// </summary>
    private Coroutine disableAnimatorCoroutine;

    protected const string ANIM_STATE_IDLE_NAME = "Idle";
    protected const string ANIM_PARAM_SPAWN_NAME = "spawn";

    /// <summary>
    /// Hashes are computed once and compared against animator state and parameter IDs.
    /// </summary>
    protected static int animStateIdleID = Animator.StringToHash(ANIM_STATE_IDLE_NAME);
    protected static int animSpawnID = Animator.StringToHash(ANIM_PARAM_SPAWN_NAME);

    private void Awake()
    {
    }

    private void Start()
    {
    }

    public void PlaySpawn()
    {
        animator.SetTrigger(animSpawnID);
    }

    public void EnableAnimator()
    {
        if (disableAnimatorCoroutine != null)
        {
            StopCoroutine(disableAnimatorCoroutine);
            disableAnimatorCoroutine = null;
        }

        if (animator.enabled == false)
        {
            // Clears any leftover spawn trigger so re-enabling does not immediately replay a
            // spawn.
            ResetSpawn();
            animator.enabled = true;
        }
    }

    public void DisableAnimator(bool instant)
    {
        if (disableAnimatorCoroutine != null)
        {
            StopCoroutine(disableAnimatorCoroutine);
            disableAnimatorCoroutine = null;
        }

        // Turns off immediately when asked, when the component is inactive (Unity cannot start a
        // coroutine there), or when the egg is already idle. Otherwise it waits for the spawn
        // animation to return to idle.
        if (instant || !isActiveAndEnabled || animator.GetCurrentAnimatorStateInfo(0).shortNameHash == animStateIdleID)
        {
            animator.enabled = false;
        }
        else
        {
            disableAnimatorCoroutine = StartCoroutine(DisableAnimatorCoroutine());
        }
    }

    private void ResetSpawn()
    {
        animator.ResetTrigger(animSpawnID);
    }

    private IEnumerator DisableAnimatorCoroutine()
    {
        // Checks layer 0 every frame. While loading or saving, it waits for that to end before
        // turning off the animator.
        yield return new WaitWhile(() => animator.GetCurrentAnimatorStateInfo(0).shortNameHash != animStateIdleID);
        if (GameLogic.isLoadingSaving)
        {
            yield return new WaitWhileLoadingSaving();
        }

        animator.enabled = false;
        disableAnimatorCoroutine = null;
    }

    #region ISaveLoad Members

    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Empty();
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        ctx.Empty();
    }

    #endregion ISaveLoad Members
}
