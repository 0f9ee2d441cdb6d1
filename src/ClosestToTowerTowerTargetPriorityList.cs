/*
 * Chooses a tower's target by nearness. A target still in range is kept; otherwise the non-stale
 * targets in range are scanned, and the pick changes only when a candidate is more than
 * CHANGE_TARGET_DISTANCE_TOLERANCE units closer. When no non-stale target is in range, a second
 * pass clears every stale flag and repeats the search over the whole list.
 */
using UnityEngine;

public class ClosestToTowerTowerTargetPriorityList : TowerTargetPriorityList
{
    const float CHANGE_TARGET_DISTANCE_TOLERANCE = 2;

    public ClosestToTowerTowerTargetPriorityList( TowerGunsController towerController ) : base( towerController ) { }

    public override void Update()
    {
        if( first != null && IsTargetInRange( first ) )
            return;

        first = null;
        // first was just cleared, so both distances start at infinity and the first in-range
        // target met is always taken.
        float firstSqrDistance = first == null ? float.PositiveInfinity : UnitLocator.SqrDistance( towerPosition, first.gameObject.transform.position );
        float firstDistance = Mathf.Sqrt( firstSqrDistance );
        bool noTargetInRange = true;
        foreach( Target target in targetList )
        {
            if( target.isStale )
                continue;

            if( IsTargetInRange( target.Targetable ) )
            {
                noTargetInRange = false;
                float targetSqrDist = UnitLocator.SqrDistance( towerPosition, target.Targetable.gameObject.transform.position );
                if( targetSqrDist < firstSqrDistance )
                {
                    float trgDistance = Mathf.Sqrt( targetSqrDist );
                    // Later candidates must beat the pick by more than 2 units: with targets at
                    // 10, 9 and 5 in list order, 10 is taken, 9 is skipped (11 is not below 10)
                    // and 5 replaces it (7 < 10).
                    if( trgDistance + CHANGE_TARGET_DISTANCE_TOLERANCE < firstDistance )
                    {
                        first = target.Targetable;
                        firstSqrDistance = targetSqrDist;
                        firstDistance = trgDistance;
                    }
                }
            }
        }
        if( noTargetInRange )
        {
            int Length = targetList.Count;
            for( int i = 0; i < Length; i++ )
            {
                Target target = targetList[i];
                target.isStale = false;
                if( IsTargetInRange( target.Targetable ) )
                {
                    noTargetInRange = false;
                    float targetSqrDist = UnitLocator.SqrDistance( towerPosition, target.Targetable.gameObject.transform.position );
                    if( targetSqrDist < firstSqrDistance )
                    {
                        float trgDistance = Mathf.Sqrt( targetSqrDist );
                        if( trgDistance + CHANGE_TARGET_DISTANCE_TOLERANCE < firstDistance )
                        {
                            first = target.Targetable;
                            firstSqrDistance = targetSqrDist;
                            firstDistance = trgDistance;
                        }
                    }
                }
                // Target is a struct, so the cleared flag only sticks once the copy is written
                // back.
                targetList[i] = target;
            }
        }
    }
}
