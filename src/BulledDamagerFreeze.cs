/*
 * Applies a freeze instead of damage: for each hit whose victim is an EnemyController, it scales
 * the configured freeze parameters by the hit ratio and passes them to Freeze. Any other victim
 * type is skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulledDamagerFreeze : BulletDamager
{
	[SerializeField]
	private EnemyBuffFreeze.Parameters _freeze = new EnemyBuffFreeze.Parameters();

	public EnemyBuffFreeze.Parameters freeze
    {
        get
        {
            return _freeze;
        }
    }

    public override Damage damage
    {
        get
        {
			return Damage.empty;
        }
    }

    public override void DamageVictims(IList<BulletControllerBase.VictimHit> victimHits, IShooter Source = null)
    {
		foreach (var victimHit in victimHits)
		{
			EnemyController victim = victimHit.victim as EnemyController;
			if (victim != null)
            {
                EnemyBuffFreeze.Parameters freeze = _freeze;
                // A hit ratio of 0.5 turns a speedReductionRatio of 0.4 into 0.2 and a time of 2
                // into 1.
                freeze.speedReductionRatio = freeze.speedReductionRatio * victimHit.ratio;
                freeze.time = freeze.time * victimHit.ratio;
                victim.Freeze(freeze);
            }
        }
    }
}
