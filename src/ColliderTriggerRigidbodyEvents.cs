/*
 * Binds the generic trigger tracker to Rigidbody so it can be attached as a component.
 */
using UnityEngine;

public class ColliderTriggerRigidbodyEvents : ColliderTriggerComponentEvents<Rigidbody>
{
}
