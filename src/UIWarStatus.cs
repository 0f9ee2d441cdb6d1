/*
 * Drives the war alert blink and the hive wave panels from the HiveManager's war status. Init
 * stores references, subscribes to activeChanged and applies the current state once. Each change
 * recolours the blink, red and blinking while active and steady green otherwise, and shows or
 * hides the panels through the required UIHiveWaveStatusManager.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UIHiveWaveStatusManager))]
public class UIWarStatus : MonoBehaviour
{
	[SerializeField] private UIBlink uiBlink;
	public Toggle tglInfluences;

	public GameLogic gameLogic { get; private set; }
	public HiveManager hiveManager { get; private set; }
	private UIHiveWaveStatusManager hiveWaveStatusManager;

	public void Awake() {
		hiveWaveStatusManager = GetComponent<UIHiveWaveStatusManager>();
		// The idle look is set here so the indicator reads as inactive before Init runs.
		if (uiBlink != null) {
			uiBlink.blinkWithAlpha = false;
			uiBlink.imgBlink.color = Color.green;
		}
	}

	public void Init(GameLogic gameLogic, HiveManager hiveManager) {

		this.gameLogic = gameLogic;
		this.hiveManager = hiveManager;

		if (hiveManager != null && hiveManager.warStatus != null) {
			hiveManager.warStatus.activeChanged += OnWarStatusActiveChanged;

			RefreshWarStatus(hiveManager.warStatus, hiveManager.warStatus.active);
		}
	}

	private void RefreshWarStatus(IWarStatus warStatus, bool warStatusActive) {

		if (uiBlink != null) {
			if (warStatusActive) {
				uiBlink.imgBlink.color = Color.red;
				uiBlink.blinkWithAlpha = true;
			}
			else {
				uiBlink.blinkWithAlpha = false;
				uiBlink.imgBlink.color = Color.green;
			}
		}

		if (hiveWaveStatusManager!=null) {

			// Panels are shown only while the war is active, and during a final battle only if
			// ShowFullWaveInfo allows it; Show hides first, so repeated calls do not duplicate
			// panels.
			if (warStatusActive && (!hiveManager.finalBattleInProgress || hiveManager.ShowFullWaveInfo))
				hiveWaveStatusManager.Show(warStatus);
			else
				hiveWaveStatusManager.Hide();
		}
	}

	private void OnWarStatusActiveChanged(IWarStatus warStatus, bool warStatusActive) {

		RefreshWarStatus(warStatus, warStatusActive);
	}

}
