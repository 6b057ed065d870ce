/// <summary>
/// None is 0; the other values follow declaration order. Disabled (no AI) is None, and Release
/// (releasing or released, compared with >=) is Releasing, as the users name them.
/// </summary>
public enum AIState
{
	None, 
	WaitingForBeginTurn, 
	ExecutingBeginTurn, 
	Running, 
	WaitingForEndTurn, 
	Releasing, 
	Released,
	Disabled = None,
	Release = Releasing
}
