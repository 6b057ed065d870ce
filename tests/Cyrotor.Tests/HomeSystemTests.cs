using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// A new game's empires on their home systems: the generator places the galaxy's planets, each home system's home planet
	// among them, and each major empire colonises its home, with its population on the home planet; the player focuses the home
	// system, and the star system screen shows it.
	[Collection("Unity frame loop")]
	public class HomeSystemTests
	{
		const int MaximumFrames = 20000;
		// The frames that the galaxy view takes at most to change its level and show its screen.
		const int ViewFrames = 600;

		[Fact]
		public void EachEmpireStartsOnItsColonisedHomePlanetWithItsPopulation()
		{
			var errors = new List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			try
			{
				using (Definitions.ProgramRun program = new Definitions.ProgramRun())
				{
					GameClient client = program.NewSingleGame(MaximumFrames);
					MajorEmpire[] majors = client.Game.Empires.OfType<MajorEmpire>().ToArray();
					Assert.NotEmpty(majors);
					foreach (MajorEmpire empire in majors)
					{
						DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
						Planet homePlanet = interior.HomeSystemNode.GetPlanetWithTag(StarSystemNode.HomePlanetTag);
						Assert.Same(interior.HomeSystem, homePlanet.ColonizedPlanet.ColonizedStarSystem);
						Assert.True(homePlanet.ColonizedPlanet.PopulationCount > 0);
					}

					// The player focuses the home system: the star system screen shows it.
					DepartmentOfTheInterior player = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
					Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(player.HomeSystemNode.GUID);
					StarSystemScreen screen = Gui.GuiService.GetWindow<StarSystemScreen>();
					int frames = 0;
					PlayerLoop.Run(() => (screen.Visible && screen.StarSystemNode != null) || ++frames > ViewFrames);
					Assert.True(screen.Visible);
					Assert.Same(player.HomeSystemNode, screen.StarSystemNode);

					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					frames = 0;
					PlayerLoop.Run(() => (client.Game.Turn == 1 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
					Assert.Equal(1, client.Game.Turn);
					// A turn ends with no error but Gamesight's.
					Assert.Equal(new[] { "(Default) Gamesight API Key is invalid" }, errors);
				}
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}

		// On the galaxy a planet revolves about its star at 1 / distance^1.5 degrees a second, times its system's multiplier: the
		// prefab's 2.5 times its sun's, or times 1 without a sun, as here.
		[Fact]
		public void APlanetRevolvesAtItsSystemsSpeed()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				program.NewSingleGame(MaximumFrames);
				GalaxyPlanet planet = Object.FindObjectsOfType<GalaxyPlanet>().First(item => item.PlayRevolutionAnimation);
				Transform orbit = planet.transform.parent;
				Quaternion start = orbit.localRotation;
				float expected = 0f;
				for (int frame = 0; frame < 60; frame++)
				{
					PlayerLoop.RunFrame();
					expected += 2.5f / Mathf.Pow(planet.OrbitDistance, 1.5f) * Time.deltaTime;
				}
				Assert.InRange(Quaternion.Angle(start, orbit.localRotation), expected * 0.95f, expected * 1.05f);
			}
		}
	}
}
