/// <summary>
/// Kinds of data record: mostly battle view actions, plus screens opened and input actions.
/// </summary>
public enum PrismDataType : int
{
	BattleWatched,
	BattleRewatched,
	BattleUsedAdvancedSetup,
	BattleScanviewActivated,
	BattleUsedAdvancedReport,
	BattleOverviewActivated,
	ScreenOpened,
	InputAction
}
