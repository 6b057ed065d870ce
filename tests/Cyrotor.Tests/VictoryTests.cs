using System.Linq;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Victory and defeat: an empire marked for elimination (as a quest's action marks it) is eliminated as the turn ends, the last
	// major empire standing wins (VictoryMilitary), and the victory window tells the player the outcome; its score screen ends the
	// game on the victory screen, and the journal of the main menu lists the finished game.
	[Collection("Unity frame loop")]
	public class VictoryTests
	{
		const int MaximumFrames = 20000;

		[Fact]
		public void TheLastRivalEliminatedShowsTheVictoryThenTheVictoryScreenAndTheJournalListsTheGame()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				int frames = 0;
				VictoryAchievedModalWindow window = EndTheGameByElimination(program, 1, ref frames);
				Assert.True(((MajorEmpire)Gui.PlayerEmpire).HasAchievedVictory("VictoryMilitary"));
				Assert.Equal("Victory", window.OutcomeTitle.Text);

				window.SendMessage("OnScoreScreenCb");
				VictoryScreen screen = Gui.GuiService.GetWindow<VictoryScreen>();
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				VictoryScreenScoresPanel scores = (VictoryScreenScoresPanel)screen.Panels[1];
				Assert.True(scores.AgeTransform.Visible);
				Assert.Equal("Victory", scores.ScoresScreenTitle.Text);
				Assert.Equal("First", scores.RankLabel.Text);

				screen.SendMessage("OnBackToMenuCb");
				MainMenuScreen menu = Gui.GuiService.GetWindow<MainMenuScreen>();
				PlayerLoop.Run(() => menu.Visible || ++frames > MaximumFrames);
				menu.SendMessage("OnClickMainMenuJournal");
				JournalModalWindow journal = Gui.GuiService.GetWindow<JournalModalWindow>();
				System.Func<GuiEndGameSummary[]> listed = () => journal.EndGameSummaryGuiTable.LinesTable.GetChildren<GuiTableLine>()
					.Select(line => line.Data as GuiEndGameSummary).Where(summary => summary != null).ToArray();
				PlayerLoop.Run(() => (journal.Visible && listed().Length > 0) || ++frames > MaximumFrames);
				GuiEndGameSummary game = listed().OrderByDescending(summary => summary.Date).First();
				Assert.True(game.HasWon);
				Assert.Equal("VictoryMilitary", game.EndGameSummary.AchievedVictory.Name.ToString());
			}
		}

		[Fact]
		public void ThePlayerEliminatedSeesTheDefeat()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				int frames = 0;
				VictoryAchievedModalWindow window = EndTheGameByElimination(program, 0, ref frames);
				Assert.True(Gui.PlayerEmpire.HasBeenEliminated);
				Assert.Equal("Defeat", window.OutcomeTitle.Text);
			}
		}

		// A new single game whose major empire of that index is marked for elimination, its turn ended: the victory window shown.
		private static VictoryAchievedModalWindow EndTheGameByElimination(Definitions.ProgramRun program, int index, ref int frames)
		{
			GameClient client = program.NewSingleGame(MaximumFrames);
			MajorEmpire eliminated = client.Game.Empires.OfType<MajorEmpire>().ElementAt(index);
			Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(new OrderMarkEmpireForElimination(eliminated.Index));
			VictoryAchievedModalWindow window = Gui.GuiService.GetWindow<VictoryAchievedModalWindow>();
			Assert.True(Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>().TryToEndTurn());
			int count = frames;
			PlayerLoop.Run(() => window.Visible || ++count > MaximumFrames);
			frames = count;
			Assert.True(eliminated.HasBeenEliminated);
			return window;
		}
	}
}
