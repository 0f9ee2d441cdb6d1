/*
 * Tracks whether the Renderer on this GameObject is visible. Awake seeds the flag and Unity's
 * visibility messages keep it current, then call the subclass's notify hooks.
 */
using UnityEngine;

public abstract class BaseRendererEvents: MonoBehaviour
{
    private bool _isVisible;

    public bool isVisible
    {
        get { return _isVisible; }
        private set { _isVisible = value; }
    }

    protected virtual void Awake()
    {
        var r = GetComponent<Renderer>();
        if(r != null)
        {
            isVisible = r.isVisible;
        }
        else
        {
            // With no Renderer the flag stays false, because these visibility messages come only
            // through a Renderer.
            isVisible = false;
        }
    }

    private void OnBecameVisible()
    {
        // The flag is set before notifying, so handlers read the new state.
        isVisible = true;

        NotifyBecameVisible();
    }

    private void OnBecameInvisible()
    {
        isVisible = false;

        NotifyBecameInvisible();
    }

    protected abstract void NotifyBecameVisible();
    protected abstract void NotifyBecameInvisible();
}
