/*
 * Runs the auto-explore toggle for a fleet. While no auto-explore action is running, refresh
 * disables the toggle when no valid destination can be found and records why for the tooltip.
 * Starting the action plays a sound. Cancelling posts a go-to order along the path the running
 * action was following, instead of simply stopping the fleet.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Xna.Simulation;

public class FleetActionToggleAutoExplore : FleetActionToggle
{
	public FleetActionToggleAutoExplore()
	{
	}

	public AutoExploreFleetActionDefinition AutoExploreFleetActionDefinition
	{
		get
		{
			return this.EntityActionDefinition as AutoExploreFleetActionDefinition;
		}
	}

	protected override void DoRefresh()
	{
		base.DoRefresh();
		// The checks run only while no action is active; a running action keeps whatever state the
		// base refresh gave it.
		if (this.GetEntityAction() == null)
		{
			if (!this.AutoExploreFleetActionDefinition.CanFindValidDestination(this.Fleet))
			{
				this.fleetActionItem.SetEnable(false);
				if (!this.Fleet.Position.IsInOrbit)
				{
					IPositioningService positioningService = Services.GetService<IPositioningService>();
					Gui.AssertNotNull(positioningService);
					GameNode gameNode = positioningService.GetGameNode(this.Fleet.Position.NextValidNodePosition);
					Gui.AssertNotNull(gameNode);
					// The fleet empire's exploration level of the next node is cast to a byte and
					// compared with 3. Below that, NextNodeUnknown is added ahead of the general
					// NoExplorableNode reason.
					if ((byte)gameNode.Exploration[this.Fleet.Empire] < 3)
					{
						FailureInfo.Add(FailureFlags.NextNodeUnknown, this.failureInfos);
					}
				}

				FailureInfo.Add(FailureFlags.NoExplorableNode, this.failureInfos);
			}

			this.RefreshTooltip();
		}
	}

	protected override void StartEntityAction()
	{
		base.StartEntityAction();
		Gui.PlaySound(2696347772u);
	}

	protected override EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
	{
		// The context is built from the fleet alone with no extra arguments, and the failureInfos
		// parameter is not used.
		return this.EntityActionDefinition.BuildEntityActionContext(this.Fleet, new object[0]);
	}

	protected override void CancelEntityAction(EntityAction entityAction)
	{
		AutoExploreFleetAction autoExploreFleetAction = entityAction as AutoExploreFleetAction;
		EntityActionContext_GalaxyPath context_GalaxyPath = autoExploreFleetAction.Context_GalaxyPath;
		// The new go-to context reuses the running action's galaxy path and passes false to it.
		// The order is posted through the active player controller rather than cancelling the
		// action locally.
		EntityActionContext actionContext = new EntityActionContext_GalaxyPath(context_GalaxyPath.Path, false);
		Game.AssertNotNull(actionContext);
		Order order = new OrderEntityAction(PlayerEmpire.Index, GoToFleetActionDefinition.ActionDefinitionReference, this.Fleet, actionContext);
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
	}
}
