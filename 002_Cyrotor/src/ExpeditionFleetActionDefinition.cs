/*
 * Defines an expedition fleet action whose target is a curiosity. A context is built from a
 * Curiosity object or from its GUID looked up in the entity repository. BuildEntityAction turns a
 * curiosity context and a Fleet initiator into an ExpeditionFleetAction. GetAvailableContext scans
 * the curiosities of the star system node the fleet sits at, checks each one through CheckContext
 * and returns the first that passes. CheckContext adds its own rules to the inherited checks: the
 * curiosity must be searchable by the fleet's empire, and some ship must be able to pay the
 * movement cost.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("ExpeditionFleetAction")]
[XmlType("ExpeditionFleetAction")]
public class ExpeditionFleetActionDefinition : FleetActionWithFeedbackDefinition
{
	public static readonly StaticString ActionDefinitionReference = "ExpeditionFleetAction";

	/// <summary>
	/// Scratch list that holds one curiosity's failures at a time. Because it is static, every
	/// instance shares it, so GetAvailableContext guards it with a lock.
	/// </summary>
	private static readonly List<FailureInfo> failureInfosCache = new List<FailureInfo>();

	/// <summary>
	/// Movement cost rule read from the MovementCostFormula element. CheckContext dereferences it,
	/// so it must be present.
	/// </summary>
	[XmlElement("MovementCostFormula")]
	public FleetActionMovementCost MovementCost { get; set; }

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
	/// Accepts a Curiosity or its raw ulong GUID as the first parameter. Any other type, an empty
	/// array, or a GUID missing from the repository logs a warning and returns null.
	/// </summary>
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		if (parameters.Length > 0)
		{
			if (parameters[0] is Curiosity)
			{
				return new EntityActionContext_Curiosity(parameters[0] as Curiosity);
			}
			if (parameters[0] is ulong)
			{
				// Only a boxed ulong reaches this point; it is unboxed before being converted to
				// GameEntityGUID.
				GameEntityGUID value = (GameEntityGUID)(ulong)parameters[0];
				Curiosity entity;
				IGameEntityRepositoryService gameEntityRepositoryService =  Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService.TryGetValue(value, out entity))
				{
					return new EntityActionContext_Curiosity(entity);
				}
			}
		}
		Game.LogWarning("The given parameters did not allow the function to build the requested context.");
		return null;
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		EntityActionContext_Curiosity curiosityContext = context as EntityActionContext_Curiosity;
		if (curiosityContext == null)
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_StarSystemNode");
			return null;
		}
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
			return null;
		}
		return new ExpeditionFleetAction(entityActionID, this, fleet, curiosityContext);
	}

	public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
	{
		// An initiator that is not a fleet throws instead of recording a failure.
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[]
			{
				initiator.GetType()
			});
		}
		StarSystemNode starSystemNode = fleet.GetGameNode() as StarSystemNode;
		if (starSystemNode == null)
		{
			// A fleet that is not at a star system node gets this single failure and no context.
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return null;
		}
		lock (failureInfosCache)
		{
			using (IEnumerator<Curiosity> curiosityEnumerator = starSystemNode.PlanetsCuriosities.GetEnumerator())
			{
				while (curiosityEnumerator.MoveNext())
				{
					Curiosity curiosity = curiosityEnumerator.Current;
					EntityActionContext entityActionContext = this.BuildEntityActionContext(fleet, new object[]
					{
						curiosity
					});
					// Cleared for each curiosity so the cache holds only this candidate's failures
					// from CheckContext.
					ExpeditionFleetActionDefinition.failureInfosCache.Clear();
					if (this.CheckContext(fleet, entityActionContext, ExpeditionFleetActionDefinition.failureInfosCache))
					{
						// On success, failures gathered from earlier curiosities are dropped.
						FailureInfo.Clear(failureInfos);
						return entityActionContext;
					}
					// Failures without the discard flag win. Example: the first curiosity fails
					// with the discard flag; gathered is empty, so its failures are merged. The
					// second fails without the flag; gathered is cleared and replaced. The third
					// fails with the flag; it is skipped because gathered already holds failures
					// without it.
					bool newHasDiscard = FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, ExpeditionFleetActionDefinition.failureInfosCache);
					bool gatheredHasDiscard = FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, failureInfos);
					if (newHasDiscard && !gatheredHasDiscard && FailureInfo.Count(failureInfos) > 0)
					{
						continue;
					}
					if (!newHasDiscard && gatheredHasDiscard)
					{
						FailureInfo.Clear(failureInfos);
					}
					FailureInfo.Merge(ExpeditionFleetActionDefinition.failureInfosCache, failureInfos);
				}
			}
		}
		// Added whenever no curiosity passed, including when the node has none. The whole list is
		// then sorted in descending order.
		FailureInfo.Add(0, FailureFlags.NoSearchableCuriosity, failureInfos);
		FailureInfo.SortDescending(failureInfos);
		return null;
	}

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		return base.CheckInitiator(initiator, failureInfos);
	}

	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
		{
			return false;
		}
		EntityActionContext_Curiosity entityActionContext_Curiosity = context as EntityActionContext_Curiosity;
		Game.AssertNotNull<EntityActionContext_Curiosity>(entityActionContext_Curiosity);
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull<Fleet>(fleet);
		// The movement cost is checked only once the curiosity is searchable. This definition is
		// passed as the cost provider.
		return entityActionContext_Curiosity.Curiosity.CanBeSearched(fleet.Empire, fleet, failureInfos) && this.MovementCost.CheckInitiator(fleet, this, failureInfos);
	}
}
