/*
 * Defines an action run by an outpost ColonizedStarSystem over several turns without a target
 * context. CheckInitiator requires outpost state and, when RequiresMigrationFlux is set, a
 * migration flux. CheckCosts adds a NumberOfOpponentOutposts interpreter variable to any variables
 * it receives before the base cost check. GetDescriptors lists the simulation descriptors from
 * self-located alterations and migration flux references, and BuildEntityAction creates an
 * OutpostAction.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using Cyrotor.Xna.Simulation;

#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
[System.Xml.Serialization.XmlRootAttribute("OutpostActionDefinition")]
[System.Xml.Serialization.XmlTypeAttribute("OutpostActionDefinition")]
public partial class OutpostActionDefinition : StarSystemActionDefinition, IDescriptorEffectProvider
{
	#region Constructors
	public OutpostActionDefinition() : base()
	{
	}
	#endregion
	#region Attributes
	/// <summary>
	/// Cache that GetSimulationDescriptorsFromXmlReferences fills through a ref from
	/// MigrationFluxSimulationDescriptorReference.
	/// </summary>
	Cyrotor.Unity.Simulation.SimulationDescriptor[] migrationFluxSimulationDescriptors;
	#endregion
	#region Properties
	[System.Xml.Serialization.XmlIgnore]
	public Cyrotor.Unity.Simulation.SimulationDescriptor[] MigrationFluxSimulationDescriptors
	{
		get
		{
			// The helper is called on every read, with the cache field passed by ref so it can
			// store the resolved descriptors.
			return Cyrotor.Unity.Simulation.SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.MigrationFluxSimulationDescriptorReference, ref this.migrationFluxSimulationDescriptors);
		}
	}
	[System.Xml.Serialization.XmlElementAttribute(Type = typeof(Cyrotor.Unity.Simulation.SimulationDescriptorReference), ElementName = "MigrationFluxSimulationDescriptorReference")]
	public Cyrotor.Unity.Simulation.SimulationDescriptorReference[] MigrationFluxSimulationDescriptorReference { get; set; }
	/// <summary>
	/// One class name shared by every instance; DefaultClass returns it.
	/// </summary>
	public static readonly Cyrotor.StaticString ReadOnlyDefaultClass = new Cyrotor.StaticString("ClassColonizedStarSystem");
	public Cyrotor.StaticString DefaultClass
	{
		get
		{
			return OutpostActionDefinition.ReadOnlyDefaultClass;
		}
	}
	/// <summary>
	/// When true, CheckInitiator rejects outposts whose OutpostMigrationFlux is null.
	/// </summary>
	[System.ComponentModel.DefaultValue(false)]
	[System.Xml.Serialization.XmlAttribute]
	public bool RequiresMigrationFlux { get; set; }
	/// <summary>
	/// No context is used, so BuildEntityActionContext only logs an error.
	/// </summary>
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
	[System.Xml.Serialization.XmlAttribute]
	public int Duration { get; set; }
	#endregion
	#region Methods
	/// <summary>
	/// Game-speed-scaled turns, rounded up; for example, 4 at multiplier 1.25 gives 5.
	/// </summary>
	public int GetDuration(Empire empire)
	{
		return (int)Math.Ceiling((double)(this.Duration * empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier)));
	}
	/// <summary>
	/// Yields lazily. First come the descriptors of SimulationEntityAlterationDefinition
	/// alterations on filters located at Self, skipping other alteration types and locations. Then
	/// come the migration flux descriptors. Null arrays yield nothing.
	/// </summary>
	public IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptors()
	{
		if (this.EntityFilters != null)
		{
			for (int indexFilter = 0; indexFilter < this.EntityFilters.Length; indexFilter++)
			{
				EntityFilterDefinition filterDefinition = this.EntityFilters[indexFilter];
				if (filterDefinition.Location == EntityLocationType.Self && filterDefinition.AlterationDefinitions != null)
				{
					for (int indexAlteration = 0; indexAlteration < filterDefinition.AlterationDefinitions.Length; indexAlteration++)
					{
						SimulationEntityAlterationDefinition alterationDefinition = filterDefinition.AlterationDefinitions[indexAlteration] as SimulationEntityAlterationDefinition;
						if (alterationDefinition != null)
						{
							yield return alterationDefinition.SimulationDescriptor;
						}
					}
				}
			}
		}
		if (this.MigrationFluxSimulationDescriptors != null)
		{
			for (int i = 0; i < this.MigrationFluxSimulationDescriptors.Length; i++)
			{
				yield return this.MigrationFluxSimulationDescriptors[i];
			}
		}
		yield break;
	}
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is ColonizedStarSystem))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem", new object[0]);
			return null;
		}
		return new OutpostAction(entityActionID, this, (ColonizedStarSystem)initiator, null);
	}
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		Game.LogError("{0} cannot build a context as it does not use one.", new object[]
		{
			base.GetType()
		});
		return null;
	}
	/// <summary>
	/// Builds the single variable NumberOfOpponentOutposts: the outposts on this system's node
	/// minus one, which leaves out the system itself. For example, 3 outposts gives 2. If the
	/// service or the system is null, the value is 0.
	/// </summary>
	public KeyValuePair<Cyrotor.StaticString, object>[] GenerateInterpreterVariablesForCostEvaluation(ColonizedStarSystem system)
	{
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		KeyValuePair<Cyrotor.StaticString, object>[] interpreterVariables = new KeyValuePair<Cyrotor.StaticString, object>[1];
		if (colonizedStarSystemRepositoryService != null && system != null)
		{
			interpreterVariables[0] = new KeyValuePair<Cyrotor.StaticString, object>("NumberOfOpponentOutposts", colonizedStarSystemRepositoryService.GetNumberOfOutpostOnNode(system.NodePosition) - 1);
		}
		else
		{
			interpreterVariables[0] = new KeyValuePair<Cyrotor.StaticString, object>("NumberOfOpponentOutposts", 0);
		}
		return interpreterVariables;
	}
	/// <summary>
	/// After the base checks, the initiator must be in Outpost state, and must have a migration
	/// flux when RequiresMigrationFlux is set.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		ColonizedStarSystem colonizedStarSystem = initiator as ColonizedStarSystem;
		Game.AssertNotNull(colonizedStarSystem);
		if (colonizedStarSystem.State != StarSystemState.Outpost)
		{
			FailureInfo.Add(FailureFlags.StarSystemStateIsntOutpost, failureInfos);
			return false;
		}
		if (this.RequiresMigrationFlux && colonizedStarSystem.OutpostMigrationFlux == null)
		{
			FailureInfo.Add(FailureFlags.OutpostHasNoMigrationSource, failureInfos);
			return false;
		}
		return true;
	}
	/// <summary>
	/// The caller's variables come first and the outpost count is appended last, in a new array, so
	/// the caller's array is not changed. For example, 2 given variables produce 3, with
	/// NumberOfOpponentOutposts last.
	/// </summary>
	protected override bool CheckCosts(ICost[] costs, ICostResolutionContext costResolutionContext, EntityActionContext entityActionContext, KeyValuePair<Cyrotor.StaticString, object>[] interpreterVariables = null)
	{
		ColonizedStarSystem colonizedStarSystem = costResolutionContext as ColonizedStarSystem;
		// The cost resolution context must be the outpost system, since the outpost count is read
		// from it.
		Game.AssertNotNull(colonizedStarSystem);
		if (interpreterVariables != null)
		{
			KeyValuePair<Cyrotor.StaticString, object>[] costVariables = this.GenerateInterpreterVariablesForCostEvaluation(colonizedStarSystem);
			KeyValuePair<Cyrotor.StaticString, object>[] mergedVariables = new KeyValuePair<Cyrotor.StaticString, object>[interpreterVariables.Length + costVariables.Length];
			Array.Copy(interpreterVariables, mergedVariables, interpreterVariables.Length);
			Array.ConstrainedCopy(costVariables, 0, mergedVariables, interpreterVariables.Length, costVariables.Length);
			interpreterVariables = mergedVariables;
		}
		else
		{
			interpreterVariables = this.GenerateInterpreterVariablesForCostEvaluation(colonizedStarSystem);
		}
		return base.CheckCosts(costs, costResolutionContext, entityActionContext, interpreterVariables);
	}
	#endregion
}
