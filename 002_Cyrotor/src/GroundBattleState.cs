/// <summary>
/// Ground battle states: Ongoing is the default zero value, followed by three abort reasons,
/// Standy, the two victory outcomes and Replay.
/// </summary>
public enum GroundBattleState
{
	Ongoing,
	Aborted_ColonizedStarSystemNotExistingAnymore,
	Aborted_DiplomaticRelationChange,
	Aborted_AttackerEliminated,
	Standy,
	AttackerVictory,
	DefenderVictory,
	Replay
}
