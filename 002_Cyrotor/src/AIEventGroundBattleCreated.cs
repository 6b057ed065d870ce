/*
 * AI event for a new ground battle; only the battle is passed as a base parameter, not the
 * home-system flag.
 */
using System;

public class AIEventGroundBattleCreated : AIEvent
{
	public AIEventGroundBattleCreated(GroundBattle groundBattle, bool isOnHomeSystem) : base(new Object[]
	{
		groundBattle
	})
	{
		GroundBattle = groundBattle;
		IsOnHomeSystem = isOnHomeSystem;
	}

	public GroundBattle GroundBattle { get; private set; }
	public bool IsOnHomeSystem { get; set; }
}
