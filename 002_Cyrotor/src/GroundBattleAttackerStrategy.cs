/// <summary>
/// Three ground battle attacker strategies, numbered 0 to 2 in declaration order.
/// </summary>
public enum GroundBattleAttackerStrategy
{
	GroundBattleAttackerStrategy1,
	GroundBattleAttackerStrategy2,
	GroundBattleAttackerStrategy3
}
