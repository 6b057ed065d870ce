/*
 * Fleet action that, after the base client initialization, teleports the initiating fleet straight
 * back to the node position it previously occupied.
 */
using Cyrotor;
using Cyrotor.Xml;

public class TeleportToPreviousNodeFleetAction : FleetAction
{
	public TeleportToPreviousNodeFleetAction(ulong entityActionID, TeleportToPreviousNodeFleetActionDefinition definition, Fleet initiator)
		: base(entityActionID, definition, initiator, null)
	{
	}

	protected TeleportToPreviousNodeFleetAction()
	{
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		NodePosition previousNodePosition = Fleet.GetPreviousNodePosition();
		Fleet.Teleport(previousNodePosition);
	}
}
