using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// A new game's minor faction: a minor empire on a starting position that the majors leave, with its home system, which the
	// player assimilates through the empire action that its diplomacy window's button posts: the system and its population join the
	// player's empire. Its quest's button begins the minor's quest. The meeting and the constellation that the assimilation changes
	// show their notifications' windows, and the run logs no window, score event or notification element missing.
	[Collection("Unity frame loop")]
	public class MinorFactionsTests
	{
		const int MaximumFrames = 5000;

		[Fact]
		public void TheMinorEmpireOfANewGameIsAssimilatedWithItsHomeSystem()
		{
			using (Definitions.MissingDataErrors missing = new Definitions.MissingDataErrors())
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				MinorEmpire minor = client.Game.EnumerableMinorEmpires.Single();
				ColonizedStarSystem system = minor.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				Assert.NotNull(system);
				int population = system.PopulationCount;
				Assert.True(population > 0);

				// The player meets the minor empire as its system's vision does once a fleet sees it (fleet moves are not in this build).
				empire.GetAgency<DepartmentOfForeignAffairs>().OnEmpireSeen(minor);
				Assert.True(DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, minor, DiplomaticAbilityDefinition.Names.IsKnown));

				// The minor system's label opens the minor's diplomacy window, which offers the minor's actions, its quest's first.
				int frames = 0;
				PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
				// The meeting's notification shows in its window, the minor's card and its negotiation button.
				ShowNotification<NotificationMinorEmpireMet, MinorEmpireMetNotificationWindow>(window => Assert.True(window.NegotiationButton.Visible));
				StarSystemLabel label = Gui.GuiService.GetWindow<StarSystemLabelsWindow>().GetComponentsInChildren<StarSystemLabel>(true).Single(item => item.GameNode == system.Node);
				label.SendMessage("OnClickDiplomacyButton", null);
				MinorFactionDiplomacyModalWindow window = Gui.GuiService.GetWindow<MinorFactionDiplomacyModalWindow>();
				PlayerLoop.Run(() => window.Visible || ++frames > MaximumFrames);
				Assert.Equal(minor, window.MinorEmpire);
				EmpireActionButtonMinorDiplomacy[] buttons = window.MinorEmpireInteractionsTable.GetComponentsInChildren<EmpireActionButtonMinorDiplomacy>();
				Assert.Equal(new[] { "AskForMinorQuestEmpireAction", "AssimilateEmpireAction" }, buttons.Select(item => item.EntityActionDefinitionName.ToString()));

				// Its quest's button, which the server's answer to its check (a quest is available) leaves enabled a few frames on,
				// begins the minor's quest for the player, its context the minor; the window opened again shows the quest in
				// progress on that button, which asks for no other while it runs.
				QuestJournal journal = empire.GetAgency<DepartmentOfInternalAffairs>().QuestJournal;
				EmpireActionButtonMinorDiplomacy ask = buttons[0];
				int answer = frames + 100;
				PlayerLoop.Run(() => ++frames > answer);
				Assert.True(ask.Button.Enable);
				ask.SendMessage("OnClickCb", null);
				PlayerLoop.Run(() => journal.Read(QuestState.InProgress).Any(item => item.QuestDefinition.Category == QuestDefinition.CategoryMinorFaction) || ++frames > MaximumFrames);
				Quest quest = journal.Read(QuestState.InProgress).Single(item => item.QuestDefinition.Category == QuestDefinition.CategoryMinorFaction);
				Assert.Equal("QuestMinorFactionTribute", quest.QuestDefinition.Name.ToString());
				Assert.Equal(minor.GUID, quest.ContextGUID);
				Gui.GuiService.HideWindow(window);
				PlayerLoop.Run(() => !window.Visible || ++frames > MaximumFrames);
				label.SendMessage("OnClickDiplomacyButton", null);
				PlayerLoop.Run(() => ask.QuestButton.Visible || ++frames > MaximumFrames);
				Assert.True(ask.QuestButton.Visible);
				Assert.False(ask.Button.Enable);

				// Its assimilation button pays the action's cost and the minor's home system and population join the player's empire.
				float money = empire.GetPropertyValue("EmpireMoneyStock");
				EmpireActionButtonMinorDiplomacy assimilate = buttons[1];
				Assert.True(assimilate.Button.Enable);
				assimilate.SendMessage("OnClickCb", null);
				DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
				PlayerLoop.Run(() => interior.ColonizedStarSystems.Any(item => item.Node == system.Node) || ++frames > MaximumFrames);
				Assert.Equal(money - 20f, empire.GetPropertyValue("EmpireMoneyStock"));
				ColonizedStarSystem assimilated = interior.ColonizedStarSystems.Single(item => item.Node == system.Node);
				Assert.Equal(population, assimilated.PopulationCount);
				Assert.Equal(MinorEmpireOwnershipType.Integration, minor.OwnershipType);
				Assert.Null(minor.GetAgency<DepartmentOfTheInterior>().HomeSystem);
				// The constellation that the system's owner changed, in its notification's window: the player gained it.
				ShowNotification<NotificationConstellationOwnerChanged, ConstellationEventNotificationWindow>(window =>
					Assert.False(window.NotificationConstellationOwnerChanged.PlayerLostControl));
				Assert.Empty(missing.Errors);
			}
		}

		// The notification of that type, once the player has it, shown in its window (as its item's click toggles it), which is
		// checked, then hidden.
		internal static void ShowNotification<TNotification, TWindow>(System.Action<TWindow> check) where TNotification : GuiNotification where TWindow : GuiWindow
		{
			int frames = 0;
			GuiNotification notification = null;
			PlayerLoop.Run(() => (notification = Gui.GuiNotificationService.GetNotification<TNotification>()) != null || ++frames > MaximumFrames);
			Assert.NotNull(notification);
			TWindow window = Gui.GuiService.GetWindow<TWindow>();
			if (!window.Visible)
				Gui.GuiNotificationService.ToggleGuiNotification(notification);
			PlayerLoop.Run(() => window.Visible || ++frames > MaximumFrames);
			Assert.True(window.Visible);
			Assert.Same(notification, ((INotificationWindow)window).GuiNotification);
			check(window);
			Gui.GuiNotificationService.ToggleGuiNotification(notification);
			PlayerLoop.Run(() => !window.Visible || ++frames > MaximumFrames);
		}
	}
}
