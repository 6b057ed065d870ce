/// <summary>
/// Validity of an encounter group, where Undefined is the zero value.
/// </summary>
public enum EncounterGroupStatus
{
	Undefined, 
	Valid, 
	Invalid
}
