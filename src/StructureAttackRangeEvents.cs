/// <summary>
/// Trigger events for the attack range of a structure (tower or HQ), typed to targetable units
/// entering or leaving it. Towers and the HQ add it at runtime to their attack range object and
/// narrow layerMask to the layers they can shoot at.
/// </summary>
public class StructureAttackRangeEvents : ColliderTriggerComponentEvents<ITargetable>
{
}
