/// <summary>
/// Result of a message box; None is zero, so it is the default value.
/// </summary>
public enum MessageBoxResult : int
{
	None,
	Ok,
	Cancel,
	Alternative
}
