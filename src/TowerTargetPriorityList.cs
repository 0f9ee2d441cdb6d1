/*
 * Base for a tower's target selection: it keeps every known target as a Target struct with a stale
 * flag and exposes the current choice as first. Callers set towerPosition and
 * towerSqrAttackRangeCloseRadius, add and remove targets, and mark unreachable ones stale; each
 * subclass's Update then picks first from the list. The list and first are saved and loaded under
 * a caller-given key prefix.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class TowerTargetPriorityList
{
    // This is the list of all targets, regardless of state
    // Subclasses should manage this
    protected List<Target> targetList = new List<Target>();
    /// <summary>
    /// Cached read-only wrapper; it is dropped after LoadGame because the list may be replaced.
    /// </summary>
    protected IList<Target> targetListReadOnly;
    protected TowerGunsController towerController;

    protected TowerTargetPriorityList( TowerGunsController towerController )
    {
        this.towerController = towerController;
    }

    public IList<Target> list
    {
        get
        {
            return targetListReadOnly ?? ( targetListReadOnly = targetList.AsReadOnly() );
        }
    }

    public ITargetable first { get; protected set; }

    public Vector3 towerPosition { get; set; }
    public float towerSqrAttackRangeCloseRadius { get; set; }

    public abstract void Update();

    /// <summary>
    /// Rejects a target already present, stale or not, by reference comparison; new entries start
    /// not stale.
    /// </summary>
    public virtual bool Add( ITargetable target )
    {
        foreach( Target trgt in targetList )
        {
            if( trgt.Targetable == target )
                return false;
        }
        targetList.Add( new Target( target ) );
        return true;
    }
    public virtual bool Remove( ITargetable target )
    {
        for( int i = 0; i < targetList.Count; i++ )
        {
            if( targetList[i].Targetable == target )
            {
                // Keeps first from referring to a target that is no longer in the list.
                if( first == target )
                {
                    first = null;
                }
                targetList.RemoveAt( i );
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Marks every entry for this target stale and drops it as first; the flag lasts until a
    /// subclass's fallback pass clears it.
    /// </summary>
    public virtual void SetTargetUnreachable( ITargetable target ) 
    {
        for( int i = 0; i < targetList.Count; i++ )
        {
            Target trgt = targetList[i];
            if( trgt.Targetable == target )
            {
                trgt.isStale = true;
                if( targetList[i].Targetable == first )
                {
                    first = null;
                }
            }
            targetList[i] = trgt;
        }
    }

    public int Count()
    {
        return targetList.Count;
    }

    public void Clear()
    {
        targetList.Clear();
    }

    /// <summary>
    /// True when the target is at or beyond the close radius: with a squared radius of 25, a target
    /// 3 units away (9) is not in range and one 6 units away (36) is.
    /// </summary>
    public bool IsTargetInRange( ITargetable target )
    {
        float sqrDistance = UnitLocator.SqrDistance( towerPosition, target.gameObject.transform.position );
        return towerSqrAttackRangeCloseRadius <= sqrDistance;
    }

    public virtual void SaveGame( ISaveLoadContext ctx, string prefix )
    {
        ctx.Custom( prefix + ".targetList", targetList );
        ctx.Custom( prefix + ".first", first );
    }

    public virtual void LoadGame( ISaveLoadContext ctx, string prefix )
    {
        // Saves below version 1 hold plain ITargetable entries, which are wrapped as non-stale
        // Targets.
        if( ctx.Version < 1 )
        {
            List<ITargetable> oldTargetList = (List<ITargetable>) ctx.Custom( prefix + ".targetList" );
            for( int i = 0; i < oldTargetList.Count; i++ )
            {
                targetList.Add( new Target( oldTargetList[i] ) );
            }
        }
        else
        {
            targetList = (List<Target>) ctx.Custom( prefix + ".targetList", targetList );
        }
        first = (ITargetable) ctx.Custom( prefix + ".first", first );

        targetListReadOnly = null;
    }

    public struct Target
    {
        public ITargetable Targetable;
        public bool isStale;

        public Target( ITargetable Targetable )
        {
            this.Targetable = Targetable;
            this.isStale = false;
        }
    }
}
