/*
 * Chooses the first target in list order that is not stale and is in range, keeping the current
 * pick while it stays in range.
 */
using UnityEngine;

public class FirstInsideRangeTowerTargetPriorityList : TowerTargetPriorityList
{
    public FirstInsideRangeTowerTargetPriorityList( TowerGunsController towerController ) : base( towerController ) { }

    public override void Update()
    {
        if( first != null && IsTargetInRange( first ) )
            return;

        first = null;
        int Length = targetList.Count;
        for ( int i = 0; i < Length; i ++)
        {
            Target target = targetList[i];
            if (target.isStale)
                continue;

            if( IsTargetInRange( targetList[i].Targetable ) )
            {
                first = targetList[i].Targetable;
                return;
            }
        }
        // Reached only when no non-stale target is in range; this pass resets every stale flag,
        // writing each struct copy back, so the next Update considers all targets again.
        for( int i = 0; i < Length; i++ )
        {
            Target target = targetList[i];
            target.isStale = false;
            if( first != null && IsTargetInRange( target.Targetable ) )
            {
                first = target.Targetable;
            }
            targetList[i] = target;
        }
    }
}
