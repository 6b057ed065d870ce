/*
 * Runs one quest through a server-side QuestExecutable and applies its instructions to the
 * empire-side Quest. The quest's begin-turn objective fails while the empire holds 10 money and
 * succeeds at 20; completing it hands the empire a 5-money reward. The test registers four manager
 * components as services, commits a resource definition and builds the game by hand. The finally
 * block undoes all three so later tests see none of them. Apply carries the executable's changes
 * to the Quest, so it must run after each step change or completion.
 */
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Xunit;
using static Cyrotor.Tests.Definitions;

namespace Cyrotor.Tests
{
	// A quest as the server runs it and its empire receives it: its objective is checked at each
	// turn's beginning; once it is met, the quest completes, and the instructions that the empire's
	// quest executes give it the objective's reward.
	public class QuestTests
	{
		[Fact]
		public void AQuestWhoseObjectiveIsMetCompletesAndGivesItsReward()
		{
			// Captured before any database change, so the finally block can roll back the resource
			// definition committed below.
			int revision = Databases.CurrentRevision;
			GameObject managers = new GameObject("Managers");
			Services.AddService<IEndTurnService>(managers.AddComponent<EndTurnManager>());
			Services.AddService<IGameEntityRepositoryService>(managers.AddComponent<GameEntityRepository>());
			Services.AddService<IQuestManagementService>(managers.AddComponent<QuestManager>());
			GameManager gameManager = managers.AddComponent<GameManager>();
			Services.AddService<IGameService>(gameManager);
			try
			{
				ResourceLocationDefinition location = new ResourceLocationDefinition { LocationPath = new SimulationPath("ClassEmpire"), XmlSerializableName = "EmpireMoney" };
				Databases.GetDatabase<ResourceDefinition>(true).Add(Assign(new ResourceDefinition { ResourceLocationDefinitions = new[] { location } }, "Name", "EmpireMoney"));
				Databases.Commit();
				Empire empire = Treasury();
				global::Game game = Assign(new global::Game(), "Empires", new[] { empire });
				// The game is built here rather than launched, so GameManager's private field is
				// set by reflection; the registered game service then holds this game and its
				// single empire.
				typeof(Cyrotor.Unity.Game.GameManager).GetField("game", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gameManager, game);

				// One step whose objective is met when the empire holds 20 money at a turn's beginning.
				QuestExecutionTreeCondition_CheckInterpreter rich = new QuestExecutionTreeCondition_CheckInterpreter { Context = new QuestInputArgument("$Empire", null), Expression = new QuestInputArgument("$Rich", null) };
				QuestExecutionTreeController_Sequence root = new QuestExecutionTreeController_Sequence { Children = new QuestExecutionTreeNode[] { new QuestExecutionTreeDecorator_BeginTurn { Conditions = new QuestExecutionTreeCondition[] { rich } } } };
				QuestRewardItemDefinition reward = new QuestRewardItemDefinition();
				QuestObjectiveSetDefinition objectives = new QuestObjectiveSetDefinition { Objectives = new[] { Assign(new QuestObjectiveDefinition { Root = root }, "Name", "BeRich") }, Rewards = new QuestRewardDefinition[] { reward } };
				QuestStepDefinition step = Assign(new QuestStepDefinition { ObjectiveSets = new[] { objectives } }, "Name", "Step");
				QuestDefinition definition = Assign(new QuestDefinition { Tags = new Cyrotor.Tags(), Steps = new[] { step }, XmlSerializableQuestTriggeringContexts = new[] { new QuestTriggeringContextSolo() } }, "Name", "QuestRich");
				definition.PostDeserialization();

				// Quest GUID 100 and quest index 1 match the executable's first argument below,
				// which links the two.
				Quest quest = new Quest((GameEntityGUID)100UL, definition, "Quest", 1UL, (GameEntityGUID)0UL);
				quest.AddRewards(new[] { new QuestReward(reward.Name, step.Name, 0, new IDroppable[] { new DroppableResource("EmpireMoney", 5) }, QuestReward.State.Preview, string.Empty, string.Empty) });
				// $Rich is an expression evaluated with $Empire as its context; while the stock is
				// 10 it is false.
				QuestVariable[] variables = { new QuestVariable("$Empire", empire), new QuestVariable("$Rich", "$(Context):EmpireMoneyStock >= 20") };
				QuestExecutable executable = new QuestExecutable(1UL, definition, new[] { empire }, empire, null, new Empire[0], new[] { quest }, variables, new QuestVariable[0], null);

				// As the quest manager begins it: at its first step, with the instructions of the begin order.
				executable.ChangeStep(step.Name);
				Apply(executable, quest);

				// At turn 1 the stock is 10, and 10 < 20, so the objective is unmet and Execute
				// returns false.
				Assert.False(executable.Execute(new EventBeginTurn(1)));
				empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire, "EmpireMoney", 10f);
				// The transfer brought the stock to 20, which satisfies >= 20, so this turn's
				// check completes the quest.
				Assert.True(executable.Execute(new EventBeginTurn(2)));
				Assert.Equal(QuestState.Completed, executable.States[0]);

				// The completion's instructions reach the Quest only here; until then its reward
				// keeps the Preview state it was added with.
				Apply(executable, quest);
				Assert.Equal(QuestReward.State.Owned, quest.GetStepByName(step.Name).ObjectiveSets[0].Rewards[0].RewardState);
				// 25 is the base 10, plus the 10 transferred, plus the 5-money reward.
				Assert.Equal(25f, empire.GetPropertyValue("EmpireMoneyStock"));
			}
			finally
			{
				// Services are removed in the reverse order of registration, before the GameObject
				// holding their components is destroyed.
				Services.RemoveService<IGameService>();
				Services.RemoveService<IQuestManagementService>();
				Services.RemoveService<IGameEntityRepositoryService>();
				Services.RemoveService<IEndTurnService>();
				Object.Destroy(managers);
				Databases.RollbackTo(revision);
			}
		}

		// The empire's quest executes the instructions that the server's quest sends it.
		private static void Apply(QuestExecutable executable, Quest quest)
		{
			foreach (QuestInstruction instruction in executable.Instructions)
			{
				instruction.Execute(quest);
			}

			// Cleared so that the next Apply does not replay instructions already executed.
			executable.ClearInstructions();
		}

		// An empire with its treasury and a stock of 10 money.
		private static Empire Treasury()
		{
			TreasuryEmpire empire = new TreasuryEmpire();
			// Initialize is a coroutine, run here to its end so the empire is ready before its
			// descriptor is added.
			Coroutine.StartCoroutine(empire.Initialize(0)).RunUntilIsFinished();
			SimulationPropertyDescriptor stock = Assign(Assign(Assign(new SimulationPropertyDescriptor(), "Name", "EmpireMoneyStock"), "BaseValue", 10f), "IsSealed", true);
			empire.AddDescriptor(Assign(new SimulationDescriptor { SimulationPropertyDescriptors = new[] { stock } }, "Name", "ClassEmpire"));
			// Refresh recomputes the empire's properties, so GetPropertyValue reads the new stock
			// of 10.
			empire.Refresh(false);
			return empire;
		}
	}
}
