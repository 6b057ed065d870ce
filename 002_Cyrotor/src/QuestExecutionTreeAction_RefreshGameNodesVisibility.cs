/*
 * Quest tree action that takes no inputs, posts an OrderRefreshGameNodesVisibility through the
 * player controller registered under the id "server", and then reports Success. The repository
 * service must also implement IPlayerControllerRepositoryControl, because the controller lookup
 * goes through that interface and each result is only asserted non-null.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class QuestExecutionTreeAction_RefreshGameNodesVisibility : QuestExecutionTreeAction
{
	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		OrderRefreshGameNodesVisibility order = new OrderRefreshGameNodesVisibility();
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
		Game.AssertNotNull(playerControllerRepositoryControl);
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
		Game.AssertNotNull(playerControllerById);
		playerControllerById.PostOrder(order);
		return QuestExecutionState.Success;
	}
}
