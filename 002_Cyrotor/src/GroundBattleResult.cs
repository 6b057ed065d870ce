/// <summary>
/// Outcome grades of a ground battle; Draw is the default zero value, followed by decisive, major
/// and minor victory/defeat pairs.
/// </summary>
public enum GroundBattleResult
{
	Draw,
	DecisiveVictory,
	DecisiveDefeat,
	MajorVictory,
	MajorDefeat,
	MinorVictory,
	MinorDefeat
}
