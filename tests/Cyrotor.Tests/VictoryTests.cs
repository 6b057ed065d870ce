using System.Linq;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Victory and defeat: an empire marked for elimination (as a quest's action marks it) is eliminated as the turn ends, the last
	// major empire standing wins (VictoryMilitary), and the victory window tells the player the outcome; its score screen ends the
	// game on the victory screen, whose graphs chart the turns' figures and whose empires' toggles show each one's rank, and the journal
	// of the main menu lists the finished game.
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
				// The rival is eliminated as the third turn ends, so the screen has turns to chart.
				VictoryAchievedModalWindow window = EndTheGameByElimination(program, 1, 2, ref frames);
				Assert.True(((MajorEmpire)Gui.PlayerEmpire).HasAchievedVictory("VictoryMilitary"));
				Assert.Equal("Victory", window.OutcomeTitle.Text);

				window.SendMessage("OnScoreScreenCb");
				VictoryScreen screen = Gui.GuiService.GetWindow<VictoryScreen>();
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				VictoryScreenScoresPanel scores = (VictoryScreenScoresPanel)screen.Panels[1];
				Assert.True(scores.AgeTransform.Visible);
				Assert.Equal("Victory", scores.ScoresScreenTitle.Text);
				Assert.Equal("First", scores.RankLabel.Text);
				Assert.Equal("Your Sophon empire has won the game.", scores.LoreResumeLabel.Text);
				// The graphs: a line an empire through the turns, a toggle a figure of the screen's statistics, each with its title.
				Assert.True(scores.Graphs.HistorySection.Visible);
				VictoryScreenGraph[] graphs = scores.Graphs.GraphsGroup.GetChildren<VictoryScreenGraph>(true).ToArray();
				Assert.Equal(2, graphs.Length);
				Assert.All(graphs, graph => Assert.Equal(3, graph.Polyline.Points.Length));
				VictoryScreenFigureToggle[] figures = scores.Graphs.FigureTogglesTable.GetChildren<VictoryScreenFigureToggle>(true).ToArray();
				Assert.Equal(new[] { "Money", "Research" }, figures.Select(toggle => toggle.Label.Text));
				// A figure's toggle, clicked, is the one that the graphs chart.
				figures[1].Toggle.OnSwitchObject.SendMessage(figures[1].Toggle.OnSwitchMethod, figures[1].Toggle.gameObject);
				Assert.Equal(1, scores.Graphs.FigureSelector.CurrentSelection);
				Assert.True(figures[1].Toggle.State && !figures[0].Toggle.State);
				// The rival's toggle, clicked, shows the rival's title, rank and lore.
				VictoryScreenEmpireToggle rival = scores.EmpireRadioGroup.TogglesTable.GetChildren<VictoryScreenEmpireToggle>(true)[1];
				AgeControlToggle rivalToggle = rival.GetComponent<AgeControlToggle>();
				rivalToggle.OnSwitchObject.SendMessage(rivalToggle.OnSwitchMethod, rival.gameObject);
				Assert.Equal(new[] { "Defeated", "Second", "The Sophon empire was defeated." }, new[] { scores.ScoresScreenTitle.Text, scores.RankLabel.Text, scores.LoreResumeLabel.Text });
				// No raw localization key on the screen: the difficulty and the empires' names.
				Assert.DoesNotContain("%", scores.DifficultyLabel.Text);
				Assert.All(scores.EmpireRadioGroup.TogglesTable.GetChildren<VictoryScreenEmpireToggle>(true).Where(toggle => toggle.AgeTransform.Visible), toggle => Assert.DoesNotContain("%", toggle.Label.Text));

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
				VictoryAchievedModalWindow window = EndTheGameByElimination(program, 0, 0, ref frames);
				Assert.True(Gui.PlayerEmpire.HasBeenEliminated);
				Assert.Equal("Defeat", window.OutcomeTitle.Text);
			}
		}

		// A new single game, played for the turns given, whose major empire of that index is marked for elimination, its turn ended:
		// the victory window shown.
		private static VictoryAchievedModalWindow EndTheGameByElimination(Definitions.ProgramRun program, int index, int turns, ref int frames)
		{
			GameClient client = program.NewSingleGame(MaximumFrames);
			for (int turn = 1; turn <= turns; turn++)
			{
				Assert.True(Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>().TryToEndTurn());
				int count = frames;
				PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++count > MaximumFrames);
				frames = count;
			}
			MajorEmpire eliminated = client.Game.Empires.OfType<MajorEmpire>().ElementAt(index);
			Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(new OrderMarkEmpireForElimination(eliminated.Index));
			VictoryAchievedModalWindow window = Gui.GuiService.GetWindow<VictoryAchievedModalWindow>();
			Assert.True(Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>().TryToEndTurn());
			int last = frames;
			PlayerLoop.Run(() => window.Visible || ++last > MaximumFrames);
			frames = last;
			Assert.True(eliminated.HasBeenEliminated);
			return window;
		}
	}
}
