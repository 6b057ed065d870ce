/// <summary>
/// Encounter entity statuses; Unset is the last value (6), so the default value is Alive.
/// </summary>
public enum EncounterEntityStatus
{
	Alive,
	Deactivated,
	Destroyed,
	Inactive,
	Resurrected,
	Eliminated,
	Unset
}
