using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// A star system's discovery: the first click on a system that the player's fleet has newly explored plays its discovery
	// sequence, whose labels show its focused planet, and marks it discovered; a second click zooms on it.
	[Collection("Unity frame loop")]
	public class SystemDiscoveryTests
	{
		const int MaximumFrames = 20000;
		const int OrderFrames = 600;
		const int Turns = 4;

		[Fact]
		public void TheFirstClickOnANewlyExploredSystemPlaysItsDiscoveryAndTheSecondZoomsOnIt()
		{
			using (Definitions.MissingDataErrors missing = new Definitions.MissingDataErrors())
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
				UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
				UnityEngine.Application.logMessageReceived += listener;
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				Fleet fleet = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Fleets);
				// The nearest neighbouring system that no empire holds, of three planets (the discovery sequence's), which the starting
				// fleet, sent there, explores.
				StarSystemNode target = fleet.GetGameNode().GetNeighbours(empire).OfType<StarSystemNode>().Where(node => !node.Planets.Any(item => item.IsColonized))
					.OrderBy(node => (node.GalaxyPosition - fleet.GetGameNode().GalaxyPosition).Magnitude).First();
				Assert.Equal(3, target.Planets.Count);
				FleetsTests.Send(fleet, target);
				int frames = 0;
				for (int turn = client.Game.Turn + 1; turn <= Turns && fleet.Position.NodePosition != target.NodePosition; turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					PlayerLoop.Run(() => Definitions.TurnBegun(client, turn) || ++frames > MaximumFrames);
				}
				Assert.True(target.Exploration.GetState(empire) >= EntityExploration.State.Explored);
				Assert.False(target.DiscoveryStatuses[empire.Index]);

				// The player clicks the system with the galaxy cursor: the discovery level plays its sequence, its labels show the
				// planet that the sequence focuses, and the system is discovered; at the sequence's end the view is back on the overview.
				GalaxyView view = (GalaxyView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
				Click(target);
				PlayerLoop.Run(() => view.GalaxyViewLevelCurrent is GalaxyViewLevel_SystemDiscovery || ++frames > MaximumFrames);
				Assert.IsType<GalaxyViewLevel_SystemDiscovery>(view.GalaxyViewLevelCurrent);
				PlanetLabelsWindow_SystemDiscovery labels = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemDiscovery>();
				PlayerLoop.Run(() => (labels.Visible && labels.PlanetLabel.Planet != null) || ++frames > MaximumFrames);
				Assert.True(labels.Visible);
				Assert.Same(target.Planets[0], labels.PlanetLabel.Planet);
				PlayerLoop.Run(() => target.DiscoveryStatuses[empire.Index] || ++frames > MaximumFrames);
				Assert.True(target.DiscoveryStatuses[empire.Index]);
				PlayerLoop.Run(() => view.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview || ++frames > MaximumFrames);
				Assert.IsType<GalaxyViewLevel_GalaxyOverview>(view.GalaxyViewLevelCurrent);

				// A second click zooms on the system, whose orbital planet labels show.
				FleetsTests.Label(target, target.Planets[0]);
				Assert.IsType<GalaxyViewLevel_GalaxyOverview>(view.GalaxyViewLevelCurrent);
				Assert.False(labels.Visible);
				// No error is logged on the way, and no window, score event or notification element is missing.
				UnityEngine.Application.logMessageReceived -= listener;
				Assert.Empty(errors);
				Assert.Empty(missing.Errors);
			}
		}

		// The node's star system clicked with the galaxy cursor.
		internal static void Click(StarSystemNode node)
		{
			Cyrotor.Unity.View.ICursor cursor = Assert.IsAssignableFrom<GalaxyCursor>(Services.GetService<Cyrotor.Unity.View.ICursorService>().CurrentCursor);
			cursor.OnCursorClick(Cyrotor.Unity.Input.Input.MouseButton.Left,
				new Cyrotor.Unity.View.CursorTarget[] { Object.FindObjectsOfType<GalaxyStarSystemCursorTarget>().Single(item => item.GalaxyStarSystem.StarSystemNode == node) });
		}
	}
}
