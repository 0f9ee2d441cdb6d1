/*
 * Runs a structure's death sequence, choosing between a ground path and an air path. Init picks
 * the path, and each path fires its UnityEvent, sets the DissolveRenderers component (on for
 * ground, off for air), sets a deadline and enables this component. Update then checks that
 * deadline each frame, raises OnDestructionFinished once and disables itself.
 */
using UnityEngine;
using UnityEngine.Events;

using System;

[RequireComponent(typeof(DissolveRenderers))]
public class StructureDestruction : MonoBehaviour
{
    [Header("Ground")]
    [SerializeField] private float groundDestroyTime = 10;
    [Header("Air")]
    [SerializeField] private float airDestroyTime = 10;

    [SerializeField] private UnityEvent OnDiedOnGround;
    [SerializeField] private UnityEvent OnDiedInAir;


    private DissolveRenderers dissolveRenderers;
    /// <summary>
    /// Absolute game time at which destruction ends; stays 0 until a died method runs.
    /// </summary>
    private float _destroyTime;

    public float destroyTime
    {
        get { return _destroyTime; }
    }


    public event Action<StructureDestruction> OnDestructionFinished;


    private void Awake()
    {
        dissolveRenderers = GetComponent<DissolveRenderers>();
        if(dissolveRenderers != null)
        {
            // Dissolving stays off until the structure dies on the ground.
            dissolveRenderers.enabled = false;
        }
    }

    /// <param name="isOnGround">Is the enemy on the ground or in the air</param>
    public virtual void Init(StructureController structure, bool isOnGround)
    {
        if(isOnGround)
        {
            DiedOnGround();
        }
        else
        {
            DiedInAir();
        }
    }

    /// <summary>
    /// Init must run before this component is enabled: a deadline of 0 is already due, so the event
    /// would fire at once.
    /// </summary>
    void Update ()
    {
        // While a save or load is in progress the deadline check is skipped, so finishing waits
        // for a later frame.
        if (GameLogic.isLoadingSaving) { return; }

        if (_destroyTime <= Time.time)
        {
            if (OnDestructionFinished != null) { OnDestructionFinished(this); }

            // Disabling stops Update, so listeners get the event only once per death.
            enabled = false;
        }
    }

    void DiedOnGround()
    {
        if(OnDiedOnGround != null) { OnDiedOnGround.Invoke(); }
        if (dissolveRenderers != null)
        {
            dissolveRenderers.enabled = true;
        }
        _destroyTime = Time.time + groundDestroyTime;
        enabled = true;
    }

    void DiedInAir()
    {
        if(OnDiedInAir != null) { OnDiedInAir.Invoke(); }
        if (dissolveRenderers != null)
        {
            dissolveRenderers.enabled = false;
        }
        _destroyTime = Time.time + airDestroyTime;
        enabled = true;
    }

}
