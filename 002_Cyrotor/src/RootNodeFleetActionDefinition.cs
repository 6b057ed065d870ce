/*
 * Defines the over-time, context-free action in which a fleet roots its current node.
 * CanBeExecuted runs the base checks and then a fixed chain of node and diplomacy tests. Each test
 * returns at its first failure, so only one flag is reported per call. The chain ends by requiring
 * the node to connect to the empire's existing root network.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xna.Simulation;
using Cyrotor.Unity.Framework;

[XmlRoot("RootNodeFleetAction")]
[XmlType("RootNodeFleetAction")]
public class RootNodeFleetActionDefinition : FleetActionDefinition
{
	public RootNodeFleetActionDefinition()
	{
	}

	public override bool IsContextNeeded
	{
		get
		{
			return false;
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


	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		// A non-fleet initiator is logged as an error and yields no action.
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			Game.LogError("The initiator is not of type Fleet.", new object[0]);
			return null;
		}
		return new RootNodeFleetAction(entityActionID, this, fleet);
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// With IsContextNeeded false this should not be reached. Reaching it logs an error naming
		// the concrete type.
		Game.LogError("{0} cannot build a context as it does not use one.", new object[]
		{
			base.GetType()
		});
		return null;
	}

	public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		if (!base.CanBeExecuted(initiator, context, failureInfos))
		{
			return false;
		}
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			return false;
		}
		GameNode gameNode = fleet.GetGameNode();
		if (gameNode == null)
		{
			return false;
		}
		// A node rooted by another empire is refused. One rooted by this empire is refused only
		// once RootingValue reaches 1, so a partly rooted node (for example 0.4) can still be
		// rooted further.
		if (gameNode.IsRooted)
		{
			if (gameNode.Roots.Owner == fleet.Empire)
			{
				if (gameNode.Roots.RootingValue >= 1f)
				{
					FailureInfo.Add(FailureFlags.AlreadyRooted, failureInfos);
					return false;
				}
			}
			else
			{
				FailureInfo.Add(FailureFlags.CannotRootEnemy, failureInfos);
				return false;
			}
		}
		if (gameNode.IsBeingRooted)
		{
			FailureInfo.Add(FailureFlags.IsRooting, failureInfos);
			return false;
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		DepartmentOfForeignAffairs foreignAffairs = fleet.Empire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(foreignAffairs);
		// Only foreign systems that are not Lost are checked. A missing relation skips the ability
		// test, but the contextual delay is still checked.
		foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(fleet.NodePosition))
		{
			if (colonizedStarSystem.Empire != fleet.Empire && colonizedStarSystem.State != StarSystemState.Lost)
			{
				DiplomaticRelation diplomaticRelation = foreignAffairs.GetDiplomaticRelation(colonizedStarSystem.Empire);
				if (diplomaticRelation != null && !diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.CanRootStarSystems))
				{
					FailureInfo.Add(FailureFlags.CannotRootEnemy, failureInfos);
					return false;
				}
				SimulationObjectWrapper diplomaticEmpireSimulationObject = foreignAffairs.GetDiplomaticEmpireSimulationObject(colonizedStarSystem.Empire.Index);
				if (diplomaticEmpireSimulationObject != null)
				{
					float turnsBeforeRootingIsAllowed = diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeRootingIsAllowed);
					// Any remaining delay blocks rooting, and the turn count is passed with the
					// failure. For example, a value of 3 reports three turns left.
					if (turnsBeforeRootingIsAllowed > 0f)
					{
						FailureInfo.Add(FailureFlags.CannotRootEmpireBecauseContextualDiplomacy, turnsBeforeRootingIsAllowed, failureInfos);
						return false;
					}
				}
			}
		}
		DepartmentOfTheInterior departmentOfTheInterior = fleet.Empire.GetAgency<DepartmentOfTheInterior>();
		if (!departmentOfTheInterior.IsNodeConnectedToRootNetwork(fleet.GetGameNode()))
		{
			FailureInfo.Add(FailureFlags.NotConnectedToRootNetwork, failureInfos);
			return false;
		}
		return true;
	}
}
