/// <summary>
/// Stored in one byte; an unset state reads as WaitingForInitialization. The agencies compare states
/// by this order: an initialized action waits for the clients to compute it before its main phase,
/// and one that resolves can no longer be cancelled.
/// </summary>
public enum EntityActionState : byte
{
	WaitingForInitialization, 
	Initialized, 
	WaitingForClientComputing,
	Main, 
	WaitingForTerminationSignal, 
	Resolve,
	Terminated, 
	Cancelled, 
	WaitingForFinalization, 
	Finalized,
	// The name the fleet and empire actions give to the main state.
	InProgress = Main
}
