/*
 * Notification for the start of a narrative quest. Bind checks the quest, then records whether its
 * first step offers a choice, whether the quest is multi-empire, and the turn it arrived. These
 * flags decide whether the player may dismiss it. The flags and the choice state are saved as
 * attributes so a loaded game keeps the same dismiss rules.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;

public class NotificationNarrativeEventBegun : NotificationQuest
{
	public NotificationNarrativeEventBegun()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<NarrativeEventBegunNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public NotificationNarrativeEventBegun.ChoiceProcessingState ChoiceState { get; set; }

	public bool HasChoice { get; private set; }

	public bool IsMulti { get; private set; }

	public override bool IsDismissible
	{
		get
		{
			// Dismissible when forced, when there is no choice, when the quest is multi-empire,
			// when the choice is fully Chosen, or when the auto-dismiss count has run out. For
			// example, a single-empire quest with a choice in ChoiceSelected and 2 turns left
			// cannot be dismissed.
			return this.CanForceDismiss || !this.HasChoice || this.IsMulti || this.ChoiceState == NotificationNarrativeEventBegun.ChoiceProcessingState.Chosen || this.TurnsBeforeAutoDismiss <= 0;
		}
	}

	public int TurnWhenReceived { get; private set; }

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventNarrativeEventBegun eventNarrativeEventBegun = gameEvent as EventNarrativeEventBegun;
		Quest newQuest = null;
		Empire newEmpire = null;
		if (eventNarrativeEventBegun != null)
		{
			newQuest = eventNarrativeEventBegun.Quest;
			newEmpire = (eventNarrativeEventBegun.Empire as Empire);
		}
		Gui.AssertNotNull(newQuest);
		Gui.AssertNotNull(newEmpire);
		// Hidden quests produce no notification; returning false rejects the binding.
		if (newQuest.QuestDefinition.Hidden)
		{
			return false;
		}
		this.Quest = newQuest;
		this.Empire = newEmpire;
		Gui.Assert(this.Quest.ReadOnlySteps != null && this.Quest.ReadOnlySteps.Count > 0);
		// HasChoice is taken only from the first step, which the assert requires to exist.
		QuestStep questStep = this.Quest.ReadOnlySteps[0];
		this.HasChoice = questStep.HasChoice();
		this.IsMulti = (this.Quest.QuestDefinition.QuestTriggeringContext.Type == QuestTriggeringContextType.Multi);
		this.ChoiceState = NotificationNarrativeEventBegun.ChoiceProcessingState.NotChosen;
		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		Gui.AssertNotNull(endTurnService);
		// Records the end-turn service's current turn at binding time.
		this.TurnWhenReceived = endTurnService.Turn;
		return true;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.ChoiceState = serializer.SerializeAttribute<NotificationNarrativeEventBegun.ChoiceProcessingState>("ChoiceState", this.ChoiceState);
		this.HasChoice = serializer.SerializeAttribute<bool>("HasChoice", this.HasChoice);
		// IsMulti is saved under the key "IsVote".
		this.IsMulti = serializer.SerializeAttribute<bool>("IsVote", this.IsMulti);
		this.TurnWhenReceived = serializer.SerializeAttribute<int>("TurnWhenReceived", this.TurnWhenReceived);
	}

	/// <summary>
	/// Bind starts every notification at NotChosen. Of the three states, only Chosen makes
	/// IsDismissible true by itself.
	/// </summary>
	public enum ChoiceProcessingState
	{
		NotChosen,
		ChoiceSelected,
		Chosen
	}
}
