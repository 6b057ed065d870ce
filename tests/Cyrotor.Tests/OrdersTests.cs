using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The orders of a single game, whose game server and game client live in the program's process: the player's order
	// goes to the server, which checks it and hands it back to the client, which runs it.
	[Collection("Unity frame loop")]
	public class OrdersTests
	{
		const int MaximumFrames = 20000;

		[Fact]
		public void AnOrderThePlayerPostsRunsThroughTheServerAndOneTheServerRefusesChangesNothing()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				Assert.IsType<GameClientState_Turn_Main>(client.CurrentState);
				int frames = 0;
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				IAIClientService ai = Services.GetService<IAIClientService>();
				AIClientState sleepingOrNot = ai.CurrentClientState == AIClientState.Sleeping ? AIClientState.Playing : AIClientState.Sleeping;

				PostOrderResponse? response = null;
				player.PostOrder(new OrderAIClientStateChange(sleepingOrNot), (sender, e) => response = e.Result);
				PlayerLoop.Run(() => response != null || ++frames > MaximumFrames);
				Assert.Equal(PostOrderResponse.Processed, response);
				Assert.Equal(sleepingOrNot, ai.CurrentClientState);

				// A victory that names no victory type fails the server's check: the client hears it and runs nothing.
				int turn = client.Game.Turn;
				response = null;
				player.PostOrder(new OrderAchieveVictory(new[] { player.Empire.Index }, new StaticString[0]), (sender, e) => response = e.Result);
				PlayerLoop.Run(() => response != null || ++frames > MaximumFrames);
				Assert.Equal(PostOrderResponse.PreprocessingFailure, response);
				Assert.IsType<GameClientState_Turn_Main>(client.CurrentState);
				Assert.Equal(turn, client.Game.Turn);
			}
		}
	}
}
