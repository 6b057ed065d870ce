/*
 * Notification for a quest that has begun, bound to EventOnQuest. Bind rejects quests whose
 * participant is not active, as well as deed quests and hidden quests. It then records the quest,
 * the empire, whether the quest is in a choice, whether it is a multi quest, and the current turn,
 * and sets ChoiceState to NotChosen. Dismissal and the soft end-turn blocker are derived from
 * these values.
 */
using Cyrotor.Unity.Framework;

public class NotificationQuestBegun : NotificationQuest
{
	public enum ChoiceProcessingState
	{
		NotChosen,
		Chosen,
		Processed
	}

	public NotificationQuestBegun.ChoiceProcessingState ChoiceState
	{
		get;
		set;
	}

	public bool HasChoice
	{
		get;
		private set;
	}

	public bool IsMultiQuest
	{
		get;
		private set;
	}

	public override bool IsDismissible
	{
		get
		{
			// The notice is dismissible when any of these holds: dismissal is forced, there is no
			// choice, it is a multi quest, no turns remain before auto-dismiss, or the quest is
			// resolved and no longer waiting for the user. For example, a quest with a pending
			// choice and 2 turns left cannot be dismissed.
			return this.CanForceDismiss || !this.HasChoice || this.IsMultiQuest || this.TurnsBeforeAutoDismiss <= 0 || (this.Quest != null && !this.Quest.IsWaitingForUserChoice());
		}
	}

	public override bool SoftEndTurnBlocker
	{
		get
		{
			// Softly blocks the end of the turn only while a choice exists and none has been made
			// yet.
			return this.HasChoice && this.ChoiceState == NotificationQuestBegun.ChoiceProcessingState.NotChosen;
		}
	}

	public override bool HasLocation
	{
		get
		{
			return true;
		}
	}

	public int TurnWhenReceived
	{
		get;
		private set;
	}

	#region Serialization

	public NotificationQuestBegun()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<QuestBegunNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnQuest eventOnQuest = gameEvent as EventOnQuest;
		Quest quest = null;
		Empire empire = null;
		if (eventOnQuest != null)
		{
			quest = eventOnQuest.Quest;
			empire = (eventOnQuest.Empire as Empire);
		}
		else
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString()
                , gameEvent.GetType().ToString()
            });
			return false;
		}
		Gui.AssertNotNull(quest);
		Gui.AssertNotNull(empire);
		if (!quest.IsParticipantActive)
		{
			return false;
		}
		if (quest.QuestDefinition.Category == QuestDefinition.CategoryDeed || quest.QuestDefinition.Hidden)
		{
			return false;
		}
		this.Quest = quest;
		this.Empire = empire;
		this.HasChoice = this.Quest.IsInChoice();
		this.IsMultiQuest = (this.Quest.QuestDefinition.QuestTriggeringContext.Type == QuestTriggeringContextType.Multi);
		this.ChoiceState = NotificationQuestBegun.ChoiceProcessingState.NotChosen;
		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		Gui.AssertNotNull(endTurnService);
		this.TurnWhenReceived = endTurnService.Turn;
		return true;
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.ChoiceState = serializer.SerializeAttribute<NotificationQuestBegun.ChoiceProcessingState>("ChoiceState", this.ChoiceState);
		this.HasChoice = serializer.SerializeAttribute<bool>("HasChoice", this.HasChoice);
		// IsMultiQuest is stored under the key IsVote; that key must stay the same for saves to
		// read back.
		this.IsMultiQuest = serializer.SerializeAttribute<bool>("IsVote", this.IsMultiQuest);
		this.TurnWhenReceived = serializer.SerializeAttribute<int>("TurnWhenReceived", this.TurnWhenReceived);
	}
	#endregion
}
