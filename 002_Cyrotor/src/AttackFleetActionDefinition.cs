/*
 * Defines the fleet attack action, which targets another fleet docked in the same orbit through an
 * EntityActionContext_Garrison. CheckInitiator requires the fleet to be able to fight and to be in
 * orbit. It also requires that no other empire is preparing an encounter at that node and that a
 * protective diplomatic ability doesn't cover the fleet. CheckContext then vets a target: it must
 * be a fleet the diplomacy agency allows attacking, able to fight, idle and at the same node, not
 * attached to a system under invasion, and every attacking ship must afford AttackingShipCost.
 * GetAvailableContext returns the first docked fleet that passes. BuildTargetsList collects every
 * passing fleet except the initiator and sorts them for battle. The XML-loaded ShipCostProvider
 * supplies the per-ship cost lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("AttackFleetAction"), XmlType("AttackFleetAction")]
public class AttackFleetActionDefinition : FleetActionDefinition
{
	/// <summary>
	/// Cost each attacking ship must afford, read from the AttackingShipCost element. When it is
	/// null, CheckAttackingShipCost always passes.
	/// </summary>
	[XmlElement(ElementName = "AttackingShipCost", Type = typeof(ShipCostProvider))]
	public ShipCostProvider AttackingShipCost { get; set; }
	
	/// <summary>
	/// Cost for the defending side, read from DefendingShipCost. It is evaluated only through
	/// CheckDefendingShipCost, with no interpreter variables.
	/// </summary>
	[XmlElement(ElementName = "DefendingShipCost", Type = typeof(ShipCostProvider))]
	public ShipCostProvider DefendingShipCost { get; set; }

	public override bool IsAbleToFindAvailableContexts
	{
		get
		{
			return true;
		}
	}

	public override bool IsContextNeeded
	{
		get
		{
			return true;
		}
	}

	public override bool ActionOverTime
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
	/// The list is cleared first, so an invalid initiator leaves it empty. Destroyed fleets and the
	/// initiator itself are skipped, and checks pass a null failure list, so no reasons are
	/// collected. Survivors are ordered by EntityActionContext_Garrison.CompareForBattleTo.
	/// </summary>
	public void BuildTargetsList(Fleet fleet, ref List<EntityActionContext_Garrison> potentialTargets)
	{
		potentialTargets.Clear();
		if (!this.CheckInitiator(fleet, null))
		{
			return;
		}
		GameNode orbit = fleet.Position.GetOrbit();
		Game.AssertNotNull(orbit);
		foreach (Fleet dockedFleet in orbit.DockedEntities)
		{
			if (!dockedFleet.Destroyed && !(dockedFleet == fleet))
			{
				EntityActionContext_Garrison entityActionContext_Garrison = (EntityActionContext_Garrison)this.BuildEntityActionContext(fleet, new object[]
				{
					dockedFleet
				});
				if (this.CheckContext(fleet, entityActionContext_Garrison, null))
				{
					potentialTargets.Add(entityActionContext_Garrison);
				}
			}
		}
		potentialTargets.Sort(delegate(EntityActionContext_Garrison left, EntityActionContext_Garrison right)
		{
			return left.CompareForBattleTo(right);
		});
	}

	/// <summary>
	/// Public entry point to the protected CheckInitiator, for callers outside the definition
	/// hierarchy.
	/// </summary>
	public bool IsInitiatorValid(Fleet initiator, List<FailureInfo> failureInfos = null)
	{
		return this.CheckInitiator(initiator, failureInfos);
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		EntityActionContext_Garrison entityActionContext_Garrison = context as EntityActionContext_Garrison;
		if (entityActionContext_Garrison == null)
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Garrison", new object[0]);
			return null;
		}
		if (!(initiator is Fleet))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet", new object[0]);
			return null;
		}
		EntityAction entityAction = new AttackFleetAction(entityActionID, this, initiator as Fleet, entityActionContext_Garrison);
		return entityAction;
	}

	/// <summary>
	/// The same pattern as other definitions: a Garrison is used directly, and a ulong is resolved
	/// as a GUID by a repository lookup typed to Garrison. Anything else logs a warning and returns
	/// null.
	/// </summary>
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		if (parameters.Length > 0)
		{
			if (parameters[0] is Garrison)
			{
				return new EntityActionContext_Garrison(parameters[0] as Garrison);
			}
			if (parameters[0] is ulong)
			{
				GameEntityGUID guid = (GameEntityGUID)((ulong)parameters[0]);
				Garrison garrison;
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService.TryGetValue(guid, out garrison))
				{
					return new EntityActionContext_Garrison(garrison);
				}
			}
		}
		Game.LogWarning("The given parameters did not allow the function to build the requested context.", new object[0]);
		return null;
	}

	/// <summary>
	/// Passes trivially when there is no resolution context or no configured cost. Otherwise
	/// base.CheckCosts evaluates the costs against the given context, along with the supplied
	/// interpreter variables.
	/// </summary>
	public bool CheckAttackingShipCost(ICostResolutionContext costResolutionContext, KeyValuePair<StaticString, object>[] interpreterVariables)
	{
		if (costResolutionContext != null && this.AttackingShipCost != null)
		{
			return base.CheckCosts(this.AttackingShipCost.Costs, costResolutionContext, null, interpreterVariables);
		}
		return true;
	}

	public bool CheckDefendingShipCost(ICostResolutionContext costResolutionContext)
	{
		if (costResolutionContext != null && this.DefendingShipCost != null)
		{
			return base.CheckCosts(this.DefendingShipCost.Costs, costResolutionContext, null, null);
		}
		return true;
	}

	/// <summary>
	/// Returns the first docked, non-destroyed fleet that passes CheckContext, in dock order and
	/// without sorting. Failures from every candidate tried pile up in failureInfos. When none
	/// passes, NoAttackableFleet is added and the list is sorted with FailureInfo.SortDescending.
	/// </summary>
	public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
	{
		if (!this.CheckInitiator(initiator, failureInfos))
		{
			return null;
		}
		Fleet fleet = (Fleet)initiator;
		GameNode orbit = fleet.Position.GetOrbit();
		Game.AssertNotNull(orbit);
		foreach (Fleet dockedFleet in orbit.DockedEntities)
		{
			if (!dockedFleet.Destroyed)
			{
				EntityActionContext_Garrison entityActionContext_Garrison = (EntityActionContext_Garrison)this.BuildEntityActionContext(fleet, new object[]
				{
					dockedFleet
				});
				if (this.CheckContext(initiator, entityActionContext_Garrison, failureInfos))
				{
					return entityActionContext_Garrison;
				}
			}
		}
		FailureInfo.Add(FailureFlags.NoAttackableFleet, failureInfos);
		FailureInfo.SortDescending(failureInfos);
		return null;
	}

	/// <summary>
	/// The checks run in order: base rules, ability to fight, being in orbit, encounter
	/// preparation, then diplomatic protection. The first failure records one flag and returns
	/// false.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		Fleet fleet = (Fleet)initiator;
		if (!fleet.CanTakePartInBattle)
		{
			FailureInfo.Add(FailureFlags.FleetCannotFight, failureInfos);
			return false;
		}
		GameNode orbit = fleet.Position.GetOrbit();
		if (orbit == null)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return false;
		}
		// -1 is the value that lets any empire through. Example: if the index is 3 and the fleet's
		// empire index is 1, EncounterInPreparation is reported; if the index is 1, the check
		// passes for that empire.
		if (orbit.EmpirePlanningEncounterIndex != -1 && orbit.EmpirePlanningEncounterIndex != fleet.Empire.Index)
		{
			FailureInfo.Add(FailureFlags.EncounterInPreparation, failureInfos);
			return false;
		}
		// This applies only when the fleet lies under the influence of a system owned by a
		// different empire, and that empire holds ProtectFleetsUnderInfluence toward the fleet's
		// empire.
		if (fleet.SystemWhichInfluences != null && fleet.SystemWhichInfluences.Empire != null && fleet.SystemWhichInfluences.Empire != fleet.Empire && DepartmentOfForeignAffairs.HasDiplomaticAbility(fleet.SystemWhichInfluences.Empire, fleet.Empire, DiplomaticAbilityDefinition.Names.ProtectFleetsUnderInfluence))
		{
			FailureInfo.Add(2, FailureFlags.CannotAttackEmpireBecauseTrespassingTermIsPending, failureInfos);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The casts assume the initiator is a Fleet and the context an EntityActionContext_Garrison,
	/// unlike other definitions that test types and throw a descriptive exception.
	/// </summary>
	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
		{
			return false;
		}
		Fleet fleet = (Fleet)initiator;
		EntityActionContext_Garrison entityActionContext_Garrison = (EntityActionContext_Garrison)context;
		// A garrison that isn't a Fleet is refused with CannotAttackHangar.
		Fleet targetFleet = entityActionContext_Garrison.Garrison as Fleet;
		if (targetFleet == null)
		{
			FailureInfo.Add(-1, FailureFlags.CannotAttackHangar, failureInfos);
			return false;
		}
		DepartmentOfForeignAffairs agency = fleet.Empire.GetAgency<DepartmentOfForeignAffairs>();
		// When the empire has no DepartmentOfForeignAffairs, the diplomatic check is skipped and
		// evaluation continues.
		if (agency != null && !agency.CanAttack(fleet, targetFleet, failureInfos))
		{
			return false;
		}
		if (!targetFleet.CanTakePartInBattle)
		{
			FailureInfo.Add(0, FailureFlags.EnemyFleetCannotFight, failureInfos);
			return false;
		}
		// A target that is colonizing or moving is reported as FleetIsBusy.
		if (targetFleet.IsColonizing || targetFleet.IsMoving)
		{
			FailureInfo.Add(0, FailureFlags.FleetIsBusy, failureInfos);
			return false;
		}
		GameNode gameNode = targetFleet.GetGameNode();
		// The target must resolve to a game node at the attacker's node position. A target with no
		// node also fails with FleetsNotInSameOrbit.
		if (gameNode == null || gameNode.NodePosition != fleet.NodePosition)
		{
			FailureInfo.Add(-2, FailureFlags.FleetsNotInSameOrbit, failureInfos);
			return false;
		}
		// For a target attached to a system, the target empire's colonized system at that position
		// is looked up. An ongoing invasion there blocks the attack.
		if (targetFleet.IsAttachedToSystem)
		{
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(colonizedStarSystemRepositoryService);
			ColonizedStarSystem colonizedStarSystem;
			colonizedStarSystemRepositoryService.TryGetValue(targetFleet.Empire, targetFleet.NodePosition, out colonizedStarSystem);
			Game.AssertNotNull(colonizedStarSystem);
			if (colonizedStarSystem.IsBeingInvaded)
			{
				FailureInfo.Add(1, FailureFlags.SystemIsBeingInvaded, failureInfos);
				return false;
			}
		}
		// Binds "Target" to the target fleet's simulation object, so AttackingShipCost can be
		// evaluated against it.
		KeyValuePair<StaticString, object>[] interpreterVariables = new KeyValuePair<StaticString, object>[]
		{
			new KeyValuePair<StaticString, object>("Target", targetFleet.SimulationObject)
		};
		// Each ship, hero included, is passed as the cost resolution context. The first ship that
		// can't afford the cost adds CannotAffordOnFleet with the cost list and the fleet, then
		// returns false.
		foreach (Ship ship in fleet.ShipsIncludingHero)
		{
			if (!this.CheckAttackingShipCost(ship, interpreterVariables))
			{
				FailureInfo.Add(1, FailureFlags.CannotAffordOnFleet, this.AttackingShipCost.Costs, fleet, failureInfos);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Cost provider filled from XML. It has an infinite buyout modifier, and no cost reductions or
	/// current stocks.
	/// </summary>
	public class ShipCostProvider : ICostProvider
	{
		public ShipCostProvider()
		{
		}

		[XmlIgnore]
		public float BuyoutCostModifier
		{
			get
			{
				return float.PositiveInfinity;
			}
		}
		[XmlIgnore]
		public CostReduction[] CostReductions
		{
			get
			{
				return null;
			}
		}
		[XmlIgnore]
		public virtual ICost[] Costs
		{
			get
			{
				return this.XmlSerializableCosts;
			}
		}
		[XmlIgnore]
		public IStock[] CurrentStocks
		{
			get
			{
				return null;
			}
		}

		[XmlIgnore]
		public ICost[] XmlSerializableCosts { get; set; }

		/// <summary>
		/// XmlSerializer reads and writes Cost elements as ConstructionCost and CustomCost elements
		/// as CustomConstructionCost. The setter converts each element to ICost, and a null array
		/// stays null. The getter returns the ICost array through array covariance.
		/// </summary>
		[XmlElement(ElementName = "Cost", Type = typeof(ConstructionCost))]
		[XmlElement(ElementName = "CustomCost", Type = typeof(CustomConstructionCost))]
		public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }
	}
}
