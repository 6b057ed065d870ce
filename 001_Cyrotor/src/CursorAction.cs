/// <summary>
/// Names cursor events such as click, drag, enter, exit and selection changes.
/// </summary>
public enum CursorAction
{
	Click,
	Down,
	Drag,
	Enter,
	Exit,
	Up,
	HighlightChanged,
	SelectionChanged
}
