/// <summary>
/// How a tower picks its target among the enemies in its attack range; TowerGunsController hands it
/// to TowerTargetPriorityListFactory, which builds the matching TowerTargetPriorityList.
/// FirstInsideRange is the default of a new tower.
/// </summary>
public enum TowerTargetPriorityStrategy
{
    /// <summary>
    /// The earliest known target that is in range (FirstInsideRangeTowerTargetPriorityList).
    /// </summary>
    FirstInsideRange,
    /// <summary>
    /// The target in range nearest to the tower (ClosestToTowerTowerTargetPriorityList).
    /// </summary>
    ClosestToTower,
}
