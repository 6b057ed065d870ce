/*
 * Defines the fleet action that colonizes a planet using a ship tagged with the colonizer role. A
 * context is an EntityActionContext_Planet, built from a Planet or its GUID. GetAvailableContext
 * looks at the star system the fleet orbits, checks that an outpost can be settled there, then
 * returns the first colonizable planet that passes CheckContext. CheckInitiator requires an empire
 * that cannot root systems and whose interior department allows colonizing, plus a fleet that
 * carries a colonizer ship. Subclasses can change the role tag through ShipRoleName.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("ColonizeFleetAction"), XmlType("ColonizeFleetAction")]
public class ColonizeFleetActionDefinition : FleetActionWithFeedbackDefinition
{
	/// <summary>
	/// Default tag that marks a colonizer ship. It is reached through the virtual ShipRoleName.
	/// </summary>
	private static readonly StaticString ReadOnlyShipRoleName = "ShipRoleColonizer";

	public override bool IsContextNeeded
	{
		get
		{
			return true;
		}
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get
		{
			return true;
		}
	}

	public override bool ConsiderForIdleFleets
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Subclasses override this to make GetColonizer, and therefore CheckInitiator, look for a
	/// different tag.
	/// </summary>
	protected virtual StaticString ShipRoleName
	{
		get
		{
			return ColonizeFleetActionDefinition.ReadOnlyShipRoleName;
		}
	}

	/// <summary>
	/// A Planet parameter is used directly, and a ulong is resolved as a GUID. Any other input logs
	/// a warning and returns null.
	/// </summary>
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		if (parameters.Length > 0)
		{
			if (parameters[0] is Planet)
			{
				return new EntityActionContext_Planet(parameters[0] as Planet);
			}
			if (parameters[0] is ulong)
			{
				GameEntityGUID guid = (GameEntityGUID)((ulong)parameters[0]);
				Planet planet;
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService.TryGetValue(guid, out planet))
				{
					return new EntityActionContext_Planet(planet);
				}
                // A GUID that resolves to no Planet logs this error, then also falls through to
                // the warning below.
                Cyrotor.Diagnostics.LogError("Croutage ColonizeFleetActionDefinition");
            }
		}
		Game.LogWarning("The given parameters did not allow the function to build the requested context.", new object[0]);
		return null;
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		EntityActionContext_Planet entityActionContext_Planet = context as EntityActionContext_Planet;
		if (entityActionContext_Planet == null)
		{
			Game.LogError("The context is not of type EntityActionContext_Planet.", new object[0]);
			return null;
		}
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			Game.LogError("The initiator is not of type Fleet.", new object[0]);
			return null;
		}
		return new ColonizeFleetAction(entityActionID, this, fleet, entityActionContext_Planet);
	}

	/// <summary>
	/// The checks run from system level down to planet level: orbit, star system node, settle
	/// rights at the system, then each planet in turn.
	/// </summary>
	public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
	{
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[]
			{
				initiator.GetType()
			});
		}
		// Being out of orbit gets FleetNotInOrbit. Orbiting a node that isn't a star system gets
		// NodeIsNotStarSystem instead.
		if (!fleet.Position.IsInOrbit)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return null;
		}
		StarSystemNode starSystemNode = fleet.Position.GetOrbit() as StarSystemNode;
		if (starSystemNode == null)
		{
			FailureInfo.Add(FailureFlags.NodeIsNotStarSystem, failureInfos);
			return null;
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		// On refusal, SystemAlreadyColonized is added on top of whatever reasons CanSettleOutpost
		// recorded.
		if (!colonizedStarSystemRepositoryService.CanSettleOutpost(fleet.Empire, starSystemNode.NodePosition, failureInfos))
		{
			FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
			return null;
		}
		// Planets are tried in list order and the first one passing both checks is returned.
		// Reasons from every planet tried stay in failureInfos.
		for (int i = 0; i < starSystemNode.Planets.Count; i++)
		{
			if (starSystemNode.Planets[i].IsColonizable(fleet.Empire, failureInfos))
			{
				EntityActionContext_Planet entityActionContext_Planet = new EntityActionContext_Planet(starSystemNode.Planets[i]);
				if (this.CheckContext(initiator, entityActionContext_Planet, failureInfos))
				{
					return entityActionContext_Planet;
				}
			}
		}
		FailureInfo.Add(FailureFlags.NoSuitablePlanetFound, failureInfos);
		return null;
	}

	/// <summary>
	/// Scans Ships, which is separate from the ShipsIncludingHero list used elsewhere, and returns
	/// the first ship whose simulation tags contain ShipRoleName. Returns null if none has it.
	/// </summary>
	public Ship GetColonizer(Fleet fleet)
	{
		for (int i = 0; i < fleet.Ships.Count; i++)
		{
			if (fleet.Ships[i].SimulationObject.Tags.Contains(this.ShipRoleName))
			{
				return fleet.Ships[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Each refusal adds ConstructionFlags.Discard. An empire that can root systems is refused
	/// here. A disallowed colonization also adds EmpireCannotColonize, and a fleet with no
	/// colonizer adds nothing more.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		Empire empire = initiator.GetEmpire();
		Game.AssertNotNull(empire);
		if (empire.CanRootSystems)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		if (!departmentOfTheInterior.CanColonize)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			FailureInfo.Add(FailureFlags.EmpireCannotColonize, failureInfos);
			return false;
		}
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		Ship colonizer = this.GetColonizer(fleet);
		if (colonizer == null)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Wrong context or initiator types throw. Otherwise the result is the planet-level
	/// CanSettleOutpost check, which records its own reasons.
	/// </summary>
	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
		{
			return false;
		}
		EntityActionContext_Planet entityActionContext_Planet = context as EntityActionContext_Planet;
		if (entityActionContext_Planet == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_Planet (type = {0})", new object[]
			{
				context.GetType()
			});
		}
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[]
			{
				initiator.GetType()
			});
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		return colonizedStarSystemRepositoryService.CanSettleOutpost(fleet.Empire, entityActionContext_Planet.Planet, failureInfos);
	}
}
