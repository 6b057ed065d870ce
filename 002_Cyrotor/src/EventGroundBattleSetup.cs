/*
 * Empire event for setting up a ground battle; the battle goes to the base as well as into
 * GroundBattle.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventGroundBattleSetup : EmpireEvent
{
	#region Constructors and Destructor

	public EventGroundBattleSetup(Empire empire, GroundBattle groundBattle)
		: base(empire, groundBattle)
	{
		this.GroundBattle = groundBattle;
	}
	#endregion

	#region Public Properties

	public GroundBattle GroundBattle { get; private set; }

	#endregion
}
