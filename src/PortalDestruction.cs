/*
 * Sets up a portal's destruction debris so that only the pieces for parts actually built are
 * shown, then runs the normal structure destruction setup.
 */
using UnityEngine;

public class PortalDestruction : StructureDestruction {
	[SerializeField] GameObject[] partDestructions;
	public override void Init(StructureController structure, bool isOnGround) {
		PortalController portal = structure as PortalController;
		if (portal != null) {
			for (int i = 0; i < partDestructions.Length; ++i) {
				GameObject partDestruction = partDestructions[i];
				// With partsConstructed at 2, indices 0 and 1 are shown and the rest are hidden.
				bool showPart = i < portal.partsConstructed;
				if (partDestruction != null) {
					partDestruction.SetActive(showPart);
				}
			}
		}

		base.Init(structure, isOnGround);
	}
}
