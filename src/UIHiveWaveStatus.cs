/*
 * Shows one hive's wave in a pooled UI panel: a countdown clock, enemy group icons with their
 * counts, and the total still alive. Assigning hiveWaveStatus moves the four event subscriptions
 * to the new source, and every event handler calls Refresh. Refresh runs a state machine (Start,
 * then Countdown or CountdownWithCounts, CountdownEnd, Active, End, Count) and calls itself again
 * after most transitions, so one event can pass through several states. When a step flags a size
 * change, the panel width is derived again from what is visible. StartHideAndDestroy fades the
 * panel out, shrinks it to zero and then destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIHiveWaveStatus : PooledMonoBehaviour
{
	public GameObject pnlCountdownPlaceholder;
	public LayoutElementExtension countdownExtension;
	public float countdownWidth = 64f;

	public TextMeshProUGUI txtCountdown;
	public TextMeshProUGUI txtTotalAlive;
	public UIHiveWaveGroupStatus[] uiHaveWaveGroupStatuses;

	public Image imgHiveColor;
	public Image imgCountdownClock;

	[SerializeField] private Button btnFocusOnLair;

	private IHiveWaveStatus _hiveWaveStatus;
	public IHiveWaveStatus hiveWaveStatus {
		get { return _hiveWaveStatus; }
		set {
			// Subscriptions move only on a real change, so assigning the same source again neither
			// adds handlers twice nor resets anything; the enabled toggle that follows triggers
			// OnEnable, which restarts the state machine.
			if (_hiveWaveStatus != value) {
				if (_hiveWaveStatus != null) {
					_hiveWaveStatus.waveActiveChanged -= HiveWaveStatus_waveActiveChanged;
					_hiveWaveStatus.OnCountsChanged -= HiveWaveStatus_OnCountsChanged;
					_hiveWaveStatus.OnShowCountsChanged -= HiveWaveStatus_OnShowCountsChanged;
					_hiveWaveStatus.OnTimeToStartSecondsChanged -= HiveWaveStatus_OnTimeToStartSecondsChanged;
				}
				_hiveWaveStatus = value;
				if (_hiveWaveStatus != null) {
					_hiveWaveStatus.waveActiveChanged += HiveWaveStatus_waveActiveChanged;
					_hiveWaveStatus.OnCountsChanged += HiveWaveStatus_OnCountsChanged;
					_hiveWaveStatus.OnShowCountsChanged += HiveWaveStatus_OnShowCountsChanged;
					_hiveWaveStatus.OnTimeToStartSecondsChanged += HiveWaveStatus_OnTimeToStartSecondsChanged;
				}
				Refresh();

				if (_hiveWaveStatus != null) {
					enabled = true;
				}
				else {
					enabled = false;
				}
			}
		}
	}

	private UIFader uiFader;
	private LayoutElementExtension layoutElementExtension;

	/// <summary>
	/// Count marks the idle state after End; a waveActiveChanged event resets it to Start so a
	/// later wave is shown from scratch.
	/// </summary>
	private enum State {
		Start,
		Countdown,
		CountdownWithCounts,
		CountdownEnd,
		Active,
		End,
		Count
	};
	private State waveState;
	private bool _sizeChanged;

	private void Awake() {

		btnFocusOnLair.onClick.AddListener(FocusOnLair);

		uiFader = GetComponent<UIFader>();
		layoutElementExtension = GetComponent<LayoutElementExtension>();

		// Starting with a hidden placeholder, a zero-height countdown and transparent colours
		// keeps the panel blank until a source is assigned.
		pnlCountdownPlaceholder.SetActive(false);
		countdownExtension.TransitionImmediate(new Vector2(countdownWidth, 0f));

		txtTotalAlive.text = "00";
		imgHiveColor.color = new Color(0f, 0f, 0f, 0f);
		imgCountdownClock.color = new Color(0f, 0f, 0f, 0f);
	}

	private void OnEnable() {

		uiFader.ResetFade(0f);
		uiFader.AddFadeTask(0f, 1f, 0.2f);

		// Each enable starts again from Start, so a reused pooled panel does not keep the state of
		// its previous hive.
		waveState = State.Start;
		Refresh();
	}

	private void Start() {

		Refresh();
	}

	private void Refresh() {

		// Returning early here is also what makes Refresh a no-op while the panel is hiding, since
		// StartHideAndDestroy clears the source first.
		if (hiveWaveStatus == null) return;

		switch (waveState) {

			case State.Start:

				_sizeChanged = true;
				// The placeholder stands in for the enemy panels only while counts are hidden.
				pnlCountdownPlaceholder.SetActive(!hiveWaveStatus.showCounts);

				imgHiveColor.color = hiveWaveStatus.color;

				imgCountdownClock.fillAmount = 1f;
				imgCountdownClock.color = hiveWaveStatus.color;

				countdownExtension.Transition(new Vector2(countdownWidth, 50f));

				int j = 0;
				// Group slots are filled by position, so the nth supporting group always uses the
				// nth entry of uiHaveWaveGroupStatuses.
				foreach (IHiveWaveGroupStatus groupWithSupport in hiveWaveStatus.groupsWithSupport) {
					uiHaveWaveGroupStatuses[j].imgEnemy.sprite = groupWithSupport.enemySettings.smallIcon;
					uiHaveWaveGroupStatuses[j].tltEnemy.localizedString = groupWithSupport.enemySettings.localizedName;
					j++;
				}

				if (hiveWaveStatus.showCounts) {

					RefreshEnemyPanelsActive();
					RefreshEnemyCounts();

					txtTotalAlive.text = hiveWaveStatus.remainingCountWithSupport.ToString();
					waveState = State.CountdownWithCounts;
				}
				else {
					txtTotalAlive.text = string.Empty;
					waveState = State.Countdown;
				}
				// The immediate second pass runs the countdown case in the same call, so the timer
				// text appears without waiting for another event.
				Refresh();
				return;

			case State.Countdown:
			case State.CountdownWithCounts:

				RefreshCountdown();

				// Counts can be revealed in the middle of a countdown; this swaps the placeholder
				// for the enemy panels once, then switches state so the swap is not repeated.
				if (waveState == State.Countdown && hiveWaveStatus.showCounts) {

					txtTotalAlive.text = hiveWaveStatus.remainingCountWithSupport.ToString();

					pnlCountdownPlaceholder.SetActive(false);

					RefreshEnemyPanelsActive();
					RefreshEnemyCounts();

					waveState = UIHiveWaveStatus.State.CountdownWithCounts;
				}

				// An exact zero is the only value that ends the countdown here; any positive
				// remainder keeps the countdown state.
				if (hiveWaveStatus.timeToStart == 0f) {
					waveState = UIHiveWaveStatus.State.CountdownEnd;
					Refresh();
					return;
				}
				break;

			case State.CountdownEnd:

				if (pnlCountdownPlaceholder.activeSelf) {
					_sizeChanged = true;
					pnlCountdownPlaceholder.SetActive(false);
				}

				// An empty clock and a countdown height of 0 collapse the timer row before the
				// Active state shows live counts.
				imgCountdownClock.fillAmount = 0f;
				countdownExtension.Transition(new Vector2(countdownWidth, 0f));

				waveState = State.Active;
				RefreshEnemyPanelsActive();
				Refresh();
				return;

			case State.Active:

				RefreshEnemyCounts();

				if (!hiveWaveStatus.waveActive) {
					waveState = UIHiveWaveStatus.State.End;
					Refresh();
					return;
				}
				break;

			case State.End:
				txtCountdown.text = string.Empty;
				txtTotalAlive.text = string.Empty;

				_sizeChanged = true;
				SetActiveAllEnemyPanels(false);

				imgHiveColor.color = new Color(0f, 0f, 0f, 0f);
				imgCountdownClock.color = new Color(0f, 0f, 0f, 0f);

				// Count has no case in the switch, so later events change nothing until
				// waveActiveChanged resets the state.
				waveState = State.Count;
				break;
		}

		if (_sizeChanged) {
			var countdownActive = pnlCountdownPlaceholder.activeSelf ? 1 : 0;
			var enemyPanelsActive = pnlCountdownPlaceholder.activeSelf ? 0 : GetEnemyPanelsActive();
			// Width is 130 plus 90 for the placeholder or 40 per active enemy panel; the two never
			// add together. With three panels showing it is 130 + 3 × 40 = 250, and with the
			// placeholder it is 220. Height is fixed at 85.
			layoutElementExtension.Transition(new Vector2(130f + 90f * countdownActive + 40f * enemyPanelsActive, 85f));
		}
	}
	private void RefreshCountdown() {

		txtCountdown.text = FormatCountdown(hiveWaveStatus.timeToStart);
		if (hiveWaveStatus.totalTimeToStart > 0f) {
			// The fill uses whole seconds, so it drops in steps: 29.6 s left of 60 gives 29 / 60 ≈
			// 0.48.
			imgCountdownClock.fillAmount = Mathf.Floor(hiveWaveStatus.timeToStart) / hiveWaveStatus.totalTimeToStart;

			} else {
			imgCountdownClock.fillAmount = 0f;
			// A non-positive total skips the division and only moves the state on; the
			// CountdownEnd case itself runs on the next Refresh.
			waveState = UIHiveWaveStatus.State.CountdownEnd;
		}
	}
	private void RefreshEnemyPanelsActive() {
		_sizeChanged = true;
		SetActiveCountEnemyPanels(true, GroupsWithSupportCount());
	}
	private void RefreshEnemyCounts() {
		var i = 0;
		txtTotalAlive.text = hiveWaveStatus.remainingCountWithSupport.ToString();
		foreach (IHiveWaveGroupStatus groupWithSupport in hiveWaveStatus.groupsWithSupport) {
			uiHaveWaveGroupStatuses[i].txtAlive.text = groupWithSupport.remainingCount.ToString();
			i++;
		}
	}

	/// <summary>
	/// Counted by enumeration because groupsWithSupport is only consumed with foreach here.
	/// </summary>
	private int GroupsWithSupportCount() {

		if (hiveWaveStatus == null) return 0;

		int count = 0;
		foreach (IHiveWaveGroupStatus groupWithSupport in hiveWaveStatus.groupsWithSupport) {
			count++;
		}
		return count;
	}
	private void FocusOnLair() {

		if (hiveWaveStatus!=null && hiveWaveStatus.hive!=null && hiveWaveStatus.hive.isInteractive) {
			GameLogic.instance.mainCamera.SetPointOfInterestPosition(hiveWaveStatus.hive.gameObject.transform.position);
		}
	}
	/// <summary>
	/// Counts every active slot in the array, including slots not touched by
	/// SetActiveCountEnemyPanels.
	/// </summary>
	private int GetEnemyPanelsActive() {
		var activeCount = 0;
		for (int i = 0; i < uiHaveWaveGroupStatuses.Length; i++) {
			if (uiHaveWaveGroupStatuses[i].gameObject.activeSelf) activeCount++;
		}
		return activeCount;
	}
	private void SetActiveAllEnemyPanels(bool active) {
		for (int i = 0; i < uiHaveWaveGroupStatuses.Length; i++) {
			if (uiHaveWaveGroupStatuses[i].gameObject.activeSelf != active) uiHaveWaveGroupStatuses[i].gameObject.SetActive(active);
		}
	}
	/// <summary>
	/// Turns on only the first count slots and leaves the rest as they are.
	/// </summary>
	private void SetActiveCountEnemyPanels(bool active, int count) {
		for (int i = 0; i < count; i++) {
			if (uiHaveWaveGroupStatuses[i].gameObject.activeSelf != active) uiHaveWaveGroupStatuses[i].gameObject.SetActive(active);
		}
	}

	public void StartHideAndDestroy() {

		if (hiveWaveStatus != null) {
			hiveWaveStatus.waveActiveChanged -= HiveWaveStatus_waveActiveChanged;
			hiveWaveStatus.OnCountsChanged -= HiveWaveStatus_OnCountsChanged;
			hiveWaveStatus.OnShowCountsChanged -= HiveWaveStatus_OnShowCountsChanged;
			hiveWaveStatus.OnTimeToStartSecondsChanged -= HiveWaveStatus_OnTimeToStartSecondsChanged;
		}

		// The setter disables the component and its Refresh returns early; the fade then runs 1 →
		// 0 over 0.2 s and calls Shrink when done.
		hiveWaveStatus = null;
		uiFader.AddFadeTask(1f, 0f, 0.2f, 0f, Shrink);
	}
	private void Shrink() {
		// The width animates to zero and DestroyPanel runs when that transition completes, so
		// neighbouring panels in the layout close the gap smoothly.
		layoutElementExtension.Transition(Vector2.zero, DestroyPanel);
	}

	private void DestroyPanel() {

		if (hiveWaveStatus != null) {
			hiveWaveStatus.waveActiveChanged -= HiveWaveStatus_waveActiveChanged;
			hiveWaveStatus.OnCountsChanged -= HiveWaveStatus_OnCountsChanged;
			hiveWaveStatus.OnShowCountsChanged -= HiveWaveStatus_OnShowCountsChanged;
			hiveWaveStatus.OnTimeToStartSecondsChanged -= HiveWaveStatus_OnTimeToStartSecondsChanged;
		}

		hiveWaveStatus = null;
		// The teardown is handed to the Destroy inherited from PooledMonoBehaviour.
		Destroy();
	}

	private string FormatCountdown(float value) {
		// The cast truncates toward zero, so 125.7 gives 125, which formats as "02:05"; minutes
		// are not capped at 59.
		var i = (int)value;
		var seconds = i % 60;
		var minutes = i / 60;
		return string.Format("{0:00}:{1:00}", minutes, seconds);
	}

	#region IHiveWaveStatus event handlers

	private void HiveWaveStatus_waveActiveChanged(IHiveWaveStatus waveStatus, bool waveActive) {
		if (waveState == State.Count) {
			waveState = State.Start;
		}
		Refresh();
	}
	private void HiveWaveStatus_OnCountsChanged(IHiveWaveStatus waveStatus) {
		Refresh();
	}
	private void HiveWaveStatus_OnShowCountsChanged(IHiveWaveStatus waveStatus, bool showCounts) {
		Refresh();
	}
	private void HiveWaveStatus_OnTimeToStartSecondsChanged(IHiveWaveStatus waveStatus, float timeToStart) {
		Refresh();
	}
	#endregion
}
