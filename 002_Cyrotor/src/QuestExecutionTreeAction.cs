/*
 * Base class for quest tree nodes that perform an action. Execute runs the subclass's ApplyAction.
 * When LogAction is set and the action succeeds, it asks GenerateActionDescription for a
 * description and pushes a log instruction addressed to the current team or to the quest's
 * participants. Subclasses override ApplyAction to do the work and GenerateActionDescription to
 * describe it. The base versions succeed without doing anything and describe only when a
 * localization key is set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class QuestExecutionTreeAction : QuestExecutionTreeNode
{
	[XmlAttribute(AttributeName = "LogAction")]
	[DefaultValue(false)]
	public bool LogAction { get; set; }

	[XmlAttribute(AttributeName = "LocalizationKey")]
	[DefaultValue("")]
	public string LocalizationKey { get; set; }

	[XmlAttribute(AttributeName = "ContextLocalizationKey")]
	[DefaultValue("")]
	public string ContextLocalizationKey { get; set; }

	public QuestExecutionTreeAction()
	{
		// Empty strings match the DefaultValue attributes; an empty LocalizationKey means the base
		// class produces no generic description.
		this.LocalizationKey = string.Empty;
		this.ContextLocalizationKey = string.Empty;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.LogAction = serializer.SerializeAttribute<bool>("LogAction", this.LogAction);
		this.LocalizationKey = serializer.SerializeAttribute<string>("LocalizationKey", this.LocalizationKey);
		this.ContextLocalizationKey = serializer.SerializeAttribute<string>("ContextLocalizationKey", this.ContextLocalizationKey);
	}

	public virtual void OnChoiceStart(IQuestInitializationContext context)
	{
	}

	public sealed override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		QuestExecutionState questExecutionState = this.ApplyAction(context, e);
		// Logging never changes the returned state, and any state other than Success is not
		// logged.
		if (this.LogAction && questExecutionState == QuestExecutionState.Success)
		{
			QuestActionDescription questActionDescription = this.GenerateActionDescription(context, false);
			if (questActionDescription != null)
			{
				int[] participantIndexes;
				// When a team is active, only its members receive the log entry; otherwise every
				// participant of the quest does.
				if (context.CurrentTeam != null)
				{
					participantIndexes = (from empire in context.CurrentTeam.Members
					select empire.Index).ToArray<int>();
				}
				else
				{
					participantIndexes = (from empire in context.Participants
					select empire.Index).ToArray<int>();
				}
				context.PushInstruction(new QuestInstruction_LogAction(participantIndexes, questActionDescription, context.CurrentStepName, context.CurrentObjectiveSetIndex));
			}
			else
			{
				Quest.LogWarning("[Quests] failed to generate action description for action {0} of objective {1} of quest {2}", new object[]
				{
					base.GetType().ToString(),
					context.CurrentObjective.Name,
					context.QuestDefinition.Name
				});
			}
		}
		return questExecutionState;
	}

	public virtual QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		return QuestExecutionState.Success;
	}

	public virtual QuestActionDescription GenerateActionDescription(IQuestContext context, bool isPreview = false)
	{
		QuestActionDescription result = null;
		// The AddExperienceToFleets override calls this first and builds its specific description
		// only when this returns null.
		if (!string.IsNullOrEmpty(this.LocalizationKey))
		{
			result = new QuestActionDescription(isPreview, this.LocalizationKey, this.ContextLocalizationKey);
		}
		return result;
	}
}
