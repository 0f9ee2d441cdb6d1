using System.Collections.Generic;
using UnityEngine;

public class BulletDamagerDamage : BulletDamager
{
	[SerializeField]
	private Damage _damage = Damage.empty;

    public override Damage damage
    {
        get
        {
            return _damage;
        }
    }

    /// <summary>The amount of this damager's own damage (Damage is a struct: a copy of it would change nothing).</summary>
    public float amount
    {
        set { _damage.amount = value; }
    }

    public override void DamageVictims(IList<BulletControllerBase.VictimHit> victimHits, IShooter Source = null)
    {
		foreach (var victimHit in victimHits)
		{
			if (victimHit.victim != null) 
			{
				// Amount is scaled by the falloff ratio, e.g. 40 × 0.25 = 10.
				victimHit.victim.Damage(new Damage(damage.type, damage.amount * victimHit.ratio), Source);
			}
		}
    }
}
