/// <summary>
/// The two sides of a ground battle; Attacker is the default zero value.
/// </summary>
public enum GroundBattleOpponent
{
	Attacker,
	Defender
}
