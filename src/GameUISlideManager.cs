/*
 * Animates the height of a RectTransform between heightWhenOut and zero. SlideIn snaps it to full
 * height, and LateUpdate then eases it down to zero along a cosine curve; SlideOut does the
 * reverse, growing from zero. Init must run first so that _fullDuration follows slideDuration.
 * While the game is loading or saving, the animation is frozen in place.
 */
using UnityEngine;

public class GameUISlideManager : MonoBehaviour
{
    public RectTransform gameUITransform;

    private float timer = 0f;

    private Slide slide = Slide.None;

    public float slideDuration = 0.75f;

    /// <summary>
    /// This is twice slideDuration, so timer / _fullDuration only reaches 0.5 and the cosine
    /// argument only reaches PI/2 when the slide ends. The 1.5 default matches slideDuration 0.75
    /// until Init recomputes it.
    /// </summary>
    private float _fullDuration = 1.5f;
    public float heightWhenOut = 650f;

    public void Init()
    {
        _fullDuration = 2 * slideDuration;
        gameUITransform.sizeDelta = new Vector2(0, heightWhenOut);
    }

    private void LateUpdate()
    {
        if (GameLogic.isLoadingSaving)
        {
            return;
        }
        if (slide != Slide.None)
        {
            timer += Time.deltaTime;
            // Once the duration has elapsed, the height snaps to the exact end value, because the
            // last eased frame can stop short of it.
            if (timer >= slideDuration)
            {
                if (slide == Slide.SlideIn)
                {
                    gameUITransform.sizeDelta = Vector2.zero;
                }
                else
                {
                    gameUITransform.sizeDelta = Vector2.up * heightWhenOut;
                }
                slide = Slide.None;
            }
            else if (slide == Slide.SlideIn)
            {
                // Worked example with slideDuration 0.75 and timer 0.375: the argument is PI *
                // 0.25, cos gives 0.707, and the height is 650 * 0.707, about 460.
                gameUITransform.sizeDelta = Vector2.up * heightWhenOut * Mathf.Cos(Mathf.PI * (timer / _fullDuration));
            }
            else
            {
                gameUITransform.sizeDelta = Vector2.up * heightWhenOut * (1 - Mathf.Cos(Mathf.PI * (timer / _fullDuration)));
            }
        }
    }

    [ContextMenu("SlideIn")]
    public void SlideIn()
    {
        gameUITransform.sizeDelta = new Vector2(0, heightWhenOut);
        timer = 0f;
        slide = Slide.SlideIn;
    }

    [ContextMenu("SlideOut")]
    public void SlideOut()
    {
        gameUITransform.sizeDelta = Vector2.zero;
        timer = 0f;
        slide = Slide.SlideOut;
    }

    private enum Slide
    {
        None,
        SlideIn,
        SlideOut
    }
}
