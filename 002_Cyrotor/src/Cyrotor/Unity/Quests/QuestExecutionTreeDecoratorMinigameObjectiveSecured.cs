/*
 * Waits for an EventMinigameObjectiveSecured whose objective belongs to the minigame named by the
 * GUID input and, when TeamName is given, was won by that team. On the first match it optionally
 * writes the objective's game node into the System output and returns Success. Initialize must run
 * first: it swaps each stored argument for one bound to the quest variable of the same name, and
 * Execute then reads values through those bound arguments.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
namespace Cyrotor.Unity.Quests
{
	using Game = global::Game;
	public class QuestExecutionTreeDecoratorMinigameObjectiveSecured : QuestExecutionTreeDecorator<EventMinigameObjectiveSecured>
	{
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinigameGUID")]
		public QuestInputArgument GUID { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TeamName")]
		public QuestInputArgument TeamName { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_System")]
		public QuestOutputArgument System { get; set; }
		public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			base.SerializeElements(serializer, versionProvider);
			this.GUID = serializer.SerializeElement<QuestInputArgument>("GUID", this.GUID);
			this.TeamName = serializer.SerializeElement<QuestInputArgument>("TeamName", this.TeamName);
			this.System = serializer.SerializeElement<QuestOutputArgument>("System", this.System);
		}
		public override bool Initialize(IQuestInitializationContext context)
		{
			if (!base.Initialize(context))
			{
				return false;
			}
			// GUID is treated as mandatory and is bound with no null check, while the other two
			// arguments are bound only when configured. Its validity is tested last, so a bad
			// optional argument already makes Initialize fail.
			this.GUID = new QuestInputArgument(this.GUID.VarName, context.RetrieveQuestVariableByName(this.GUID.VarName));
			if (this.TeamName != null)
			{
				this.TeamName = new QuestInputArgument(this.TeamName.VarName, context.RetrieveQuestVariableByName(this.TeamName.VarName));
				if (!this.TeamName.IsValid)
				{
					return false;
				}
			}
			if (this.System != null)
			{
				this.System = new QuestOutputArgument(this.System.VarName, context.RetrieveQuestVariableByName(this.System.VarName));
				if (!this.System.IsValid)
				{
					return false;
				}
			}
			return this.GUID.IsValid;
		}
		protected override QuestExecutionState Execute(IQuestExecutionContext context, EventMinigameObjectiveSecured e)
		{
			ulong minigameGuid;
			// A GUID that cannot be read as ulong is logged and answered with Running, so the node
			// keeps waiting instead of failing the quest.
			if (!this.GUID.TryGetValue<ulong>(out minigameGuid))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input GUID !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			if ((GameEntityGUID)minigameGuid != e.Objective.MinigameGUID)
			{
				return QuestExecutionState.Running;
			}
			if (this.TeamName != null)
			{
				string inputTeamName;
				if (!this.TeamName.TryGetValue<string>(out inputTeamName))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input TeamName !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
					return QuestExecutionState.Running;
				}
				// The match is an exact string comparison, so a team name that differs only in
				// case does not pass.
				if (e.Objective.Winner != inputTeamName)
				{
					return QuestExecutionState.Running;
				}
			}
			if (this.System != null)
			{
				GameNode gameNode = e.Objective.GameNode;
				// Some objectives carry no GameNode. In that case the node is looked up from the
				// objective's NodePosition through the positioning service, so the output always
				// receives a node.
				if (gameNode == null)
				{
					IPositioningService positioningService = Services.GetService<IPositioningService>();
					Game.AssertNotNull(positioningService);
					gameNode = positioningService.GetGameNode(e.Objective.NodePosition);
					Game.AssertNotNull(gameNode);
				}
				// The output is written only on the success path, so a quest variable bound to
				// System keeps its old value until a matching event arrives.
				this.System.OutputVariable.Object = gameNode;
			}
			return QuestExecutionState.Success;
		}
	}
}
