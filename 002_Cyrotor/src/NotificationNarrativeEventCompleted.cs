/*
 * Notification for a finished narrative quest. Hidden and instant quests are filtered out, and the
 * quest's localized title is inserted into both the title and description templates.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationNarrativeEventCompleted : NotificationQuest
{
	public NotificationNarrativeEventCompleted()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<NarrativeEventCompletedNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		base.Bind(gameEvent);
		EventNarrativeEventCompleted eventNarrativeEventCompleted = gameEvent as EventNarrativeEventCompleted;
		if (eventNarrativeEventCompleted == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Hidden quests and instant quests each return false, so neither is shown as completed.
		if (eventNarrativeEventCompleted.Quest.QuestDefinition.Hidden)
		{
			return false;
		}
		if (eventNarrativeEventCompleted.Quest.QuestDefinition.IsInstant)
		{
			return false;
		}
		this.Quest = eventNarrativeEventCompleted.Quest;
		// Empire is cast from the event, and the assert checks that the cast succeeded.
		this.Empire = (eventNarrativeEventCompleted.Empire as Empire);
		Gui.AssertNotNull(this.Empire);
		return true;
	}

	public override string GetTitle()
	{
		// The base title is a template whose placeholder receives the localized quest title;
		// GetDescription does the same.
		return Gui.Localize(base.GetTitle(),new object[]
		{
			this.GetLocalizedQuestTitle()
		});
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(),new object[]
		{
			this.GetLocalizedQuestTitle()
		});
	}
}
