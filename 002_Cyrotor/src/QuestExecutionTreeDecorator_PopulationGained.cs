/*
 * Quest tree node that counts population-gained events passing its filters and succeeds once that
 * count reaches Input_Count. Each event can be filtered by colonized star system (compared with
 * Equals), by the population's affinity and by the name of its main politics. A rejected event
 * returns Running without being counted. The count lives in populationCount and is saved under
 * CurrentCount, so progress survives save and load. On success the event's colonized star system
 * is written to Output_ColonizedStarSystem when that argument is set.
 */
using System;
using System.ComponentModel;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor;
using Cyrotor.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;

public class QuestExecutionTreeDecorator_PopulationGained : QuestExecutionTreeDecorator_EmpireEvent<EventPopulationGained>
{
	/// <summary>
	/// Number of matching events seen so far. It is only incremented in Execute after every filter
	/// passes, and nothing in this class resets it.
	/// </summary>
	private int populationCount;

	public QuestExecutionTreeDecorator_PopulationGained()
		: base()
	{
		// A default of one makes the first matching event succeed, which matches DefaultValue(1),
		// so an omitted Input_Count reads as one.
		this.InputCount = 1;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputCount = serializer.SerializeElement("InputCount", this.InputCount);
		this.InputColonizedStarSystem = serializer.SerializeElement("InputColonizedStarSystem", this.InputColonizedStarSystem);
		this.InputAffinity = serializer.SerializeElement("InputAffinity", this.InputAffinity);
		this.InputMainPolitics = serializer.SerializeElement("InputMainPolitics", this.InputMainPolitics);
		this.OutputColonizedStarSystem = serializer.SerializeElement("OutputColonizedStarSystem", this.OutputColonizedStarSystem);
		// Stored under CurrentCount with the other elements, so a reloaded quest resumes counting
		// instead of starting over.
		this.populationCount = serializer.SerializeElement("CurrentCount", this.populationCount);
	}

	[XmlElement(Type = typeof(int), ElementName = "Input_Count")]
	[DefaultValue(1)]
	public int InputCount
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ColonizedStarSystem")]
	[DefaultValue(null)]
	public QuestInputArgument InputColonizedStarSystem
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Affinity")]
	public QuestInputArgument InputAffinity
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MainPolitics")]
	[DefaultValue(null)]
	public QuestInputArgument InputMainPolitics
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedStarSystem")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputColonizedStarSystem
	{
		get;
		set;
	}

	/// <summary>
	/// Binds each non-null argument to the quest variable of the same name. Input_Count is a plain
	/// int and needs no binding.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.InputColonizedStarSystem != null)
		{
			this.InputColonizedStarSystem = new QuestInputArgument(this.InputColonizedStarSystem.VarName, context.RetrieveQuestVariableByName(this.InputColonizedStarSystem.VarName));
			if (!this.InputColonizedStarSystem.IsValid)
			{
				return false;
			}
		}
		if (this.InputAffinity != null)
		{
			this.InputAffinity = new QuestInputArgument(this.InputAffinity.VarName, context.RetrieveQuestVariableByName(this.InputAffinity.VarName));
			if (!this.InputAffinity.IsValid)
			{
				return false;
			}
		}
		if (this.InputMainPolitics != null)
		{
			this.InputMainPolitics = new QuestInputArgument(this.InputMainPolitics.VarName, context.RetrieveQuestVariableByName(this.InputMainPolitics.VarName));
			if (!this.InputMainPolitics.IsValid)
			{
				return false;
			}
		}
		if (this.OutputColonizedStarSystem != null)
		{
			this.OutputColonizedStarSystem = new QuestOutputArgument(this.OutputColonizedStarSystem.VarName, context.RetrieveQuestVariableByName(this.OutputColonizedStarSystem.VarName));
			if (!this.OutputColonizedStarSystem.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventPopulationGained e)
	{
		PopulationStarSystem populationStarSystem = e.PopulationStarSystem;
		// Both systems come from the event and are asserted present because the filters below
		// dereference them.
		Game.AssertNotNull(populationStarSystem);
		ColonizedStarSystem colonizedStarSystem = e.ColonizedStarSystem;
		Game.AssertNotNull(colonizedStarSystem);
		if (this.InputColonizedStarSystem != null)
		{
			ColonizedStarSystem colonizedStarSystemArgument = null;
			if (!this.InputColonizedStarSystem.TryGetValue(out colonizedStarSystemArgument))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input colonized star system !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (!colonizedStarSystem.Equals(colonizedStarSystemArgument))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputAffinity != null)
		{
			string InputAffinityString = string.Empty;
			if (!this.InputAffinity.TryGetValue(out InputAffinityString))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input affinity !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (!populationStarSystem.Affinity.Equals(InputAffinityString))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputMainPolitics != null)
		{
			string InputMainPoliticsString = string.Empty;
			if (!this.InputMainPolitics.TryGetValue(out InputMainPoliticsString))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input politics !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (!populationStarSystem.MainPolitics.Politics.Name.Equals(InputMainPoliticsString))
			{
				return QuestExecutionState.Running;
			}
		}
		// Events are counted only here, after all filters pass. For example, with Input_Count 3
		// the first two matching events return Running with counts 1 and 2, and the third reaches
		// 3 and succeeds.
		this.populationCount++;
		if (this.populationCount < this.InputCount)
		{
			return QuestExecutionState.Running;
		}
		// The output is written only by the event that succeeds, so it holds the system from the
		// event that reached the count.
		if (this.OutputColonizedStarSystem != null)
		{
			this.OutputColonizedStarSystem.OutputVariable.Object = colonizedStarSystem;
		}
		return QuestExecutionState.Success;
	}
}
