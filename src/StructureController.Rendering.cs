using System;
using UnityEngine;
using Extensions.UnityEngine;

/// <summary>
/// Rendering, animation and level of detail. The animator of a landed structure runs only while
/// the model is seen; flying poses are the StructureMover's business.
/// </summary>
public abstract partial class StructureController
{
    protected const string ANIM_STATE_IDLE_NAME = "Idle";
    protected const string ANIM_STATE_BIRTH_NAME = "Birth";
    protected static readonly int animStateIdleID = Animator.StringToHash(ANIM_STATE_IDLE_NAME);
    protected static readonly int animStateBirthID = Animator.StringToHash(ANIM_STATE_BIRTH_NAME);

    /// <summary>
    /// Visibility of the model on screen.
    /// </summary>
    public IRendererEvents rendererEvents { get { return _renderers.rendererEventsGroup; } }

    void AwakeRendering()
    {
        _renderers.Init(this, transform.position);
        if (_renderers.rendererEventsGroup != null)
        {
            _renderers.rendererEventsGroup.becameVisible += RendererEvents_becameVisible;
            _renderers.rendererEventsGroup.becameInvisible += RendererEvents_becameInvisible;
        }
    }

    void RendererEvents_becameVisible()
    {
        if (_registeredInGame && IsAlive() && player != null && player.structures != null)
            player.structures.RegisterVisibleStructure(this);
        _healthBar.RefreshDisplay();
        OnRendererBecameVisible();
    }

    void RendererEvents_becameInvisible()
    {
        if (player != null && player.structures != null)
            player.structures.DeregisterVisibleStructure(this);
        _healthBar.RefreshDisplay();
        OnRendererBecameInvisible();
    }

    /// <summary>
    /// The model came into view: a landed (or printed) structure restarts its animator at a random
    /// point of its idle loop, so neighbours don't move in step.
    /// </summary>
    protected virtual void OnRendererBecameVisible()
    {
        if (animator == null || animator.enabled)
            return;
        if (isBeingPrinted)
        {
            ShowBirthPose();
        }
        else if (IsOnGround() || !IsAlive())
        {
            ResetHit();
            animator.enabled = true;
            animator.Play(animStateIdleID, 0, UnityEngine.Random.Range(0f, 1f));
            animator.Update(0f);
            UpdateShowingIsOperational();
        }
    }

    /// <summary>
    /// The model left the view: a landed or printed structure stops its animator. Lifting and
    /// landing structures keep theirs, since the mover waits for their clips.
    /// </summary>
    protected virtual void OnRendererBecameInvisible()
    {
        if (animator == null || !animator.enabled)
            return;
        if (IsOnGround() || isBeingPrinted)
        {
            animator.Stop();
            animator.enabled = false;
        }
    }

    /// <summary>
    /// The printed structure holds the first frame of its birth clip until it is out.
    /// </summary>
    void ShowBirthPose()
    {
        if (animator == null)
            return;
        animator.enabled = true;
        if (animator.HasState(0, animStateBirthID))
            animator.Play(animStateBirthID, 0, 0f);
        animator.Update(0f);
        UpdateShowingIsOperational();
    }

    /// <summary>
    /// Sets the animator pose of a loaded structure: idle (or birth while printed) for a landed
    /// one, then the animator stays on only if the model is seen. Flying poses come from the mover.
    /// </summary>
    protected virtual void DoLoadGameAnimator()
    {
        if (animator == null)
            return;
        if (isBeingPrinted)
        {
            ShowBirthPose();
            animator.enabled = rendererEvents != null && rendererEvents.isVisible;
        }
        else if (IsOnGround())
        {
            animator.enabled = true;
            animator.Play(animStateIdleID, 0, UnityEngine.Random.Range(0f, 1f));
            animator.Update(0f);
            animator.enabled = rendererEvents != null && rendererEvents.isVisible;
        }
    }

    /// <summary>
    /// Clears a pending hit reaction, so a restarted animator doesn't play an old hit.
    /// </summary>
    protected void ResetHit()
    {
        if (animator != null && animator.HasParameter(animHitID))
            animator.ResetTrigger(animHitID);
    }

    /// <summary>
    /// Forces a level of detail of the model; -1 gives the choice back to the LOD group.
    /// </summary>
    public void ForceLOD(int level)
    {
        if (_renderers.lodGroup != null)
            _renderers.lodGroup.ForceLOD(level);
    }
}
