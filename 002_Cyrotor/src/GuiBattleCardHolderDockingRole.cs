/// <summary>
/// Docking role of a battle card holder in the GUI, with Undefined as the default zero value.
/// </summary>
public enum GuiBattleCardHolderDockingRole
{
	Undefined,
	Duelist,
	Chaser,
	Assaulter,
	Target,
	Escort
}
