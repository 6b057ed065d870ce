/*
 * Queues an OrderCreateOppositeSenator for the senate's empire index on the player controller with
 * id "server". If that controller is not found, nothing happens; Execute itself only posts the
 * order.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using System;

public class GovernmentAction_CreateOppositeSenator : GovernmentAction
{
	public override void Execute(Senate senate, ActiveGovernment activeGovernment)
	{
		if (senate == null)
		{
			throw new ArgumentNullException("senate");
		}
		PlayerController playerController = (Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl).GetPlayerControllerById("server");
		if (playerController != null)
		{
			OrderCreateOppositeSenator order = new OrderCreateOppositeSenator(senate.Empire.Index);
			playerController.PostOrder(order);
		}
	}
}
