/*
 * A quest condition node that succeeds when an empire has at least a minimum population, counted
 * across the whole empire, in one of its colonized star systems, or on a planet it colonized, and
 * optionally limited to one population affinity. Each input is a named quest variable.
 * SerializeElements persists these references, Initialize rebinds each one to the value the
 * initialization context holds under that name, and Execute reads the bound values when the node
 * is evaluated. Initialize must run before Execute, because Execute reads the arguments that
 * Initialize rebuilt.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class QuestExecutionTreeCondition_HasPopulationAmount : QuestExecutionTreeCondition
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
	public QuestInputArgument MinimumAmount { get; set; }

	/// <summary>
	/// Optional: when null, Execute takes the empire's DepartmentOfTheInterior as the population
	/// owner, so the count covers the whole empire.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Location")]
	[DefaultValue(null)]
	public QuestInputArgument Location { get; set; }

	/// <summary>
	/// Optional: when null, or when it reads as an empty string, Execute counts every affinity
	/// together.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PopulationAffinity")]
	[DefaultValue(null)]
	public QuestInputArgument PopulationAffinity { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		Empire = serializer.SerializeElement("Empire", Empire);
		MinimumAmount = serializer.SerializeElement("MinimumAmount", MinimumAmount);
		PopulationAffinity = serializer.SerializeElement("PopulationAffinity", PopulationAffinity);
		Location = serializer.SerializeElement("Location", Location);
	}

	public QuestExecutionTreeCondition_HasPopulationAmount()
	{
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false)
		{
			return false;
		}
		// An optional input is rebound only when it is declared, and a declared one that fails to
		// resolve fails initialization. An undeclared one stays null, and Execute reads null as
		// "no filter".
		if (PopulationAffinity != null)
		{
			PopulationAffinity = new QuestInputArgument(PopulationAffinity.VarName, context.RetrieveQuestVariableByName(PopulationAffinity.VarName));
			if (!PopulationAffinity.IsValid)
			{
				return false;
			}
		}
		if (Location != null)
		{
			Location = new QuestInputArgument(Location.VarName, context.RetrieveQuestVariableByName(Location.VarName));
			if (!Location.IsValid)
			{
				return false;
			}
		}
		// Empire and MinimumAmount are required: they are dereferenced without a null check, so a
		// node that omits either throws here.
		Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
		MinimumAmount = new QuestInputArgument(MinimumAmount.VarName, context.RetrieveQuestVariableByName(MinimumAmount.VarName));

		return this.Empire.IsValid && this.MinimumAmount.IsValid;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire = null;
		// A failed read only logs. The empire stays null, so the check below skips all work and
		// the node returns Failure.
		if (!this.Empire.TryGetValue(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
		}

		int minimumAmount;
		if(!MinimumAmount.TryGetValue(out minimumAmount))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
		}

		if (empire != null)
		{
			StaticString populationAffinity = StaticString.Empty;
			StarSystemNode starSystemNode = null;
			Planet planet = null;
			if(PopulationAffinity != null)
			{
				string s = null;
				if(!PopulationAffinity.TryGetValue(out s))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid population affinity !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
				}
				else
				{
					populationAffinity = s;
				}
			}

			if (Location != null)
			{
				// The variable is tried first as a star system node and then as a planet. If both
				// reads fail, both stay null, and after the log the count falls through to the
				// empire-wide branch.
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
					// This looks up the empire's own colonized system at that position. When it
					// returns null, the error below is logged and the node fails.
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
					// With no location, the department itself supplies the population, so the
					// totals span every system of the empire.
					populationOwner = departmentOfTheInterior;
				}

				if (populationOwner != null)
				{
					int populationCount = 0;
					// Without an affinity the owner's total PopulationCount is used. With one,
					// only that affinity's Population is counted, and a missing entry counts as 0.
					if(StaticString.IsNullOrEmpty(populationAffinity))
					{
						populationCount = populationOwner.PopulationCount;
					}
					else
					{
						Population population = populationOwner.GetPopulationByAffinity(populationAffinity);
						if (population != null)
						{
							populationCount = population.Count;
						}
					}
					// The minimum is inclusive. For example, with a minimum of 5, a count of 4
					// gives Failure and a count of 5 gives Success.
					if (populationCount >= minimumAmount)
					{
						return QuestExecutionState.Success;
					}
				}
				else
				{
					// Reached when the system lookup returned null, or when the planet is not
					// colonized by this empire.
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location. Could not find population on the provided location.", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
				}
			}
		}

		return QuestExecutionState.Failure;
	}
}
