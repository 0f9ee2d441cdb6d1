/*
 * Moves a RectTransform between two anchored positions with a cosine ease. StartSlide sets the
 * direction and the remaining time, Update moves the panel each frame, and onSlideFinished reports
 * the arrival side. Reversing mid-slide keeps the panel where it is.
 */
using UnityEngine;

public class UIPanelSlide : MonoBehaviour
{
    public float slideTime = 0.666f;
    public Vector2 startPos = Vector2.zero;
    public Vector2 endPos = Vector2.one;
    public OnSlideFinished onSlideFinished;

    float timer;
    bool isSliding;
    bool slideToEnd = true;

    public bool IsSliding { get { return isSliding; } }
    public bool IsAtStartPosition { get { return rectTransform.anchoredPosition == startPos; } }
    public bool IsAtEndPosition { get { return rectTransform.anchoredPosition == endPos; } }

    RectTransform rectTransform { get { return transform as RectTransform; } }

    public void StartSlide(bool slideToEndPosition)
    {
        // Same direction as before: the slide just resumes with its current timer.
        if (slideToEnd == slideToEndPosition)
        {
            isSliding = true;
            return;
        }
        slideToEnd = slideToEndPosition;
        // Mirrors the remaining time. With slideTime 0.666 and 0.2 left, 0.466 is left in the new
        // direction. Because cos(PI - x) = -cos(x), the new ratio is 1 minus the old one, and with
        // the Lerp ends swapped the position does not jump.
        if (isSliding) timer = slideTime - timer;
        else timer = slideTime;
        isSliding = true;
    }

    public void ResetPosition(bool toStartPosition)
    {
        // After a reset to the start, slideToEnd is true, so StartSlide(true) takes the early
        // branch with a full timer and slides from start to end.
        slideToEnd = toStartPosition;
        timer = slideTime;
        isSliding = false;
        if (toStartPosition) rectTransform.anchoredPosition = startPos;
        else rectTransform.anchoredPosition = endPos;
    }

    private void Update()
    {
        if (isSliding)
        {
            timer -= Time.deltaTime;
            // Ratio goes from 0 at timer = slideTime to 1 at timer 0, eased at both ends.
            float timerRatio = .5f * Mathf.Cos(timer / slideTime * Mathf.PI) + .5f;
            if (slideToEnd) rectTransform.anchoredPosition = Vector3.Lerp(startPos, endPos, timerRatio);
            else rectTransform.anchoredPosition = Vector3.Lerp(endPos, startPos, timerRatio);
            if (timer <= 0)
            {
                if (slideToEnd) rectTransform.anchoredPosition = endPos;
                else rectTransform.anchoredPosition = startPos;
                isSliding = false;
                // Passes true when the panel arrived at endPos and false at startPos.
                if (onSlideFinished != null) onSlideFinished.Invoke(slideToEnd);
            }
        }
    }
}
