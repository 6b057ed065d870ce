/*
 * A quest condition node that counts how many distinct population affinities have at least one
 * member, over an empire, one of its colonized systems, or a planet it colonized. It succeeds when
 * that count reaches a minimum. The inputs are quest variable references: SerializeElements stores
 * them, Initialize rebinds them through the context, and Execute evaluates them. Location is
 * optional, while Empire and MinimumAmount must be declared.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class QuestExecutionTreeCondition_HasPopulationDiversity : QuestExecutionTreeCondition
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
	public QuestInputArgument MinimumAmount { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Location")]
	[DefaultValue(null)]
	public QuestInputArgument Location { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		Empire = serializer.SerializeElement("Empire", Empire);
		MinimumAmount = serializer.SerializeElement("MinimumAmount", MinimumAmount);
		Location = serializer.SerializeElement("Location", Location);
	}

	public QuestExecutionTreeCondition_HasPopulationDiversity()
	{
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false)
		{
			return false;
		}
		// Location is rebound only when declared. A declared location that fails to resolve makes
		// initialization fail.
		if (Location != null)
		{
			Location = new QuestInputArgument(Location.VarName, context.RetrieveQuestVariableByName(Location.VarName));
			if (!Location.IsValid)
			{
				return false;
			}
		}
		// These two are dereferenced without a null check, so both must be declared on the node.
		Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
		MinimumAmount = new QuestInputArgument(MinimumAmount.VarName, context.RetrieveQuestVariableByName(MinimumAmount.VarName));

		return this.Empire.IsValid && this.MinimumAmount.IsValid;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire = null;
		if (!this.Empire.TryGetValue(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
		}

		// The minimum is read as a float, to match the float counter it is compared with.
		float minimumAmount;
		if(!MinimumAmount.TryGetValue(out minimumAmount))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
		}

		if (empire != null)
		{
			StarSystemNode starSystemNode = null;
			Planet planet = null;

			if (Location != null)
			{
				// A star system node takes precedence over a planet. If neither type fits, both
				// stay null, and the check uses the whole empire after logging.
				if(!Location.TryGetValue(out starSystemNode)
				   && !Location.TryGetValue(out planet))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location. The variable must contain either a star system node or a planet.", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
				}
			}

			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			if (departmentOfTheInterior != null)
			{
				IPopulationOwner<Population> populationOwner = null;
				if(starSystemNode != null)
				{
					// Only a system colonized by this empire is found here. A null result leads to
					// the error log and to Failure.
					populationOwner = departmentOfTheInterior.GetStarSystem(starSystemNode.NodePosition, false);
				}
				else if(planet != null)
				{
					// Only a planet that this empire colonized counts, as only its own systems do.
					if (planet.ColonizedPlanet != null && planet.ColonizedPlanet.Empire == empire)
					{
						populationOwner = planet.ColonizedPlanet;
					}
				}
				else
				{
					// Without a location, the affinities are gathered across the empire through
					// its DepartmentOfTheInterior.
					populationOwner = departmentOfTheInterior;
				}

				if (populationOwner != null)
				{
					// Affinities are counted, not individuals, and an entry whose Count is 0 is
					// skipped. For example, {A:3, B:0, C:1} gives 2, which passes a minimum of 2.
					float populationAffinityCount = 0.0f;
					foreach (Population population in populationOwner.PopulationsByAffinity.Values)
					{
						if(population.Count > 0)
						{
							populationAffinityCount++;
						}
					}
					// The comparison is inclusive, so a minimum of 0 or less succeeds even when
					// every affinity is empty.
					if (populationAffinityCount >= minimumAmount)
					{
						return QuestExecutionState.Success;
					}
				}
				else
				{
					// Reached when the system lookup returned null, or when the planet belongs to
					// no colony of this empire.
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location. Could not find population on the provided location.", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
				}
			}
		}

		return QuestExecutionState.Failure;
	}
}
