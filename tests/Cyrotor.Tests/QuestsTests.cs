using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Quests: a quest begins at the beginning of its minimum turn and its notification shows; the player picks a choice through it and validates
	// it, and the quest completes at the next turn's beginning with the chosen objective set's reward. A quest whose prerequisite
	// fails does not begin.
	[Collection("Unity frame loop")]
	public class QuestsTests
	{
		const int MaximumFrames = 3000;
		// The frames that an order takes at most, from the player's post to its result in the game.
		const int OrderFrames = 600;

		[Fact]
		public void AQuestBegunIsChosenThroughItsNotificationAndCompletesWithItsRewardAndOneWhosePrerequisiteFailsNeverBegins()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				Empire empire = (Empire)Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
				QuestJournal journal = empire.GetAgency<DepartmentOfInternalAffairs>().QuestJournal;
				// The quest's minimum turn: the sixth turn's beginning (turn 5) begins it, and its notification shows at once.
				for (int turn = 1; turn <= 5; turn++)
				{
					Assert.Empty(journal.Read(QuestState.InProgress));
					EndTurn(client, turn);
				}
				Quest quest = Assert.Single(journal.Read(QuestState.InProgress));
				Assert.Equal("QuestFirstCharter", quest.QuestDefinition.Name.ToString());
				Assert.True(quest.IsWaitingForUserChoice());
				QuestBegunNotificationWindow window = Gui.GuiService.GetWindow<QuestBegunNotificationWindow>();
				int frames = 0;
				PlayerLoop.Run(() => window.Visible || ++frames > OrderFrames);
				PlayerLoop.RunFrame();
				QuestChoiceItem[] choices = window.QuestChoicePanel.ChoicesTable.GetComponentsInChildren<QuestChoiceItem>();
				Assert.Equal(2, choices.Length);

				// The second choice (its reward: empire points), then Validate.
				window.QuestChoicePanel.ChoicesRadioGroup.SendMessage("OnToggleSwitchCb", choices[1].gameObject);
				PlayerLoop.Run(() => quest.GetCurrentStep().ChosenObjectiveSetIndex == 1 || ++frames > OrderFrames);
				Assert.Equal(1, quest.GetCurrentStep().ChosenObjectiveSetIndex);
				window.SendMessage("OnValidateCb", null);
				PlayerLoop.Run(() => !quest.IsWaitingForUserChoice() || ++frames > OrderFrames);
				Assert.False(quest.IsWaitingForUserChoice());

				// The pinned quest's click opens the narrative screen, which lists the quest in progress; the player closes it.
				PinnedQuestWindow pinned = Gui.GuiService.GetWindow<PinnedQuestWindow>();
				pinned.GetComponentInChildren<PinnedQuestPanel>(true).SendMessage("OnClickQuestCb");
				NarrativeScreen narrative = Gui.GuiService.GetWindow<NarrativeScreen>();
				frames = 0;
				PlayerLoop.Run(() => narrative.Visible || ++frames > OrderFrames);
				PlayerLoop.RunFrame();
				Assert.True(narrative.Visible);
				Assert.Equal(quest, Assert.Single(narrative.QuestListTable.GetComponentsInChildren<QuestCard>()).GuiQuest.Quest);
				Gui.GuiService.HideWindow(narrative);
				PlayerLoop.RunFrame();

				float money = empire.GetPropertyValue("EmpireMoneyStock");
				float empirePoints = empire.GetPropertyValue("EmpireEmpirePointStock") + empire.GetPropertyValue("NetEmpireEmpirePoint");
				EndTurn(client, 6);
				Assert.Equal(QuestState.Completed, quest.State);
				Assert.Equal(empirePoints + 20f, empire.GetPropertyValue("EmpireEmpirePointStock"));
				Assert.True(money + 50f > empire.GetPropertyValue("EmpireMoneyStock"));

				// The treasury's quest asks more money than the empire holds: it was tried at each turn's beginning and never began.
				Assert.DoesNotContain(journal.Read(QuestState.InProgress).Concat(journal.Read(QuestState.Completed)), begun => begun.QuestDefinition.Name == "QuestTreasury");
			}
		}

		// A quest's government condition holds for the empire's own government only.
		[Fact]
		public void TheGovernmentConditionHoldsForTheEmpiresGovernmentOnly()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				program.NewSingleGame(MaximumFrames);
				Empire empire = (Empire)Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
				string government = empire.GetSenat().Government.Definition.Name;
				string other = government == "GovernmentDemocracy" ? "GovernmentDictatorship" : "GovernmentDemocracy";
				QuestExecutionTreeCondition_GovernmentType condition = new QuestExecutionTreeCondition_GovernmentType { Empire = new QuestInputArgument("$Empire", new QuestVariable("$Empire", empire)) };
				condition.GovernmentType = new QuestInputArgument("$Government", new QuestVariable("$Government", government));
				Assert.Equal(QuestExecutionState.Success, condition.Execute(null, null));
				condition.GovernmentType = new QuestInputArgument("$Government", new QuestVariable("$Government", other));
				Assert.Equal(QuestExecutionState.Failure, condition.Execute(null, null));
			}
		}

		// A quest's population conditions on a planet count its population for the empire that colonized it only.
		[Fact]
		public void ThePopulationConditionsOnAPlanetHoldForTheEmpireThatColonizedItOnly()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				Empire[] majors = client.Game.Empires.OfType<MajorEmpire>().ToArray();
				QuestInputArgument planet = new QuestInputArgument("$Planet", new QuestVariable("$Planet", majors[0].GetAgency<DepartmentOfTheInterior>().HomeSystem.PlanetsColonized[0].Planet));
				QuestInputArgument minimum = new QuestInputArgument("$Minimum", new QuestVariable("$Minimum", 1));
				QuestExecutable quest = new QuestExecutable(1UL, Databases.GetDatabase<QuestDefinition>(false).GetValue("QuestFirstCharter"), majors, majors[0], null, new Empire[0], new Quest[0], new QuestVariable[0], new QuestVariable[0], new QuestInstruction[0]);
				foreach (Empire empire in majors)
				{
					QuestInputArgument owner = new QuestInputArgument("$Empire", new QuestVariable("$Empire", empire));
					QuestExecutionState expected = empire == majors[0] ? QuestExecutionState.Success : QuestExecutionState.Failure;
					Assert.Equal(expected, new QuestExecutionTreeCondition_HasPopulationDiversity { Empire = owner, MinimumAmount = minimum, Location = planet }.Execute(quest, null));
					Assert.Equal(expected, new QuestExecutionTreeCondition_HasPopulationAmount { Empire = owner, MinimumAmount = minimum, Location = planet }.Execute(quest, null));
				}
			}
		}

		static void EndTurn(GameClient client, int turn)
		{
			Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
			int frames = 0;
			PlayerLoop.Run(() => Definitions.TurnBegun(client, turn) || ++frames > MaximumFrames);
			Assert.Equal(turn, client.Game.Turn);
		}
	}
}
