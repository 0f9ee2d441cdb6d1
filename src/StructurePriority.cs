using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How a creature picks the structure it attacks. EnemyController asks its priority each time it
/// refreshes its target (every second, and at once when its target dies); null means there is
/// nothing to attack and the creature wanders until there is. A priority is made for one creature
/// (EnemyManager, HiveEnemySpawner through Hive.CreateStructurePriority, the debug spawner) and is
/// saved with it, so each subclass keeps a public parameterless constructor for the loader and
/// saves its own references.
/// </summary>
public abstract class StructurePriority : ISaveLoad
{
    /// <summary>
    /// The structure the creature should attack now, or null when there is none.
    /// </summary>
    public abstract StructureController GetTargetStructure();

    public abstract void SaveGame(ISaveLoadContext ctx);

    public abstract void LoadGame(ISaveLoadContext ctx);

    /// <summary>
    /// A structure can be a target only while it exists and says it can be attacked (alive, on the
    /// ground, printed...).
    /// </summary>
    public static bool IsValidTarget(StructureController structure)
    {
        return structure != null && structure.CanBeAttacked();
    }

    /// <summary>
    /// The attackable building or tower of the manager whose edge is closest to the position (on
    /// the ground plane), or null when none can be attacked. Edges are compared rather than centres,
    /// so a big structure is not passed over for a small one behind it.
    /// </summary>
    public static StructureController GetClosestAttackableStructure(Vector3 position, StructureManager structureManager)
    {
        if (structureManager == null)
        {
            return null;
        }

        StructureController closest = null;
        float closestDistance = float.PositiveInfinity;
        FindClosestAttackable(position, structureManager.buildings, ref closest, ref closestDistance);
        FindClosestAttackable(position, structureManager.towers, ref closest, ref closestDistance);
        return closest;
    }

    private static void FindClosestAttackable<TStructure>(Vector3 position, IEnumerable<TStructure> structures, ref StructureController closest, ref float closestDistance) where TStructure : StructureController
    {
        foreach (var structure in structures)
        {
            if (!IsValidTarget(structure))
            {
                continue;
            }

            float distance = UnitLocator.Distance(position, structure.transform.position) - structure.radius;
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closest = structure;
            }
        }
    }
}
