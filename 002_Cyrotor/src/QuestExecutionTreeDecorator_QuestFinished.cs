/*
 * Quest tree node that reacts when another quest finishes and succeeds if that quest passes every
 * configured filter: its definition name, its empire, a subcategory list, and whether it completed
 * or failed. Narrative-event quests and tutorials are always ignored. Any failed filter returns
 * Running, so the node waits for the next finished quest. The class is at serialization version 1.
 * SubCategory and RequiredState are read or written only when the version provider reports 1 or
 * higher, so older data keeps their defaults.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor;
using Cyrotor.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;

[SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_QuestFinished : QuestExecutionTreeDecorator_EmpireEvent<EventOnQuestCompleted>
{
	/// <summary>
	/// Which end state of the finished quest is accepted. Any turns the state check off.
	/// </summary>
	public enum QuestCompletionStateCondition
	{
		Any,
		Completed,
		Failed
	}

	public QuestExecutionTreeDecorator_QuestFinished()
		: base()
	{
		this.RequiredState = QuestExecutionTreeDecorator_QuestFinished.QuestCompletionStateCondition.Any;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// These element keys differ from the property names. They are what the serializer matches
		// on, so renaming them changes which element is read.
		this.QuestName = serializer.SerializeElement("SystemName", this.QuestName);
		this.Empire = serializer.SerializeElement("SystemType", this.Empire);
		uint version = versionProvider.GetVersionNumber();
		if (version >= 1)
		{
			this.SubCategory = serializer.SerializeElement("SubCategory", this.SubCategory);
			this.RequiredState = serializer.SerializeElement("RequiredState", this.RequiredState);
		}
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_QuestName")]
	[DefaultValue(null)]
	public QuestInputArgument QuestName
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	[DefaultValue(null)]
	public QuestInputArgument Empire
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SubCategory")]
	public QuestInputArgument SubCategory
	{
		get;
		set;
	}

	[XmlAttribute(AttributeName = "RequiredState")]
	[DefaultValue(QuestExecutionTreeDecorator_QuestFinished.QuestCompletionStateCondition.Any)]
	public QuestExecutionTreeDecorator_QuestFinished.QuestCompletionStateCondition RequiredState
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
		if (this.QuestName != null)
		{
			this.QuestName = new QuestInputArgument(this.QuestName.VarName, context.RetrieveQuestVariableByName(this.QuestName.VarName));
			if (!this.QuestName.IsValid)
			{
				return false;
			}
		}
		if (this.Empire != null)
		{
			this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
			if (!this.Empire.IsValid)
			{
				return false;
			}
		}
		if (this.SubCategory != null)
		{
			this.SubCategory = new QuestInputArgument(this.SubCategory.VarName, context.RetrieveQuestVariableByName(this.SubCategory.VarName));
			if (!this.SubCategory.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventOnQuestCompleted e)
	{
		Quest quest = e.Quest;
		Game.AssertNotNull(quest);
		// These categories are checked first, before any filter, so such quests never satisfy the
		// node even when no filters are set.
		if (quest.QuestDefinition.Category == QuestDefinition.CategoryNarrativeEvent || quest.QuestDefinition is TutorialDefinition)
		{
			return QuestExecutionState.Running;
		}
		if (this.QuestName != null)
		{
			string QuestNameString = null;
			if (!this.QuestName.TryGetValue(out QuestNameString))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_QuestName !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (quest.QuestDefinition.Name != QuestNameString)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.Empire != null)
		{
			Empire empireArgument = null;
			if (!this.Empire.TryGetValue(out empireArgument))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// The empire is matched by index, comparing the quest's EmpireIndex with the argument
			// empire's Index.
			if (quest.EmpireIndex != empireArgument.Index)
			{
				return QuestExecutionState.Running;
			}
		}
		if (SubCategory != null)
		{
			string subCategoryString = null;
			if (!SubCategory.TryGetValue(out subCategoryString))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_SubCategory !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// The subcategory argument is a comma-separated list. An entry starting with '!'
			// excludes that subcategory, and any other entry allows it. For example, with "A,!B" a
			// quest in B returns Running and a quest in A succeeds. A quest in C also returns
			// Running, because a positive entry exists and none matched. With only exclusions,
			// such as "!B", any subcategory other than B passes.
			string[] subCategoryGoodsArray = subCategoryString.Split(',');
			bool atLeastOnePositive = false;
			bool success = false;
			for (int i = 0; i < subCategoryGoodsArray.Length; i++)
			{
				string subCategoryGood = subCategoryGoodsArray[i];
				bool negative = subCategoryGood.Length > 0 && subCategoryGood[0] == '!';
				if (negative)
				{
					// Remove "!"
					subCategoryGood = subCategoryGood.Substring(1);
				}
				else
				{
					atLeastOnePositive = true;
				}
				if (negative && quest.QuestDefinition.SubCategory == subCategoryGood)
				{
					return QuestExecutionState.Running;
				}
				else if (!negative && quest.QuestDefinition.SubCategory == subCategoryGood)
				{
					success = true;
					// Stopping here means exclusions listed after a matching entry are never
					// checked. For example, "A,!A" accepts a quest in A, while "!A,A" rejects it.
					break;
				}
			}
			if (atLeastOnePositive && !success)
			{
				return QuestExecutionState.Running;
			}
		}
		// Any skips the switch. Completed or Failed each require the quest's State to be exactly
		// that value.
		if (this.RequiredState != QuestExecutionTreeDecorator_QuestFinished.QuestCompletionStateCondition.Any)
		{
			switch (this.RequiredState)
			{
			case QuestExecutionTreeDecorator_QuestFinished.QuestCompletionStateCondition.Completed:
				if (quest.State != QuestState.Completed)
				{
					return QuestExecutionState.Running;
				}
				break;
			case QuestExecutionTreeDecorator_QuestFinished.QuestCompletionStateCondition.Failed:
				if (quest.State != QuestState.Failed)
				{
					return QuestExecutionState.Running;
				}
				break;
			}
		}
		return QuestExecutionState.Success;
	}
}
