/// <summary>
/// Encounter phases in order; None is the last value (7), so the default value is Setup.
/// </summary>
public enum EncounterState
{
	Setup, 
	Loading, 
	InProgress, 
	Report, 
	ReportValidated, 
	Replay, 
	Finished,
	None
}
