/*
 * Counts won ground battles (EventGroundBattleWon) and succeeds once InputCount of them have
 * passed every configured filter. The filters are the invaded system (given as a node, a colonized
 * system or a system GUID), the node type, the attacking empire and the invaded empire. Filters
 * are checked in that order, and the first mismatch returns Running without counting. When the
 * count is reached, the invaded system node and the victim empire go to the optional outputs. The
 * serialization version gates which saved elements are read, and the invasion count is saved so
 * progress persists.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
namespace Cyrotor.Unity.Quests
{
	using Game = global::Game;
	/// <summary>
	/// Version 1 adds the InputSystemGUID and InputAttackerEmpire elements, which are read only
	/// when the version provider reports 1 or higher.
	/// </summary>
	[SerializationVersion(1u)]
	public class QuestExecutionTreeDecorator_InvadeSystem : QuestExecutionTreeDecorator<EventGroundBattleWon>
	{
		public QuestExecutionTreeDecorator_InvadeSystem()
		{
			// The default of 1 matches the DefaultValue attribute, so the first matching invasion
			// completes the node.
			this.InputCount = 1;
		}
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_System")]
		public QuestInputArgument InputSystem { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SystemGUID")]
		public QuestInputArgument InputSystemGUID { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NodeType")]
		public QuestInputArgument InputNodeType { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_AttackerEmpire")]
		public QuestInputArgument InputAttackerEmpire { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_VictimEmpire")]
		public QuestInputArgument InputVictimEmpire { get; set; }
		[DefaultValue(1), XmlElement(Type = typeof(int), ElementName = "Input_Count")]
		public int InputCount { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_StarSystem")]
		public QuestOutputArgument OutputSystem { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_VictimEmpire")]
		public QuestOutputArgument OutputVictimEmpire { get; set; }
		public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			base.SerializeElements(serializer, versionProvider);
			this.InputSystem = serializer.SerializeElement<QuestInputArgument>("InputSystem", this.InputSystem);
			this.InputNodeType = serializer.SerializeElement<QuestInputArgument>("InputNodeType", this.InputNodeType);			
			this.InputVictimEmpire = serializer.SerializeElement<QuestInputArgument>("InputVictimEmpire", this.InputVictimEmpire);
			this.InputCount = serializer.SerializeElement<int>("InputCount", this.InputCount);	
			this.OutputSystem = serializer.SerializeElement<QuestOutputArgument>("OutputSystem", this.OutputSystem);
			this.OutputVictimEmpire = serializer.SerializeElement<QuestOutputArgument>("OutputVictimEmpire", this.OutputVictimEmpire);
			// The progress counter is stored under "CurrentCount", a key that differs from the
			// field name. Reading and writing both use this key.
			this.invasionsCount = serializer.SerializeElement<int>("CurrentCount", this.invasionsCount);
			// Version-0 data contains neither of the two later elements, so they are serialized
			// only from version 1 on. For older data the properties keep their deserialized
			// values.
			uint versionNumber = versionProvider.GetVersionNumber();
			if (versionNumber >= 1u)
			{
				this.InputSystemGUID = serializer.SerializeElement<QuestInputArgument>("InputSystemGUID", this.InputSystemGUID);
				this.InputAttackerEmpire = serializer.SerializeElement<QuestInputArgument>("InputAttackerEmpire", this.InputAttackerEmpire);
			}
		}
		/// <summary>
		/// Every argument is optional. Each configured one is rebound to its quest variable, any
		/// invalid binding makes Initialize fail, and a null argument disables its filter.
		/// </summary>
		public override bool Initialize(IQuestInitializationContext context)
		{
			if (!base.Initialize(context))
			{
				return false;
			}
			if (this.InputSystem != null)
			{
				this.InputSystem = new QuestInputArgument(this.InputSystem.VarName, context.RetrieveQuestVariableByName(this.InputSystem.VarName));
				if (!this.InputSystem.IsValid)
				{
					return false;
				}
			}
			if (this.InputSystemGUID != null)
			{
				this.InputSystemGUID = new QuestInputArgument(this.InputSystemGUID.VarName, context.RetrieveQuestVariableByName(this.InputSystemGUID.VarName));
				if (!this.InputSystemGUID.IsValid)
				{
					return false;
				}
			}
			if (this.InputNodeType != null)
			{
				this.InputNodeType = new QuestInputArgument(this.InputNodeType.VarName, context.RetrieveQuestVariableByName(this.InputNodeType.VarName));
				if (!this.InputNodeType.IsValid)
				{
					return false;
				}
			}
			if (this.InputAttackerEmpire != null)
			{
				this.InputAttackerEmpire = new QuestInputArgument(this.InputAttackerEmpire.VarName, context.RetrieveQuestVariableByName(this.InputAttackerEmpire.VarName));
				if (!this.InputAttackerEmpire.IsValid)
				{
					return false;
				}
			}
			if (this.InputVictimEmpire != null)
			{
				this.InputVictimEmpire = new QuestInputArgument(this.InputVictimEmpire.VarName, context.RetrieveQuestVariableByName(this.InputVictimEmpire.VarName));
				if (!this.InputVictimEmpire.IsValid)
				{
					return false;
				}
			}
			if (this.OutputVictimEmpire != null)
			{
				this.OutputVictimEmpire = new QuestOutputArgument(this.OutputVictimEmpire.VarName, context.RetrieveQuestVariableByName(this.OutputVictimEmpire.VarName));
				if (!this.OutputVictimEmpire.IsValid)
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
			return true;
		}
		protected override QuestExecutionState Execute(IQuestExecutionContext context, EventGroundBattleWon e)
		{
			StarSystemNode invadedSystemNode = e.StarSystemNode;
			Game.AssertNotNull(invadedSystemNode);
			if (this.InputSystem != null)
			{
				StarSystemNode inputSystemNode = null;
				// The system input may hold either a StarSystemNode or a ColonizedStarSystem. A
				// colonized system is reduced to its Node, so both forms compare against the same
				// invaded node.
				if (!this.InputSystem.TryGetValue<StarSystemNode>(out inputSystemNode))
				{
					ColonizedStarSystem colonizedStarSystem = null;
					if (!this.InputSystem.TryGetValue<ColonizedStarSystem>(out colonizedStarSystem))
					{
						Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input system !", new object[]
						{
							context.QuestDefinition.Name,
							base.GetType().ToString()
						});
						// An unreadable system input is logged and answered with Running, so the
						// node keeps waiting. Intercept answers the same situation with Failure.
						return QuestExecutionState.Running;
					}
					inputSystemNode = colonizedStarSystem.Node;
				}
				if (invadedSystemNode != inputSystemNode)
				{
					return QuestExecutionState.Running;
				}
			}
			if (this.InputSystemGUID != null)
			{
				ulong guid = 0uL;
				if (!this.InputSystemGUID.TryGetValue<ulong>(out guid))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input system guid !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
					return QuestExecutionState.Running;
				}
				// The GUID is resolved to a StarSystemNode through the entity repository on every
				// event. A GUID that names no StarSystemNode is logged and leaves the node
				// Running.
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				Game.AssertNotNull(gameEntityRepositoryService);
				StarSystemNode guidSystemNode;
				if (!gameEntityRepositoryService.TryGetValue<StarSystemNode>(guid, out guidSystemNode))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input system guid !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
					return QuestExecutionState.Running;
				}
				if (invadedSystemNode != guidSystemNode)
				{
					return QuestExecutionState.Running;
				}
			}
			if (this.InputNodeType != null)
			{
				string text = null;
				if (!this.InputNodeType.TryGetValue<string>(out text))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
				}
				// Only an invaded node whose Type equals the configured string passes this filter.
				if (!invadedSystemNode.Type.Equals(text))
				{
					return QuestExecutionState.Running;
				}
			}
			if (this.InputAttackerEmpire != null)
			{
				Empire empire = null;
				if (!this.InputAttackerEmpire.TryGetValue<Empire>(out empire))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid attacker empire!", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
				}
				// The attacker filter compares the configured empire with e.Empire, the empire
				// that won the battle.
				if (!e.Empire.Equals(empire))
				{
					return QuestExecutionState.Running;
				}
			}
			if (this.InputVictimEmpire != null)
			{
				Empire victimEmpire = null;
				if (!this.InputVictimEmpire.TryGetValue<Empire>(out victimEmpire))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
				}
				// The victim filter compares with e.InvadedEmpire. The same value later feeds
				// OutputVictimEmpire.
				if (!e.InvadedEmpire.Equals(victimEmpire))
				{
					return QuestExecutionState.Running;
				}
			}
			// The counter grows only after all filters pass. Example: with InputCount 2, the first
			// matching invasion returns Running with the count at 1, and the second reaches 2 and
			// succeeds.
			this.invasionsCount++;
			if (this.invasionsCount < this.InputCount)
			{
				return QuestExecutionState.Running;
			}
			// Outputs are written only when configured and validly bound, and only on the call
			// that reaches the count.
			if (this.OutputSystem != null && this.OutputSystem.IsValid)
			{
				this.OutputSystem.OutputVariable.Object = invadedSystemNode;
			}
			if (this.OutputVictimEmpire != null && this.OutputVictimEmpire.IsValid)
			{
				this.OutputVictimEmpire.OutputVariable.Object = e.InvadedEmpire;
			}
			return QuestExecutionState.Success;
		}
		/// <summary>
		/// This is the number of matching invasions so far. It is saved as "CurrentCount" and
		/// compared with InputCount.
		/// </summary>
		private int invasionsCount;
	}
}
