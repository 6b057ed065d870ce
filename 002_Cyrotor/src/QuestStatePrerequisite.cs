/*
 * Decides whether a quest, or one named step of it, is in a required state for the empire whose
 * simulation object is being checked. It looks first at the live quest executable, then at the
 * stored quest record, and when neither exists it treats the quest or step as NotStarted. The four
 * settings can come from XML attributes or from one semicolon-separated string.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

public class QuestStatePrerequisite : Prerequisite
{
	[XmlIgnore]
    public override string PrerequisiteContent
    {
        get 
        { 
            // Joins the four fields into one string, for example "Q;Completed;;Completed" when no
            // step name is set. The setter splits it back at the same positions.
            return this.QuestDefinitionName + ";" + this.QuestState + ";" + this.QuestStepName + ";" + this.QuestStepState;
        }
        set 
        {
            string[] arrayOfStrings = value.Split(new char[] { ';' });
            // A string with fewer than four fields is logged and leaves every property unchanged.
            // Fields after the fourth are ignored. Enum.Parse throws on a state name that does not
            // match a QuestState member.
            if (arrayOfStrings.Length < 4)
            {
                Diagnostics.LogError("QuestStatePrerequisite : invalid PrerequisiteContent");
            }
            else
            {
				this.QuestDefinitionName = arrayOfStrings[0];
				this.QuestState = (QuestState)Enum.Parse(typeof(QuestState), arrayOfStrings[1]);
				this.QuestStepName = arrayOfStrings[2];
				this.QuestStepState = (QuestState)Enum.Parse(typeof(QuestState), arrayOfStrings[3]);
            }
        }
    }

	[XmlAttribute("QuestDefinitionName")]
	public string QuestDefinitionName { get; set; }

    [XmlAttribute("QuestState")]
    public QuestState QuestState { get; set; }

    [XmlAttribute("QuestStepName")]
    [DefaultValue("")]
    public string QuestStepName { get; set; }

    [XmlAttribute("QuestStepState")]
    [DefaultValue(QuestState.Completed)]
    public QuestState QuestStepState { get; set; }

    public override bool Check(PrerequisiteContext context)
    {
        bool result = false;
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null)
		{
			Game game = gameService.Game as Game;
			if (game != null && game.Empires != null)
			{
				// The empire is found by matching simulation object names, not by index. If no
				// empire matches, result stays false.
				Empire empire = game.Empires.FirstOrDefault((Empire emp) => emp.SimulationObject.Name == context.SimulationObject.Name);
				if (empire != null)
				{
					bool questToCheckExists = false;

					// Maybe the quest already exists for the empire ?
					IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();
					if (questRepositoryService != null)
					{
						QuestExecutable questExecutable = questRepositoryService.GetQuestExecutable(QuestDefinitionName, empire.Index);
						if (questExecutable != null)
						{
							questToCheckExists = true;

							// With no step name, the whole quest's state for this empire is
							// compared with QuestState; otherwise the step's state is compared
							// with QuestStepState.
							if (string.IsNullOrEmpty(QuestStepName))
							{
								int questParticipantIndex = -1;
								for (int i = 0; i < questExecutable.Participants.Length; ++i)
								{
									if (questExecutable.Participants[i] == empire)
									{
										questParticipantIndex = i;
									}
								}

								result = questExecutable.States[questParticipantIndex] == this.QuestState;
							}
							else
							{
								QuestState questStepState;
								if (questExecutable.TryGetStepState(empire.Index, QuestStepName, out questStepState))
								{
									result = questStepState == this.QuestStepState;
								}
								else
								{
									// A missing step is logged and result stays false. The
									// historical record is then skipped, because
									// questToCheckExists is already true.
									Quest.LogError("[Quests] QuestStatePrerequisite trying to access quest executable {0} with no step named {1}!", QuestDefinitionName, QuestStepName);
								}
							}
						}
					}

					// Otherwise check in the list of historical quests
					if (!questToCheckExists && questRepositoryService != null)
					{
						Quest quest = questRepositoryService.GetQuest(QuestDefinitionName, empire.Index);
						if (quest != null)
						{
							questToCheckExists = true;

							if (string.IsNullOrEmpty(QuestStepName))
							{
								result = quest.State == this.QuestState;
							}
							else
							{
								result = quest.GetStepByName(QuestStepName).State == this.QuestStepState;
							}
						}
					}

					// Fallback on not started if quest is nowhere to be found
					if (!questToCheckExists)
					{
						if (string.IsNullOrEmpty(QuestStepName))
						{
							result = this.QuestState == QuestState.NotStarted;
						}
						else
						{
							result = this.QuestStepState == QuestState.NotStarted;
						}
					}
				}
			}
		}
        // Inversion is applied last, so when a service, the game or the empire is missing, the
        // false result becomes true.
        if (base.Inverted)
        {
            result = !result;
        }
        return result;
    }
}
