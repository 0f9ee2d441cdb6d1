/*
 * Turns the base class's visibility notifications into plain C# events, raising each one only when
 * it has a subscriber.
 */
using UnityEngine;
using System;

public class RendererEvents : BaseRendererEvents, IRendererEvents
{
    public event Action becameVisible;
    public event Action becameInvisible;

    protected override void NotifyBecameVisible()
    {
        if (becameVisible != null) {
            becameVisible();
        }
    }

    protected override void NotifyBecameInvisible()
    {
        if (becameInvisible != null) {
            becameInvisible();
        }
    }
}
