using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The pirates of a new game: their power points grow each turn to their next power level, which spawns a lair near each major
	// empire; a lair spawns a pirate fleet once the turns before the fleet spawn have run out.
	[Collection("Unity frame loop")]
	public class PiratesTests
	{
		const int MaximumFrames = 5000;
		const int Turns = 5;

		[Fact]
		public void PirateLairsAppearAndSpawnTheirFleetsOverTurns()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				PirateEmpire pirates = client.Game.EnumerablePirateEmpires.Single();
				IPiratesManagementService service = Services.GetService<IPiratesManagementService>();
				Assert.Empty(service.Lairs);

				int frames = 0;
				for (int turn = 1; turn <= Turns && !pirates.GetAgency<DepartmentOfDefense>().Fleets.Any(); turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				}

				// A lair near each major empire, each with its fleet.
				Assert.Equal(client.Game.EnumerableMajorEmpires.Select(item => item.Index), service.Lairs.Select(item => item.TargetEmpireIndex).OrderBy(index => index));
				Assert.All(service.Lairs, lair => Assert.Equal(1, lair.PirateFleetCount));
				// Each lair's fleet, at its lair, of the ship design that the power level's fleet spawn names.
				Fleet[] fleets = pirates.GetAgency<DepartmentOfDefense>().Fleets.ToArray();
				Assert.Equal(service.Lairs.Count, fleets.Length);
				Assert.All(service.Lairs, lair => Assert.Single(fleets, fleet => fleet.NodePosition.Equals(lair.NodePosition)));
				Assert.All(fleets, fleet => Assert.Equal("ShipDesignAttack01Sophons", Assert.Single(fleet.Ships).ShipDesign.DefaultName.ToString()));
			}
		}
	}
}
