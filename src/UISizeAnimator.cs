/*
 * Resizes and moves a RectTransform between named size states and shows at most one content object
 * per state. SetState applies a state instantly. StartTransition waits the state's delay in Wait,
 * then hides all content. Transition then blends position and size toward the target until
 * transitionTime passes, snaps to it, opens the state's content and fires a one-shot end callback.
 * The Zero state deactivates the object once it is reached.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SizeState
{
    public UISizeAnimator.SizeStateName stateName;
    public Vector2 targetAnchorPos;
    public Vector2 targetSizeDelta;
    public float delayTime;
    public float transitionTime = 1;
    /// <summary>
    /// Index into contentList of the object to show; -1 matches no index, so nothing opens.
    /// </summary>
    public int openContentIdx = -1;
}

public class UISizeAnimator : MonoBehaviour
{
    public enum SizeStateName
    {
        Zero,
        Normal,
        Big
    }
    /// <summary>
    /// One-shot: cleared after it fires, so it must be set again before each transition that needs
    /// it.
    /// </summary>
    TransitionEnd OnTransitionEnd;
    public List<GameObject> contentList = new List<GameObject>();

    public List<SizeState> stateList = new List<SizeState>();

    bool waiting;
    bool inTransition;
    SizeState targetState;
    float _timer;

    void Update()
    {
        if (inTransition)
        {
            Transition();
        }
        else if (waiting)
        {
            Wait();
        }
    }

    public void SetState(SizeStateName stateName)
    {
        // States are looked up by name; the first match wins, and a missing name leaves everything
        // unchanged.
        SizeState destinationState = stateList.Find(s => s.stateName == stateName);
        if (destinationState == null) return;

        RectTransform rect = transform as RectTransform;
        rect.anchoredPosition = destinationState.targetAnchorPos;
        rect.sizeDelta = destinationState.targetSizeDelta;
        if (destinationState.stateName == SizeStateName.Zero)
        {
            if(gameObject.activeSelf) gameObject.SetActive(false);
        }
        else
        {
            if(!gameObject.activeSelf) gameObject.SetActive(true);
        }
        for (int i = 0; i < contentList.Count; i++)
        {
            if (contentList[i] == null)
            {
                Debug.Log("what happen?");
                continue;
            }

            // Only openContentIdx ends up active; all other entries are turned off.
            if (i != destinationState.openContentIdx && contentList[i].activeSelf)
                contentList[i].SetActive(false);
            else if (i == destinationState.openContentIdx && !contentList[i].activeSelf)
                contentList[i].SetActive(true);
        }
    }

    public void SetTransitionEndDelegate(TransitionEnd transitionEndCallback)
    {
        OnTransitionEnd = transitionEndCallback;
    }

    public void StartTransition(SizeStateName stateName)
    {
        SizeState destinationState = stateList.Find(s => s.stateName == stateName);
        if (destinationState == null) return;

        // The object must be active for Update to run the wait and the transition.
        if (!gameObject.activeSelf) gameObject.SetActive(true);

        targetState = destinationState;
        waiting = true;
        inTransition = false;
    }

    private void Wait()
    {
        _timer += Time.deltaTime;
        if (_timer >= targetState.delayTime)
        {
            waiting = false;
            inTransition = true;
            _timer = 0;
            for (int i = 0; i < contentList.Count; i++)
            {
                // All content is hidden before resizing, so none shows while the size changes.
                if (contentList[i].activeSelf)
                    contentList[i].SetActive(false);
            }
        }
    }

    private void Transition()
    {
        _timer += Time.deltaTime;

        RectTransform rect = transform as RectTransform;
        float posX = rect.anchoredPosition.x;
        float posY = rect.anchoredPosition.y;
        float sizeX = rect.sizeDelta.x;
        float sizeY = rect.sizeDelta.y;

        // Each frame lerps from the current value, not from the start, with t =
        // _timer/transitionTime. The approach is faster than linear. With transitionTime 1, a
        // width going 100 to 200 is 150 at 0.5 s, then 150 + 0.75 × 50 = 187.5 at 0.75 s.
        if (posX != targetState.targetAnchorPos.x)
            posX = Mathf.Lerp(posX, targetState.targetAnchorPos.x, _timer / targetState.transitionTime);

        if (posY != targetState.targetAnchorPos.y)
            posY = Mathf.Lerp(posY, targetState.targetAnchorPos.y, _timer / targetState.transitionTime);

        if (sizeX != targetState.targetSizeDelta.x)
            sizeX = Mathf.Lerp(sizeX, targetState.targetSizeDelta.x, _timer / targetState.transitionTime);

        if (sizeY != targetState.targetSizeDelta.y)
            sizeY = Mathf.Lerp(sizeY, targetState.targetSizeDelta.y, _timer / targetState.transitionTime);


        if (_timer < targetState.transitionTime)
        {
            rect.anchoredPosition = new Vector2(posX, posY);
            rect.sizeDelta = new Vector2(sizeX, sizeY);
        }
        else
        {
            // Snaps exactly onto the target, since the compounding lerp is only stopped by the
            // time check.
            rect.anchoredPosition = targetState.targetAnchorPos;
            rect.sizeDelta = targetState.targetSizeDelta;
            inTransition = false;
            _timer = 0;
            // Bounds check lets -1 or an out-of-range index open nothing.
            if (0 <= targetState.openContentIdx && targetState.openContentIdx < contentList.Count)
                contentList[targetState.openContentIdx].SetActive(true);
            if (targetState.stateName == SizeStateName.Zero) gameObject.SetActive(false);
            if (OnTransitionEnd != null) OnTransitionEnd();
            OnTransitionEnd = null;
        }
    }
}
