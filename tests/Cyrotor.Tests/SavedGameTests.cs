using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// A game saved while it runs, loaded from the main menu of a new run of the program, as the player loads it.
	[Collection("Unity frame loop")]
	public class SavedGameTests
	{
		const int MaximumFrames = 20000;

		[Fact]
		public void AGameSavedAtItsSecondTurnLoadsAtThatTurnWithItsEmpires()
		{
			string path = null;
			int empires = 0;
			try
			{
				using (Definitions.ProgramRun program = new Definitions.ProgramRun())
				{
					GameClient client = program.NewSingleGame(MaximumFrames);
					Services.GetService<IEndTurnService>().TryToEndTurn();
					int frames = 0;
					PlayerLoop.Run(() => (client.Game.Turn == 1 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
					empires = client.Game.Empires.Length;
					Exception failure = null;
					Services.GetService<IGameSerializationService>().SaveGame("Saved game", "Saved game " + Guid.NewGuid().ToString("N"), GameSaveOptions.None, saved => path = saved, exception => failure = exception);
					PlayerLoop.Run(() => path != null || failure != null || ++frames > MaximumFrames);
					Assert.Null(failure);
				}

				using (new Definitions.ProgramRun())
				{
					int frames = 0;
					Func<IRuntimeService> runtime = () => Services.GetService<IRuntimeService>();
					PlayerLoop.Run(() => runtime()?.Runtime?.FiniteStateMachine.CurrentState is RuntimeState_OutGame || ++frames > MaximumFrames);
					IGameSerializationService saves = Services.GetService<IGameSerializationService>();
					saves.LoadGame(saves.RetrieveGameSaveDescriptor(path));
					Func<GameClient> client = () => (Services.GetService<ISessionService>().Session as global::Session)?.GameClient as GameClient;
					PlayerLoop.Run(() => client()?.CurrentState is GameClientState_Turn_Main || ++frames > MaximumFrames);
					Assert.IsType<GameClientState_Turn_Main>(client().CurrentState);
					Assert.Equal(1, client().Game.Turn);
					Assert.Equal(empires, client().Game.Empires.Length);
				}
			}
			finally
			{
				if (path != null)
				{
					System.IO.File.Delete(path);
				}
			}
		}
	}
}
