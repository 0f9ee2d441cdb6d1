/*
 * Shows a countdown once the outro transition starts, counting down by one on each UIBlink
 * zero-scale event. After the count reaches zero and blinkCountWithZero further steps pass, it
 * turns on the overlay and raises OnSwitchScenes. Init hides the panel and subscribes Show to the
 * outro start.
 */
using TMPro;
using UnityEngine;

public class UIOutroCountdown : MonoBehaviour
{
    public UIBlink uiBlink;
    public TextMeshProUGUI txtCountdown;

    public int blinkCount = 5;
    public int blinkCountWithZero = 2;
    public GameObject imgOverlay;

    public event System.Action OnSwitchScenes;

    private int counter = 5;

    public void Init()
    {
        Hide();

        GameLogic.instance.OnOutroTransitionStarted += Show;
    }

    [ContextMenu("Show")]
    public void Show()
    {
        // Resets the counter so the first blink shows blinkCount minus one.
        counter = blinkCount;

        imgOverlay.SetActive(false);
        gameObject.SetActive(true);

        uiBlink.OnScaleRatioZero += UIBlink_OnScaleRatioZero;
    }

    public void Hide()
    {
        gameObject.SetActive(false);

        uiBlink.OnScaleRatioZero -= UIBlink_OnScaleRatioZero;
    }

    /// <summary>
    /// With blinkCount 5 and blinkCountWithZero 2 the text shows 4, 3, 2, 1 and 0; at -1 nothing
    /// changes; at -2 the overlay appears and OnSwitchScenes fires.
    /// </summary>
    private void UIBlink_OnScaleRatioZero()
    {
        counter--;

        if (counter >= 0)
        {
            txtCountdown.text = counter.ToString("N0");
        }
        else if(counter <= -blinkCountWithZero)
        {
            imgOverlay.SetActive(true);

            if (OnSwitchScenes != null)
                OnSwitchScenes();
        }
    }
}
