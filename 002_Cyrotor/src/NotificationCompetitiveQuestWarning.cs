/*
 * Warns that a competitive quest is close to being decided. Bind accepts only an
 * active-participant quest from the matching event. It stores the quest, the empire, the remaining
 * turns and the empire ranked first by GuiQuest. GetDescription formats the localized template
 * with that empire's leader and faction and the remaining turns. Both numbers are saved as
 * attributes.
 */
using System.Collections.Generic;
using Cyrotor.Collections;
using Cyrotor.Serialization;
using Cyrotor.Unity.Gui;

public class NotificationCompetitiveQuestWarning : NotificationQuest
{
	public NotificationCompetitiveQuestWarning()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public int RemainingTurns { get; set; }

	public int WinningEmpireIndex { get; set; }

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventCompetitiveQuestWarning eventCompetitiveQuestWarning = gameEvent as EventCompetitiveQuestWarning;
		Gui.AssertNotNull(eventCompetitiveQuestWarning);
		Quest quest = null;
		Empire empire = null;
		if (eventCompetitiveQuestWarning != null)
		{
			quest = eventCompetitiveQuestWarning.Quest;
			empire = (eventCompetitiveQuestWarning.Empire as Empire);
		}
		else
		{
			// Reached when the cast fails; the mismatch is logged and binding is refused.
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		Gui.AssertNotNull(quest);
		Gui.AssertNotNull(empire);
		// Quests whose participant is no longer active produce no warning.
		if (!quest.IsParticipantActive)
		{
			return false;
		}
		this.Quest = quest;
		this.Empire = empire;
		this.RemainingTurns = eventCompetitiveQuestWarning.RemainingTurns;
		GuiQuest guiQuest = new GuiQuest(this.Quest);
		List<Pair<int, int>> list = new List<Pair<int, int>>();
		guiQuest.GetCompetitorsRankedList(list);
		// The first entry of the ranked list is taken as the winner. An empty ranking would make
		// this index access throw.
		this.WinningEmpireIndex = list[0].First;
		return true;
	}

	public override string GetDescription()
	{
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.WinningEmpireIndex);
		// The template takes the winner's leader and faction as {0} and the remaining turns as
		// {1}.
		return string.Format(Gui.Localize("%NotificationCompetitiveQuestWarningDescription"), guiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, true), this.RemainingTurns);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
		this.WinningEmpireIndex = serializer.SerializeAttribute<int>("WinningEmpireIndex", this.WinningEmpireIndex);
	}
}
