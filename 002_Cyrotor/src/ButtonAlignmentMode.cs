/// <summary>
/// Horizontal alignment modes for a button: left, right or centered.
/// </summary>
public enum ButtonAlignmentMode
{
	LEFT, 
	RIGHT, 
	CENTER
}
