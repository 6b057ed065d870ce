/*
 * Starts a full single-player run, ends two turns through the end-turn service, and checks that
 * the statistics manager holds a per-turn snapshot of each major empire's figures. The frame loop
 * is stepped until each new turn has begun, with one frame cap shared across both turns so that a
 * stalled game fails instead of hanging.
 */
using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The game's statistics: each turn's snapshot records each major empire's figures (Public/Simulation/GameStatisticDefinitions.xml).
	[Collection("Unity frame loop")]
	public class StatisticsTests
	{
		const int MaximumFrames = 20000;

		[Fact]
		public void AfterTwoTurnsTheStatisticsHoldEachEmpiresFiguresForEachTurn()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				int frames = 0;
				for (int turn = 1; turn <= 2; turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					// The loop waits until the client is back in its main turn state, not only
					// until the turn number changes, and counting frames in the condition enforces
					// the cap.
					PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
					Assert.Equal(turn, client.Game.Turn);
				}

				IGameStatisticsManagementService statistics = Services.GetService<IGameStatisticsManagementService>();
				Assert.Equal(new[] { "EmpireMoney", "EmpireResearch", "KnownSystemCount" }, statistics.EmpireStatDefinitions.ConvertAll(definition => definition.Name.ToString()));
				// After two turns end, the snapshots are for turns 0 and 1; the loop below
				// rebuilds their names through TurnSnapshotId with string.Format.
				Assert.Equal(new[] { "Turn #0", "Turn #1" }, statistics.Snapshot.Snapshots.Select(snapshot => snapshot.Name));
				for (int turn = 0; turn < 2; turn++)
				{
					Snapshot turnSnapshot;
					Assert.True(statistics.Snapshot.TryGetSnapshot(string.Format(GameStatisticsManager.TurnSnapshotId, turn), out turnSnapshot));
					foreach (MajorEmpire empire in client.Game.Empires.OfType<MajorEmpire>())
					{
						Snapshot empireSnapshot;
						float value;
						Assert.True(turnSnapshot.TryGetSnapshot(empire.Name, out empireSnapshot));
						Assert.True(empireSnapshot.TryRead("EmpireMoney", out value));
						Assert.True(empireSnapshot.TryRead("EmpireResearch", out value));
					}
				}
			}
		}
	}
}
