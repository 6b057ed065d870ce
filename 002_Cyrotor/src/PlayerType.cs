/// <summary>
/// Player kinds, graphical or headless, with Unset at zero as the default.
/// </summary>
public enum PlayerType : int
{
	Unset,
	Graphical,
	Headless
}
