/// <summary>
/// The priority of a hive's creatures (Hive.CreateStructurePriority, HiveAttackStrategy's
/// CreateDefaultStructurePriority). The attack strategy steers its creatures through it: a structure
/// put in overrideTarget (a tower hitting the hive, a chaos creature's pick, a final battle spread)
/// comes first; otherwise the creatures go for the strategy's target structure. A creature without
/// a strategy (the debug spawner clears it) follows the hive's target instead. When neither gives an
/// attackable structure, the one closest to the hive is taken, so a wave that outlives its
/// strategy's target does not stand idle.
/// </summary>
public class HiveStructurePriority : StructurePriority
{
    private StructureController _fallback;

    /// <summary>
    /// For the loader, which fills the fields from the save.
    /// </summary>
    public HiveStructurePriority()
    {
    }

    public HiveStructurePriority(Hive hive, HiveAttackStrategy attackStrategy)
    {
        this.hive = hive;
        this.attackStrategy = attackStrategy;
    }

    public Hive hive { get; private set; }

    /// <summary>
    /// The strategy that owns the creature; the strategies compare it with themselves to know
    /// whether a creature is theirs. Null leaves the target choice to the hive.
    /// </summary>
    public HiveAttackStrategy attackStrategy { get; set; }

    /// <summary>
    /// A structure the strategy sends this creature to instead of its own target; set back to null
    /// by the strategy when the structure is gone or no longer to be attacked.
    /// </summary>
    public StructureController overrideTarget { get; set; }

    public override StructureController GetTargetStructure()
    {
        if (IsValidTarget(overrideTarget))
        {
            return overrideTarget;
        }

        StructureController target = null;
        if (attackStrategy != null)
        {
            target = attackStrategy.targetStructure;
        }
        else if (hive != null)
        {
            target = hive.targetStructure;
        }
        if (IsValidTarget(target))
        {
            return target;
        }

        if (!IsValidTarget(_fallback))
        {
            _fallback = (hive != null && GameLogic.instanceExists) ? GetClosestAttackableStructure(hive.transform.position, GameLogic.instance.structureManager) : null;
        }
        return _fallback;
    }

    public override void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("hive", hive);
        ctx.Custom("attackStrategy", attackStrategy);
        // A structure destroyed since (equal to null, not null) is saved as null.
        ctx.Custom("overrideTarget", overrideTarget == null ? null : overrideTarget);
        ctx.Custom("_fallback", _fallback == null ? null : _fallback);
    }

    public override void LoadGame(ISaveLoadContext ctx)
    {
        hive = (Hive)ctx.Custom("hive", hive);
        attackStrategy = (HiveAttackStrategy)ctx.Custom("attackStrategy", attackStrategy);
        overrideTarget = (StructureController)ctx.Custom("overrideTarget", overrideTarget);
        _fallback = (StructureController)ctx.Custom("_fallback", _fallback);
    }
}
