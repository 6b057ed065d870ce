using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The tutorial of a first game: the main menu's new game (a single-player session) shows the new game screen, which asks a
	// first player the tutorial's level (TutorialSelectionModalWindow); the level chosen is the game's tutorial mode, and the
	// player's empire, not the AI's, takes its tutorial level; the game's first tutorial pops up, and goes once its step is done.
	[Collection("Unity frame loop")]
	public class TutorialTests
	{
		const int MaximumFrames = 20000;
		// The frames that the popup takes at most to show once the turn has begun.
		const int PopupFrames = 600;

		[Fact]
		public void TheTutorialLevelChosenOnTheNewGameScreenIsTheGamesAndThePlayersEmpires()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				// A first player's registry, whatever the user's holds.
				Cyrotor.Unity.Framework.Application.Registry.SetValue(TutorialManager.FirstTimeRegistryKey, false);
				int frames = 0;
				MainMenuTests.Click(MainMenuTests.MainMenu(ref frames), "MainMenuNewGame");
				NewGameScreen screen = Gui.GuiService.GetWindow<NewGameScreen>();
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				TutorialSelectionModalWindow selection = Gui.GuiService.GetWindow<TutorialSelectionModalWindow>();
				PlayerLoop.Run(() => selection.Visible || ++frames > MaximumFrames);
				Assert.True(selection.Visible);
				selection.SendMessage("OnToggleAdvancedCb", null);
				Assert.True(selection.ConfirmButton.Enable);
				selection.SendMessage("OnValidateCb");
				Assert.False(selection.Visible);

				screen.SendMessage("OnClickStartCb");
				PlayerLoop.Run(() => program.Client?.CurrentState is GameClientState_Turn_Main || ++frames > MaximumFrames);
				Assert.Equal("Advanced", program.Client.Game.TutorialMode.ToString());
				MajorEmpire[] majors = program.Client.Game.Empires.OfType<MajorEmpire>().ToArray();
				Assert.Equal(new[] { 2f, 0f }, majors.Select(empire => empire.GetPropertyValue("TutorialLevel")));

				// The game's first tutorial pops up for the player; its step is done when the player ends the turn, and the popup goes.
				TutorialPopupPanel popup = Gui.GuiService.GetWindow<TutorialWindow>().TutorialPopupPanel;
				frames = 0;
				PlayerLoop.Run(() => (popup.IsBound && popup.Visible) || ++frames > PopupFrames);
				Assert.True(popup.Visible);
				Assert.Equal("%TutorialWelcomeTitle", popup.TitleLabel.Text);
				Quest tutorial = majors[0].GetAgency<DepartmentOfInternalAffairs>().QuestJournal.ActiveTutorial;
				Assert.Equal("TutorialWelcome", tutorial.Name.ToString());
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				PlayerLoop.Run(() => (program.Client.Game.Turn == 1 && program.Client.CurrentState is GameClientState_Turn_Main && !popup.IsBound) || ++frames > MaximumFrames);
				Assert.Equal(QuestState.Completed, tutorial.State);
				Assert.False(popup.Visible);
			}
		}

		// A tutorial's inverted start key asks for a key that is not active: the first tutorial, given one, still pops up in a game
		// whose tutorial keys are none.
		[Fact]
		public void ATutorialWhoseStartKeyIsInvertedPopsUpWhileThatKeyIsNotActive()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue(TutorialManager.FirstTimeRegistryKey, false);
				int frames = 0;
				MainMenuTests.Click(MainMenuTests.MainMenu(ref frames), "MainMenuNewGame");
				((TutorialDefinition)Databases.GetDatabase<QuestDefinition>(false).GetValue("TutorialWelcome")).StartKeys = new[] { new TutorialKey("TutorialKeyNotActive", 1) { Inverted = true } };
				TutorialSelectionModalWindow selection = Gui.GuiService.GetWindow<TutorialSelectionModalWindow>();
				PlayerLoop.Run(() => selection.Visible || ++frames > MaximumFrames);
				selection.SendMessage("OnToggleAdvancedCb", null);
				selection.SendMessage("OnValidateCb");
				Gui.GuiService.GetWindow<NewGameScreen>().SendMessage("OnClickStartCb");
				PlayerLoop.Run(() => program.Client?.CurrentState is GameClientState_Turn_Main || ++frames > MaximumFrames);
				TutorialPopupPanel popup = Gui.GuiService.GetWindow<TutorialWindow>().TutorialPopupPanel;
				frames = 0;
				PlayerLoop.Run(() => (popup.IsBound && popup.Visible) || ++frames > PopupFrames);
				Assert.Equal("%TutorialWelcomeTitle", popup.TitleLabel.Text);
			}
		}

		// The beginner's tutorial is a game of its own: chosen on the new game screen, its saved game (Public/Tutorials) is loaded
		// in place of a new one, at the beginner's level, and its first tutorial pops up and goes once its step is done.
		[Fact]
		public void TheBeginnerTutorialChosenOnTheNewGameScreenLoadsItsGameWhoseFirstTutorialPopsUp()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue(TutorialManager.FirstTimeRegistryKey, false);
				int frames = 0;
				MainMenuTests.Click(MainMenuTests.MainMenu(ref frames), "MainMenuNewGame");
				TutorialSelectionModalWindow selection = Gui.GuiService.GetWindow<TutorialSelectionModalWindow>();
				PlayerLoop.Run(() => selection.Visible || ++frames > MaximumFrames);
				selection.SendMessage("OnToggleBeginnerCb", null);
				selection.SendMessage("OnValidateCb");

				PlayerLoop.Run(() => program.Client?.CurrentState is GameClientState_Turn_Main || ++frames > MaximumFrames);
				Assert.Equal("Beginner", program.Client.Game.TutorialMode.ToString());
				MajorEmpire player = program.Client.Game.Empires.OfType<MajorEmpire>().First();
				Assert.Equal(3f, player.GetPropertyValue("TutorialLevel"));
				TutorialPopupPanel popup = Gui.GuiService.GetWindow<TutorialWindow>().TutorialPopupPanel;
				frames = 0;
				PlayerLoop.Run(() => (popup.IsBound && popup.Visible) || ++frames > PopupFrames);
				Assert.Equal("%TutorialWelcomeTitle", popup.TitleLabel.Text);
				Quest tutorial = player.GetAgency<DepartmentOfInternalAffairs>().QuestJournal.ActiveTutorial;
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				PlayerLoop.Run(() => (program.Client.Game.Turn == 1 && program.Client.CurrentState is GameClientState_Turn_Main && !popup.IsBound) || ++frames > MaximumFrames);
				Assert.Equal(QuestState.Completed, tutorial.State);
			}
		}
	}
}
