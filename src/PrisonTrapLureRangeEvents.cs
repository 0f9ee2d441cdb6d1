/*
 * Specializes collider trigger events to EnemyController, adding no members.
 */
using UnityEngine;

public class PrisonTrapLureRangeEvents : ColliderTriggerComponentEvents<EnemyController>
{
}
