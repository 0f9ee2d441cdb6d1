/// <summary>
/// Places a printed structure by having the structure manager spawn a tower for the player, with
/// the settings cast to tower settings.
/// </summary>
class ArmoryController : BuildingPrintControllerBase
{
	protected override StructureController Spawn(StructureSettings structureSettings, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
	{
		return structureManager.SpawnTower(player, structureSettings as TowerSettings, position, rotation, true);
	}
}
