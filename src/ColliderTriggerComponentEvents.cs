using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This component aggregates the information of multiple <see cref="Collider"/>s belonging to the same <typeparamref name="TComponent"/>'s.
/// When a <typeparamref name="TComponent"/> has multiple <see cref="Collider"/>s, their individual <see cref="MonoBehaviour.OnTriggerEnter"/>/<see cref="MonoBehaviour.OnTriggerExit"/> messages are filtered and only "isTrigger" messages for the specific <typeparamref name="TComponent"/> instance are passed on through the events exposed by this component.
/// </summary>
/// <typeparam name="TComponent">The type of <see cref="Component"/> this instance will be keeping track of.</typeparam>
public class ColliderTriggerComponentEvents<TComponent> : MonoBehaviour where TComponent : class
{
    /// <summary>
    /// The default ~0 sets every bit, so colliders on all layers are counted until the mask is
    /// narrowed.
    /// </summary>
    public LayerMask layerMask = ~0;

    /// <summary>
    /// Maps each component to how many of its colliders are inside the trigger. A key exists only
    /// while its count is at least 1.
    /// </summary>
    private Dictionary<TComponent, int> componentCollidersInside = new Dictionary<TComponent, int>();

    /// <summary>
    /// Event called when the specified <see cref="Collider"/> has its first <see cref="Collider"/> of the specified <typeparamref name="TComponent"/> enter this trigger <see cref="Collider"/>.
    /// </summary>
    public event Action<TComponent> entered;

    /// <summary>
    /// Event called when one of the <typeparamref name="TComponent"/> <see cref="Collider"/>s exits this trigger <see cref="Collider"/> and no other <see cref="Collider"/>s of the specified <typeparamref name="TComponent"/> remain within the trigger <see cref="Collider"/>.
    /// </summary>
    public event Action<TComponent> exited;

    /// <summary>
    /// The <typeparamref name="TComponent"/>'s that are present inside this trigger <see cref="ColliderTriggerComponentEvents{TComponent}"/>.
    /// </summary>
    public IEnumerable<TComponent> contains { get { return componentCollidersInside.Keys; } }

    /// <summary>
    /// The amount of distinct <typeparamref name="TComponent"/>'s that are present inside this trigger <see cref="ColliderTriggerComponentEvents{TComponent}"/>.
    /// </summary>
    public int containsCount { get { return componentCollidersInside.Count; } }

    /// <summary>
    /// Disabling reports every tracked component as exited and drops its disable callback, so
    /// listeners are not left holding components that would get no exit. Re-enabling starts from an
    /// empty set.
    /// </summary>
    private void OnDisable()
    {
        foreach (var c in componentCollidersInside.Keys)
        {
            if (c != null)
            {
                var triggerHandler = c as IColliderTriggerComponent;
                if (triggerHandler != null)
                {
                    triggerHandler.OnCollidersDisabled -= OnCollidersDisabled_Handler;
                }
                if (exited != null)
                {
                    exited(c);
                }
            }
        }

        componentCollidersInside.Clear();
    }

    /// <summary>
    /// Only the first collider of a component raises entered. Further colliders of the same
    /// component only raise its count.
    /// </summary>
    private void OnTriggerEnter(Collider otherCollider)
    {
        if (!IsOnLayerMask(otherCollider.gameObject.layer))
            return;

        var component = FindComponent(otherCollider);
        if (component == null)
            return;

        var firstColliderEntered = AddToSet(component);

        if (firstColliderEntered && entered != null)
            entered(component);
    }

    /// <summary>
    /// exited fires only when the count reaches zero. Exits of components that are not in the set
    /// are ignored.
    /// </summary>
    private void OnTriggerExit(Collider otherCollider)
    {
        if (!IsOnLayerMask(otherCollider.gameObject.layer))
            return;

        var component = FindComponent(otherCollider);
        if (component == null)
            return;

        var lastColliderExited = RemoveFromSet(component);

        if (lastColliderExited && exited != null)
            exited(component);
    }

    /// <summary>
    /// The attached rigidbody is tried first, so child colliders of one body resolve to the same
    /// key. Otherwise the nearest ancestor is used, starting with the collider's own object.
    /// Returns null when neither has the component.
    /// </summary>
    private TComponent FindComponent(Collider otherCollider)
    {
        TComponent component = null;
        if (otherCollider.attachedRigidbody != null)
        {
            component = otherCollider.attachedRigidbody.GetComponent<TComponent>();
        }
        if (component == null)
        {
            component = otherCollider.GetComponentInParent<TComponent>();
        }
        return component;
    }

    /// <summary>
    /// Returns true only when the component goes from absent to one collider. The disable callback
    /// is subscribed at that moment, so each component is subscribed at most once.
    /// </summary>
    private bool AddToSet(TComponent component)
    {
        int count;
        if (componentCollidersInside.TryGetValue(component, out count))
        {
            componentCollidersInside[component] = ++count;
            return false;
        }
        else
        {
            componentCollidersInside[component] = 1;
            var triggerHandler = component as IColliderTriggerComponent;
            if (triggerHandler != null)
            {
                triggerHandler.OnCollidersDisabled += OnCollidersDisabled_Handler;
            }
            return true;
        }
    }

    /// <summary>
    /// Returns true only when the last counted collider leaves. Removing the entry and
    /// unsubscribing happen together, mirroring AddToSet.
    /// </summary>
    private bool RemoveFromSet(TComponent component)
    {
        int count;
        if (componentCollidersInside.TryGetValue(component, out count))
        {
            if (--count > 0)
            {
                componentCollidersInside[component] = count;
                return false;
            }
            else
            {
                componentCollidersInside.Remove(component);
                var triggerHandler = component as IColliderTriggerComponent;
                if (triggerHandler != null)
                {
                    triggerHandler.OnCollidersDisabled -= OnCollidersDisabled_Handler;
                }
                return true;
            }
        }

        return false;
    }

    private bool IsOnLayerMask(int layer)
    {
        // The shift binds tighter than &. For example, layer 3 tests bit 0b1000.
        return (layerMask & 1 << layer) != 0;
    }

    /// <summary>
    /// Drops the entry at once, whatever its count, when the component reports its colliders
    /// disabled. Remove returning false means the entry is already gone, so exited fires once per
    /// stay.
    /// </summary>
    private void OnCollidersDisabled_Handler(IColliderTriggerComponent triggerComponent, int layer)
    {
        var component = triggerComponent as TComponent;
        if (component != null && IsOnLayerMask(layer) && componentCollidersInside.Remove(component))
        {
            triggerComponent.OnCollidersDisabled -= OnCollidersDisabled_Handler;
            if (exited != null)
            {
                exited(component);
            }
        }
    }
}
