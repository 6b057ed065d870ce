/// <summary>
/// GUI screen containers: age manager, battle UI and discovery UI.
/// </summary>
public enum GuiScreenContainer
{
	AgeManager,
	BattleUI,
	DiscoveryUI
}
