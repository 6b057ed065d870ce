/// <summary>
/// Two sprite stretch modes: NONE, the default zero value, and STRETCH.
/// </summary>
public enum AgeSpriteStretchMode
{
	NONE,
	STRETCH,
}
