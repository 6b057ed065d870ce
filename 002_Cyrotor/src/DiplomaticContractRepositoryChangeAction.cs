/// <summary>
/// Change kinds for the diplomatic contract repository; Undefined is the last value (3).
/// </summary>
public enum DiplomaticContractRepositoryChangeAction
{
	Add, 
	Remove, 
	Clear, 
	Undefined
}
