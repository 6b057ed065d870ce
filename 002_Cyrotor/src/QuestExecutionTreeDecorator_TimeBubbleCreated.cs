/*
 * Quest decorator that reacts to a time-bubble-created event and succeeds only when the event
 * passes every configured filter. Initialize must run before Execute: it replaces each configured
 * argument, which holds only a VarName after loading, with one bound to the quest variable of that
 * name. It fails the node if any binding is missing. Execute then applies the optional filters in
 * order (the target empire's colonized system at the bubble's node, the exact node, the colonized
 * system's node, then the definition name) and returns Running at the first mismatch. On success
 * it writes the event's node into the output variable when one is bound.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeDecorator_TimeBubbleCreated : QuestExecutionTreeDecorator_EmpireEvent<EventTimeBubbleCreated>
{
	public QuestExecutionTreeDecorator_TimeBubbleCreated()
	{
	}

	/// <summary>
	/// Calls the base first so its elements come before these. Each argument is handled under its
	/// short name, while the XmlElement attributes below use the Input_/Output_ prefixed names.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		TargetEmpire = serializer.SerializeElement<QuestInputArgument>("TargetEmpire", TargetEmpire);
		Node = serializer.SerializeElement<QuestInputArgument>("Node", Node);
		ColonizedStarSystem = serializer.SerializeElement<QuestInputArgument>("ColonizedStarSystem", ColonizedStarSystem);
		DefinitionName = serializer.SerializeElement<QuestInputArgument>("DefinitionName", DefinitionName);
		OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", OutputNode);
	}

	/// <summary>
	/// Every argument defaults to null, which means its filter is skipped or, for OutputNode, that
	/// nothing is written.
	/// </summary>
	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TargetEmpire")]
	public QuestInputArgument TargetEmpire { get; set; }

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Node")]
	public QuestInputArgument Node { get; set; }

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ColonizedStarSystem")]
	public QuestInputArgument ColonizedStarSystem { get; set; }

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_DefinitionName")]
	public QuestInputArgument DefinitionName { get; set; }

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node")]
	public QuestOutputArgument OutputNode { get; set; }

	#region Quest Methods

	/// <summary>
	/// Rebinds each non-null argument by VarName through the context; a null argument stays null
	/// and its filter stays off. It returns false as soon as the base fails or any lookup yields no
	/// variable, leaving the arguments after it unbound.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}

		if (TargetEmpire != null)
		{
			TargetEmpire = new QuestInputArgument(TargetEmpire.VarName, context.RetrieveQuestVariableByName(TargetEmpire.VarName));
			if (!TargetEmpire.IsValid)
			{
				return false;
			}
		}

		if (Node != null)
		{
			Node = new QuestInputArgument(Node.VarName, context.RetrieveQuestVariableByName(Node.VarName));
			if (!Node.IsValid)
			{
				return false;
			}
		}

		if (ColonizedStarSystem != null)
		{
			ColonizedStarSystem = new QuestInputArgument(ColonizedStarSystem.VarName, context.RetrieveQuestVariableByName(ColonizedStarSystem.VarName));
			if (!ColonizedStarSystem.IsValid)
			{
				return false;
			}
		}

		if (DefinitionName != null)
		{
			DefinitionName = new QuestInputArgument(DefinitionName.VarName, context.RetrieveQuestVariableByName(DefinitionName.VarName));
			if (!DefinitionName.IsValid)
			{
				return false;
			}
		}

		if (OutputNode != null)
		{
			OutputNode = new QuestOutputArgument(OutputNode.VarName, context.RetrieveQuestVariableByName(OutputNode.VarName));
			if (!OutputNode.IsValid)
			{
				return false;
			}
		}

		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventTimeBubbleCreated e)
	{
		// The event's node is both what the filters compare against and the value stored in
		// OutputNode.
		GameNode timeBubbleNode = e.GameNode;
		global::Game.AssertNotNull(timeBubbleNode);

		if (TargetEmpire != null)
		{
			Empire targetEmpire = null;
			if (!TargetEmpire.TryGetValue<Empire>(out targetEmpire))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_TargetEmpire!", new object[]
				{
					context.QuestDefinition.Name,
					GetType().ToString()
				});

				// An argument holding the wrong type is logged and treated as a non-match, so the
				// node keeps waiting for a later event instead of failing.
				return QuestExecutionState.Running;
			}
			// Looks up the colonized star system the target empire has at the bubble's node
			// position. The event only counts if that system exists and is not in the Lost state.
			IColonizedStarSystemRepositoryService colonizedStarSystemRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
			global::Game.AssertNotNull(colonizedStarSystemRepository);

			ColonizedStarSystem colonizedStarSystemAtTimeBubbleLocation = colonizedStarSystemRepository.GetValue(targetEmpire, timeBubbleNode.NodePosition);
			if (colonizedStarSystemAtTimeBubbleLocation == null ||
				colonizedStarSystemAtTimeBubbleLocation.State == StarSystemState.Lost)
			{
				return QuestExecutionState.Running;
			}
		}

		if (Node != null)
		{
			StarSystemNode node = null;
			if (!Node.TryGetValue<StarSystemNode>(out node))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Node!", new object[]
				{
					context.QuestDefinition.Name,
					GetType().ToString()
				});

				return QuestExecutionState.Running;
			}
			// Reference comparison: the input must be the very same StarSystemNode object as the
			// event's node.
			if (node != timeBubbleNode)
			{
				return QuestExecutionState.Running;
			}
		}

		if (ColonizedStarSystem != null)
		{
			ColonizedStarSystem node = null;
			if (!ColonizedStarSystem.TryGetValue<ColonizedStarSystem>(out node))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_ColonizedStarSystem!", new object[]
				{
					context.QuestDefinition.Name,
					GetType().ToString()
				});

				return QuestExecutionState.Running;
			}
			// Matches when the input colonized system sits on the node where the bubble was
			// created.
			if (node.Node != timeBubbleNode)
			{
				return QuestExecutionState.Running;
			}
		}

		if (DefinitionName != null)
		{
			string definitionName = null;
			if (!DefinitionName.TryGetValue<string>(out definitionName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_DefinitionName!", new object[]
				{
					context.QuestDefinition.Name,
					GetType().ToString()
				});

				return QuestExecutionState.Running;
			}
			// Compares the event's time bubble definition name with the input string.
			if (!e.TimeBubbleDefinition.Name.Equals(definitionName))
			{
				return QuestExecutionState.Running;
			}
		}

		// IsValid is checked again here, although Initialize already returns false for an unbound
		// output.
		if (OutputNode != null && OutputNode.IsValid)
		{
			OutputNode.OutputVariable.Object = e.GameNode;
		}
		// Reaching this point means every configured filter matched. With no filters set, any such
		// event succeeds.
		return QuestExecutionState.Success;
	}

	#endregion
}
