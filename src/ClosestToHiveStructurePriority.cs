/// <summary>
/// Targets the attackable structure closest to a hive, whatever the creature's own position (the
/// debug spawner's "Closest to hive"). The choice sticks while the structure can still be attacked.
/// </summary>
public class ClosestToHiveStructurePriority : StructurePriority
{
    private Hive _hive;
    private StructureManager _structureManager;
    private StructureController _chosen;

    /// <summary>
    /// For the loader, which fills the fields from the save.
    /// </summary>
    public ClosestToHiveStructurePriority()
    {
    }

    public ClosestToHiveStructurePriority(Hive hive, StructureManager structureManager)
    {
        _hive = hive;
        _structureManager = structureManager;
    }

    public override StructureController GetTargetStructure()
    {
        if (!IsValidTarget(_chosen))
        {
            _chosen = (_hive != null) ? GetClosestAttackableStructure(_hive.transform.position, _structureManager) : null;
        }
        return _chosen;
    }

    public override void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("_hive", _hive);
        ctx.Custom("_structureManager", _structureManager);
        ctx.Custom("_chosen", _chosen);
    }

    public override void LoadGame(ISaveLoadContext ctx)
    {
        _hive = (Hive)ctx.Custom("_hive", _hive);
        _structureManager = (StructureManager)ctx.Custom("_structureManager", _structureManager);
        _chosen = (StructureController)ctx.Custom("_chosen", _chosen);
    }
}
