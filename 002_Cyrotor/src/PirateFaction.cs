/// <summary>
/// Adds nothing to BasicFaction and is kept only as a distinct faction type.
/// </summary>
public class PirateFaction : BasicFaction
{
	/// <summary>
	/// Default constructur.
	/// </summary>
	public PirateFaction() : base()
	{
	}
}
