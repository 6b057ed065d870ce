/// <summary>
/// Roles of an entity in an encounter event: initiator or target.
/// </summary>
public enum EncounterEventEntityRole
{
	Initiator, 
	Target
}
