/*
 * Prints buildings by spawning each printed structure as a building owned by the printer's player,
 * at the given position and rotation.
 */
using UnityEngine;

public class PrinterController : BuildingPrintControllerBase {
	protected override StructureController Spawn(StructureSettings structureSettings, Vector3 position, Quaternion rotation) {
		return structureManager.SpawnBuilding(this.player, structureSettings as BuildingSettings, position, rotation, true);
	}
}
