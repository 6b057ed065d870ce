/*
 * Succeeds on a law-activated event raised for a major empire when the law passes both optional
 * filters. The first filter checks the law's politics name. The second requires every support
 * prerequisite of the law to demand at least RequiredSupport. Any mismatch, and any unreadable
 * input, returns Running.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
namespace Cyrotor.Unity.Quests
{
	public class QuestExecutionTreeDecorator_LawActivated : QuestExecutionTreeDecorator_EmpireEvent<EventLawActivated>
	{
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Politics")]
		public QuestInputArgument Politics { get; set; }

		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RequiredSupport")]
		public QuestInputArgument RequiredSupport { get; set; }

		public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			base.SerializeElements(serializer, versionProvider);
			this.Politics = serializer.SerializeElement<QuestInputArgument>("Politics", this.Politics);
			this.RequiredSupport = serializer.SerializeElement<QuestInputArgument>("RequiredSupport", this.RequiredSupport);
		}

		public override bool Initialize(IQuestInitializationContext context)
		{
			if (!base.Initialize(context))
			{
				return false;
			}
			if (this.Politics != null)
			{
				this.Politics = new QuestInputArgument(this.Politics.VarName, context.RetrieveQuestVariableByName(this.Politics.VarName));
				if (!this.Politics.IsValid)
				{
					return false;
				}
			}
			if (this.RequiredSupport != null)
			{
				this.RequiredSupport = new QuestInputArgument(this.RequiredSupport.VarName, context.RetrieveQuestVariableByName(this.RequiredSupport.VarName));
				if (!this.RequiredSupport.IsValid)
				{
					return false;
				}
			}
			return true;
		}

		protected override QuestExecutionState Execute(IQuestExecutionContext context, EventLawActivated e)
		{
			// Activations by an empire that is not a MajorEmpire are ignored and leave the node
			// Running.
			MajorEmpire majorEmpire = e.Empire as MajorEmpire;
			if (majorEmpire == null)
			{
				return QuestExecutionState.Running;
			}
			if (this.Politics != null)
			{
				string text = null;
				if (!this.Politics.TryGetValue<string>(out text))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Politics !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
					// An unreadable Politics value is logged and treated like a mismatch. The node
					// stays Running instead of failing.
					return QuestExecutionState.Running;
				}
				if (e.LawDefinition.Politics.Name != text)
				{
					return QuestExecutionState.Running;
				}
			}
			if (this.RequiredSupport != null)
			{
				int requiredSupportLevel = -1;
				if (!this.RequiredSupport.TryGetValue<int>(out requiredSupportLevel))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid RequiredSupport !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
					return QuestExecutionState.Running;
				}
				// Every SupportPrerequisite must require at least the configured level. Example:
				// with RequiredSupport 2, prerequisites at levels 3 and 1 return Running because 1
				// < 2. A prerequisite array that holds no SupportPrerequisite at all passes.
				if (e.LawDefinition.Prerequisites != null)
				{
					for (int i = 0; i < e.LawDefinition.Prerequisites.Length; i++)
					{
						SupportPrerequisite supportPrerequisite = e.LawDefinition.Prerequisites[i] as SupportPrerequisite;
						if (supportPrerequisite != null && supportPrerequisite.SupportLevel < requiredSupportLevel)
						{
							return QuestExecutionState.Running;
						}
					}
				}
				else
				{
					// A law with no prerequisite array never satisfies a configured support
					// filter.
					return QuestExecutionState.Running;
				}
			}
			return QuestExecutionState.Success;
		}
	}
}
