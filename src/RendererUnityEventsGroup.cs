/*
 * Inspector wrapper around RendererEventsGroup. Awake builds a group from the assigned renderers,
 * forwards the group's events to UnityEvents, and fires becameInvisible once if none of the
 * renderers is visible. The array must be filled before Awake because the constructor enumerates
 * it then, and entries added later are not tracked.
 */
using UnityEngine;
using UnityEngine.Events;

public class RendererUnityEventsGroup : MonoBehaviour
{
    public Renderer[] renderers;
    public UnityEvent becameVisible;
    public UnityEvent becameInvisible;

    private RendererEventsGroup rendererEventsGroup;

    private void Awake()
    {
        rendererEventsGroup = new RendererEventsGroup(renderers);
        rendererEventsGroup.becameVisible += NotifyBecameVisible;
        rendererEventsGroup.becameInvisible += NotifyBecameInvisible;
        // The group's constructor raises no events, so this is the only startup signal.
        if (!rendererEventsGroup.isVisible) {
            NotifyBecameInvisible();
        }
    }

    protected void NotifyBecameVisible()
    {
        if (becameVisible != null) {
            becameVisible.Invoke();
        }
    }

    protected void NotifyBecameInvisible()
    {
        if (becameInvisible != null) {
            becameInvisible.Invoke();
        }
    }
}
