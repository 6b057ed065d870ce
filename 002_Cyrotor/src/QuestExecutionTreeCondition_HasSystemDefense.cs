/*
 * A quest condition node that succeeds when a colonized star system's Defense simulation property,
 * rounded down, reaches a minimum. Initialize rebinds the system and the minimum from their quest
 * variables and is valid only if both resolve. Execute reads both values and compares them.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class QuestExecutionTreeCondition_HasSystemDefense : QuestExecutionTreeCondition
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ColonizedStarSystem")]
	public QuestInputArgument System { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumDefense")]
	public QuestInputArgument MinimumDefense { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		System = serializer.SerializeElement("System", System);
		MinimumDefense = serializer.SerializeElement("MinimumDefense", MinimumDefense);
	}

	public QuestExecutionTreeCondition_HasSystemDefense()
	{
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false)
		{
			return false;
		}
		// Both inputs are required and are rebound without null checks, so the node must declare
		// each of them.
		MinimumDefense = new QuestInputArgument(MinimumDefense.VarName, context.RetrieveQuestVariableByName(MinimumDefense.VarName));
		System = new QuestInputArgument(System.VarName, context.RetrieveQuestVariableByName(System.VarName));

		return MinimumDefense.IsValid && System.IsValid;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		int minimumDefense;

		if(!MinimumDefense.TryGetValue(out minimumDefense))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum defense amount !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
		}

		ColonizedStarSystem foundSystem;

		if(!System.TryGetValue(out foundSystem))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an star system!", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
		}

		// The comparison runs only when the variable produced a system. Otherwise the node fails.
		if (foundSystem != null)
		{
			// The defense is floored before the comparison. For example, 4.9 becomes 4, which
			// fails a minimum of 5, while a defense of exactly 5.0 passes.
			int strength = Mathf.FloorToInt(foundSystem.GetPropertyValue(SimulationProperties.StarSystem.Defense));
			if (strength >= minimumDefense)
			{
				return QuestExecutionState.Success;
			}
		}

		return QuestExecutionState.Failure;
	}
}
