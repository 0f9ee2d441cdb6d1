/// <summary>
/// Targets the attackable structure closest to the creature itself. It is the priority of creatures
/// that come with none (scene creatures, the test drivers, the debug spawner's "Closest to enemy").
/// The choice sticks while the structure can still be attacked, so a creature walking past other
/// structures does not turn to each one it comes near.
/// </summary>
public class ClosestToEnemyStructurePriority : StructurePriority
{
    private EnemyController _enemy;
    private StructureManager _structureManager;
    private StructureController _chosen;

    /// <summary>
    /// For the loader, which fills the fields from the save.
    /// </summary>
    public ClosestToEnemyStructurePriority()
    {
    }

    public ClosestToEnemyStructurePriority(EnemyController enemy, StructureManager structureManager)
    {
        _enemy = enemy;
        _structureManager = structureManager;
    }

    public override StructureController GetTargetStructure()
    {
        if (!IsValidTarget(_chosen))
        {
            _chosen = (_enemy != null) ? GetClosestAttackableStructure(_enemy.transform.position, _structureManager) : null;
        }
        return _chosen;
    }

    public override void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("_enemy", _enemy);
        ctx.Custom("_structureManager", _structureManager);
        ctx.Custom("_chosen", _chosen);
    }

    public override void LoadGame(ISaveLoadContext ctx)
    {
        _enemy = (EnemyController)ctx.Custom("_enemy", _enemy);
        _structureManager = (StructureManager)ctx.Custom("_structureManager", _structureManager);
        _chosen = (StructureController)ctx.Custom("_chosen", _chosen);
    }
}
