/*
 * Reacts to a colony-established event. It copies the new colony and its star system node into
 * optional output variables, then checks the colony against an optional target system and an
 * optional system type. The arguments are loaded from XML or through SerializeElements, and
 * Initialize rebinds each one to the quest variable of the same name before Execute reads them.
 * Execute returns Success when every configured filter matches, and Running otherwise.
 */
using System.ComponentModel;
using System.Xml.Serialization;

[Cyrotor.Serialization.SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_ColonizedSystem : QuestExecutionTreeDecorator_EmpireEvent<EventColonyEstablished>
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName="Input_System")]
	[DefaultValue(null)]
	public QuestInputArgument TargetSystem { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName="Input_SystemType")]
	[DefaultValue(null)]
	public QuestInputArgument SystemType { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName="Output_StarSystem")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputSystem { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName="Output_ColonizedStarSystem")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputColonizedStarSystem { get; set; }

	public QuestExecutionTreeDecorator_ColonizedSystem()
	{
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetSystem = serializer.SerializeElement<QuestInputArgument>("SystemName", this.TargetSystem);
		this.SystemType = serializer.SerializeElement<QuestInputArgument>("SystemType", this.SystemType);
		this.OutputSystem = serializer.SerializeElement<QuestOutputArgument>("ColonizedSystem", this.OutputSystem);
		// OutputColonizedStarSystem exists only from serialization version 1 on. With a version 0
		// stream that element is skipped and the property keeps its current value.
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.OutputColonizedStarSystem = serializer.SerializeElement<QuestOutputArgument>("OutputColonizedStarSystem", this.OutputColonizedStarSystem);
		}
	}

	/// <summary>
	/// Returns false as soon as the base fails or any configured argument does not resolve to a
	/// valid variable. Arguments left null are optional and skipped, so a node with no arguments
	/// initializes whenever its base does.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.TargetSystem != null)
		{
			// The loaded argument carries only a VarName, so it is replaced by one bound to the
			// variable the context finds under that name.
			this.TargetSystem = new QuestInputArgument(this.TargetSystem.VarName, context.RetrieveQuestVariableByName(this.TargetSystem.VarName));
			if (!this.TargetSystem.IsValid)
			{
				return false;
			}
		}
		if (this.SystemType != null)
		{
			this.SystemType = new QuestInputArgument(this.SystemType.VarName, context.RetrieveQuestVariableByName(this.SystemType.VarName));
			if (!this.SystemType.IsValid)
			{
				return false;
			}
		}
		if (this.OutputSystem != null)
		{
			this.OutputSystem = new QuestOutputArgument(this.OutputSystem.VarName, context.RetrieveQuestVariableByName(this.OutputSystem.VarName));
			if (!this.OutputSystem.IsValid)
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

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventColonyEstablished e)
	{
		ColonizedStarSystem colonizedStarSystem = e.ColonizedStarSystem;
		Game.AssertNotNull((object)colonizedStarSystem);
		// Both outputs are written before the filters run. Every event Execute receives overwrites
		// them, including events that end in Running.
		if (this.OutputSystem != null && this.OutputSystem.IsValid)
		{
			this.OutputSystem.OutputVariable.Object = colonizedStarSystem.Node;
		}
		if (this.OutputColonizedStarSystem != null && this.OutputColonizedStarSystem.IsValid)
		{
			this.OutputColonizedStarSystem.OutputVariable.Object = colonizedStarSystem;
		}
		if (this.TargetSystem != null)
		{
			StarSystemNode value = null;
			// When the value cannot be read as a StarSystemNode, the error is logged and value
			// stays null for the comparison below.
			if (!this.TargetSystem.TryGetValue<StarSystemNode>(out value))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target system !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// Compared by reference with the colony's node; any other system leaves the node at
			// Running for this event.
			if (colonizedStarSystem.Node != value)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.SystemType != null)
		{
			string text = null;
			if (!this.SystemType.TryGetValue<string>(out text))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// A type mismatch also returns Running. When both the system and type filters are set,
			// both must match before Success is returned.
			if (!colonizedStarSystem.Node.Type.Equals(text))
			{
				return QuestExecutionState.Running;
			}
		}
		return QuestExecutionState.Success;
	}
}
