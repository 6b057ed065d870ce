/*
 * Succeeds on a law-abrogated event. If LawName is configured, it succeeds only when the abrogated
 * law's name matches. The event's law definition is asserted non-null before any check.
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
	public class QuestExecutionTreeDecorator_LawAbrogated : QuestExecutionTreeDecorator_EmpireEvent<EventLawAbrogated>
	{
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_LawName")]
		public QuestInputArgument LawName { get; set; }

		public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			base.SerializeElements(serializer, versionProvider);
			this.LawName = serializer.SerializeElement<QuestInputArgument>("LawName", this.LawName);
		}

		public override bool Initialize(IQuestInitializationContext context)
		{
			if (!base.Initialize(context))
			{
				return false;
			}
			// LawName is optional. Without it, any abrogated law satisfies the node.
			if (this.LawName != null)
			{
				this.LawName = new QuestInputArgument(this.LawName.VarName, context.RetrieveQuestVariableByName(this.LawName.VarName));
				if (!this.LawName.IsValid)
				{
					return false;
				}
			}
			return true;
		}

		protected override QuestExecutionState Execute(IQuestExecutionContext context, EventLawAbrogated e)
		{
			LawDefinition lawDefinition = e.LawDefinition;
			Game.AssertNotNull(lawDefinition);
			if (this.LawName != null)
			{
				string text = null;
				if (!this.LawName.TryGetValue<string>(out text))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid law name!", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
				}
				// When the name differs, the node stays Running and waits for a later abrogation.
				if (!lawDefinition.Name.Equals(text))
				{
					return QuestExecutionState.Running;
				}
			}
			return QuestExecutionState.Success;
		}
	}
}
