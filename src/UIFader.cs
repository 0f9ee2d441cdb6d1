/*
 * Fades a CanvasGroup's alpha between two values with a cosine ease, one task at a time.
 * AddFadeTask starts a task at once if the fader is idle, or queues it behind the running one.
 * Update counts down the active task's start delay, then its fade timer. When a fade ends, Update
 * snaps alpha to the end value, runs the task's callback, and starts the next queued task. With no
 * task left, it may deactivate the group's object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIFader : MonoBehaviour
{
    [SerializeField] CanvasGroup canvasGroup;
    public bool setInactiveIfAlphaIsZero = true;

    /// <summary>
    /// True while a task is delaying or fading; ProcessFadeTask uses it to decide between starting
    /// a task and queueing it.
    /// </summary>
    bool transition;
    float timer;
    FadeTask activeTask = new FadeTask();
    Queue<FadeTask> fadeTaskQueue = new Queue<FadeTask>();

    public bool IsFading { get { return transition; } }

    void Update()
    {
        if (transition)
        {
            activeTask.delayTime -= Time.deltaTime;
            if (activeTask.delayTime <= 0)
            {
                timer -= Time.deltaTime;
                // The timer runs from fadeTime down to 0, so the blend factor goes from
                // .5+cos(PI)/2 = 0 (startAlpha) to .5+cos(0)/2 = 1 (endAlpha). At the halfway
                // point cos(PI/2) = 0 gives 0.5, an ease-in-out curve.
                canvasGroup.alpha = Mathf.Lerp(activeTask.startAlpha, activeTask.endAlpha, .5f + Mathf.Cos(Mathf.PI * timer / activeTask.fadeTime) / 2);
                if (timer <= 0)
                {
                    transition = false;
                    canvasGroup.alpha = activeTask.endAlpha;
                    // The callback runs before the next queued task replaces activeTask, so it
                    // still sees the finished task's end alpha.
                    if (activeTask.FadeComplete != null) activeTask.FadeComplete.Invoke();
                    if (fadeTaskQueue.Count > 0) ProcessFadeTask(fadeTaskQueue.Dequeue());
                    else HideIfDeactivateConditionMet();
                }
            }
        }
    }

    public void AddFadeTask(float startAlpha, float endAlpha, float fadeTime, float fadeStartDelay = 0f, FadeCompleteDelegate externalFunction = null)
    {
        FadeTask newTask = new FadeTask(startAlpha, endAlpha, fadeTime, fadeStartDelay, externalFunction);
        ProcessFadeTask(newTask);
    }

    /// <summary>
    /// Drops queued tasks and stops the active one without invoking its callback.
    /// </summary>
    public void ResetFade(float alpha = 0f)
    {
        transition = false;
        canvasGroup.alpha = alpha;
        fadeTaskQueue.Clear();
        HideIfDeactivateConditionMet();
    }

    private void ProcessFadeTask(FadeTask fadeTask)
    {
        // Tasks run in the order they were added; a running fade is never interrupted.
        if (transition) fadeTaskQueue.Enqueue(fadeTask);
        else
        {
            activeTask = fadeTask;
            canvasGroup.gameObject.SetActive(true);
            transition = true;
            canvasGroup.alpha = fadeTask.startAlpha;
            timer = fadeTask.fadeTime;
        }
    }
    private void HideIfDeactivateConditionMet()
    {
        if (setInactiveIfAlphaIsZero && canvasGroup.alpha == 0) canvasGroup.gameObject.SetActive(false);
    }
}
