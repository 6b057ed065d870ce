/*
 * Node event for an aborted ground battle; the node is the battle's DefenderNode, read once when
 * the event is built.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventGroundBattleAborted : EventOnGameNode
{
	#region Constructors and Destructor

	public EventGroundBattleAborted(Empire empire, GroundBattle groundBattle)
		: base(empire, groundBattle.DefenderNode)
	{
		this.GroundBattle = groundBattle;
	}
	#endregion

	#region Public Properties

	public GroundBattle GroundBattle { get; private set; }
	#endregion
}
