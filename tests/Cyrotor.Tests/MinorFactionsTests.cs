using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// A new game's minor faction: a minor empire on a starting position that the majors leave, with its home system, which the
	// player assimilates through the empire action that its diplomacy window's button posts: the system and its population join the
	// player's empire.
	[Collection("Unity frame loop")]
	public class MinorFactionsTests
	{
		const int MaximumFrames = 5000;

		[Fact]
		public void TheMinorEmpireOfANewGameIsAssimilatedWithItsHomeSystem()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				MinorEmpire minor = client.Game.EnumerableMinorEmpires.Single();
				ColonizedStarSystem system = minor.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				Assert.NotNull(system);
				int population = system.PopulationCount;
				Assert.True(population > 0);

				// The player meets the minor empire as its system's vision does once a fleet sees it (fleet moves are not in this build).
				empire.GetAgency<DepartmentOfForeignAffairs>().OnEmpireSeen(minor);
				Assert.True(DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, minor, DiplomaticAbilityDefinition.Names.IsKnown));

				EmpireDiplomaticActionDefinition definition = (EmpireDiplomaticActionDefinition)Databases.GetDatabase<EntityActionDefinition>(false).GetValue("AssimilateEmpireAction");
				EntityActionContext context = definition.BuildEntityActionContext(empire, new object[] { minor });
				Assert.True(definition.CanBeExecuted(empire, context));
				int frames = 0;
				PostOrderResponse? response = null;
				player.PostOrder(new OrderEntityAction(empire.Index, definition, empire, context), (sender, e) => response = e.Result);
				DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
				PlayerLoop.Run(() => (response != null && interior.ColonizedStarSystems.Any(item => item.Node == system.Node)) || ++frames > MaximumFrames);
				Assert.Equal(PostOrderResponse.Processed, response);
				ColonizedStarSystem assimilated = interior.ColonizedStarSystems.Single(item => item.Node == system.Node);
				Assert.Equal(population, assimilated.PopulationCount);
				Assert.Equal(MinorEmpireOwnershipType.Integration, minor.OwnershipType);
				Assert.Null(minor.GetAgency<DepartmentOfTheInterior>().HomeSystem);
			}
		}
	}
}
