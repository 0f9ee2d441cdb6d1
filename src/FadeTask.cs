/// <summary>
/// One fade queued on a UIFader: the alpha runs from startAlpha to endAlpha over fadeTime seconds
/// after waiting delayTime seconds (UIFader counts delayTime down as it waits), then FadeComplete
/// is called.
/// </summary>
public class FadeTask
{
    public float startAlpha;
    public float endAlpha;
    public float fadeTime;
    public float delayTime;
    public FadeCompleteDelegate FadeComplete;

    /// <summary>
    /// An empty task, already at its end: alpha 0 to 0 in no time.
    /// </summary>
    public FadeTask()
    {
    }

    public FadeTask(float startAlpha, float endAlpha, float fadeTime, float delayTime, FadeCompleteDelegate fadeComplete)
    {
        this.startAlpha = startAlpha;
        this.endAlpha = endAlpha;
        this.fadeTime = fadeTime;
        this.delayTime = delayTime;
        FadeComplete = fadeComplete;
    }
}
