/// <summary>
/// An updater group that always reports it needs updating, but skips the base group's update while
/// the game is loading or saving.
/// </summary>
public class UpdaterGroupUpdateWhenNotLoadingSaving<TElementType> : UpdaterUpdate.GroupDefault<TElementType> where TElementType : Updater.IElement {
	public UpdaterGroupUpdateWhenNotLoadingSaving() :base() {}
	public UpdaterGroupUpdateWhenNotLoadingSaving(int priority) :base(priority) {}

	public override bool RequiresUpdate {
		get { return true; }
	}

	public override void Update() {
		if (GameLogic.isLoadingSaving) {
			return;
		}
		base.Update();
	}
}
