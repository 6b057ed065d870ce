/*
 * Toggle that attaches the fleet to a mothership at its current star system node. Starting the
 * action records that node. Cancelling first posts an order that turns any ships in the node's
 * hangar into fleets, then cancels. While attached, the toggle is enabled only if the mothership
 * can detach. A processed ticket subscribes once to the recorded node's colonization change, which
 * opens the star system management view for that node and unsubscribes.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xna.Simulation;

public class FleetActionToggleAttachMothership : FleetActionToggle
{
	/// <summary>
	/// Holds the node between the start click and the ticket result; it is reset to null after the
	/// ticket.
	/// </summary>
	private StarSystemNode focusedNode;

	protected override void DoRefresh()
	{
		base.DoRefresh();
		EntityAction entityAction = this.GetEntityAction();
		if (entityAction != null)
		{
			AttachMothershipFleetAction attachMothershipFleetAction = entityAction as AttachMothershipFleetAction;
			Gui.AssertNotNull(attachMothershipFleetAction);
			Mothership mothership = attachMothershipFleetAction.GetMothership();
			// Overrides the forced enable from the base toggle refresh. Detach failures go into
			// failureInfos, which the base had just cleared, so the tooltip shows them.
			this.fleetActionItem.SetEnable(mothership.CanDetach(this.failureInfos));
			this.RefreshTooltip();
		}
	}

	protected override EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
	{
		// The star system node at the fleet's position is the only context argument; this is null
		// if the node is not a StarSystemNode.
		StarSystemNode param = Gui.Game.Galaxy.GameNodes[this.Fleet.Position.NodePosition.NodeIndex] as StarSystemNode;
		return this.EntityActionDefinition.BuildEntityActionContext(this.Fleet, new object[]
		{
			param
		});
	}

	protected override void OnToggleCb(global::UnityEngine.GameObject obj = null)
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		Game.AssertNotNull(playerControllerRepositoryService);
		EntityAction entityAction = this.GetEntityAction();
		if (entityAction == null)
		{
			// The node is recorded even if StartEntityAction posts no order.
			this.StartEntityAction();
			StarSystemNode starSystemNode = Gui.Game.Galaxy.GameNodes[this.Fleet.Position.NodePosition.NodeIndex] as StarSystemNode;
			this.focusedNode = starSystemNode;
			Gui.PlaySound(3409835777u);
		}
		else
		{
			DepartmentOfDefense departmentOfDefense = this.Fleet.Empire.GetAgency<DepartmentOfDefense>();
			Hangar hangar = departmentOfDefense.GetHangar(this.Fleet.NodePosition);
			// Only a hangar at the fleet's node that holds at least one ship produces the garrison
			// order, and the order lists every ship GUID in it.
			if (hangar != null && hangar.Ships != null && hangar.Ships.Count > 0)
			{
				Order order = new OrderCreateFleetsFromGarrison(this.Fleet.Empire.Index, hangar.GUID, hangar.Ships.ConvertAll<GameEntityGUID>((Ship match) => match.GUID).ToArray(), this.Fleet.NodePosition);
				playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
			// The cancel is posted after the garrison order.
			this.CancelEntityAction(entityAction);
		}
	}

	private void OnTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result == PostOrderResponse.Processed)
		{
			// Subscribes only for a processed ticket; the node is cleared in both cases.
			this.focusedNode.OnColonizationChanged += this.StarSystemNode_OnColonizationChanged;
		}
		this.focusedNode = null;
	}

	private void StarSystemNode_OnColonizationChanged(object sender)
	{
		StarSystemNode starSystemNode = sender as StarSystemNode;
		Gui.AssertNotNull(starSystemNode);
		Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(starSystemNode.GUID);
		// Unsubscribes inside the handler, so the management view opens once per subscription.
		starSystemNode.OnColonizationChanged -= this.StarSystemNode_OnColonizationChanged;
	}
}
