using System;

/// <summary>
/// Visibility of a model on screen: the state, and an event on each change of it.
/// </summary>
public interface IRendererEvents
{
    bool isVisible { get; }

    event Action becameVisible;

    event Action becameInvisible;
}
