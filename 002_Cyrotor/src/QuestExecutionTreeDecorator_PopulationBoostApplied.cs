/*
 * Quest tree node that succeeds on a population boost event, optionally only when the boost's
 * affinity equals the string held in the Input_Affinity variable. Other affinities return Running
 * so the node keeps waiting. Initialize binds the argument to its quest variable and fails if it
 * cannot.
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

public class QuestExecutionTreeDecorator_PopulationBoostApplied : QuestExecutionTreeDecorator_EmpireEvent<EventPopulationBoostApplied>
{
	public QuestExecutionTreeDecorator_PopulationBoostApplied()
		: base()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputAffinity = serializer.SerializeElement("InputAffinity", this.InputAffinity);
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Affinity")]
	public QuestInputArgument InputAffinity
	{
		get;
		set;
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.InputAffinity != null)
		{
			this.InputAffinity = new QuestInputArgument(this.InputAffinity.VarName, context.RetrieveQuestVariableByName(this.InputAffinity.VarName));
			if (!this.InputAffinity.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventPopulationBoostApplied e)
	{
		if (this.InputAffinity != null)
		{
			StaticString Affinity = e.Affinity;
			string InputAffinityString = string.Empty;
			if (!this.InputAffinity.TryGetValue(out InputAffinityString))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input affinity !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// For example, if Input_Affinity names one affinity and the boost carries another, the
			// node returns Running. With a null input this whole check is skipped and the node
			// succeeds.
			if (!Affinity.Equals(InputAffinityString))
			{
				return QuestExecutionState.Running;
			}
		}
		return QuestExecutionState.Success;
	}
}
