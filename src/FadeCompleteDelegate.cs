/// <summary>
/// Called by UIFader when a queued fade task reaches its end alpha.
/// </summary>
public delegate void FadeCompleteDelegate();
