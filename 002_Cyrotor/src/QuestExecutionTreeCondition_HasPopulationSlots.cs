/*
 * A quest condition node that succeeds when the free population capacity at a location, meaning
 * maximum population minus current population, reaches a minimum. The location may be a node that
 * holds one of the empire's colonized systems, or a planet the empire colonized. Unlike the other
 * population checks, the location is required here. Initialize rebinds all three inputs from their
 * quest variables, and Execute computes the free slots.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class QuestExecutionTreeCondition_HasPopulationSlots : QuestExecutionTreeCondition
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumSlots")]
	public QuestInputArgument MinimumSlots { get; set; }

	/// <summary>
	/// Required: Initialize reads Location.VarName without a null check, so the node must declare
	/// it.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Location")]
	public QuestInputArgument Location { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		Empire = serializer.SerializeElement("Empire", Empire);
		MinimumSlots = serializer.SerializeElement("MinimumSlots", MinimumSlots);
		Location = serializer.SerializeElement("Location", Location);
	}

	public QuestExecutionTreeCondition_HasPopulationSlots()
	{
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false)
		{
			return false;
		}
		Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
		MinimumSlots = new QuestInputArgument(MinimumSlots.VarName, context.RetrieveQuestVariableByName(MinimumSlots.VarName));
		Location = new QuestInputArgument(Location.VarName, context.RetrieveQuestVariableByName(Location.VarName));

		
		return this.Empire.IsValid && this.MinimumSlots.IsValid && this.Location.IsValid;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire = null;
		if (!this.Empire.TryGetValue(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
		}

		int minimumSlots;
		if(!MinimumSlots.TryGetValue(out minimumSlots))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
		}

		GameNode node = null;
		Planet planet = null;
		// The location is read first as a general GameNode, whose NodePosition is used for the
		// system lookup, and then as a Planet.
		if (!Location.TryGetValue(out node) && !Location.TryGetValue(out planet))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location. The variable must contain either a star system node or a planet.", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
		}

		if (empire != null)
		{
			// When neither read succeeded, no capacity is computed and the node returns Failure.
			if(node != null || planet != null)
			{
				DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
				if (departmentOfTheInterior != null)
				{
					int populationSlots = 0;
					if(node != null)
					{
						// Only a system colonized by this empire is returned. A null result leaves
						// the slot count at 0.
						ColonizedStarSystem starSystem = departmentOfTheInterior.GetStarSystem(node.NodePosition, false);
						if(starSystem != null)
						{
							// For example, a maximum of 10 with 7 present gives 3 free slots,
							// which passes a minimum of 3.
							populationSlots = starSystem.MaximumPopulationCount - starSystem.PopulationCount;
						}

					}
					else
					{
						ColonizedPlanet colonizedPlanet = planet.ColonizedPlanet;
						// A planet counts only when this empire colonized it. Otherwise the slot
						// count stays 0.
						if(colonizedPlanet != null && colonizedPlanet.Empire == empire)
						{
							populationSlots = colonizedPlanet.MaxPopulation - colonizedPlanet.PopulationCount;
						}
					}

					// An unresolved system or foreign planet leaves 0 free slots, which still
					// passes a minimum of 0 or below.
					if(populationSlots >= minimumSlots)
					{
						return QuestExecutionState.Success;
					}
				}
			}
		}

		return QuestExecutionState.Failure;
	}
}
