/*
 * Forwards initialization to the minimap controller when one is assigned.
 */
using UnityEngine;

public class UIMapSectionManager : MonoBehaviour {
	[SerializeField]
	private UIMiniMapController miniMapController;

	#region internal logic
	private bool awaked;
	/// <summary>
	/// The flag only records that Awake ran, and Init calls it so this holds even before the engine
	/// does.
	/// </summary>
	void Awake () {
		if (awaked) {
			return;
		} else {
			awaked = true;
		}
	}
	#endregion

	public void Init (RtsCamera mainCamera, GameLevelData levelData, NavigationManager navigationManager, UIActionBarManager actionBar) {
		Awake();
		if (miniMapController != null) {
			miniMapController.Init(mainCamera, levelData, navigationManager, actionBar);
		}
	}
}
