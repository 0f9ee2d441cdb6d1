using System;

/// <summary>
/// A component whose colliders can be switched off while they sit inside triggers. Switching
/// colliders off sends no trigger exit, so the component raises OnCollidersDisabled (itself, the
/// layer of the colliders) and ColliderTriggerComponentEvents drops it from its triggers.
/// </summary>
public interface IColliderTriggerComponent
{
    event Action<IColliderTriggerComponent, int> OnCollidersDisabled;
}
