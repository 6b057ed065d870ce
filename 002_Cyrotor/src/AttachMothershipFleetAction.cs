/*
 * Ties a fleet's mothership to the star system node in its context. On the server,
 * ServerInitialize posts an order to create an exploited star system at that node and records the
 * GUID of the mothership found in the fleet. That GUID is the only extra state saved, and Load
 * recovers it from the fleet when it is invalid. Each client turn cancels the action once the
 * system at the node is a colony with no colonized planets, and finalizing detaches the mothership
 * and removes the exploited system with its planets. IsMothershipAttached scans the empire's
 * labour agency for an action holding a ship's GUID.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xna.Simulation;

public class AttachMothershipFleetAction : FleetAction
{
	public AttachMothershipFleetAction(ulong entityActionID, AttachMothershipFleetActionDefinition definition, Fleet initiator, EntityActionContext_StarSystemNode context) : base(entityActionID, definition, initiator, context)
	{
	}

	protected AttachMothershipFleetAction()
	{
	}

	/// <summary>
	/// Returning false keeps this action in saves, so mothershipGUID must round-trip through
	/// SerializeAttributes.
	/// </summary>
	public override bool SkipSerialization => false;

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The value returned is stored back into the field, so whatever the serializer yields
		// under the "MothershipGUID" key becomes the action's mothership GUID.
		mothershipGUID = serializer.SerializeAttribute("MothershipGUID", mothershipGUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	/// <summary>
	/// Null when the context is of another type, since the cast uses as.
	/// </summary>
	public EntityActionContext_StarSystemNode Context_StarSystemNode => Context as EntityActionContext_StarSystemNode;

	/// <summary>
	/// A fleet counts as attached only while it is not destroyed and also reports
	/// IsAttachedToSystem.
	/// </summary>
	public static bool IsFleetAttached(Fleet fleet)
	{
		return !fleet.Destroyed && fleet.IsAttachedToSystem;
	}

	/// <summary>
	/// Ships that are not motherships, and ships with no empire, return false before any scan.
	/// Otherwise the ship counts as attached while any AttachMothershipFleetAction in its empire's
	/// DepartmentOfLabour list holds its GUID, whatever that action's state.
	/// </summary>
	public static bool IsMothershipAttached(Ship ship)
	{
		if (!(ship is Mothership))
		{
			return false;
		}
		Empire empire = ship.Empire;
		if (empire == null)
		{
			return false;
		}
		DepartmentOfLabour departmentOfLabour = empire.GetAgency<DepartmentOfLabour>();
		for (int index = 0; index < departmentOfLabour.EntityActions.Count; index++)
		{
			EntityAction entityAction = departmentOfLabour.EntityActions[index];
			if (entityAction is AttachMothershipFleetAction)
			{
				AttachMothershipFleetAction attachMothershipFleetAction = entityAction as AttachMothershipFleetAction;
				if (attachMothershipFleetAction.mothershipGUID == ship.GUID)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Cancelling needs the base permission, a mothership that can be resolved, and CanDetach(null)
	/// to agree. A missing mothership makes the action uncancellable.
	/// </summary>
	public override bool CanBeCancelled()
	{
		if (!base.CanBeCancelled())
		{
			return false;
		}
		Mothership mothership = GetMothership();
		if ((mothership == null) || !mothership.CanDetach(null))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Resolves mothershipGUID through the entity repository. A failed lookup logs an error and
	/// returns null, and an entity of another type also yields null.
	/// </summary>
	public Mothership GetMothership()
	{
		Game.Assert(mothershipGUID.IsValid, "Invalid MothershipGUID");
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		IGameEntity gameEntity;
		if (!gameEntityRepositoryService.TryGetValue(mothershipGUID, out gameEntity))
		{
			Game.LogError("Could not find game entity #{0}", new object[]
			{
				mothershipGUID
			});
		}
		return gameEntity as Mothership;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// After loading, an invalid GUID falls back to the mothership now in the fleet, so the
		// assert in GetMothership holds afterwards.
		if (!mothershipGUID.IsValid)
		{
			mothershipGUID = Mothership.GetMothershipInFleet(Fleet).GUID;
		}

		return true;
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		// The exploited system is created by posting an order through the empire's server
		// controller. The action does not wait for that order to be processed.
		Game.AssertNotNull(Fleet.Empire.PlayerControllers.Server);
		OrderCreateExploitedStarSystem order = new OrderCreateExploitedStarSystem(Fleet.Empire.Index, Fleet.GUID, Context_StarSystemNode.StarSystemNode.GUID);
		Fleet.Empire.PlayerControllers.Server.PostOrder(order);

		// Storing the GUID here means later lookups do not depend on the mothership staying in the
		// fleet.
		var mothership = Mothership.GetMothershipInFleet(Fleet);
		mothershipGUID = mothership.GUID;

		return true;
	}

	public override void ClientBeginTurn()
	{
		base.ClientBeginTurn();
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null)
		{
			Game game = gameService.Game as Game;
			if (game != null)
			{
				DepartmentOfTheInterior departmentOfTheInterior = game.Empires[FleetEmpireIndex].GetAgency<DepartmentOfTheInterior>();
				if (departmentOfTheInterior != null)
				{
					// The action cancels itself only when all three hold: a system exists at the
					// node, none of its planets are colonized, and its state is Colony. A missing
					// service, game, agency or system skips the check for this turn.
					ColonizedStarSystem star = departmentOfTheInterior.GetStarSystem(Context_StarSystemNode.StarSystemNode.NodePosition, true);
					if ((star != null) && (star.PlanetsColonized.Count == 0) && (star.State == StarSystemState.Colony))
					{
						this.CancelAction(false);
					}
				}
			}
		}
	}

	protected override void ClientFinalize()
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);
		DepartmentOfTheInterior departmentOfTheInterior = game.Empires[FleetEmpireIndex].GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		ColonizedStarSystem starSystem = departmentOfTheInterior.GetStarSystem(Context_StarSystemNode.StarSystemNode.NodePosition, true);
		Game.AssertNotNull(starSystem);
		// The system at the node must be an ExploitedStarSystem, as created by the order posted in
		// ServerInitialize.
		ExploitedStarSystem exploitedStarSystem = starSystem as ExploitedStarSystem;
		Game.AssertNotNull(exploitedStarSystem);

		Mothership mothership = GetMothership();
		Game.AssertNotNull(mothership);
		// The mothership is detached before the system and its planets are removed, and both
		// happen before base.ClientFinalize runs.
		mothership.DetachFromSystem();
		departmentOfTheInterior.RemoveColonizedStarSystemAndPlanets(exploitedStarSystem);

		base.ClientFinalize();
	}

	/// <summary>
	/// Each call handles one item: the first destructible improvement when cleanseImprovements is
	/// true, otherwise the first population in the count-sorted list, which is transferred away. If
	/// the chosen kind has nothing left, it retries once with the other kind. It returns true when
	/// both kinds are empty and false when something was handled.
	/// </summary>
	private bool ClientCleanseLostSystem(ColonizedStarSystem colonizedStarSystem, bool cleanseImprovements, bool canTryAgain = true)
	{
		if (cleanseImprovements)
		{
			var improvements = colonizedStarSystem.GetDestructibleImprovementsOnSystem();
			if (improvements.Count > 0)
			{
				Game.Log("[Vampirilis] Cleansing {0} from {1}", improvements[0], colonizedStarSystem);
				colonizedStarSystem.RemoveStarSystemImprovement(improvements[0].Improvement.GUID, true);
			}
			else
			{
				if (canTryAgain)
				{
					return ClientCleanseLostSystem(colonizedStarSystem, !cleanseImprovements, false);
				}
				return true;
			}
		}
		else
		{
			var populations = Population.GetPopulationsSortedByCount(colonizedStarSystem);
			if ((populations.Count > 0) && (populations[0].Count > 0))
			{
				Game.Log("[Vampirilis] Cleansing {0} from {1}", populations[0], colonizedStarSystem);
				var doi = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
				if (doi != null)
				{
					doi.TransferPopulationOnStarSystem(colonizedStarSystem, populations[0].Affinity, -1, null, false);
				}
			}
			else
			{
				if (canTryAgain)
				{
					return ClientCleanseLostSystem(colonizedStarSystem, !cleanseImprovements, false);
				}
				return true;
			}
		}
		return false;
	}

	public static readonly StaticString ActionDefinitionReference = "AttachMothershipFleetAction";

	private GameEntityGUID mothershipGUID;
}
