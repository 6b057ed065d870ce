/// <summary>
/// Three ground battle defender strategies, numbered 0 to 2 in declaration order.
/// </summary>
public enum GroundBattleDefenderStrategy
{
	GroundBattleDefenderStrategy1,
	GroundBattleDefenderStrategy2,
	GroundBattleDefenderStrategy3
}
