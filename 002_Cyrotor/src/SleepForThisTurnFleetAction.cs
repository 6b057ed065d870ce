/*
 * Sleep that lasts one turn, keeping every wake-up rule of SleepFleetAction and cancelling itself
 * when the client ends the turn.
 */
using Cyrotor;
using Cyrotor.Xml;

public class SleepForThisTurnFleetAction : SleepFleetAction
{
	public static readonly StaticString ActionDefinitionReference = "SleepForThisTurnFleetAction";

	public SleepForThisTurnFleetAction(ulong entityActionID, SleepFleetActionDefinition definition, Fleet initiator)
		: base(entityActionID, definition, initiator)
	{
	}

	protected SleepForThisTurnFleetAction()
	{
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		CancelAction();
	}
}
