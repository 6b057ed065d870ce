/*
 * Quest tree node that waits for a research to be queued and succeeds when the queued item passes
 * an optional name filter and the queue holds at least a minimum number of entries. Both inputs
 * are bound to quest variables in Initialize. An unreadable or empty argument is logged and
 * returns Running at once, so the node keeps waiting instead of comparing against a missing value.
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

public class QuestExecutionTreeDecorator_ResearchQueued : QuestExecutionTreeDecorator_EmpireEvent<EventResearchQueued>
{
	public QuestExecutionTreeDecorator_ResearchQueued()
		: base()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.ResearchName = serializer.SerializeElement("ResearchName", this.ResearchName);
		this.MinimumAmountInQueue = serializer.SerializeElement("MinimumAmountInQueue", this.MinimumAmountInQueue);
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ResearchName")]
	[DefaultValue(null)]
	public QuestInputArgument ResearchName
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmountInQueue")]
	public QuestInputArgument MinimumAmountInQueue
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
		if (this.ResearchName != null)
		{
			this.ResearchName = new QuestInputArgument(this.ResearchName.VarName, context.RetrieveQuestVariableByName(this.ResearchName.VarName));
			if (!this.ResearchName.IsValid)
			{
				return false;
			}
		}
		if (this.MinimumAmountInQueue != null)
		{
			this.MinimumAmountInQueue = new QuestInputArgument(this.MinimumAmountInQueue.VarName, context.RetrieveQuestVariableByName(this.MinimumAmountInQueue.VarName));
			if (!this.MinimumAmountInQueue.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventResearchQueued e)
	{
		// The name filter compares against the queued construction's element, which is asserted
		// present because its Name is read below.
		IConstructible researchedTechnology = e.Construction.ConstructibleElement;
		Game.AssertNotNull(researchedTechnology);
		if (this.ResearchName != null)
		{
			string researchNameArgument = null;
			if (!this.ResearchName.TryGetValue(out researchNameArgument))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target research name !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			// An empty name is rejected before the first character is indexed below, since
			// indexing an empty string would throw.
			if (string.IsNullOrEmpty(researchNameArgument))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an empty target research name !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			// If string starts with char '!'
			if (researchNameArgument[0] == '!')
			{
				// Skip this first char
				// And compare result with research name to make sure it's different
				if  (researchedTechnology.Name.Equals(researchNameArgument.Substring(1)))
				{
					return QuestExecutionState.Running;
				}
			}
			else if (!researchedTechnology.Name.Equals(researchNameArgument))
			{
				// A plain name must match exactly. For example, "X" accepts only research X, while
				// "!X" above accepts everything except X.
				return QuestExecutionState.Running;
			}
		}

		if (this.MinimumAmountInQueue != null)
		{
			int minimumAmountInQueue = 0;
			if (!this.MinimumAmountInQueue.TryGetValue(out minimumAmountInQueue))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumAmountInQueue !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			// Compares against the length of the event's queue. For example, a minimum of 3 with
			// two queued entries returns Running, and three or more succeeds. A minimum of 0 or
			// below always passes.
			if(e.ConstructionQueue.Length < minimumAmountInQueue)
			{
				return QuestExecutionState.Running;
			}
		}

		return QuestExecutionState.Success;
	}
}
