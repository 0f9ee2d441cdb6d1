/// <summary>
/// Called by UIPanelSlide when a slide ends; slidToEnd is true when the panel stopped at its end
/// position, false at its start position.
/// </summary>
public delegate void OnSlideFinished(bool slidToEnd);
