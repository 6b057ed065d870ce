/// <summary>
/// How a table lays out its children.
/// </summary>
public enum AgeTableArrangement
{
	Left,
	Right,
	Justified,
	Column,
	TopToBottom,
	Beginning,
}
