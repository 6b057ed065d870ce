/// <summary>
/// Roles an entity can hold in a battle action, starting from Initiator.
/// </summary>
public enum BattleActionEntityRole
{
	Initiator, 
	InitiatorTarget, 
	Owner
}
