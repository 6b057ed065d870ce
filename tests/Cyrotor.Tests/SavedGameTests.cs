using System;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// A game saved while it runs, and loaded as the player loads it in the game: the running game is released and the saved one launched.
	[Collection("Unity frame loop")]
	public class SavedGameTests
	{
		const int MaximumFrames = 20000;

		[Fact]
		public void AGameSavedAtItsSecondTurnLoadsAtThatTurnWithItsEmpiresInPlaceOfTheRunningOne()
		{
			string path = null;
			try
			{
				using (Definitions.ProgramRun program = new Definitions.ProgramRun())
				{
					GameClient client = program.NewSingleGame(MaximumFrames);
					Services.GetService<IEndTurnService>().TryToEndTurn();
					int frames = 0;
					PlayerLoop.Run(() => (client.Game.Turn == 1 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
					int empires = client.Game.Empires.Length;
					IGameSerializationService saves = Services.GetService<IGameSerializationService>();
					Exception failure = null;
					saves.SaveGame("Saved game", "Saved game " + Guid.NewGuid().ToString("N"), GameSaveOptions.None, saved => path = saved, exception => failure = exception);
					PlayerLoop.Run(() => path != null || failure != null || ++frames > MaximumFrames);
					Assert.Null(failure);

					saves.LoadGame(saves.RetrieveGameSaveDescriptor(path));
					PlayerLoop.Run(() => (program.Client != client && program.Client?.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
					Assert.NotSame(client, program.Client);
					Assert.IsType<GameClientState_Turn_Main>(program.Client.CurrentState);
					Assert.Equal(1, program.Client.Game.Turn);
					Assert.Equal(empires, program.Client.Game.Empires.Length);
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
