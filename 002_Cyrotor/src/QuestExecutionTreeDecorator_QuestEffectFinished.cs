/*
 * Quest tree node that succeeds when a quest effect finishes, optionally only the effect whose
 * GUID equals the unsigned 64-bit value in Input_GUID. An unreadable GUID argument is logged and
 * returns Running, and so does a different GUID, so only a matching effect completes the node.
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

public class QuestExecutionTreeDecorator_QuestEffectFinished : QuestExecutionTreeDecorator<EventQuestEffectFinished>
{
	public QuestExecutionTreeDecorator_QuestEffectFinished()
		: base()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.GUID = serializer.SerializeElement("GUID", this.GUID);
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_GUID")]
	[DefaultValue(null)]
	public QuestInputArgument GUID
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
		if (this.GUID != null)
		{
			this.GUID = new QuestInputArgument(this.GUID.VarName, context.RetrieveQuestVariableByName(this.GUID.VarName));
			if (!this.GUID.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventQuestEffectFinished e)
	{
		if (this.GUID != null)
		{
			UInt64 GUIDValue;
			if (!this.GUID.TryGetValue(out GUIDValue))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input GUID !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				// Both an unreadable argument and a mismatch keep the node waiting rather than
				// failing it. For example, Input_GUID 7 with an effect whose GUID is 7 succeeds,
				// while 8 returns Running.
				return QuestExecutionState.Running;
			}
			else if (GUIDValue != e.Effect.GUID)
			{
				return QuestExecutionState.Running;
			}
		}
		return QuestExecutionState.Success;
	}
}
