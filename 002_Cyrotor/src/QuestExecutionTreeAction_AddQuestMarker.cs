/*
 * Quest action that places quest markers on target entities for a set of empires and can publish
 * the new marker GUIDs to a quest variable. Targets come either as game entities or as raw GUID
 * values, and entities take precedence. ApplyAction validates them, requests one new GUID per
 * target from the entity repository and posts a single OrderAddQuestMarkers through the server
 * player controller. When Markers is bound, the new GUIDs are written to its output variable right
 * after posting, so later nodes can use them. PostDeserialization reports, at load time, nodes
 * that lack target or empire inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeAction_AddQuestMarker : QuestExecutionTreeAction
{
	/// <summary>
	/// Set to "Default" in the constructor to match the declared default, and passed unchanged into
	/// every order.
	/// </summary>
	[XmlAttribute(AttributeName = "MarkerType")]
	[DefaultValue("Default")]
	public string MarkerType { get; set; }

	[XmlAttribute(AttributeName = "RevealsLocation")]
	[DefaultValue(false)]
	public bool RevealsLocation { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Targets")]
	public QuestInputArgument Targets { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TargetGUIDs")]
	public QuestInputArgument TargetGUIDs { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empires")]
	public QuestInputArgument Empires { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Markers")]
	[DefaultValue(null)]
	public QuestOutputArgument Markers { get; set; }

	public QuestExecutionTreeAction_AddQuestMarker()
	{
		this.MarkerType = "Default";
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.RevealsLocation = serializer.SerializeAttribute<bool>("RevealsLocation", this.RevealsLocation);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// These keys are separate from the XML element names above, and the same key serves for
		// both writing and reading.
		this.Targets = serializer.SerializeElement<QuestInputArgument>("Target", this.Targets);
		this.Markers = serializer.SerializeElement<QuestOutputArgument>("Marker", this.Markers);
		this.Empires = serializer.SerializeElement<QuestInputArgument>("Empires", this.Empires);
		this.TargetGUIDs = serializer.SerializeElement<QuestInputArgument>("TargetGUID", this.TargetGUIDs);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.Targets != null)
		{
			this.Targets = new QuestInputArgument(this.Targets.VarName, context.RetrieveQuestVariableByName(this.Targets.VarName));
			if (!this.Targets.IsValid)
			{
				return false;
			}
		}
		if (this.TargetGUIDs != null)
		{
			this.TargetGUIDs = new QuestInputArgument(this.TargetGUIDs.VarName, context.RetrieveQuestVariableByName(this.TargetGUIDs.VarName));
			if (!this.TargetGUIDs.IsValid)
			{
				return false;
			}
		}
		// Markers is optional; when absent, the marker GUIDs are still generated and sent but not
		// exposed to the quest.
		if (this.Markers != null)
		{
			this.Markers = new QuestOutputArgument(this.Markers.VarName, context.RetrieveQuestVariableByName(this.Markers.VarName));
			if (!this.Markers.IsValid)
			{
				return false;
			}
		}
		// Empires is required: an invalid binding fails initialization.
		this.Empires = new QuestInputArgument(this.Empires.VarName, context.RetrieveQuestVariableByName(this.Empires.VarName));
		return this.Empires.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		List<GameEntityGUID> list = null;
		IEnumerable<Empire> empires = null;
		// The objective name is used only in log messages and stays empty when no objective is
		// current.
		StaticString objectiveName = StaticString.Empty;
		if (context.CurrentObjective != null)
		{
			objectiveName = context.CurrentObjective.Name;
		}
		// Targets wins when both inputs are set; TargetGUIDs is then ignored.
		if (this.Targets != null)
		{
			IEnumerable<IGameEntity> targetEntities;
			if (!this.Targets.TryGetEnumerableValue(out targetEntities))
			{
				Data.LogError("[Quests] in quest {0} objective {1}, a AddQuestMarker node has an Input_Target which is not a game entity, but a {2}.", new object[]
				{
					context.QuestDefinition.Name,
					objectiveName,
					(this.Targets.GetValue() != null) ? this.Targets.GetValue().GetType() : null
				});
				return QuestExecutionState.Failure;
			}
			list = new List<GameEntityGUID>();
			foreach (IGameEntity gameEntity in targetEntities)
			{
				// Contains scans the list, so the duplicate check grows quadratically with the
				// target count. Any repeated GUID fails the whole action before anything is
				// posted.
				if (list.Contains(gameEntity.GUID))
				{
					Data.LogError("[Quests] in quest {0} objective {1}, a AddQuestMarker node has the same target {2} twice.", new object[]
					{
						context.QuestDefinition.Name,
						objectiveName,
						gameEntity
					});
					return QuestExecutionState.Failure;
				}
				list.Add(gameEntity.GUID);
			}
		}
		else if (this.TargetGUIDs != null)
		{
			IEnumerable<ulong> targetGuidValues;
			if (!this.TargetGUIDs.TryGetEnumerableValue(out targetGuidValues))
			{
				// The value is fetched again only so the log can say whether the input was null or
				// of the wrong type.
				object value = this.TargetGUIDs.GetValue();
				if (value != null)
				{
					Data.LogError("[Quests] in quest {0} objective {1}, a AddQuestMarker node has an Input_Target which is not a GUID, but a {2}.", new object[]
					{
						context.QuestDefinition.Name,
						objectiveName,
						value.GetType()
					});
				}
				else
				{
					Data.LogError("[Quests] in quest {0} objective {1}, a AddQuestMarker node has an Input_Target which is null.", new object[]
					{
						context.QuestDefinition.Name,
						objectiveName
					});
				}
				return QuestExecutionState.Failure;
			}
			list = new List<GameEntityGUID>();
			foreach (ulong targetGuid in targetGuidValues)
			{
				if (list.Contains(targetGuid))
				{
					Data.LogError("[Quests] in quest {0} objective {1}, a AddQuestMarker node has the same target (#{2}) twice.", new object[]
					{
						context.QuestDefinition.Name,
						objectiveName,
						targetGuid
					});
					return QuestExecutionState.Failure;
				}
				list.Add(targetGuid);
			}
		}
		// The list is null only when neither input is set, and empty when the target collection
		// had no elements; both cases are failures.
		if (list == null || list.Count < 1)
		{
			Data.LogError("[Quests] in quest {0} objective {1}, a AddQuestMarker node could not retrieve a target guid.", new object[]
			{
				context.QuestDefinition.Name,
				objectiveName
			});
			return QuestExecutionState.Failure;
		}
		if (!this.Empires.TryGetEnumerableValue(out empires))
		{
			Data.LogError("[Quests] in quest {0} objective {1}, a AddQuestMarker node has an invalid Empires", new object[]
			{
				context.QuestDefinition.Name,
				objectiveName
			});
			return QuestExecutionState.Failure;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		// One GUID is requested per target, so three targets ask for three marker GUIDs.
		GameEntityGUID[] markerGUIDs = gameEntityRepositoryService.GenerateGUID(list.Count);
		int[] empireIndexes = (from empire in empires
		select empire.Index).ToArray<int>();
		// Besides the two GUID arrays, the order carries the quest instance ID, the current step
		// name, the marker type and the reveal flag.
		OrderAddQuestMarkers order_ = new OrderAddQuestMarkers(empireIndexes, context.QuestInstanceID, list.ToArray(), markerGUIDs, context.CurrentStepName, this.MarkerType, this.RevealsLocation);
		IPlayerControllerRepositoryService playerControllerService = Services.GetService<IPlayerControllerRepositoryService>();
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerService as IPlayerControllerRepositoryControl;
		Game.AssertNotNull(playerControllerRepositoryControl);
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
		Game.AssertNotNull(playerControllerById);
		playerControllerById.PostOrder(order_);
		if (this.Markers != null)
		{
			// The output variable receives plain ulong values converted from the GUIDs, in the
			// same order as the generated array.
			ulong[] markerGuidValues = new ulong[markerGUIDs.Length];
			for (int i = 0; i < markerGuidValues.Length; i++)
			{
				markerGuidValues[i] = markerGUIDs[i];
			}
			this.Markers.OutputVariable.Object = markerGuidValues;
		}
		return QuestExecutionState.Success;
	}

	public override void PostDeserialization(QuestDefinition questDefinition, QuestStepDefinition stepDefinition, QuestObjectiveSetDefinition objectiveSetDefinition)
	{
		base.PostDeserialization(questDefinition, stepDefinition, objectiveSetDefinition);
		// These checks only log an error; they do not reject the definition.
		if (this.Targets == null && this.TargetGUIDs == null)
		{
			Data.LogError("[Quests] In Quest {0}, {1} node has missing Input_Target and Input_TargetGUID", new object[]
			{
				questDefinition,
				base.GetType().ToString()
			});
		}
		if (this.Empires == null)
		{
			Data.LogError("[Quests] In Quest {0}, {1} node has missing Input_Empires", new object[]
			{
				questDefinition,
				base.GetType().ToString()
			});
		}
	}
}
