using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The tutorial of a first game: the main menu's new game (a single-player session) shows the new game screen, which asks a
	// first player the tutorial's level (TutorialSelectionModalWindow); the level chosen is the game's tutorial mode, and the
	// player's empire, not the AI's, takes its tutorial level.
	[Collection("Unity frame loop")]
	public class TutorialTests
	{
		const int MaximumFrames = 20000;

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
			}
		}
	}
}
