/// <summary>
/// Change kinds for the encounter repository; Undefined is the last value (3).
/// </summary>
public enum EncounterRepositoryChangeAction
{
	Add, 
	Remove, 
	Clear, 
	Undefined
}
