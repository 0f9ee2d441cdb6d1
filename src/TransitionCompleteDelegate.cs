/// <summary>
/// Called by LayoutElementExtension when a size transition reaches its target.
/// </summary>
public delegate void TransitionCompleteDelegate();
