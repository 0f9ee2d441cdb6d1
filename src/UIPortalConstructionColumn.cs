/*
 * Shows one portal part's construction state, either a completed panel or an in-progress panel
 * with a progress slider and a whole-percent label.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPortalConstructionColumn : MonoBehaviour
{
    /// <summary>
    /// Starts at -1, so the first RefreshProgress call with any ratio of 0 or more always updates
    /// the widgets.
    /// </summary>
    private float _previousRatio = -1;

    [SerializeField]
    private GameObject pnlCompleted;
    [SerializeField]
    private GameObject pnlInProgress;
    [SerializeField]
    private Slider sliProgress;
    [SerializeField]
    private TMPro.TextMeshProUGUI txtProgressPercent;

    public void SetInProgress() {
        // Checks activeSelf first so SetActive is only called when the state actually changes.
        if(pnlCompleted.activeSelf) {
            pnlCompleted.SetActive(false);
        }
        if(!pnlInProgress.activeSelf) {
            pnlInProgress.SetActive(true);
        }
    }

    public void SetCompleted() {
        if(!pnlCompleted.activeSelf) {
            pnlCompleted.SetActive(true);
        }
        if(pnlInProgress.activeSelf) {
            pnlInProgress.SetActive(false);
        }
    }

    public void RefreshProgress(float ratio)
    {
        if(_previousRatio == ratio)
        {
            return;
        }
        _previousRatio = ratio;
        sliProgress.value = ratio;
        // F0 rounds to whole percent, e.g. 0.456 becomes "46%".
        txtProgressPercent.text = string.Format("{0:F0}%", ratio * 100);
    }
}
