/*
 * Exposes a renderer's visibility changes as UnityEvents that can be assigned in the inspector. In
 * Awake, after the base class has run, it fires becameInvisible once if the renderer is not
 * visible, so listeners start out in the hidden state. No visible call is made at startup.
 */
using UnityEngine.Events;

public class RendererUnityEvents : BaseRendererEvents
{
    public UnityEvent becameVisible;
    public UnityEvent becameInvisible;

    protected override void Awake()
    {
        base.Awake();
        if (!isVisible) {
            NotifyBecameInvisible();
        }
    }

    protected override void NotifyBecameVisible()
    {
        if (becameVisible != null) {
            becameVisible.Invoke();
        }
    }

    protected override void NotifyBecameInvisible()
    {
        if (becameInvisible != null) {
            becameInvisible.Invoke();
        }
    }
}
