/*
 * Waits for a construction-cancelled event and succeeds only when the cancelled element passes
 * every configured filter. The filters are its name, category and subcategory, each optionally
 * negated with a leading '!', and the colony the event's Context refers to. Arguments come from
 * XML or SerializeElements, and Initialize rebinds each one to its named quest variable before
 * Execute uses them. Execute checks the filters in order and returns Running at the first one that
 * fails or cannot be read. It writes no output variables and returns only Running or Success.
 */
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_ConstructionCancelled : QuestExecutionTreeDecorator_EmpireEvent<EventConstructionCancelled>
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
	/// There is no version check here: the four elements follow the base's elements in this order,
	/// and each call's result is assigned back to its property.
	/// </summary>
	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetConstruction = serializer.SerializeElement<QuestInputArgument>("TargetConstruction", this.TargetConstruction);
		this.TargetConstructionCategory = serializer.SerializeElement<QuestInputArgument>("TargetConstructionCategory", this.TargetConstructionCategory);
		this.TargetConstructionSubCategory = serializer.SerializeElement<QuestInputArgument>("TargetConstructionSubCategory", this.TargetConstructionSubCategory);
		this.TargetSystem = serializer.SerializeElement<QuestInputArgument>("TargetSystem", this.TargetSystem);
	}

	/// <summary>
	/// Each non-null argument is rebuilt from its VarName with the variable the context returns.
	/// Any invalid one makes the whole node fail to initialize.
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
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventConstructionCancelled e)
	{
		// Both the construction and its element are asserted non-null. The three string filters
		// below read only the element's Name, Category and SubCategory.
		Construction currentConstruction = e.CurrentConstruction;
		Game.AssertNotNull((object)currentConstruction);
		IConstructible constructibleElement = e.ConstructibleElement;
		Game.AssertNotNull((object)constructibleElement);
		if (this.TargetConstruction != null)
		{
			string constructionFilter = null;
			// An unreadable name argument is logged and keeps the node Running for this event
			// instead of skipping the filter.
			if (!this.TargetConstruction.TryGetValue<string>(out constructionFilter))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target construction name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			// Checked before constructionFilter[0] is read, which would throw on an empty string.
			if (string.IsNullOrEmpty(constructionFilter))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an empty target construction name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			// A leading '!' inverts the test. With "!Mine", a cancelled "Mine" keeps the node
			// Running and any other name passes; with "Mine", only "Mine" passes.
			if (constructionFilter[0] == '!')
			{
				if (constructibleElement.Name.Equals(constructionFilter.Substring(1)))
				{
					return QuestExecutionState.Running;
				}
			}
			else if (!constructibleElement.Name.Equals(constructionFilter))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetConstructionCategory != null)
		{
			string categoryFilter = null;
			if (!this.TargetConstructionCategory.TryGetValue<string>(out categoryFilter))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target construction category !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			if (string.IsNullOrEmpty(categoryFilter))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an empty target construction category !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			// Category follows the same '!' rule: "!Military" rejects only that category, while
			// "Military" accepts only it.
			if (categoryFilter[0] == '!')
			{
				if (constructibleElement.Category == categoryFilter.Substring(1))
				{
					return QuestExecutionState.Running;
				}
			}
			else if (constructibleElement.Category != categoryFilter)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetConstructionSubCategory != null)
		{
			string subCategoryFilter = null;
			if (!this.TargetConstructionSubCategory.TryGetValue<string>(out subCategoryFilter))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target construction sub category !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			if (string.IsNullOrEmpty(subCategoryFilter))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an empty target construction subcategory !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			// Subcategory follows the same rule. All configured filters must pass, so a name and a
			// category set together act as an AND.
			if (subCategoryFilter[0] == '!')
			{
				if (constructibleElement.SubCategory == subCategoryFilter.Substring(1))
				{
					return QuestExecutionState.Running;
				}
			}
			else if (constructibleElement.SubCategory != subCategoryFilter)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetSystem != null)
		{
			StarSystemNode value = null;
			// Unlike the string filters, an unreadable system is only logged. value stays null and
			// the check below still runs.
			if (!this.TargetSystem.TryGetValue<StarSystemNode>(out value))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target system !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// The event's Context must be a ColonizedStarSystem whose Node is the target by
			// reference. A null or non-colony Context keeps the node Running.
			ColonizedStarSystem colonizedStarSystem = e.Context as ColonizedStarSystem;
			if (colonizedStarSystem == null || colonizedStarSystem.Node != value)
			{
				return QuestExecutionState.Running;
			}
		}
		// Reached only when every configured filter matched, or when no filter is configured at
		// all, in which case any cancellation succeeds.
		return QuestExecutionState.Success;
	}
}
