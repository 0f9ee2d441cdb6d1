/// <summary>
/// Called when a message box closes: confirmed is true for the confirm button (or Submit), false
/// for cancel.
/// </summary>
public delegate void ConfirmDelegate(bool confirmed);
