/*
 * Relays animation event calls to a mole controller, one method per event, each forwarding to the
 * method of the same name. Every method first checks the reference, so a missing controller makes
 * the call do nothing.
 */
using UnityEngine;

public class MoleAnimationEventHandler : MonoBehaviour {
	#region Fields
	/// <summary>
	/// Assigned in the inspector; if it is left empty, every animation event is ignored quietly and
	/// no exception is raised.
	/// </summary>
	[SerializeField]
	private MoleEsterController _MoleController;
	#endregion
	
	#region API
	public void BecomeTargetable() {
		if(_MoleController != null) {
			_MoleController.BecomeTargetable();
		}
	}

	public void BecomeUntargetable() {
		if(_MoleController != null) {
			_MoleController.BecomeUntargetable();
		}
	}

	public void MoleSpawnParticles() {
		if(_MoleController != null) {
			_MoleController.MoleSpawnParticles();
		}
	}

	public void MoleDespawnParticles() {
		if(_MoleController != null) {
			_MoleController.MoleDespawnParticles();
		}
	}

	public void ThrowRock() {
		if(_MoleController != null) {
			_MoleController.ThrowRock();
		}
	}

	/// <summary>
	/// Reports the end of the retract animation so that the controller can act on it.
	/// </summary>
	public void FullyRetracted() {
		if(_MoleController != null) {
			_MoleController.FullyRetracted();
		}
	}

	public void ShowRockTrail() {
		if(_MoleController != null) {
			_MoleController.ShowRockTrail();
		}
	}

	public void PlayBurrowingSound() {
		if(_MoleController != null) {
			_MoleController.PlayBurrowingSound();
		}
	}

	public void StopBurrowingSound() {
		if(_MoleController != null) {
			_MoleController.StopBurrowingSound();
		}
	}
	#endregion
}
