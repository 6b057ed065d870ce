/// <summary>
/// The point of its own rectangle a transform rotates and scales around.
/// </summary>
public enum AgePivotMode
{
	TopLeft,
	TopCenter,
	TopRight,
	CenterLeft,
	Center,
	CenterRight,
	BottomLeft,
	BottomCenter,
	BottomRight,
	MiddleRight = CenterRight,
}
