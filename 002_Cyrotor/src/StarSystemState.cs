/// <summary>
/// Star system states with aliases: Uninhabited is None at 0, Colonized is Colony and OutPost is
/// Outpost.
/// </summary>
public enum StarSystemState : int
{
	None,
	Colony,
	Outpost,
	Lost,
	Uninhabited = None,
	Colonized = Colony,
	OutPost = Outpost
}
