using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Construction: the player focuses the home system, queues an improvement from the star system screen's list, and its system's
	// production builds it over the turns that follow; the improvement then stands in the system and adds to its production.
	[Collection("Unity frame loop")]
	public class ConstructionTests
	{
		const int MaximumFrames = 20000;
		// The frames that the view or an order takes at most, from the player's act to its result.
		const int OrderFrames = 600;

		[Fact]
		public void AnImprovementQueuedFromTheStarSystemScreenIsBuiltAndAddsToTheSystemsProduction()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				ColonizedStarSystem home = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				ConstructionQueue queue = Gui.PlayerEmpire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(home);
				float production = home.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(home.Node.GUID);
				StarSystemScreen screen = Gui.GuiService.GetWindow<StarSystemScreen>();
				int frames = 0;
				PlayerLoop.Run(() => screen.Visible || ++frames > OrderFrames);

				StarSystemConstructibleItem factory = screen.GetComponentsInChildren<StarSystemConstructibleItem>()
					.Single(item => item.GuiConstructible != null && item.GuiConstructible.Name.ToString() == "StarSystemImprovementFactory");
				factory.SendMessage("OnClickCb", null);
				frames = 0;
				PlayerLoop.Run(() => queue.Length > 0 || ++frames > OrderFrames);
				Assert.Equal("StarSystemImprovementFactory", queue.Peek().ConstructibleElement.Name.ToString());

				for (int turn = 1; turn <= 2; turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					frames = 0;
					PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				}
				Assert.Equal(0, queue.Length);
				StarSystemImprovement built = Assert.Single(home.StarSystemImprovements);
				Assert.Equal("StarSystemImprovementFactory", built.StarSystemImprovementDefinition.Name.ToString());
				Assert.Equal(production + 2f, home.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction));
			}
		}
	}
}
