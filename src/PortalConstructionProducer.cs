/// <summary>
/// Forwards each frame's delta time to a managed portal's UpdatePortal, and does no work before or
/// after the per-portal updates.
/// </summary>
public class PortalConstructionProducer : ProducerManager<PortalController> {
	protected override void StartUpdate(float deltaTime) {
		// NOTHING
	}

	protected override void UpdateProducer(PortalController portal, float deltaTime) {
		portal.UpdatePortal(deltaTime);
	}

	protected override void EndUpdate(float deltaTime) {
		// NOTHING
	}
}
