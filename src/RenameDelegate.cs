/// <summary>
/// Called when an input box closes: ok is true for the confirm button, and text is what the input
/// field holds at that moment (also on cancel).
/// </summary>
public delegate void RenameDelegate(bool ok, string text);
