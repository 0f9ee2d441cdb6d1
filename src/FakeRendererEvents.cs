using System;
using UnityEngine;

/// <summary>
/// A dummy implementation of <see cref="IRendererEvents"/> when a <see cref="Renderer"/> is missing and the owner of
/// this component doesn't want crashes.
/// </summary>
public class FakeRendererEvents : IRendererEvents
{
    /// <summary>
    /// Always reports invisible, and neither event is ever raised.
    /// </summary>
    public bool isVisible
    {
        get { return false; }
    }

    public event Action becameVisible;

    public event Action becameInvisible;
}
