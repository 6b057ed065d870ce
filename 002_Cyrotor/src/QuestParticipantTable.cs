/*
 * Lists the empires taking part in a quest under a title chosen by quest type. Bind picks the
 * title and the set of participant quests, then fills the table with one item per quest.
 * BindCompetitor binds each item's IEmpireItem to the empire behind that quest. Unbind hides the
 * table and destroys its items.
 */
using UnityEngine;

using Cyrotor;

public class QuestParticipantTable : GuiBehaviour
{
	public static readonly StaticString ParticipantCoopetitiveLocalization = "%NotificationQuestParticipantCoopetitiveDescription";
	public static readonly StaticString ParticipantCompetitiveLocalization = "%NotificationQuestParticipantCompetitiveDescription";
	public static readonly StaticString ParticipantCooperativeLocalization = "%NotificationQuestParticipantCooperativeDescription";
	
	public AgePrimitiveLabel TitleLabel;
	public AgeTransform ParticipantsTable;
	public Transform ParticipantsPrefab;
	
	public GuiQuest GuiQuest { get; private set; }
	
	public void Bind(GuiQuest quest)
	{
		this.GuiQuest = quest;
		
		// The cooperative title is the default. Cooperative and competitive quests list all
		// participants, coopetitive ones only team mates.
		StaticString localization = ParticipantCooperativeLocalization;

		Quest[] quests = null;

		QuestType questType = this.GuiQuest.Quest.GetQuestType();
		switch (questType)
		{
			case QuestType.Cooperative:
				quests = this.GuiQuest.Quest.GetAllParticipantQuests();
				break;
			case QuestType.Competitive:
				localization = ParticipantCompetitiveLocalization;
				quests = this.GuiQuest.Quest.GetAllParticipantQuests();
				break;
			case QuestType.Coopetitive:
				localization = ParticipantCoopetitiveLocalization;
				quests = this.GuiQuest.Quest.GetTeamMatesQuests();
				break;
			default:
				// Any other type lists just this quest, keeps the cooperative title and logs a
				// warning.
				quests = new Quest[]{ this.GuiQuest.Quest };
				Gui.LogWarning("Looking for participants to quest '{0}' whose type is {1}", new object[]{ this.GuiQuest.Name, questType});
				break;
		}
		this.TitleLabel.Text = Gui.Localize(localization);
		
		this.FillParticipantsTable(quests);
		
		this.AgeTransform.Visible = true;
	}
	
	public void Unbind()
	{
		this.AgeTransform.Visible = false;
		
		this.GuiQuest = null;
		this.TitleLabel.Text = string.Empty;
		
		this.ParticipantsTable.DestroyAllChildren();
	}
	
	private void FillParticipantsTable(Quest[] quests)
	{
		// Reserves one child per quest so each item matches a quest by index.
		this.ParticipantsTable.ReserveChildren(quests.Length, this.ParticipantsPrefab, "Item");
		this.ParticipantsTable.RefreshChildrenArray(quests, this.BindCompetitor);
	}
	
	private void BindCompetitor(AgeTransform tableItem, Quest reference, int index)
	{
		// Items without an IEmpireItem component are left unbound.
		IEmpireItem empireItem = tableItem.GetComponent<IEmpireItem>();
		if (empireItem != null)
		{
			empireItem.BindEmpire(Gui.GuiWrapperProviderService.GetGuiEmpire(reference.EmpireIndex));
		}
	}
}
