/*
 * Shows a hive's wave: a countdown before it starts, then remaining totals and per-group counts.
 * SetUnit subscribes to the hive's waveActiveChanged and the hive manager's final-battle event,
 * and both lead to Refresh. Refresh shows the block only when the wave is active and final-battle
 * rules allow it, and fills the group icons. Update switches between the countdown and info panels
 * each frame and updates the counts. The first frame after the countdown ends triggers a full
 * Refresh.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIWaveInfo : UIUnitControlBlock
{
    [SerializeField]
    private GameObject pnlCountdown;
    [SerializeField]
    private TextMeshProUGUI txtCountdown;
    [SerializeField]
    private GameObject pnlWaveInfo;
    [SerializeField]
    private TextMeshProUGUI txtCountTotal;
    [SerializeField]
    private GameObject[] monstros;

    private IHiveWaveStatus _hiveWaveStatus;
    private HiveManager _hiveManager;
    /// <summary>
    /// Starts true so the first frame after a countdown always runs a full Refresh.
    /// </summary>
    private bool _wasInCountdown = true;

    private HiveManager hiveManager
    {
        get
        {
            // Fetched lazily from GameLogic on first use.
            if (_hiveManager == null)
                _hiveManager = GameLogic.instance.hiveManager;
            return _hiveManager;
        }
    }
    private bool canShow
    {
        // During the final battle the info stays hidden unless ShowFullWaveInfo is set.
        get { return !hiveManager.finalBattleInProgress || hiveManager.ShowFullWaveInfo; }
    }

    public override void SetUnit(IUnit unit)
    {
        // Both events were subscribed only when a hive was set, so the non-null status is the
        // guard for removing them.
        if (_hiveWaveStatus != null)
        {
            _hiveWaveStatus.waveActiveChanged -= OnWaveActiveChanged;
			hiveManager.OnFinalBattleInProgressChanged -= OnFinalBattleInProgressChanged;
        }

        Hive hive = unit as Hive;
        if (hive == null)
        {
            _hiveWaveStatus = null;
            // Deactivates this block's own GameObject, which also stops Update from running.
            SetPanelActive(false);
        }
        else
        {
            _hiveWaveStatus = hive.waveStatus;
            _hiveWaveStatus.waveActiveChanged += OnWaveActiveChanged;
			hiveManager.OnFinalBattleInProgressChanged += OnFinalBattleInProgressChanged;

            Refresh(_hiveWaveStatus.waveActive);
        }
    }

    private void Update()
    {
        if (GameLogic.isLoadingSaving)
            return;

        if (_hiveWaveStatus == null)
            return;

        // A positive timeToStart means the countdown is still running; the countdown panel shows
        // only while the status is active.
        if (_hiveWaveStatus.timeToStart > 0)
        {
            // Panels are swapped only on a change of state, not rewritten every frame.
            if (pnlWaveInfo.activeSelf)
            {
                pnlCountdown.SetActive(_hiveWaveStatus.active);
                pnlWaveInfo.SetActive(false);
            }

            _wasInCountdown = true;

            txtCountdown.text = _hiveWaveStatus.timeToStart.SecondsToDigitime();
        }
        else
        {
            if (_wasInCountdown)
            {
                _wasInCountdown = false;
                // Refresh(true) still checks canShow before showing anything.
                Refresh(true);
            }

            if (pnlCountdown.activeSelf)
            {
                pnlCountdown.SetActive(false);
                pnlWaveInfo.SetActive(true);
            }

            // Shows remaining over total, e.g. "7/20".
            txtCountTotal.text = string.Format("{0}/{1}", _hiveWaveStatus.remainingCountWithSupport, _hiveWaveStatus.countWithSupport);
            RefreshCounts();
        }
    }

    void SetPanelActive(bool active)
    {
        if (base.gameObject.activeSelf != active)
            base.gameObject.SetActive(active);
    }

    void Refresh(bool show)
    {
        if (show && canShow)
            SetPanelActive(true);
        else
        {
            SetPanelActive(false);
            return;
        }

        if (_hiveWaveStatus.timeToStart > 0)
        {
            pnlCountdown.SetActive(_hiveWaveStatus.active);
            pnlWaveInfo.SetActive(false);
        }
        else
        {
            pnlCountdown.SetActive(false);
            pnlWaveInfo.SetActive(true);

            RefreshCounts();
        }

        // Entries are filled in group order and leftovers are hidden, e.g. 3 groups with 5 entries
        // hides entries 3 and 4.
        int i = 0;
        foreach (var group in _hiveWaveStatus.groupsWithSupport)
        {
            monstros[i].SetActive(true);
            monstros[i].GetComponentInChildren<Image>().sprite = group.enemySettings.icon;
            i++;
        }
        for (; i < monstros.Length; ++i)
            monstros[i].SetActive(false);
    }

    private void RefreshCounts()
    {
        List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();
        int i = 0;
        foreach (var group in _hiveWaveStatus.groupsWithSupport)
        {
            texts.Clear();
            // Inactive texts are included; the first three found are used as the name, the
            // remaining count and "/count".
            texts.AddRange(monstros[i].GetComponentsInChildren<TextMeshProUGUI>(true));
            texts[0].text = group.enemySettings.localizedName;
            texts[1].text = group.remainingCount.ToString();
            texts[2].text = string.Format("/{0}", group.count);

            ++i;
        }
    }

    void OnWaveActiveChanged(IHiveWaveStatus waveStatus, bool waveActive)
    {
        Refresh(waveActive);
    }

    void OnFinalBattleInProgressChanged(HiveManager hiveManager, bool inProgress)
    {
        // The event carries no wave state, so the current waveActive is read again.
        Refresh(_hiveWaveStatus != null && _hiveWaveStatus.waveActive == true);
    }
}
