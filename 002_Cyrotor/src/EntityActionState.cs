/// <summary>
/// Stored in one byte; an unset state reads as WaitingForInitialization.
/// </summary>
public enum EntityActionState : byte
{
	WaitingForInitialization, 
	Initialized, 
	Main, 
	WaitingForTerminationSignal, 
	Terminated, 
	Cancelled, 
	WaitingForFinalization, 
	Finalized
}
