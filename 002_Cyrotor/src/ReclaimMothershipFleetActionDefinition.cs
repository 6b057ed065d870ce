/*
 * Defines the over-time fleet action that reclaims a wrecked mothership lying at the fleet's node.
 * The context is an EntityActionContext_WreckedMothership. GetAvailableContext finds one by trying
 * each wreck at the node through BuildEntityActionContext and CanBeExecuted. CheckContext then
 * rejects wrecks already being reclaimed and hands off to CheckContextualCosts. That method adds
 * the action's own costs to the retrofit costs for bringing the wreck up to the empire's latest
 * mothership design, and requires the treasury to afford every one.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xna.Simulation;

[XmlRoot("ReclaimMothershipFleetAction")]
[XmlType("ReclaimMothershipFleetAction")]
public class ReclaimMothershipFleetActionDefinition : FleetActionDefinition
{
	/// <summary>
	/// Name under which this action definition is referenced.
	/// </summary>
	public static readonly StaticString ActionDefinitionReference = "ReclaimMothershipFleetAction";


	public ReclaimMothershipFleetActionDefinition()
	{
	}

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
			return false;
		}
	}

	public override bool ActionOverTime
	{
		get
		{
			return true;
		}
	}

	[XmlAttribute]
	public int Duration
	{
		get;
		set;
	}

	public int GetDuration(Empire empire)
	{
		// The base duration scales with the empire's game speed multiplier and rounds up. For
		// example, Duration 5 with multiplier 1.5 gives 7.5, which becomes 8 turns.
		return (int)Math.Ceiling((double)(this.Duration * empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier)));
	}

	public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
	{
		if (!this.CheckInitiator(initiator, failureInfos))
		{
			return null;
		}
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		Game.Assert(fleet.Position.IsInOrbit, "Fleet shouldn't be moving");
		// Relies on CheckInitiator above having ensured the fleet is in orbit, so its node
		// position is a valid node index.
		GameNode gameNode = Gui.Game.Galaxy.GameNodes[fleet.Position.NodePosition.NodeIndex];
		Game.AssertNotNull(gameNode);
		if (!gameNode.HasWreckedMotherships)
		{
			FailureInfo.Add(FailureFlags.NoWreckedMothership, failureInfos);
			return null;
		}
		// Wrecks are tried in node order, and the first whose context passes CanBeExecuted is
		// returned.
		foreach (WreckedMothership wreckedMothership in gameNode.WreckedMotherships)
		{
			EntityActionContext entityActionContext = this.BuildEntityActionContext(fleet, new object[]
			{
				wreckedMothership
			});
			if (entityActionContext != null && this.CanBeExecuted(fleet, entityActionContext, failureInfos))
			{
				// Success discards failures recorded while testing earlier wrecks. If no wreck
				// qualifies, the failures from all attempts remain.
				FailureInfo.Clear(failureInfos);
				return entityActionContext;
			}
		}
		return null;
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// Takes a WreckedMothership directly or a ulong GUID looked up in the entity repository.
		// Other inputs log a warning and return null.
		if (parameters.Length > 0)
		{
			if (parameters[0] is WreckedMothership)
			{
				return new EntityActionContext_WreckedMothership(parameters[0] as WreckedMothership);
			}
			if (parameters[0] is ulong)
			{
				GameEntityGUID gameEntityGUID = (GameEntityGUID)((ulong)parameters[0]);
				IGameEntity gameEntity;
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
				{
					return new EntityActionContext_WreckedMothership(gameEntity as WreckedMothership);
				}
			}
		}
		Game.LogWarning("The given parameters did not allow the function to build the requested context.", new object[0]);
		return null;
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(context is EntityActionContext_WreckedMothership))
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_StarSystemNode", new object[0]);
			return null;
		}
		if (!(initiator is Fleet))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet", new object[0]);
			return null;
		}
		return new ReclaimMothershipFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_WreckedMothership);
	}

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		if (!fleet.Position.IsInOrbit)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return false;
		}
		return true;
	}

	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
		{
			return false;
		}
		EntityActionContext_WreckedMothership entityActionContext_WreckedMothership = context as EntityActionContext_WreckedMothership;
		Game.AssertNotNull(entityActionContext_WreckedMothership);
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		// A wreck whose reclaim is already in progress cannot be claimed a second time.
		if (entityActionContext_WreckedMothership.WreckedMothership.IsInProgress)
		{
			FailureInfo.Add(FailureFlags.MothershipAlreadyBeingReclaimed, failureInfos);
			return false;
		}
		return this.CheckContextualCosts(initiator, entityActionContext_WreckedMothership, failureInfos);
	}

	protected bool CheckContextualCosts(IEntityActionInitiator initiator, EntityActionContext_WreckedMothership context, List<FailureInfo> failureInfos = null)
	{
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		// Cost checks run only for initiators that implement ICostResolutionContext. For any other
		// initiator this method returns true.
		ICostResolutionContext costResolutionContext = initiator as ICostResolutionContext;
		if (costResolutionContext != null)
		{
			Empire empire = initiator.GetEmpire();
			DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(departmentOfTheTreasury);
			List<CheckedCost> checkedCosts = new List<CheckedCost>();
			for (int i = 0; i < this.Costs.Length; i++)
			{
				// Each definition cost is resolved with the empire's production bonuses before it
				// is checked.
				float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, this, this.Costs[i], null);
				CheckedCost.Add(costResolutionContext.StockLocationSimulationObject, this.Costs[i].ResourceName, productionCostWithBonus, checkedCosts);
			}
			ShipDesign latestMothershipShipDesign = Mothership.GetLatestMothershipShipDesign(empire);
			Game.AssertNotNull(latestMothershipShipDesign);
			// The retrofit costs depend on the gap between the wreck's mothership and the empire's
			// latest design. A null list adds nothing.
			List<RetrofitCost> retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(empire, context.WreckedMothership.Mothership, latestMothershipShipDesign);
			if (retrofitCosts != null)
			{
				for (int j = 0; j < retrofitCosts.Count; j++)
				{
					CheckedCost.Add(costResolutionContext.StockLocationSimulationObject, retrofitCosts[j].ResourceName, retrofitCosts[j].Value, checkedCosts);
				}
			}
			for (int k = 0; k < checkedCosts.Count; k++)
			{
				CheckedCost checkedCost = checkedCosts[k];
				// The cost is negated so the treasury tests withdrawing it from the stock
				// location.
				float amount = -checkedCost.Value;
				if (!departmentOfTheTreasury.IsTransferOfResourcePossible(checkedCost.Location, checkedCost.ResourceName, ref amount))
				{
					// The first unaffordable cost fails the whole check, and the failure carries
					// the full list of checked costs.
					FailureInfo.Add(FailureFlags.CannotAffordRetrofit, CheckedCost.ToICostArray(checkedCosts), costResolutionContext, failureInfos);
					return false;
				}
			}
		}
		return true;
	}
}
