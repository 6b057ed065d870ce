/*
 * Quest tree action that asks the execution context to recompute an interpreted quest variable.
 * Initialize binds the output argument to the variable of the same name. ApplyAction then passes
 * that argument's OutputVariable to RefreshInterpretedVariable.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class QuestExecutionTreeAction_RefreshInterpretedVariable : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_InterpretedVar")]
	public QuestOutputArgument VariableToRefresh { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.VariableToRefresh = serializer.SerializeElement<QuestOutputArgument>("VariableToRefresh", this.VariableToRefresh);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		this.VariableToRefresh = new QuestOutputArgument(this.VariableToRefresh.VarName, context.RetrieveQuestVariableByName(this.VariableToRefresh.VarName));
		return this.VariableToRefresh.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		// A null argument skips the refresh entirely.
		if (this.VariableToRefresh != null)
		{
			bool refreshed = context.RefreshInterpretedVariable(this.VariableToRefresh.OutputVariable);
			// A refresh that the context rejects is only logged and does not fail the node;
			// Success is returned in every case.
			if (!refreshed)
			{
				global::Quest.LogError("[Quests] in quest {0} objective {1}, a {2} node failed to refresh variable {3}. It may not be an interpreted variable.", new object[]
				{
					context.QuestDefinition.Name,
					context.CurrentObjective.Name,
					base.GetType().ToString(),
					this.VariableToRefresh.VarName
				});
			}
		}
		return QuestExecutionState.Success;
	}
}
