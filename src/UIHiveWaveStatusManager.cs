/*
 * Keeps one pooled UIHiveWaveStatus panel for each active, non-supporting hive of the war status
 * being shown. Show subscribes to the hives being added and removed and to each hive's
 * activeChanged. A hive gets a panel when it is or becomes active, and its panel is faded out and
 * destroyed when it turns inactive or is removed. Hide undoes every subscription and tears down
 * the remaining panels. Panels are matched to hives by reference in uiHiveWaveStatusList.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIHiveWaveStatusManager : MonoBehaviour
{
	public RectTransform hiveWaveStatusesAnchor;
	public UIHiveWaveStatus hiveWaveStatusPrefab;

	private IWarStatus warStatus;
	private Pool hiveWaveStatusPool;
	private List<UIHiveWaveStatus> uiHiveWaveStatusList = new List<UIHiveWaveStatus>();

	private void Awake() {

		if (hiveWaveStatusesAnchor == null) {
			hiveWaveStatusesAnchor = transform as RectTransform;
		}
		var poolManager = PoolManager.instance;
		if (hiveWaveStatusPrefab != null && poolManager != null) {
			// Without both a prefab and a PoolManager the pool stays null and AddHiveWaveStatus
			// does nothing.
			hiveWaveStatusPool = poolManager.GetPool(gameObject.scene, hiveWaveStatusPrefab.gameObject);
		}
	}

	private void AddHiveWaveStatus(IHiveWaveStatus hiveWaveStatus) {

		if (hiveWaveStatusPool == null) return;

		var go = hiveWaveStatusPool.TakeInstance(Vector3.zero, Quaternion.identity);
		var rt = go.transform as RectTransform;
		// Passing false keeps the prefab's local layout values instead of preserving a world
		// position under the new parent.
		rt.SetParent(hiveWaveStatusesAnchor, false);
		var uiHiveWaveStatus = go.GetComponent<UIHiveWaveStatus>();
		if (uiHiveWaveStatus != null) {
			uiHiveWaveStatus.hiveWaveStatus = hiveWaveStatus;
			uiHiveWaveStatus.enabled = true;
			uiHiveWaveStatusList.Add(uiHiveWaveStatus);
		}
	}
	private void RemoveHiveWaveStatus(IHiveWaveStatus hiveWaveStatus) {
		var index = IndexOfHiveWaveStatus(hiveWaveStatus);
		if (index >= 0) {
			RemoveHiveWaveStatusAt(index);
		}
	}
	private void RemoveHiveWaveStatusAt(int index) {
		if (index >= 0) {
			var uiHiveWaveStatus = uiHiveWaveStatusList[index];
			// Taking the entry out of the list before hiding means the fading panel is no longer
			// found by later lookups.
			uiHiveWaveStatusList.RemoveAt(index);
			uiHiveWaveStatus.StartHideAndDestroy();
		}
	}
	private int IndexOfHiveWaveStatus(IHiveWaveStatus hiveWaveStatus) {
		return uiHiveWaveStatusList.FindIndex(uiHiveWaveStatus => (uiHiveWaveStatus.hiveWaveStatus == hiveWaveStatus));
	}

	private void RegisterHiveWaveStatus(IHiveWaveStatus hiveWaveStatus) {
		// An inactive hive is still subscribed, so it gets a panel as soon as it becomes active.
		if (hiveWaveStatus.active) AddHiveWaveStatus(hiveWaveStatus);
		hiveWaveStatus.activeChanged += OnHiveWaveStatusChanged;
	}
	private void DeregisterHiveWaveStatus(IHiveWaveStatus hiveWaveStatus) {
		hiveWaveStatus.activeChanged -= OnHiveWaveStatusChanged;
		RemoveHiveWaveStatus(hiveWaveStatus);
	}

	public void Show(IWarStatus warStatus) {

		// Hide the currently UI
		Hide();

		// Save the reference
		this.warStatus = warStatus;

		// Check for status for now
		if (warStatus != null) {

			warStatus.hiveAdded += OnHiveWaveStatusAdded;
			warStatus.hiveRemoved += OnHiveWaveStatusRemoved;

			foreach (IHiveWaveStatus hiveWaveStatus in warStatus.hives) {
				if (!hiveWaveStatus.isSupporting) {
					RegisterHiveWaveStatus(hiveWaveStatus);
				}
			}
		}
	}

	public void Hide() {

		if (warStatus != null) {

			warStatus.hiveAdded -= OnHiveWaveStatusAdded;
			warStatus.hiveRemoved -= OnHiveWaveStatusRemoved;

			// Inactive hives have no panel in the list but are still subscribed.
			foreach (IHiveWaveStatus hiveWaveStatus in warStatus.hives) {
				hiveWaveStatus.activeChanged -= OnHiveWaveStatusChanged;
			}

			warStatus = null;

			// Iterating backwards because each deregistration removes its entry from the list.
			// warStatus is already null here, so the events it raises no longer reach this
			// manager.
			for (var i = uiHiveWaveStatusList.Count - 1; 0 <= i; i--) {
				DeregisterHiveWaveStatus(uiHiveWaveStatusList[i].hiveWaveStatus);
			}
		}
	}

	/// <summary>
	/// Handlers
	/// </summary>
	private void OnHiveWaveStatusAdded(IWarStatus waveStatus, IHiveWaveStatus hiveWaveStatus) {
		// Supporting hives never get their own panel; they appear through their group counts.
		if (!hiveWaveStatus.isSupporting) {
			RegisterHiveWaveStatus(hiveWaveStatus);
		}
	}
	private void OnHiveWaveStatusRemoved(IWarStatus waveStatus, IHiveWaveStatus hiveWaveStatus) {
		if (!hiveWaveStatus.isSupporting) {
			DeregisterHiveWaveStatus(hiveWaveStatus);
		}
	}
	private void OnHiveWaveStatusChanged(IHiveWaveStatus hiveWaveStatus, bool active) {
		if (active) {
			AddHiveWaveStatus(hiveWaveStatus);
		}
		else {
			RemoveHiveWaveStatus(hiveWaveStatus);
		}
	}
}
