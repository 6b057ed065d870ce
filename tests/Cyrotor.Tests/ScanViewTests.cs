using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The scan view, which the top title's scan button toggles: in the galaxy overview its system window binds its info panel to the
	// colonised system at the screen's centre, in a system's management view its window labels the system's planets; toggled off, no
	// scan window stays.
	[Collection("Unity frame loop")]
	public class ScanViewTests
	{
		const int MaximumFrames = 20000;
		// The frames that the view takes at most, from the player's click to its result.
		const int ViewFrames = 600;

		[Fact]
		public void TheScanButtonShowsTheHomeSystemsScanViewInTheOverviewAndItsPlanetsInItsManagementViewThenHidesThem()
		{
			var errors = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			try
			{
				program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				ColonizedStarSystem home = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				int frames = 0;
				PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
				GameOverlayWindow overlay = Gui.GuiService.GetWindow<GameOverlayWindow>();
				GuiWindow[] scanWindows = { Gui.GuiService.GetWindow<DiplomacyScanViewWindow>(), Gui.GuiService.GetWindow<TradeScanViewWindow>(),
					Gui.GuiService.GetWindow<EconomyScanViewWindow>(), Gui.GuiService.GetWindow<StarSystemOverviewScanViewWindow>(),
					Gui.GuiService.GetWindow<ScanNodeLabelsWindow>(), Gui.GuiService.GetWindow<StarSystemManagementScanViewWindow>() };
				void ToggleOff()
				{
					overlay.SendMessage("OnTitleScanCb", null);
					frames = 0;
					PlayerLoop.Run(() => !scanWindows.Any(window => window.Visible) || ++frames > ViewFrames);
					Assert.DoesNotContain(scanWindows, window => window.Visible);
				}
				// The camera on the home system, as a new game starts: the overview's system window shows its info panel for it.
				StarSystemOverviewScanViewWindow overview = Gui.GuiService.GetWindow<StarSystemOverviewScanViewWindow>();
				overlay.SendMessage("OnTitleScanCb", null);
				PlayerLoop.Run(() => (overview.Visible && overview.InfoPanel.Visible) || ++frames > ViewFrames);
				Assert.True(overview.InfoPanel.Visible);
				Assert.Equal(home.LocalizedName, overview.InfoPanel.SystemNameLabel.Text);
				ToggleOff();
				// In the home system's management view, its window labels each of the system's planets.
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(home.Node.GUID);
				GalaxyView view = (GalaxyView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
				PlayerLoop.Run(() => view.GalaxyViewLevelCurrent is GalaxyViewLevel_SystemManagement || ++frames > MaximumFrames);
				StarSystemManagementScanViewWindow management = Gui.GuiService.GetWindow<StarSystemManagementScanViewWindow>();
				overlay.SendMessage("OnTitleScanCb", null);
				frames = 0;
				PlayerLoop.Run(() => management.Visible || ++frames > ViewFrames);
				Assert.True(management.Visible);
				Assert.Equal(home.Node.Planets, management.PlanetLabelsGroup.GetComponentsInChildren<PlanetLabel_SystemManagementScanView>().Select(label => label.Planet));
				ToggleOff();
				Assert.Equal(new[] { "(Default) Gamesight API Key is invalid" }, errors);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}

		// The top title's scan label names the scan view of the galaxy view's layer: the overview's (its camera over the galaxy's
		// systems, as a new game starts), the home system's management view's and its home planet's screen's; no layer is missing.
		[Fact]
		public void TheTopTitlesScanLabelNamesTheScanViewOfTheOverviewTheSystemAndThePlanet()
		{
			var messages = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log) messages.Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			try
			{
				program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				ColonizedStarSystem home = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				int frames = 0;
				PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
				AgePrimitiveLabel label = Gui.GuiService.GetWindow<GameOverlayWindow>().TopTitlePanel.ScanLabel;
				void Await(string title)
				{
					frames = 0;
					PlayerLoop.Run(() => label.Text == title || ++frames > ViewFrames);
					Assert.Equal(title, label.Text);
				}
				Await("%EconomyScanViewTitle");
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(home.Node.GUID);
				Await("%StarSystemManagementScanViewTitle");
				Object.FindObjectsOfType<GalaxyPlanetCursorTarget>().Single(item => item.GalaxyPlanet.Planet == home.Node.GetPlanetWithTag(StarSystemNode.HomePlanetTag))
					.SendMessage("OnCursorClick", Cyrotor.Unity.Input.Input.MouseButton.Left);
				Await("%PlanetScanViewTitle");
				Assert.DoesNotContain(messages, message => message.Contains("LayerDescriptorCurrent is null") || message.Contains("layer descriptor"));
				Assert.Single(messages, message => message.StartsWith("(Default) Gamesight"));
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}
	}
}
