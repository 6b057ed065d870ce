/*
 * Colonization that claims an entire star system with a super colonizer ship. While the action
 * runs, every other planet in the target's system is marked as being colonized by the fleet's
 * empire, and the marks are cleared on terminate. ColonizePlanet makes the system the empire's
 * home if the empire has no home system yet, or else a fully owned colony. Either path may start a
 * temporary effect whose length comes from an empire property. It then optionally resets an empire
 * property, moves the super colonizer ship into the new hangar garrison and posts an order locking
 * it there.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using System;

public class SuperColonizeFleetAction : ColonizeFleetAction
{
	public static readonly StaticString ActionDefinitionReference = "SuperColonizeFleetAction";

	/// <summary>
	/// Simulation descriptor names that ColonizeHome looks up and adds to the star system node.
	/// </summary>
	private static readonly StaticString MajorHomeSystemTag = "MajorHomeSystem";

	private static readonly StaticString HomeSystemTag = "HomeSystem";

	public SuperColonizeFleetAction(ulong entityActionID, SuperColonizeFleetActionDefinition definition, Fleet initiator, EntityActionContext_Planet context)
		: base(entityActionID, definition, initiator, context)
	{
	}

	protected SuperColonizeFleetAction()
	{
	}

	protected override void ClientInitialize()
	{
		Planet planet = Context_Planet.Planet;
		StarSystemNode starSystemNode = planet.StarSystemNode;
		for (int i = 0; i < starSystemNode.Planets.Count; i++)
		{
			Planet otherPlanet = starSystemNode.Planets[i];
			// The target planet is skipped here; only its siblings in the same system are marked,
			// with the same filter as ClientTerminate so marks and clears match.
			if (otherPlanet != planet)
			{
				otherPlanet.MarkAsBeingColonized(Fleet.Empire);
			}
		}
		base.ClientInitialize();
	}

	protected override void ClientTerminate()
	{
		Planet planet = Context_Planet.Planet;
		StarSystemNode starSystemNode = planet.StarSystemNode;
		for (int i = 0; i < starSystemNode.Planets.Count; i++)
		{
			Planet otherPlanet = starSystemNode.Planets[i];
			if (otherPlanet != planet)
			{
				otherPlanet.MarkAsBeingColonized(null);
			}
		}
		base.ClientTerminate();
	}

	protected override bool ColonizePlanet(Planet planet)
	{
		int temporaryEffectDuration = 0;
		SuperColonizeFleetActionDefinition superColonizeFleetActionDefinition = Definition as SuperColonizeFleetActionDefinition;
		Game.AssertNotNull(superColonizeFleetActionDefinition);
		SuperColonizeFleetActionDefinition.ColonizationTemporaryEffectReference colonizationTemporaryEffect = superColonizeFleetActionDefinition.ColonizationTemporaryEffect;
		if (colonizationTemporaryEffect != null)
		{
			// The property is floored, so 3.7 becomes 3 turns; without a configured effect the
			// duration stays 0 and StartTemporaryEffect does nothing.
			temporaryEffectDuration = (int)Math.Floor(Fleet.Empire.GetPropertyValue(colonizationTemporaryEffect.DurationProperty));
		}
		DepartmentOfTheInterior departmentOfTheInterior = Fleet.Empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		DepartmentOfDefense departmentOfDefense = Fleet.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		// An empire with no home system node gets this system as its home instead of an ordinary
		// colony.
		if (departmentOfTheInterior.HomeSystemNode == null)
		{
			if (!ColonizeHome(planet, temporaryEffectDuration))
			{
				return false;
			}
		}
		else if (!Colonize(planet, temporaryEffectDuration))
		{
			return false;
		}
		// The named empire property is set back to 0 and the empire refreshed only after
		// colonization succeeded.
		if (!StaticString.IsNullOrEmpty(superColonizeFleetActionDefinition.PropertyToReset))
		{
			Fleet.Empire.SetPropertyBaseValue(superColonizeFleetActionDefinition.PropertyToReset, 0f);
			Fleet.Empire.Refresh(false);
		}
		// Stays null if the repository service is missing, and then no ship moves to the garrison.
		Garrison entity = null;
		IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepository != null)
		{
			Ship ship = null;
			// Only the first ship flagged IsSuperColonizer is moved; any other ships stay in the
			// fleet.
			for (int i = 0; i < Fleet.Ships.Count; i++)
			{
				Ship candidateShip = Fleet.Ships[i];
				if (candidateShip.IsSuperColonizer)
				{
					ship = candidateShip;
					break;
				}
			}
			// The garrison is found under HangarGUID, the same GUID given to the colonization
			// calls as the hangar.
			if (ship != null && gameEntityRepository.TryGetValue(HangarGUID, out entity))
			{
				Fleet.RemoveShip(ship, true, false);
				entity.AddShip(ship, false);
				// Removing the last ship leaves an empty fleet, which the defense department is
				// told about.
				if (Fleet.IsEmpty)
				{
					departmentOfDefense.OnFleetEmptied(Fleet);
				}
				// The lock-in order is posted only where a server player controller exists.
				if (ship.Empire.PlayerControllers.Server != null)
				{
					OrderForceEntityAction order = new OrderForceEntityAction(ship.Empire.Index, LockInGarrisonShipAction.LockInGarrisonAfterColonizationActionName, ship, new EntityActionContext_Garrison(entity));
					ship.Empire.PlayerControllers.Server.PostOrder(order);
				}
			}
		}
		return true;
	}

	private bool ColonizeHome(Planet planet, int temporaryEffectDuration)
	{
		// Both descriptors are checked before anything is changed, so a missing one logs an error
		// and returns false with the system untouched.
		if (!Databases.GetDatabase<SimulationDescriptor>(false).TryGetValue(MajorHomeSystemTag, out var majorHomeSystemDescriptor))
		{
			Data.LogError("Could not retrieve SimulationDescriptor '{0}'", MajorHomeSystemTag);
			return false;
		}
		if (!Databases.GetDatabase<SimulationDescriptor>(false).TryGetValue(HomeSystemTag, out var homeSystemDescriptor))
		{
			Data.LogError("Could not retrieve SimulationDescriptor '{0}'", HomeSystemTag);
			return false;
		}
		StarSystemNode starSystemNode = planet.StarSystemNode;
		starSystemNode.SimulationObject.AddDescriptor(majorHomeSystemDescriptor);
		starSystemNode.SimulationObject.AddDescriptor(homeSystemDescriptor);
		DepartmentOfTheInterior departmentOfTheInterior = Fleet.Empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		if (!departmentOfTheInterior.ColonizeHome(planet, ColonizedStarSystemGUID, ColonizedPlanetGUID, HangarGUID, ColonizationContext.ManualHome))
		{
			return false;
		}
		Game.AssertNotNull(departmentOfTheInterior.HomeSystem);
		StartTemporaryEffect(departmentOfTheInterior.HomeSystem, temporaryEffectDuration);
		IEventService eventService = Services.GetService<IEventService>();
		eventService.Notify(new EventColonyEstablished(Fleet.Empire, departmentOfTheInterior.HomeSystem));
		DepartmentOfDefense departmentOfDefense = Fleet.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		// The flag is set at once on this side, and a server controller also posts an
		// OrderBlockManpowerEmptyEvents for the empire.
		departmentOfDefense.BlockManpowerEmptyEvents = true;
		if (Fleet.Empire.PlayerControllers.Server != null)
		{
			OrderBlockManpowerEmptyEvents order = new OrderBlockManpowerEmptyEvents(Fleet.Empire.Index, false);
			Fleet.Empire.PlayerControllers.Server.PostOrder(order);
		}
		return true;
	}

	private bool Colonize(Planet planet, int temporaryEffectDuration)
	{
		DepartmentOfTheInterior departmentOfTheInterior = Fleet.Empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		// The colony starts with one transiting population of the faction's major population
		// affinity.
		TransitingPopulation[] transitingPopulations = new TransitingPopulation[1]
		{
			new TransitingPopulation(Fleet.Empire.Faction.MajorPopulationAffinity.Affinity, 1, false)
		};
		if (!departmentOfTheInterior.ColonizePlanetAndStarSystem(planet, ColonizedStarSystemGUID, ColonizedPlanetGUID, HangarGUID, transitingPopulations, StarSystemState.Colony, null, ColonizationContext.ColonizationByFleet, false))
		{
			return false;
		}
		ColonizedStarSystem starSystem = departmentOfTheInterior.GetStarSystem(planet.StarSystemNode.NodePosition, false);
		Game.AssertNotNull(starSystem);
		// Unlike the home path, the colony is found again by node position and given full
		// ownership of the system.
		starSystem.SetFullOwnership();
		StartTemporaryEffect(starSystem, temporaryEffectDuration);
		return true;
	}

	private void StartTemporaryEffect(ColonizedStarSystem colonizedStarSystem, int temporaryEffectDuration)
	{
		// A duration of 0 or less, including the no-effect case from ColonizePlanet, skips the
		// effect entirely.
		if (temporaryEffectDuration <= 0)
		{
			return;
		}
		SuperColonizeFleetActionDefinition superColonizeFleetActionDefinition = Definition as SuperColonizeFleetActionDefinition;
		Game.AssertNotNull(superColonizeFleetActionDefinition);
		SuperColonizeFleetActionDefinition.ColonizationTemporaryEffectReference colonizationTemporaryEffect = superColonizeFleetActionDefinition.ColonizationTemporaryEffect;
		if (colonizationTemporaryEffect != null)
		{
			DepartmentOfDevelopment departmentOfDevelopment = Fleet.Empire.GetAgency<DepartmentOfDevelopment>();
			Game.AssertNotNull(departmentOfDevelopment);
			float gameSpeedMultiplier = Fleet.Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
			IDatabase<TemporaryEffectDefinition> database = Databases.GetDatabase<TemporaryEffectDefinition>(false);
			Game.AssertNotNull(database);
			if (!database.TryGetValue(colonizationTemporaryEffect.Name, out var value))
			{
				Data.LogError("Could not retrieve TemporaryEffectDefinition '{0}", colonizationTemporaryEffect.Name);
				return;
			}
			// The game speed multiplier is passed to the definition's factory, and the turn count
			// is then replaced by the empire-derived duration, so a duration of 5 gives 5
			// remaining turns whatever the definition's default.
			TemporaryEffect temporaryEffect = value.CreateTemporaryEffect(colonizedStarSystem, gameSpeedMultiplier);
			if (temporaryEffectDuration > 0)
			{
				temporaryEffect.OverrideRemainingTurns(temporaryEffectDuration);
			}
			departmentOfDevelopment.StartTemporaryEffect(temporaryEffect);
		}
	}
}
