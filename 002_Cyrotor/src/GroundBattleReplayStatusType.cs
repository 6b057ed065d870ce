/// <summary>
/// Replay request status of a ground battle: Unset by default, then Wanted or Refused.
/// </summary>
public enum GroundBattleReplayStatusType
{
	Unset,
	Wanted,
	Refused
}
