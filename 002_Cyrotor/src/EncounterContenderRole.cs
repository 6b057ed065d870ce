/// <summary>
/// Roles a contender can hold in an encounter, where GroupLeader is the zero value.
/// </summary>
public enum EncounterContenderRole
{
	GroupLeader, 
	Spectator,
	Encounterer
}
