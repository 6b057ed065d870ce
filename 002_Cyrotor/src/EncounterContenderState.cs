/// <summary>
/// Progress states of an encounter contender, running in order from Setup to ReportValidated.
/// </summary>
public enum EncounterContenderState
{
	Setup, 
	ReadyForBattle, 
	LoadingBattle, 
	LoadingBattleFinished, 
	ReadyForFirstPhase, 
	BattlePhaseInProgress, 
	ReadyForReport, 
	ReportAknowledged, 
	ReportValidated
}
