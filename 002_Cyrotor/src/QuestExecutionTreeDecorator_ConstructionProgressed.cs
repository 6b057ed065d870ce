/*
 * Waits for a construction-progressed event and returns Success once the element being built
 * passes every configured filter. The filters are name, category and subcategory, each optionally
 * negated by a leading '!', and the colony in the event's Context. On success the event's Progress
 * value is copied into the Progression output. Arguments come from XML or SerializeElements, and
 * Initialize rebinds them to their named quest variables before Execute reads them. A string
 * filter that fails, cannot be read or is empty returns Running for that event.
 */
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_ConstructionProgressed : QuestExecutionTreeDecorator_EmpireEvent<EventConstructionProgressed>
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName="Input_ConstructionName")]
	[DefaultValue(null)]
	public QuestInputArgument TargetConstruction { get; set; }
	
	[XmlElement(Type = typeof(QuestInputArgument), ElementName="Input_ConstructionCategory")]
	[DefaultValue(null)]
	public QuestInputArgument TargetConstructionCategory { get; set; }
	
	[XmlElement(Type = typeof(QuestInputArgument), ElementName="Input_ConstructionSubCategory")]
	[DefaultValue(null)]
	public QuestInputArgument TargetConstructionSubCategory { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName="Input_System")]
	[DefaultValue(null)]
	public QuestInputArgument TargetSystem { get; set; }

	/// <summary>
	/// Used only as an output. Execute writes e.Progress here after all filters pass, so it holds
	/// the value from the last matching event.
	/// </summary>
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName="Output_Progression")]
	[DefaultValue(null)]
	public QuestOutputArgument Progression { get; set; }

	/// <summary>
	/// Five elements follow the base's with no version gate, and each call's result is assigned
	/// back to its property.
	/// </summary>
	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetConstruction = serializer.SerializeElement<QuestInputArgument>("TargetConstruction", this.TargetConstruction);
		this.TargetConstructionCategory = serializer.SerializeElement<QuestInputArgument>("TargetConstructionCategory", this.TargetConstructionCategory);
		this.TargetConstructionSubCategory = serializer.SerializeElement<QuestInputArgument>("TargetConstructionSubCategory", this.TargetConstructionSubCategory);
		this.TargetSystem = serializer.SerializeElement<QuestInputArgument>("TargetSystem", this.TargetSystem);
		this.Progression = serializer.SerializeElement<QuestOutputArgument>("Progression", this.Progression);
	}

	/// <summary>
	/// Each non-null argument, the Progression output included, is rebuilt from its VarName with
	/// the context's variable. An invalid one makes Initialize return false.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.TargetConstruction != null)
		{
			this.TargetConstruction = new QuestInputArgument(this.TargetConstruction.VarName, context.RetrieveQuestVariableByName(this.TargetConstruction.VarName));
			if (!this.TargetConstruction.IsValid)
			{
				return false;
			}
		}
		if (this.TargetConstructionCategory != null)
		{
			this.TargetConstructionCategory = new QuestInputArgument(this.TargetConstructionCategory.VarName, context.RetrieveQuestVariableByName(this.TargetConstructionCategory.VarName));
			if (!this.TargetConstructionCategory.IsValid)
			{
				return false;
			}
		}
		if (this.TargetConstructionSubCategory != null)
		{
			this.TargetConstructionSubCategory = new QuestInputArgument(this.TargetConstructionSubCategory.VarName, context.RetrieveQuestVariableByName(this.TargetConstructionSubCategory.VarName));
			if (!this.TargetConstructionSubCategory.IsValid)
			{
				return false;
			}
		}
		if (this.TargetSystem != null)
		{
			this.TargetSystem = new QuestInputArgument(this.TargetSystem.VarName, context.RetrieveQuestVariableByName(this.TargetSystem.VarName));
			if (!this.TargetSystem.IsValid)
			{
				return false;
			}
		}
		if (this.Progression != null)
		{
			this.Progression = new QuestOutputArgument(this.Progression.VarName, context.RetrieveQuestVariableByName(this.Progression.VarName));
			if (!this.Progression.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventConstructionProgressed e)
	{
		// Both values are asserted non-null, but only the element feeds the filters.
		Construction currentConstruction = e.CurrentConstruction;
		Game.AssertNotNull((object)currentConstruction);
		IConstructible constructibleElement = e.ConstructibleElement;
		Game.AssertNotNull((object)constructibleElement);
		if (this.TargetConstruction != null)
		{
			string targetConstructionName = null;
			if (!this.TargetConstruction.TryGetValue<string>(out targetConstructionName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target construction name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			// An empty name is logged and treated as no match for this event, the same as an
			// unreadable one.
			if (string.IsNullOrEmpty(targetConstructionName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an empty target construction name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			// For example, "!Farm" rejects an element named "Farm" and accepts any other, while
			// "Farm" accepts only "Farm".
			if (targetConstructionName[0] == '!')
			{
				if (constructibleElement.Name.Equals(targetConstructionName.Substring(1)))
				{
					return QuestExecutionState.Running;
				}
			}
			else if (!constructibleElement.Name.Equals(targetConstructionName))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetConstructionCategory != null)
		{
			string targetCategory = null;
			if (!this.TargetConstructionCategory.TryGetValue<string>(out targetCategory))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target construction category !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			if (string.IsNullOrEmpty(targetCategory))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an empty target construction category !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			// Category and subcategory follow the same '!' rule, and every configured filter must
			// pass.
			if (targetCategory[0] == '!')
			{
				if (constructibleElement.Category == targetCategory.Substring(1))
				{
					return QuestExecutionState.Running;
				}
			}
			else if (constructibleElement.Category != targetCategory)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetConstructionSubCategory != null)
		{
			string targetSubCategory = null;
			if (!this.TargetConstructionSubCategory.TryGetValue<string>(out targetSubCategory))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target construction sub category !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			if (string.IsNullOrEmpty(targetSubCategory))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an empty target construction subcategory !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			if (targetSubCategory[0] == '!')
			{
				if (constructibleElement.SubCategory == targetSubCategory.Substring(1))
				{
					return QuestExecutionState.Running;
				}
			}
			else if (constructibleElement.SubCategory != targetSubCategory)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetSystem != null)
		{
			StarSystemNode value = null;
			// An unreadable target system is only logged. value stays null and the node comparison
			// below still runs.
			if (!this.TargetSystem.TryGetValue<StarSystemNode>(out value))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target system !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// The Context must be a ColonizedStarSystem whose Node is the target by reference;
			// otherwise the node stays Running.
			ColonizedStarSystem colonizedStarSystem = e.Context as ColonizedStarSystem;
			if (colonizedStarSystem == null || colonizedStarSystem.Node != value)
			{
				return QuestExecutionState.Running;
			}
		}
		// Written only when every filter has passed, so events that fail a filter leave the
		// previous progress in the variable.
		if (this.Progression != null)
		{
			this.Progression.OutputVariable.Object = e.Progress;
		}
		// With no filters configured, the first progress event received returns Success.
		return QuestExecutionState.Success;
	}
}
