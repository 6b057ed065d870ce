/*
 * Drives a whole single-player game through the real GUI and order system, acting as the player
 * would: a step either posts an order or calls a widget's handler through Unity's SendMessage,
 * then runs frames with PlayerLoop.Run until the expected state appears. Every wait has the form
 * condition || ++frames > cap, so a state that never comes ends the wait at the cap, and the
 * assertion after it then fails instead of the run hanging. frames is reset to zero before most
 * waits. Being in the "Unity frame loop" collection keeps these facts from running in parallel
 * with the other classes in it, which drive the same frame loop and the static Gui and Services.
 */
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
		/// <summary>
		/// Cap for the longer waits, which span a game start or a whole turn end rather than a
		/// single order.
		/// </summary>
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
				// Production is read before anything is queued; the end checks that it rose by
				// exactly 2 once the factory stands.
				float production = home.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(home.Node.GUID);
				StarSystemScreen screen = Gui.GuiService.GetWindow<StarSystemScreen>();
				int frames = 0;
				// Because of ||, frames grows only on frames where the screen is not yet visible,
				// so the wait stops at the first visible frame or after 600 hidden ones.
				PlayerLoop.Run(() => screen.Visible || ++frames > OrderFrames);

				// Single throws unless exactly one item in the list carries the factory's name, so
				// a missing or doubled entry fails here.
				StarSystemConstructibleItem factory = screen.GetComponentsInChildren<StarSystemConstructibleItem>()
					.Single(item => item.GuiConstructible != null && item.GuiConstructible.Name.ToString() == "StarSystemImprovementFactory");
				// SendMessage calls OnClickCb on the item's components as a click would, and that
				// queues the factory.
				factory.SendMessage("OnClickCb", null);
				frames = 0;
				PlayerLoop.Run(() => queue.Length > 0 || ++frames > OrderFrames);
				// Peek gives the head of the queue, so the factory must be first.
				Assert.Equal("StarSystemImprovementFactory", queue.Peek().ConstructibleElement.Name.ToString());

				// Two turn ends: Turn is compared with the loop counter, so the first wait ends on
				// turn 1 and the second on turn 2, each only once the client is back in its main
				// turn state.
				for (int turn = 1; turn <= 2; turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					frames = 0;
					PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				}
				// The two turns' production has completed the factory: nothing is left queued, and
				// it is the system's only improvement.
				Assert.Equal(0, queue.Length);
				StarSystemImprovement built = Assert.Single(home.StarSystemImprovements);
				Assert.Equal("StarSystemImprovementFactory", built.StarSystemImprovementDefinition.Name.ToString());
				// Exact float comparison: net production must be the baseline plus exactly 2.
				Assert.Equal(production + 2f, home.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction));
				// The player is notified: the notification's window lists the completed construction.
				GuiNotification notification = Gui.GuiNotificationService.GetNotification<NotificationConstructionsCompleted>();
				Assert.NotNull(notification);
				// Toggling the notification opens its window; the wait needs the window visible
				// and at least one line filled in.
				Gui.GuiNotificationService.ToggleGuiNotification(notification);
				ConstructionCompletedNotificationWindow window = Gui.GuiService.GetWindow<ConstructionCompletedNotificationWindow>();
				frames = 0;
				PlayerLoop.Run(() => (window.Visible && window.GetComponentsInChildren<ConstructionCompletedNotificationLine>().Any()) || ++frames > OrderFrames);
				// The window's single line must name the home system.
				Assert.Equal(home.LocalizedName, Assert.Single(window.GetComponentsInChildren<ConstructionCompletedNotificationLine>()).SystemName.Text);
			}
		}

		// A construction is moved and cancelled through its line in the queue panel; a buyout through the line pays the construction's price in
		// money and completes it as the turn ends; a buyout in empire points, of which the empire has none at the start, is refused;
		// the improvements window scraps the built improvement, a trading company's headquarters, for its scrap value in money, and the
		// player is told in the trading notification's window.
		[Fact]
		public void TheQueueCancelsAConstructionABuyoutPaysItsPriceAndCompletesItOneTheEmpireCantAffordIsRefusedAndTheImprovementIsScrapped()
		{
			// Collects every log message whose type is neither Log nor Warning, so errors, asserts
			// and exceptions. It is hooked before the program starts, so startup errors count too.
			var errors = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			// The try is the using's body, so finally unhooks the listener before the program is
			// disposed, and nothing logged during disposal is collected.
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			try
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				ColonizedStarSystem home = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				DepartmentOfTheTreasury treasury = Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
				ConstructionQueue queue = Gui.PlayerEmpire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(home);
				// Looks the headquarters up by name in the constructible repository; the assertion
				// fails if it is not there.
				Assert.True(Services.GetService<IConstructibleRepositoryService>().TryGetValue("StarSystemImprovementTradingCompanyHeadquarters", out IConstructible headquarters));
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(home.Node.GUID);
				StarSystemScreen screen = Gui.GuiService.GetWindow<StarSystemScreen>();
				int frames;
				// The headquarters is queued by posting the order directly, not through the
				// screen's list.
				player.PostOrder(new OrderQueueConstruction(player.Empire.Index, home.GUID, headquarters));
				frames = 0;
				// Waits until the screen is visible, the queue holds one entry and a line shows
				// that entry.
				PlayerLoop.Run(() => (screen.Visible && queue.Length == 1 && screen.GetComponentsInChildren<ConstructionLine>().Any(line => line.Construction == queue.Peek())) || ++frames > OrderFrames);
				// A ship design clicked in the screen's list is queued behind the headquarters; its line, dragged over the improvement's,
				// moves it first (OrderMoveConstruction), and is then cancelled through its line.
				screen.GetComponentsInChildren<StarSystemConstructibleItem>().First(item => item.GuiConstructible is GuiShipDesign).SendMessage("OnClickCb", null);
				frames = 0;
				// The ship is the second entry, at index 1 behind the headquarters.
				PlayerLoop.Run(() => (queue.Length == 2 && screen.GetComponentsInChildren<ConstructionLine>().Any(line => line.Construction == queue.PeekAt(1))) || ++frames > OrderFrames);
				Assert.Equal(2, queue.Length);
				Construction ship = queue.PeekAt(1);
				ConstructionLine shipLine = screen.GetComponentsInChildren<ConstructionLine>().Single(line => line.Construction == ship);
				// Transform of the headquarters line, the drop target.
				AgeTransform headquartersLine = screen.GetComponentsInChildren<ConstructionLine>().Single(line => line.Construction == queue.Peek()).AgeTransform;
				shipLine.SendMessage("OnDragStartedCb", null);
				// The offset moves the ship line's centre onto the headquarters line's centre:
				// with centres at 100 and 140, offset.y is -40 and the ship line's Y drops by 40.
				Vector2 offset = new Vector2(0f, headquartersLine.CenterY - shipLine.AgeTransform.CenterY);
				shipLine.AgeTransform.Y += offset.y;
				// The moved and completed messages follow with the same offset, which ends the
				// drag with the ship line lying over the headquarters line.
				shipLine.SendMessage("OnDragMovedCb", offset);
				shipLine.SendMessage("OnDragCompletedCb", null);
				frames = 0;
				// The drop must make the ship the head of the queue.
				PlayerLoop.Run(() => queue.Peek() == ship || ++frames > OrderFrames);
				Assert.Same(ship, queue.Peek());
				// frames is not reset here, so this wait and the one before it share one 600-frame
				// budget.
				PlayerLoop.Run(() => screen.GetComponentsInChildren<ConstructionLine>().Any(line => line.Construction == ship) || ++frames > OrderFrames);
				// Cancelling through the ship's line leaves only the headquarters.
				screen.GetComponentsInChildren<ConstructionLine>().Single(line => line.Construction == ship).SendMessage("OnCancelCb", null);
				frames = 0;
				PlayerLoop.Run(() => queue.Length == 1 || ++frames > OrderFrames);
				Assert.Equal("StarSystemImprovementTradingCompanyHeadquarters", Assert.Single(queue.PendingConstructions).ConstructibleElement.Name.ToString());
				// One frame passes before the headquarters line is looked up again on the screen.
				PlayerLoop.RunFrame();
				ConstructionLine construction = screen.GetComponentsInChildren<ConstructionLine>().Single(line => line.Construction == queue.Peek());
				// Money and the money buyout price are read before any buyout, for the exact check
				// after it.
				Assert.True(treasury.TryGetResourceStockValue(Gui.PlayerEmpire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float money));
				float price = DepartmentOfTheTreasury.GetBuyoutCostWithBonus(home, construction.Construction, DepartmentOfTheTreasury.Resources.EmpireMoney);

				// refused stays null until the order's callback reports a response; the wait ends
				// on any response.
				PostOrderResponse? refused = null;
				frames = 0;
				Order empirePoints = new OrderBuyoutConstruction(player.Empire.Index, home.GUID, construction.Construction.GUID, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, false);
				player.PostOrder(empirePoints, (sender, e) => refused = e.Result);
				PlayerLoop.Run(() => refused != null || ++frames > OrderFrames);
				// Any response but Processed passes, and the construction must not be marked as
				// bought out.
				Assert.NotEqual(PostOrderResponse.Processed, refused);
				Assert.False(construction.Construction.IsAlreadyBoughtOut);

				// The line's buyout handler pays in money, and the stock must then drop by exactly
				// price.
				construction.SendMessage("OnBuyoutCb", null);
				frames = 0;
				PlayerLoop.Run(() => construction.Construction.IsAlreadyBoughtOut || ++frames > OrderFrames);
				Assert.True(treasury.TryGetResourceStockValue(Gui.PlayerEmpire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float moneyAfter));
				Assert.Equal(money - price, moneyAfter);
				// A positive price keeps the money check from passing when nothing was paid.
				Assert.True(price > 0f);

				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				frames = 0;
				// Ending the turn completes the bought-out headquarters; the wait is for turn 1
				// back in its main state.
				PlayerLoop.Run(() => (client.Game.Turn == 1 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				Assert.Equal(0, queue.Length);
				StarSystemImprovement built = Assert.Single(home.StarSystemImprovements);

				// The improvements window, opened from the colony side panel, scraps the selected improvement for its scrap value once confirmed.
				float scrapValue = DepartmentOfTheTreasury.GetScrapValue(Gui.PlayerEmpire, built);
				Assert.True(scrapValue > 0f);
				Assert.True(treasury.TryGetResourceStockValue(Gui.PlayerEmpire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out money));
				// Passing true lets GetComponentInChildren find the side panel even while it is
				// inactive; its improvements handler opens the modal window.
				Gui.GuiService.GetWindow<SidePanelsWindow>().GetComponentInChildren<ColonyInfoSidePanel>(true).SendMessage("OnImprovementsCb", null);
				ImprovementsManagementModalWindow improvements = Gui.GuiService.GetWindow<ImprovementsManagementModalWindow>();
				frames = 0;
				PlayerLoop.Run(() => (improvements.Visible && improvements.GetComponentsInChildren<ImprovementItem>().Any(item => item.Improvement == built)) || ++frames > OrderFrames);
				ImprovementItem line = improvements.GetComponentsInChildren<ImprovementItem>().Single(item => item.Improvement == built);
				// The item's toggle is switched on and the window is told of it, so the
				// headquarters becomes the selection that scrapping acts on.
				line.Toggle.State = true;
				improvements.SendMessage("OnToggleImprovementCb", line.gameObject);
				improvements.SendMessage("OnScrapCb", null);
				MessageBoxWindow box = Gui.GuiService.GetWindow<MessageBoxWindow>(false);
				frames = 0;
				PlayerLoop.Run(() => box.Visible || ++frames > OrderFrames);
				// Confirming the message box carries out the scrap.
				box.SendMessage("OnValidateCb");
				frames = 0;
				PlayerLoop.Run(() => home.StarSystemImprovements.Count == 0 || ++frames > OrderFrames);
				Assert.Empty(home.StarSystemImprovements);
				Assert.True(treasury.TryGetResourceStockValue(Gui.PlayerEmpire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out moneyAfter));
				// Scrapping adds exactly the scrap value to money.
				Assert.Equal(money + scrapValue, moneyAfter);
				GuiNotification destroyed = Gui.GuiNotificationService.GetNotification<NotificationTradingHeadquarterDestroyed>();
				// The headquarters' destruction notification opens the trading window, whose title
				// must name the home system.
				Gui.GuiNotificationService.ToggleGuiNotification(destroyed);
				TradingNotificationWindow trading = Gui.GuiService.GetWindow<TradingNotificationWindow>();
				frames = 0;
				PlayerLoop.Run(() => trading.Visible || ++frames > OrderFrames);
				Assert.Equal("Headquarters at " + home.LocalizedName + " destroyed", trading.transform.Find("NotificationTitle").GetComponent<AgePrimitiveLabel>().Text);
				// No error but Gamesight's.
				Assert.Equal(new[] { "(Default) Gamesight API Key is invalid" }, errors);
			}
			finally
			{
				// Unhooked even when an assertion fails, so later runs do not add to this list.
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}
	}
}
