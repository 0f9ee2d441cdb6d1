/*
 * Short type tests and casts for IUnit values against health, targeting and the concrete unit,
 * structure and hive classes. The Is helpers use is and the As helpers use as. A unit of another
 * type therefore gives false or null instead of throwing, and a null unit also gives false or
 * null.
 */
using UnityEngine;

public static class IUnitExtensions {

    //is
    public static bool IsIHealth(this IUnit unit) {
        // Each check follows the runtime type, so it also holds for subclasses of the named type.
        return unit is IHealth;
    }
    public static bool IsITargetable(this IUnit unit) {
        return unit is ITargetable;
    }
    public static bool IsTipson(this IUnit unit) {
        return unit is TipsonController;
    }
    public static bool IsEnemy(this IUnit unit) {
        return unit is EnemyController;
    }
    public static bool IsSectorResource(this IUnit unit) {
        return unit is SectorResource;
    }
    public static bool IsStructure(this IUnit unit) {
        return unit is StructureController;
    }
    public static bool IsBuilding(this IUnit unit) {
        return unit is BuildingController;
    }
    public static bool IsTower(this IUnit unit) {
        return unit is TowerController;
    }
    public static bool IsHive(this IUnit unit) {
        return unit is Hive;
    }
    public static bool IsLairHive(this IUnit unit) {
        return unit is LairHive;
    }
    public static bool IsTreeHive(this IUnit unit) {
        return unit is TreeHive;
    }

    //as
    public static IHealth AsIHealth(this IUnit unit) {
        // A failed cast returns null, so callers need a null check before using the result.
        return unit as IHealth;
    }
    public static ITargetable AsITargetable(this IUnit unit) {
        return unit as ITargetable;
    }
    public static TipsonController AsTipson(this IUnit unit) {
        return unit as TipsonController;
    }
    public static EnemyController AsEnemy(this IUnit unit) {
        return unit as EnemyController;
    }
    public static SectorResource AsSectorResource(this IUnit unit) {
        return unit as SectorResource;
    }
    public static StructureController AsStructure(this IUnit unit) {
        return unit as StructureController;
    }
    public static BuildingController AsBuilding(this IUnit unit) {
        return unit as BuildingController;
    }
    public static TowerController AsTower(this IUnit unit) {
        return unit as TowerController;
    }
    public static Hive AsHive(this IUnit unit) {
        return unit as Hive;
    }
    public static LairHive AsLairHive(this IUnit unit) {
        return unit as LairHive;
    }
    public static TreeHive AsTreeHive(this IUnit unit) {
        return unit as TreeHive;
    }
}
