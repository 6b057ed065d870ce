/// <summary>
/// Whether a player is local or remote, with Unset at zero as the default.
/// </summary>
public enum PlayerLocation : int
{
	Unset,
	Local,
	Remote
}
