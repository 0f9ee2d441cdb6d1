/*
 * Contract for a bullet's effect: a damage value plus DamageVictims, which applies the effect to
 * each listed victim and can name the shooter.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BulletDamager : MonoBehaviour
{
    #region Variables
	#endregion Variables

	#region Properties
	public abstract Damage damage { get; }
	#endregion Properties

    #region Methods
	public abstract void DamageVictims(IList<BulletControllerBase.VictimHit> victimHits, IShooter Source = null);
    #endregion Methods
}
