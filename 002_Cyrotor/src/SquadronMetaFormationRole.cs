/// <summary>
/// Squadron role in a meta formation; Undefined is zero, the default value.
/// </summary>
public enum SquadronMetaFormationRole
{
	Undefined,
	Escort,
	Chaser
}
