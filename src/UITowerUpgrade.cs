/*
 * Shows a tower's upgrade countdown as text and a filling slider. The block is visible only while
 * the selected tower is upgrading. SetUnit moves both event subscriptions to the new tower, or
 * hides the block for any unit that is not a tower.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UITowerUpgrade : UIUnitControlBlock
{
	[SerializeField] private TMPro.TextMeshProUGUI txtTimer = null;
	[SerializeField] private Slider sliTimer = null;

	private TowerController _tower;

	public override void SetUnit(IUnit unit)
	{
		if (_tower != null)
		{
			_tower.OnIsUpgradingChanged -= Show;
			_tower.OnUpgradingTimeLeftSecsChanged -= RefreshTimer;
		}

		_tower = unit as TowerController;
		if (_tower == null)
		{
			gameObject.SetActive(false);
			return;
		}

		_tower.OnIsUpgradingChanged += Show;
		_tower.OnUpgradingTimeLeftSecsChanged += RefreshTimer;

		RefreshTimer(_tower, _tower.upgradingTimeLeft);
		gameObject.SetActive(_tower.isUpgrading);
	}

	private void Show(TowerController tc, bool isUpgrading)
	{
		gameObject.SetActive(isUpgrading);
	}

	private void RefreshTimer(TowerController tc, float time)
	{
		txtTimer.text = time.SecondsToDigitime();
		// The slider shows the elapsed fraction, e.g. 30 seconds left of a 120-second upgrade
		// gives 1 - 0.25 = 0.75.
		sliTimer.value = 1 - (time / tc.levelData.upgradeTime);
	}
}
