/// <summary>
/// Specializes the structure controller for buildings: settings are read as building settings and
/// colliders use the building layer. Awake is guarded so its body runs once, then sets any animator
/// to cull transform updates. Init forwards to InitStructure. Selection plays the select sound when
/// enabled, unless this is the player's HQ and it is not yet deployed. Death plays the
/// destroyed-building sound unless the building is being recycled or removed during a load.
/// </summary>
public class BuildingController : StructureController
{
	public BuildingSettings buildingSettings { get { return settings as BuildingSettings; } }

	protected override int gameColliderLayer { get { return WorldUtils.BuildingLayer; } }

	protected override void Awake()
	{
		if (awaked) return;
		base.Awake();

		if (animator != null)
			animator.cullingMode = UnityEngine.AnimatorCullingMode.CullUpdateTransforms;
	}

	public virtual void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted) {
		InitStructure(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);
	}

	public override void Select()
	{
		base.Select();

		if (playSelectSound)
		{
			if(this != GameLogic.instance.player.structures.hq || GameLogic.instance.player.structures.hq.deployed) {
				AL.SoundManager.SoundManager.instance.PlaySoundEffect(buildingSettings.onSelectSound);
			}
		}
	}

	protected override void OnDied()
	{
		base.OnDied();

		if (!isBeingRecycled && !isBeingRemovedOnLoad)
		{
			AL.SoundManager.SoundManager.instance.PlaySoundEffect(structureSettings.commonStructureSettings.onDestroyedBuildingSound, transform.position);
		}
	}
}
