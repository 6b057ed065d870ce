using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The AI players of a new game: the game settings' second competitor is an AI major empire, whose turns the AI
	// module, loaded through the runtime's AI plugin and AIManager, begins and ends with the game's.
	[Collection("Unity frame loop")]
	public class AIPlayersTests
	{
		const int MaximumFrames = 20000;

		[Fact]
		public void ANewGamesAIEmpireTakesItsTurnsThroughTheAIModule()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				MajorEmpire[] majors = client.Game.Empires.OfType<MajorEmpire>().ToArray();
				Assert.Equal(new[] { false, true }, majors.Select(empire => empire.IsControlledByAI));
				// The AI empire, as the player's, starts on its colonised home system.
				Assert.All(majors, empire => Assert.NotNull(empire.GetAgency<DepartmentOfTheInterior>().HomeSystem));

				IAIService ai = Services.GetService<IAIService>();
				for (int turn = 1; turn <= 3; turn++)
				{
					// The module began the AI's turn; the game's turn ends only once the module has ended it.
					Assert.Equal(AIState.Running, ai.CurrentState);
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					int frames = 0;
					PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
					Assert.Equal(turn, client.Game.Turn);
				}
				Assert.Equal(AIState.Running, ai.CurrentState);
			}
		}
	}
}
