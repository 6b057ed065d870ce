using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The turn of a single game: the player ends it, the server runs its end and the client goes on to the next one.
	[Collection("Unity frame loop")]
	public class TurnTests
	{
		const int MaximumFrames = 20000;

		[Fact]
		public void TheTurnThePlayerEndsIsRunByTheServerAndTheNextOneBegins()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				Assert.Equal(0, client.Game.Turn);

				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				int frames = 0;
				PlayerLoop.Run(() => (client.Game.Turn == 1 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				Assert.Equal(1, client.Game.Turn);
				Assert.IsType<GameClientState_Turn_Main>(client.CurrentState);
			}
		}
	}
}
