using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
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
			using (new Definitions.ProgramRun())
			{
				int frames = 0;
				Func<IRuntimeService> runtime = () => Services.GetService<IRuntimeService>();
				PlayerLoop.Run(() => runtime()?.Runtime?.FiniteStateMachine.CurrentState is RuntimeState_OutGame || ++frames > MaximumFrames);

				// A new single game that starts at once, as the main menu opens it.
				runtime().Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), SessionMode.Single, true);
				Func<GameClient> client = () => (Services.GetService<ISessionService>().Session as global::Session)?.GameClient as GameClient;
				PlayerLoop.Run(() => client()?.CurrentState is GameClientState_Turn_Main || ++frames > MaximumFrames);
				Assert.IsType<GameClientState_Turn_Main>(client().CurrentState);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				IAIClientService ai = Services.GetService<IAIClientService>();
				AIClientState sleepingOrNot = ai.CurrentClientState == AIClientState.Sleeping ? AIClientState.Playing : AIClientState.Sleeping;

				PostOrderResponse? response = null;
				player.PostOrder(new OrderAIClientStateChange(sleepingOrNot), (sender, e) => response = e.Result);
				PlayerLoop.Run(() => response != null || ++frames > MaximumFrames);
				Assert.Equal(PostOrderResponse.Processed, response);
				Assert.Equal(sleepingOrNot, ai.CurrentClientState);

				// A victory that names no victory type fails the server's check: the client hears it and runs nothing.
				int turn = client().Game.Turn;
				response = null;
				player.PostOrder(new OrderAchieveVictory(new[] { player.Empire.Index }, new StaticString[0]), (sender, e) => response = e.Result);
				PlayerLoop.Run(() => response != null || ++frames > MaximumFrames);
				Assert.Equal(PostOrderResponse.PreprocessingFailure, response);
				Assert.IsType<GameClientState_Turn_Main>(client().CurrentState);
				Assert.Equal(turn, client().Game.Turn);
			}
		}
	}
}
