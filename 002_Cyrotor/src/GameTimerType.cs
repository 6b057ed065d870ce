/// <summary>
/// Kind of game timer; Common is the default zero value, and None comes last at 3.
/// </summary>
public enum GameTimerType
{
	Common,
	Overtime,
	LastPlayer,
	None
}
