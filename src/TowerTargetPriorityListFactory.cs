/// <summary>
/// Builds the target list for a strategy, bound to the given tower controller.
/// </summary>
public static class TowerTargetPriorityListFactory
{
    public static TowerTargetPriorityList Create( TowerTargetPriorityStrategy strategy, TowerGunsController towerController )
    {
        switch( strategy )
        {
            case TowerTargetPriorityStrategy.FirstInsideRange:
            return new FirstInsideRangeTowerTargetPriorityList( towerController );
            case TowerTargetPriorityStrategy.ClosestToTower:
            return new ClosestToTowerTowerTargetPriorityList( towerController );
            // Any other strategy value falls back to first-inside-range, so Create never returns
            // null.
            default:
            return new FirstInsideRangeTowerTargetPriorityList( towerController );
        }
    }
}
