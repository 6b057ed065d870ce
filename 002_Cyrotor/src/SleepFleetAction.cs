/*
 * Keeps a fleet asleep until something changes and then ends the sleep by posting an
 * OrderTerminateSleepFleetAction. Load records a baseline: whether an expedition or a planet
 * destruction is possible yet, and which fleets of other empires are docked at the fleet's node.
 * It also subscribes to the fleet's sightings. Each server turn start checks whether either action
 * has since become possible, and each sighting of a newly seen, non-friendly foreign fleet posts
 * an EnemyDetected order. ClientTerminate reports the cause stored through SetInterruptionCause,
 * and Release unsubscribes.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SleepFleetAction : FleetAction
{
	public enum InterruptionCause
	{
		EnemyDetected,
		ExpeditionAvailable,
		PlanetDestructionAvailable
	}

	/// <summary>
	/// Stays at its default of EnemyDetected, the zero enum value, unless SetInterruptionCause is
	/// called, and is passed to EventFleetFinishedSleep when the action terminates.
	/// </summary>
	private InterruptionCause interruptionCause;

	/// <summary>
	/// Baselines taken in Load, so an action that was already possible at that point never wakes
	/// the fleet; only a later change from unavailable to available does.
	/// </summary>
	private bool startedWithExpeditionAvailable;

	private bool startedWithDestructionAvailable;

	/// <summary>
	/// Other-empire fleets docked at the node when sleep began, so sightings of them later are
	/// ignored.
	/// </summary>
	private List<GameEntityGUID> enemyFleetsSeenAtStart = new List<GameEntityGUID>();

	public override bool SkipSerialization => false;

	public SleepFleetAction(ulong entityActionID, SleepFleetActionDefinition definition, Fleet initiator)
		: base(entityActionID, definition, initiator, null)
	{
	}

	protected SleepFleetAction()
	{
	}

	public void SetInterruptionCause(InterruptionCause interruptionCause)
	{
		this.interruptionCause = interruptionCause;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		Game.AssertNotNull(Fleet);
		// Must be unsubscribed in Release, or the handler keeps posting orders for a released
		// action.
		Fleet.VisibleEntitySeen += Fleet_VisibleEntitySeen;
		startedWithExpeditionAvailable = IsActionAvailable(ExpeditionFleetActionDefinition.ActionDefinitionReference);
		startedWithDestructionAvailable = IsActionAvailable(DestroyPlanetFleetActionDefinition.ActionDefinitionReference);
		GameNode gameNode = Fleet.GetGameNode();
		Game.AssertNotNull(gameNode);
		for (int i = 0; i < gameNode.DockedEntities.Count; i++)
		{
			Fleet fleet = gameNode.DockedEntities[i];
			if (!(fleet.Empire == Fleet.Empire))
			{
				enemyFleetsSeenAtStart.Add(fleet.GUID);
			}
		}
		return true;
	}

	public override void Release()
	{
		enemyFleetsSeenAtStart.Clear();
		Fleet.VisibleEntitySeen -= Fleet_VisibleEntitySeen;
		base.Release();
	}

	public override void ServerBeginTurn(PlayerController serverPlayerController)
	{
		base.ServerBeginTurn(serverPlayerController);
		// Both checks run independently, so one turn can post two terminate orders with different
		// causes.
		if (!startedWithExpeditionAvailable && IsActionAvailable(ExpeditionFleetActionDefinition.ActionDefinitionReference))
		{
			OrderTerminateSleepFleetAction order = new OrderTerminateSleepFleetAction(FleetEmpireIndex, Id, InterruptionCause.ExpeditionAvailable);
			serverPlayerController.PostOrder(order);
		}
		if (!startedWithDestructionAvailable && IsActionAvailable(DestroyPlanetFleetActionDefinition.ActionDefinitionReference))
		{
			OrderTerminateSleepFleetAction order = new OrderTerminateSleepFleetAction(FleetEmpireIndex, Id, InterruptionCause.PlanetDestructionAvailable);
			serverPlayerController.PostOrder(order);
		}
	}

	private bool IsActionAvailable(StaticString actionName)
	{
		// Availability means a context can be found for this fleet and the action can run in it;
		// with no context the result is false without calling CanBeExecuted.
		EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(actionName);
		Game.AssertNotNull(entityActionDefinition);
		Game.Assert(entityActionDefinition.IsAbleToFindAvailableContexts, "{0} cannot find available contexts.", actionName);
		EntityActionContext availableContext = entityActionDefinition.GetAvailableContext(Fleet, null);
		if (availableContext == null)
		{
			return false;
		}
		return entityActionDefinition.CanBeExecuted(Fleet, availableContext, null);
	}

	protected override void ClientTerminate()
	{
		// No finish event is sent for a fleet that is gone or destroyed.
		if (Fleet != null && !Fleet.Destroyed)
		{
			IEventService eventService = Services.GetService<IEventService>();
			Game.AssertNotNull(eventService);
			eventService.Notify(new EventFleetFinishedSleep(Fleet.Empire, Fleet, interruptionCause));
		}
		base.ClientTerminate();
	}

	private void Fleet_VisibleEntitySeen(object sender, IVisibleEntityEventArgs e)
	{
		if (!e.CanSendOrders)
		{
			return;
		}
		Fleet fleet = e.GameEntity as Fleet;
		// Null, destroyed, baseline and same-empire fleets never wake the sleeper.
		if (fleet == null || fleet.Destroyed || enemyFleetsSeenAtStart.Contains(fleet.GUID) || fleet.Empire.Index == FleetEmpireIndex)
		{
			return;
		}
		DepartmentOfForeignAffairs agency = fleet.Empire.GetAgency<DepartmentOfForeignAffairs>();
		if (agency != null)
		{
			DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(FleetEmpireIndex);
			// The seen fleet's empire is asked about its relation toward this fleet's empire, and
			// a FriendlyInfluence ability there suppresses the wake-up.
			if (diplomaticRelation != null && diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.FriendlyInfluence))
			{
				return;
			}
		}
		OrderTerminateSleepFleetAction order = new OrderTerminateSleepFleetAction(FleetEmpireIndex, Id, InterruptionCause.EnemyDetected);
		Fleet.Empire.PlayerControllers.Server.PostOrder(order);
	}
}
