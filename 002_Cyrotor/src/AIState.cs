/// <summary>
/// None is 0; the other values follow declaration order.
/// </summary>
public enum AIState
{
	None, 
	WaitingForBeginTurn, 
	ExecutingBeginTurn, 
	Running, 
	WaitingForEndTurn, 
	Releasing, 
	Released
}
