/// <summary>
/// How a modifier moves from its start value to its end value over its duration.
/// </summary>
public enum AgeInterpolationMode
{
	LINEAR,
	SQUARE,
	SQUARE_ROOT,
	CURVE,
	CatMullRom,

	// The names the game's fields use.
	Linear = LINEAR,
	Lerp = LINEAR,
	QuadraticIn = SQUARE,
	QuadraticOut = SQUARE_ROOT,
	Curve = CURVE,
}
