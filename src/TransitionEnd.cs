/// <summary>
/// Called once by UISizeAnimator when its size transition ends.
/// </summary>
public delegate void TransitionEnd();
