using System;
using System.Collections.Generic;
using System.Linq;
using AI;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// A game saved while it runs, and loaded as the player loads it in the game: the running game is released and the saved one launched,
	// its pirates' lairs in place and its constellation's discoverer and discovery turn kept.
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
					// A galaxy of the fleets' fixed seed, where the pirates spawn a lair near each major empire as the first turn ends.
					GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
					Services.GetService<IEndTurnService>().TryToEndTurn();
					int frames = 0;
					PlayerLoop.Run(() => (client.Game.Turn == 1 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
					int empires = client.Game.Empires.Length;
					Func<IEnumerable<(int, int)>> lairs = () => Services.GetService<IPiratesManagementService>().Lairs.Select(lair => (lair.EmpireIndex, lair.TargetEmpireIndex)).OrderBy(lair => lair.Item2);
					(int, int)[] before = lairs().ToArray();
					Assert.NotEmpty(before);
					// The player's empire reveals the whole constellation on this turn, as a quest's reveal action orders it.
					Empire discoverer = (Empire)Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
					Constellation constellation = Assert.Single(((global::Game)client.Game).Galaxy.Constellations);
					Assert.Equal(PostOrderResponse.Processed, Definitions.Post(discoverer.PlayerControllers.Server, new OrderRevealEntities(new[] { discoverer.Index }, EntityExploration.State.Revealed, constellation.GameNodes.Where(node => node.Exploration.GetState(discoverer) < EntityExploration.State.Revealed).Select(node => node.GUID).ToArray()), MaximumFrames));
					Assert.Same(discoverer, constellation.DiscoverEmpire);
					Assert.Equal(1, constellation.DiscoverTurn);
					IGameSerializationService saves = Services.GetService<IGameSerializationService>();
					Exception failure = null;
					saves.SaveGame("Saved game", "Saved game " + Guid.NewGuid().ToString("N"), GameSaveOptions.None, saved => path = saved, exception => failure = exception);
					PlayerLoop.Run(() => path != null || failure != null || ++frames > MaximumFrames);
					Assert.Null(failure);

					var errors = new List<string>();
					UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
					UnityEngine.Application.logMessageReceived += listener;
					saves.LoadGame(saves.RetrieveGameSaveDescriptor(path));
					PlayerLoop.Run(() => (program.Client != client && program.Client?.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
					UnityEngine.Application.logMessageReceived -= listener;
					Assert.NotSame(client, program.Client);
					Assert.IsType<GameClientState_Turn_Main>(program.Client.CurrentState);
					Assert.Equal(1, program.Client.Game.Turn);
					Assert.Equal(empires, program.Client.Game.Empires.Length);
					// The lairs load back as lairs, the pirates', each near the empire it was near, and no star system is corrupted.
					Assert.Equal(before, lairs());
					Assert.DoesNotContain(errors, message => message.Contains("corrupted"));
					constellation = Assert.Single(((global::Game)program.Client.Game).Galaxy.Constellations);
					Assert.Equal(discoverer.Index, constellation.DiscoverEmpire.Index);
					Assert.Equal(1, constellation.DiscoverTurn);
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
