/*
 * Base for data-loaded action definitions that decide whether an initiator may perform an action
 * and build that action. CanBeExecuted runs a fixed sequence of empire prerequisites, initiator
 * filter checks, a context check or lookup, and finally cost affordability, stopping at the first
 * failure and optionally recording FailureInfo entries. Subclasses supply the three abstract flags
 * and the builders, and override the check hooks. Static helpers fetch a definition by name from
 * the EntityActionDefinition database. XML mapping turns cost elements, a separator-joined Flags
 * attribute and typed prerequisite elements into arrays.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using Cyrotor.Xna.Simulation;

/// <summary>
/// To declare an EntityActionDefinition. An EntityActionDefinition is a static datas/rules definition that shows how EntityAction works.
/// It serves to check if an EntityAction is possible and create it.
/// </summary>
public abstract class EntityActionDefinition : UnlockDatatableElement, ICostProvider, IPrerequisiteProvider
{
	#region Properties

	[XmlIgnore]
	public abstract bool IsContextNeeded { get; }

	[XmlIgnore]
	public abstract bool IsAbleToFindAvailableContexts { get; }

	[XmlIgnore]
	public abstract bool ActionOverTime { get; }

	public abstract EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters);

	public abstract EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context);

	protected EntityActionDefinition()
	{ }

	/// <summary>
	/// Returns an EntityActionDefinition given its name
	/// </summary>
	public static EntityActionDefinition GetEntityActionDefinition(StaticString actionDefinitionName)
	{
		IDatabase<EntityActionDefinition> entityActionDatabase = Databases.GetDatabase<EntityActionDefinition>(false);
		Game.AssertNotNull(entityActionDatabase);

		EntityActionDefinition entityActionDefinition;
		// An unknown name logs an error and yields null.
		if (!entityActionDatabase.TryGetValue(actionDefinitionName, out entityActionDefinition))
		{
			Game.LogError("Could not retrieve EntityAction '{0}'", new object[] { actionDefinitionName });
			return null;
		}

		return entityActionDefinition;
	}

	public static bool CanEntityActionBeExecuted(StaticString actionDefinitionName, IEntityActionInitiator initiator)
	{
		EntityActionDefinition entityActionDefinition = GetEntityActionDefinition(actionDefinitionName);

		Game.AssertNotNull(entityActionDefinition);

		// Uses the overload without a context, so a context is only checked when the definition
		// can find one itself.
		return entityActionDefinition.CanBeExecuted(initiator);
	}
	#endregion

	#region ICostProvider methods

	[XmlIgnore]
	public float BuyoutCostModifier
	{
		// Fixed ICostProvider answers: an infinite buyout modifier, and no cost reductions or
		// stocks of its own; only Costs varies per definition.
		get { return float.PositiveInfinity; }
	}

	[XmlIgnore]
	public CostReduction[] CostReductions
	{
		get { return null; }
	}

	[XmlIgnore]
	public virtual ICost[] Costs
	{
		// Never null after PostDeserialization, which replaces a missing cost list with an empty
		// array.
		get { return this.XmlSerializableCosts; }
	}

	[XmlIgnore]
	public IStock[] CurrentStocks
	{
		get { return null; }
	}

	#endregion

	#region IPrerequisiteProvider

	[XmlIgnore]
	public StaticString[] Flags { get; set; }

	#endregion

	#region Xml Serialization

	/// <summary>
	/// Both element names map to the same type; XmlChoiceIdentifier records in
	/// EntityFilterElementNames, at the same index, which name each entry was read from.
	/// </summary>
	[XmlElement(Type = typeof(EntityFilterDefinition), ElementName = "EntityModifiers"),
	XmlElement(Type = typeof(EntityFilterDefinition), ElementName = "EntityPrerequisites"), XmlChoiceIdentifier("EntityFilterElementNames")]
	public EntityFilterDefinition[] EntityFilters { get; set; }

	[XmlIgnore]
	public EntityFilterElementName[] EntityFilterElementNames { get; set; }

	public enum EntityFilterElementName { EntityModifiers, EntityPrerequisites }

	[XmlIgnore]
	public ICost[] XmlSerializableCosts { get; set; }

	[XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost"),
	XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
	public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }

	[XmlAttribute("Flags")]
	public string XmlSerializableFlags
	{
		get
		{
			// Null or empty gives an empty string and a single flag is written as is; otherwise
			// flags are joined with the first separator, so A, B, C becomes A, separator, B,
			// separator, C.
			if (this.Flags == null || this.Flags.Length == 0)
			{
				return string.Empty;
			}

			if (this.Flags.Length == 1)
			{
				return (string)this.Flags[0];
			}

			StringBuilder stringBuilder = new StringBuilder();
			for (int index = 0; index < this.Flags.Length; index++)
			{
				stringBuilder.Append((string)this.Flags[index]);
				if (index < this.Flags.Length - 1)
				{
					stringBuilder.Append(Cyrotor.String.Separators[0]);
				}
			}

			return stringBuilder.ToString();
		}
		set
		{
			// Splitting uses every separator, and an empty attribute gives a zero-length array
			// rather than null.
			string[] values = string.IsNullOrEmpty(value) ? new string[] { } : value.Split(Cyrotor.String.Separators);
			this.Flags = new StaticString[values.Length];
			for (int index = 0; index < values.Length; index++)
			{
				this.Flags[index] = values[index];
			}
		}
	}

	[XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite"),
	XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite"),
	XmlElement(Type = typeof(SupportPrerequisite), ElementName = "SupportPrerequisite"),
	XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite"),
	XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	#endregion

	[XmlIgnore]
	public virtual bool ConsiderForIdleFleets { get { return false; } }

	[XmlElement(Type = typeof(EntityActionCancelFlag), ElementName = "CancelActions")]
	public EntityActionCancelFlag[] CancelFlags { get; set; }

	/// <summary>
	/// This method should returns an EntityActionContext of the right type if one exists for the given EntityActionDefinition and initiator
	/// </summary>
	/// <param name="failureInfos">Can be null. If not null, in the case the returned entityActionContext is null, this array should contain FailureInfo</param>
	public virtual EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
	{
		// The default throws, so a definition that reports IsAbleToFindAvailableContexts as true
		// must override this, because CanBeExecuted calls it in that case.
		throw new NotImplementedException(string.Format("{0}.GetAvailableContext", this.GetType()));
	}

	public bool CanBeExecuted(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		return this.CanBeExecuted(initiator, null, failureInfos);
	}

	public virtual bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		Empire empire = initiator.GetEmpire();

		// Prerequisites without an empire fail without recording a FailureInfo; with no
		// prerequisites a null empire is let through.
		if (this.Prerequisites != null && empire == null)
			return false;

		if (!this.CheckPrerequisites(empire, failureInfos))
			return false;

		if (!this.CheckInitiator(initiator, failureInfos))
			return false;

		// A supplied context is always checked. With no context, a lookup happens only when one is
		// both needed and findable; otherwise execution goes on to costs without any context
		// check.
		if (context != null)
		{
			// we want to check the context anyway
			if (!this.CheckContext(initiator, context, failureInfos))
				return false;
		}
		else if (IsContextNeeded && IsAbleToFindAvailableContexts)
		{
			context = this.GetAvailableContext(initiator, failureInfos);

			if (context == null || !this.CheckContext(initiator, context, failureInfos))
				return false;

			// success, clear FailureInfos and continue
			FailureInfo.Clear(failureInfos);
		}

		// The default is null; subclasses may add variables for cost formulas.
		KeyValuePair<StaticString, object>[] interpreterVariables = this.BuildCostInterpreterVariables(initiator, context);

		// An initiator that is not an ICostResolutionContext yields null here, which CheckCosts
		// treats as affordable.
		ICostResolutionContext costResolutionContext = initiator as ICostResolutionContext;
		if (!this.CheckCosts(this.Costs, costResolutionContext, context, interpreterVariables))
		{
			// The whole cost list is recorded with the failure, not only the cost that could not
			// be paid.
			FailureInfo.Add(FailureFlags.CannotAfford, this.Costs, costResolutionContext, failureInfos);
			return false;
		}

		return true;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();

		if (this.XmlSerializableCosts == null)
		{
			this.XmlSerializableCosts = new ICost[0];
		}
	}

	protected virtual bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		// For each filter with prerequisites, every matched entity must pass every prerequisite;
		// the first failing prerequisite is recorded and ends the check. Filters without
		// prerequisites, and filters that match no entities, pass.
		if (this.EntityFilters != null)
		{
			for (int index = 0; index < this.EntityFilters.Length; index++)
			{
				EntityFilterDefinition entityFilterDefinition = this.EntityFilters[index];
				Game.AssertNotNull(entityFilterDefinition);
				if (entityFilterDefinition.Prerequisites != null && entityFilterDefinition.Prerequisites.Length > 0)
				{
					foreach (IGameEntity gameEntity in this.GetEntitiesFromFilter(initiator, entityFilterDefinition))
					{
						SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
						SimulationObject simulationObject = null;
						// The simulation object comes from a wrapper or a StarSystemNode; any
						// other entity type leaves it null, and the context is built around null.
						if (simulationObjectWrapper != null)
						{
							simulationObject = simulationObjectWrapper.SimulationObject;
						}
						else if (gameEntity is StarSystemNode)
						{
							simulationObject = (gameEntity as StarSystemNode).SimulationObject;
						}

						PrerequisiteContext context = new PrerequisiteContext(simulationObject);
						// Registered under ContextName so interpreter prerequisites can refer to
						// the entity.
						context.InterpreterContext.Register(InterpreterContext.ContextName, simulationObject);
						for (int i = 0; i < entityFilterDefinition.Prerequisites.Length; i++)
						{
							Prerequisite prerequisite = entityFilterDefinition.Prerequisites[i];
							if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(context, prerequisite))
							{
								FailureInfo.Add(prerequisite, failureInfos);
								return false;
							}
						}
					}
				}
			}
		}
		return true;
	}

	protected virtual bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		// Only presence is checked here; subclasses check the context type.
		if (this.IsContextNeeded)
		{
			if (context == null)
			{
				FailureInfo.Add(FailureFlags.ErrorMissingContext, failureInfos);
				return false;
			}
		}

		return true;
	}

	protected virtual PrerequisiteContext CreatePrerequisiteContext(Empire empire)
	{
		return new PrerequisiteContext(empire.SimulationObject);
	}

	protected virtual bool CheckPrerequisites(Empire empire, List<FailureInfo> failureInfos = null)
	{
		if (empire != null && this.Prerequisites != null)
		{
			var context = this.CreatePrerequisiteContext(empire);
			// The empire's simulation object is also registered under ContextName so interpreter
			// prerequisites can refer to it.
			context.Register(InterpreterContext.ContextName, empire.SimulationObject);
			return this.CheckPrerequisites(context, this.Prerequisites, failureInfos);
		}

		return true;
	}

	protected bool CheckPrerequisites(PrerequisiteContext context, Prerequisite[] prerequisites, List<FailureInfo> failureInfos = null)
	{
		// Stops at the first failing prerequisite, so only that one is recorded.
		for (int index = 0; index < prerequisites.Length; index++)
		{
			Prerequisite prerequisite = prerequisites[index];
			if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(context, prerequisite))
			{
				FailureInfo.Add(prerequisite, failureInfos);
				return false;
			}
		}

		return true;
	}

	protected virtual bool CheckCosts(ICost[] costs, ICostResolutionContext costResolutionContext, EntityActionContext entityActionContext = null, KeyValuePair<StaticString, object>[] interpreterVariables = null)
	{
		// A missing resolution context or cost list counts as affordable; otherwise each cost must
		// be affordable on its own.
		if (costResolutionContext == null || costs == null)
		{
			return true;
		}

		for(int i = 0; i < costs.Length; i++)
		{
			ICost cost = costs[i];
			if (!DepartmentOfTheTreasury.CanAffordCost(costResolutionContext, this, cost, interpreterVariables))
			{
				return false;
			}
		}

		return true;
	}

	protected virtual KeyValuePair<StaticString, object>[] BuildCostInterpreterVariables(IEntityActionInitiator initiator, EntityActionContext context)
	{
		return null;
	}

	private IEnumerable<IGameEntity> GetEntitiesFromFilter(IEntityActionInitiator initiator, EntityFilterDefinition filterDefinition)
	{
		// Because this is an iterator, the exception is raised when enumeration starts, not when
		// the method is called.
		if (filterDefinition == null)
		{
			throw new ArgumentNullException("filterDefinition");
		}
 
		foreach (IGameEntity entity in this.GetAllEntitiesFromFilter(initiator, filterDefinition))
		{
			// Entities rejected by the filter's IsEntityValid are skipped.
			if (!filterDefinition.IsEntityValid(initiator, entity))
			{
				continue;
			}

			yield return entity;
		}
		yield break;
	}

	private IEnumerable<IGameEntity> GetAllEntitiesFromFilter(IEntityActionInitiator initiator, EntityFilterDefinition filterDefinition)
	{
		if (filterDefinition == null)
		{
			throw new ArgumentNullException("filterDefinition");
		}

		// Self yields the initiator itself. Orbit and docked entities are yielded only when the
		// initiator implements the matching provider interface and returns a non-null sequence.
		// Any other location yields nothing.
		switch (filterDefinition.Location)
		{
			case EntityLocationType.Self:
				yield return initiator;
				break;
			case EntityLocationType.OrbitEntities:
				{
					IEntityActionContextProvider_OrbitEntities entityProvider = initiator as IEntityActionContextProvider_OrbitEntities;
					if (entityProvider != null)
					{
						IEnumerable<IGameEntity> orbitEntities = entityProvider.GetOrbitEntities();
						if (orbitEntities != null)
						{
							foreach (IGameEntity entity in orbitEntities)
							{
								yield return entity;
							}
						}
					}
				}
				break;
			case EntityLocationType.DockedEntities:
				{
					IEntityActionContextProvider_DockedEntities entityProvider = initiator as IEntityActionContextProvider_DockedEntities;
					if (entityProvider != null)
					{
						IEnumerable<IGameEntity> dockedEntities = entityProvider.GetDockedEntities();
						if (dockedEntities != null)
						{
							foreach (IGameEntity entity in dockedEntities)
							{
								yield return entity;
							}
						}
					}
				}
				break;
		}

		yield break;
	}
}
