/*
 * Waits for a construction-completed event and ends with Success, or with Failure when IsFailure
 * is set, once the completed element passes every configured filter. The filters are name,
 * category and subcategory with optional '!' negation, a target system given as a node or a
 * colony, and a list of accepted constructible kinds. When all filters pass, the colony from the
 * event's Context, or QuestVariable.Null, is written to OutputSystem. OutputSystem is serialized
 * from version 1 and TargetTypes from version 2. Initialize rebinds the arguments to quest
 * variables and replaces a null TargetTypes with an empty array before Execute reads them.
 */
using System.ComponentModel;
using System.Xml.Serialization;

[Cyrotor.Serialization.SerializationVersion(2u)]
public class QuestExecutionTreeDecorator_ConstructionCompleted : QuestExecutionTreeDecorator_EmpireEvent<EventConstructionCompleted>
{
	/// <summary>
	/// These are the kinds TargetTypes can list. Execute maps each kind to one or more
	/// constructible classes.
	/// </summary>
	public enum ConstructibleType
	{
		Building,
		Ship,
		Population,
		Resource,
		Colonization,
		Expedition
	}
	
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
	/// An empty array means no kind filter. With several entries, a match on any one of them is
	/// enough.
	/// </summary>
	[XmlElement("Input_ValidType")]
	public ConstructibleType[] TargetTypes { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName="Output_System")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputSystem { get; set; }

	/// <summary>
	/// Also passed through SerializeElements under the same name. When set, it changes the final
	/// result from Success to Failure.
	/// </summary>
	[XmlAttribute(AttributeName="IsFailure")]
	[DefaultValue(false)]
	public bool IsFailure { get; set; }

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetConstruction = serializer.SerializeElement<QuestInputArgument>("TargetConstruction", this.TargetConstruction);
		this.TargetConstructionCategory = serializer.SerializeElement<QuestInputArgument>("TargetConstructionCategory", this.TargetConstructionCategory);
		this.TargetConstructionSubCategory = serializer.SerializeElement<QuestInputArgument>("TargetConstructionSubCategory", this.TargetConstructionSubCategory);
		this.TargetSystem = serializer.SerializeElement<QuestInputArgument>("TargetSystem", this.TargetSystem);
		// IsFailure is handled for every version, unlike the two version-gated elements below.
		this.IsFailure = serializer.SerializeElement<bool>("IsFailure", this.IsFailure);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.OutputSystem = serializer.SerializeElement<QuestOutputArgument>("OutputSystem", this.OutputSystem);
		}
		// Streams older than version 2 carry no TargetTypes. The array is reset to empty, which
		// turns off the kind filter instead of leaving a null for Execute.
		if (versionNumber >= 2u)
		{
			this.TargetTypes = serializer.SerializeElement<ConstructibleType>("TargetTypes", this.TargetTypes);
		}
		else
		{
			this.TargetTypes = new ConstructibleType[0];
		}
	}

	/// <summary>
	/// Rebinds each argument to its quest variable. TargetTypes is defaulted before OutputSystem is
	/// checked, and any invalid argument makes Initialize return false.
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
		// An empty array lets Execute read TargetTypes.Length without a null check.
		if (this.TargetTypes == null)
		{
			this.TargetTypes = new ConstructibleType[0];
		}
		if (this.OutputSystem != null)
		{
			this.OutputSystem = new QuestOutputArgument(this.OutputSystem.VarName, context.RetrieveQuestVariableByName(this.OutputSystem.VarName));
			if (!this.OutputSystem.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventConstructionCompleted e)
	{
		IConstructible constructible = e.Constructible;
		Game.AssertNotNull((object)constructible);
		if (this.TargetConstruction != null)
		{
			string text = null;
			// An unreadable or empty filter string logs an error and keeps the node Running rather
			// than skipping that filter.
			if (!this.TargetConstruction.TryGetValue<string>(out text))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target construction name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			if (string.IsNullOrEmpty(text))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an empty target construction name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			// For example, "!Shipyard" lets everything but a "Shipyard" through, while "Shipyard"
			// lets only that element through.
			if (text[0] == '!')
			{
				if (constructible.Name.Equals(text.Substring(1)))
				{
					return QuestExecutionState.Running;
				}
			}
			else if (!constructible.Name.Equals(text))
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
			if (targetCategory[0] == '!')
			{
				if (constructible.Category == targetCategory.Substring(1))
				{
					return QuestExecutionState.Running;
				}
			}
			else if (constructible.Category != targetCategory)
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
				if (constructible.SubCategory == targetSubCategory.Substring(1))
				{
					return QuestExecutionState.Running;
				}
			}
			else if (constructible.SubCategory != targetSubCategory)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetSystem != null)
		{
			// The system filter needs the event's Context to be a colony. Without one the node
			// stays Running, whatever the target is.
			ColonizedStarSystem colonizedStarSystem = e.Context as ColonizedStarSystem;
			if (colonizedStarSystem == null)
			{
				return QuestExecutionState.Running;
			}
			StarSystemNode value = null;
			ColonizedStarSystem targetColony = null;
			// The target variable may hold a StarSystemNode, compared with the colony's Node, or a
			// ColonizedStarSystem, compared with the colony itself, both by reference. If it holds
			// neither, the error is logged, the system filter is passed over and the remaining
			// checks decide.
			if (this.TargetSystem.TryGetValue<StarSystemNode>(out value))
			{
				if (colonizedStarSystem.Node != value)
				{
					return QuestExecutionState.Running;
				}
			}
			else if (this.TargetSystem.TryGetValue<ColonizedStarSystem>(out targetColony))
			{
				if (colonizedStarSystem != targetColony)
				{
					return QuestExecutionState.Running;
				}
			}
			else
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target system !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
		}
		// Each listed kind is tried in order until one matches. For example, [Ship, Resource]
		// accepts a ShipDesign on the first entry and a StarSystemResourceImprovementDefinition on
		// the second, but keeps the node Running for a Recipe.
		if (this.TargetTypes.Length > 0)
		{
			bool matchesType = false;
			for (int i = 0; i < this.TargetTypes.Length; i++)
			{
				switch (this.TargetTypes[i])
				{
				case ConstructibleType.Building:
					// StarSystemImprovementDefinition is tested by exact runtime type, so a
					// subclass of it does not count as a Building here. The other three classes
					// are tested with is, so their subclasses are accepted.
					if (constructible.GetType() == typeof(StarSystemImprovementDefinition) || constructible is PlanetImprovementDefinition || constructible is PlanetTerraformationDefinition || constructible is Recipe)
					{
						matchesType = true;
					}
					break;
				case ConstructibleType.Colonization:
					if (constructible is PlanetColonizationConstructibleElement)
					{
						matchesType = true;
					}
					break;
				case ConstructibleType.Expedition:
					if (constructible is PlanetCuriosityExpeditionDefinition)
					{
						matchesType = true;
					}
					break;
				case ConstructibleType.Population:
					if (constructible is StarSystemPopulationTransformImprovementDefinition)
					{
						matchesType = true;
					}
					break;
				case ConstructibleType.Resource:
					if (constructible is StarSystemResourceImprovementDefinition)
					{
						matchesType = true;
					}
					break;
				case ConstructibleType.Ship:
					if (constructible is ShipDesign)
					{
						matchesType = true;
					}
					break;
				}
				// The break inside the switch only leaves the switch; this break leaves the loop
				// after the first matching kind.
				if (matchesType)
				{
					break;
				}
			}
			if (!matchesType)
			{
				return QuestExecutionState.Running;
			}
		}
		// Written only after every filter has passed, so a rejected event leaves the output
		// unchanged. A non-colony Context stores QuestVariable.Null rather than keeping the
		// previous value.
		if (this.OutputSystem != null && this.OutputSystem.IsValid)
		{
			ColonizedStarSystem outputColony = e.Context as ColonizedStarSystem;
			if (outputColony != null)
			{
				this.OutputSystem.OutputVariable.Object = outputColony;
			}
			else
			{
				this.OutputSystem.OutputVariable.Object = QuestVariable.Null;
			}
		}
		// IsFailure changes only the returned state; the output above is written either way.
		if (this.IsFailure)
		{
			return QuestExecutionState.Failure;
		}
		return QuestExecutionState.Success;
	}
}
