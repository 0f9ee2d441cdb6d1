/*
 * Makes its own collider a trigger on the default layer. When a default-layer collider whose
 * rigidbody carries an EnemyController leaves that volume, it makes the enemy targetable, so
 * enemies stay untargetable only while inside the spawn area.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class HiveEnemySpawnAreaProtection : MonoBehaviour {
    private Collider triggerCollider;

    private void Awake() {
        triggerCollider = GetComponent<Collider>();
        gameObject.layer = WorldUtils.DefaultLayer;
        if (triggerCollider != null) {
            triggerCollider.isTrigger = true;
        }
    }

    private void OnTriggerExit(Collider otherCollider) {
        Rigidbody rb = otherCollider.attachedRigidbody;
        if (rb != null && otherCollider.gameObject.layer == WorldUtils.DefaultLayer) {
            var enemy = rb.GetComponent<EnemyController>();
            if (enemy != null) {
                enemy.MakeTargetable();
            }
        }
    }
}
