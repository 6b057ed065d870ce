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
		// The scan view in the home system's management view, then on its home planet's screen: the system's window describes its
		// neighbours, and the planet's window shows the planet's stats, a category on each side (the window's GUI element), each line
		// with its title and its value from the planet type's base stats: the orbital period in days, drawn in its range and tripled
		// at each orbit, the fixed number of moons, the gravity drawn in its range, and the atmosphere's shares, the least folded into
		// the other components.
		[Fact]
		public void TheScanLabelNamesEachViewsScanViewAndTheScanButtonDescribesTheHomeSystemsNeighboursThenThePlanetsStatsByCategoryOnEachSide()
		{
			var errors = new System.Collections.Generic.List<string>();
			var warnings = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log) (type == LogType.Warning ? warnings : errors).Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			try
			{
				program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				ColonizedStarSystem home = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				Planet homePlanet = home.Node.GetPlanetWithTag(StarSystemNode.HomePlanetTag);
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
				GalaxyView view = (GalaxyView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
				PlayerLoop.Run(() => view.GalaxyViewLevelCurrent is GalaxyViewLevel_SystemManagement || ++frames > MaximumFrames);
				Await("%StarSystemManagementScanViewTitle");
				// The system's scan window describes its neighbours.
				StarSystemManagementScanViewWindow management = Gui.GuiService.GetWindow<StarSystemManagementScanViewWindow>();
				GameOverlayWindow overlay = Gui.GuiService.GetWindow<GameOverlayWindow>();
				overlay.SendMessage("OnTitleScanCb", null);
				frames = 0;
				PlayerLoop.Run(() => (management.Visible && management.NeighborsCountLabel.Text != "") || ++frames > ViewFrames);
				Assert.Matches("^Neighbours: [0-9]+ colonised of [0-9]+$", management.NeighborsCountLabel.Text);
				overlay.SendMessage("OnTitleScanCb", null);
				PlayerLoop.Run(() => !management.Visible || ++frames > ViewFrames);
				PlanetScreenTests.ClickPlanet(homePlanet);
				Await("%PlanetScanViewTitle");
				PlanetScanViewWindow window = Gui.GuiService.GetWindow<PlanetScanViewWindow>();
				overlay.SendMessage("OnTitleScanCb", null);
				frames = 0;
				PlayerLoop.Run(() => window.Visible || ++frames > ViewFrames);
				Assert.True(window.Visible);
				Assert.Same(homePlanet, window.Planet);
				PlanetStatLine[] Lines(AgeTransform table, string category)
				{
					PlanetStatsCategoryItem item = Assert.Single(table.GetChildren<PlanetStatsCategoryItem>(), child => child.AgeTransform.Visible);
					Assert.Equal(category, Gui.Localize(item.Title.Text));
					return item.StatLinesTable.GetChildren<PlanetStatLine>().Where(line => line.AgeTransform.Visible).ToArray();
				}
				PlanetStatLine[] lines = Lines(window.PlanetStatsCategoryItemsTableLeft, "Orbit").Concat(Lines(window.PlanetStatsCategoryItemsTableRight, "Surface")).ToArray();
				Assert.Equal(new[] { "Orbital period", "Moons", "Gravity", "Atmosphere" }, lines.Select(line => Gui.Localize(line.Title.Text)));
				Assert.Equal(new[] { "days", "", "g", "" }, lines.Select(line => line.Unit.Text));
				Assert.InRange(float.Parse(lines[0].Value.Text, System.Globalization.CultureInfo.CurrentCulture), 300f * Mathf.Pow(3f, homePlanet.Orbit), 400f * Mathf.Pow(3f, homePlanet.Orbit));
				Assert.Equal("1", lines[1].Value.Text);
				Assert.InRange(float.Parse(lines[2].Value.Text, System.Globalization.CultureInfo.CurrentCulture), 0.8f, 1.2f);
				Assert.Equal("Nitrogen\nOxygen\nOther components", lines[3].DetailTitle.Text);
				Assert.Equal(3, lines[3].Value.Text.Split('%').Length - 1);
				Assert.DoesNotContain(warnings, message => message.Contains("LayerDescriptorCurrent is null") || message.Contains("layer descriptor"));
				Assert.Equal(new[] { "(Default) Gamesight API Key is invalid" }, errors);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}

		// A later turn, a hero recruited at the academy and assigned to the home system through its hero side panel: in the home system's
		// management view the scan window shows the hero panel and labels the planets; in the galaxy overview its info panel shows the home
		// system with its rank histogram over the turns.
		[Fact]
		public void AtALaterTurnTheScanViewShowsTheHomeSystemsHeroPanelAndPlanetsAndInTheOverviewItsRankHistogram()
		{
			var errors = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			try
			{
				GameClient client = program.NewSingleGame(MaximumFrames, 5);
				Empire empire = Gui.PlayerEmpire;
				ColonizedStarSystem home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				DepartmentOfEducation education = empire.GetAgency<DepartmentOfEducation>();
				// The empire's vision (the layer that a fleet's sight gives) makes the academy and another major's home system known.
				((global::Game)client.Game).Academy.WorldAcademy.Visibility.SetLayer(empire, EntityVisibility.Layer.Known);
				Services.GetService<IColonizedStarSystemRepositoryService>().GetValues().First(system => system.Empire != empire && system.Empire is MajorEmpire)
					.Node.Visibility.SetLayer(empire, EntityVisibility.Layer.Known);
				ResearchTests.EndTurn(client, 1);
				ResearchTests.EndTurn(client, 2);
				HeroRecruitmentNotificationWindow offer = Gui.GuiService.GetWindow<HeroRecruitmentNotificationWindow>();
				int frames = 0;
				PlayerLoop.Run(() => offer.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				offer.HeroCardsTable.GetChildren<HeroDetailedCard>(true).First(item => item.GuiHero != null).SendMessage("OnSwitchCb", null);
				offer.SendMessage("OnValidateCb", null);
				frames = 0;
				PlayerLoop.Run(() => education.ActiveHeroes.Count != 0 || ++frames > ViewFrames);
				Hero hero = Assert.Single(education.ActiveHeroes);
				// The home system's management view: its hero side panel's assign button, the hero's card in the selection window.
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(home.Node.GUID);
				ColonyHeroSidePanel systemHero = Gui.GuiService.GetWindow<SidePanelsWindow>().GetComponentsInChildren<ColonyHeroSidePanel>(true).Single();
				PlayerLoop.Run(() => (systemHero.Visible && systemHero.AssignButton.Enable) || ++frames > MaximumFrames);
				systemHero.SendMessage("OnAssignCb");
				HeroSelectionModalWindow selection = Gui.GuiService.GetWindow<HeroSelectionModalWindow>();
				PlayerLoop.RunFrame();
				Assert.Single(selection.HeroCardsTable.GetChildren<HeroDetailedCard>(true), item => item.GuiHero?.Hero == hero).SendMessage("OnSwitchCb", null);
				selection.SendMessage("OnValidateCb", null);
				frames = 0;
				PlayerLoop.Run(() => hero.IsAssigned || ++frames > ViewFrames);
				Assert.Equal(home, hero.Role.Assignation);
				ResearchTests.EndTurn(client, 3);

				GameOverlayWindow overlay = Gui.GuiService.GetWindow<GameOverlayWindow>();
				StarSystemManagementScanViewWindow management = Gui.GuiService.GetWindow<StarSystemManagementScanViewWindow>();
				overlay.SendMessage("OnTitleScanCb", null);
				frames = 0;
				PlayerLoop.Run(() => management.Visible || ++frames > ViewFrames);
				Assert.True(management.HeroPanel.Visible);
				Assert.Equal(home.Node.Planets, management.PlanetLabelsGroup.GetComponentsInChildren<PlanetLabel_SystemManagementScanView>().Select(label => label.Planet));
				overlay.SendMessage("OnTitleScanCb", null);
				frames = 0;
				PlayerLoop.Run(() => !management.Visible || ++frames > ViewFrames);
				// Back to the galaxy (the system screen's close), the overview's scan window shows the home system's rank histogram.
				Gui.GuiService.GetWindow<StarSystemScreen>().SendMessage("OnTitleCloseCb", null);
				GalaxyView view = (GalaxyView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
				PlayerLoop.Run(() => view.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview || ++frames > MaximumFrames);
				StarSystemOverviewScanViewWindow overview = Gui.GuiService.GetWindow<StarSystemOverviewScanViewWindow>();
				overlay.SendMessage("OnTitleScanCb", null);
				frames = 0;
				PlayerLoop.Run(() => (overview.Visible && overview.InfoPanel.Visible) || ++frames > ViewFrames);
				Assert.Equal(home.LocalizedName, overview.InfoPanel.SystemNameLabel.Text);
				// Its histogram: the turns, and the colonies that the empire knew at each turn's end (the two), level.
				ScanViewSystemGlobalRankHistogram histogram = overview.InfoPanel.GlobalRankHistogram;
				Assert.True(histogram.AgeTransform.Visible);
				Assert.Equal(3f, histogram.AbscisseAxis.MaxValue);
				Assert.All(histogram.KnownEmpiresHistogram.Points.Take(4), point => Assert.Equal(0f, point.y));
				Assert.Equal(new[] { "(Default) Gamesight API Key is invalid" }, errors);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}

		// From the first turn on, the overview's scan window shows the home system's rank histogram: its turns' axis marks the game's
		// start and the turn, the marks lying on the axis' ends.
		[Fact]
		public void AtTheFirstTurnTheOverviewsRankHistogramChartsTheTurn()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames, 5);
				Empire empire = Gui.PlayerEmpire;
				// Another major's home system known, the histogram has the two colonies to chart.
				Services.GetService<IColonizedStarSystemRepositoryService>().GetValues().First(system => system.Empire != empire && system.Empire is MajorEmpire)
					.Node.Visibility.SetLayer(empire, EntityVisibility.Layer.Known);
				ResearchTests.EndTurn(client, 1);
				GameOverlayWindow overlay = Gui.GuiService.GetWindow<GameOverlayWindow>();
				StarSystemOverviewScanViewWindow overview = Gui.GuiService.GetWindow<StarSystemOverviewScanViewWindow>();
				overlay.SendMessage("OnTitleScanCb", null);
				int frames = 0;
				PlayerLoop.Run(() => (overview.Visible && overview.InfoPanel.Visible) || ++frames > ViewFrames);
				ScanViewSystemGlobalRankHistogram histogram = overview.InfoPanel.GlobalRankHistogram;
				Assert.True(histogram.AgeTransform.Visible);
				Assert.Equal(new[] { 0f, 1f }, new[] { histogram.AbscisseAxis.MinValue, histogram.AbscisseAxis.MaxValue });
			}
		}
	}
}
