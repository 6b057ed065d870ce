using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Research: the technology screen, opened from the control banner, queues technologies; the research panel moves and
	// cancels them; a turn completes the first, whose unlock lets the empire buy research out with empire points through the
	// empire banner, which shows the empire's money, manpower and empire points.
	[Collection("Unity frame loop")]
	public class ResearchTests
	{
		const int MaximumFrames = 20000;
		// The frames that an order takes at most, from the player's post to its result in the game.
		const int OrderFrames = 600;
		const string First = "TechnologyDefinitionScienceAndExploration1", Second = "TechnologyDefinitionScienceAndExploration2",
			Dear = "TechnologyDefinitionScienceAndExploration3";

		[Fact]
		public void QueuedTechnologiesAreMovedCancelledCompletedAndBoughtOut()
		{
			var errors = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			try
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				int frames = 0;
				PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
				TechnologyScreen screen = Gui.GuiService.GetWindow<TechnologyScreen>();
				ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>().ControlBanner.TogglesTable.GetChildren<ControlBannerToggle>(true)
					.Single(item => item.Screen == screen);
				toggle.SendMessage("OnToggleCb", null);
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				Assert.True(screen.Visible);
				TechnologyItem2[] items = screen.TechnologyItemByGuiTechnology.Values.ToArray();
				Assert.Equal(new[] { First, Second, Dear }, items.Select(item => item.GuiTechnology.Name.ToString()).OrderBy(name => name));

				Empire empire = Gui.PlayerEmpire;
				DepartmentOfScience science = empire.GetAgency<DepartmentOfScience>();
				// The game overlay's empire banner shows the player's money, manpower and empire points, each with its change a turn.
				EmpireBanner banner = Gui.GuiService.GetWindow<GameOverlayWindow>().EmpireBanner;
				Assert.Same(empire, banner.InspectedEmpire);
				PlayerLoop.Run(() => Shown(banner).SequenceEqual(Stocks(empire)) || ++frames > MaximumFrames);
				string[] shown = Shown(banner);
				Assert.Equal(Stocks(empire), shown);
				foreach (string name in new[] { First, Dear, Second })
					Toggle(items.Single(item => item.GuiTechnology.Name == name));
				PlayerLoop.Run(() => science.ResearchQueue.Length == 3 || ++frames > MaximumFrames);
				Assert.Equal(new[] { First, Dear, Second }, Queued(science));

				// The research panel's drag posts the move; its item's click cancels.
				PlayerController player = Gui.GetActivePlayerController();
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderMoveResearch(empire.Index, science.ResearchQueue.Get(item => item.ConstructibleElement.Name == Second).GUID, 1)));
				Assert.Equal(new[] { First, Second, Dear }, Queued(science));
				PlayerLoop.RunFrame();
				ResearchStatusSidePanel panel = Gui.GuiService.GetWindow<SidePanelsWindow>().SidePanelsTable.GetChildren<ResearchStatusSidePanel>().Single();
				panel.ResearchQueue.GetChildren<ResearchQueueItem>().Single(item => item.GuiTechnology?.Name == Dear).SendMessage("OnActivateCb", null);
				PlayerLoop.Run(() => science.ResearchQueue.Length == 2 || ++frames > MaximumFrames);
				Assert.Equal(new[] { First, Second }, Queued(science));

				Assert.Equal(0f, empire.GetPropertyValue(SimulationProperties.Empire.EmpirePointBuyoutActivated));
				EndTurn(client, 1);
				PlayerLoop.Run(() => Shown(banner).SequenceEqual(Stocks(empire)) || ++frames > MaximumFrames);
				Assert.Equal(Stocks(empire), Shown(banner));
				Assert.All(Shown(banner).Zip(shown), pair => Assert.NotEqual(pair.First, pair.Second));
				Assert.Equal(ScienceConstructibleElement.State.Researched, science.GetTechnologyState(First));
				Assert.Equal(new[] { Second }, Queued(science));
				Assert.Equal(1, science.UnlockedTechnologyCount);
				Assert.Equal(1f, empire.GetPropertyValue(SimulationProperties.Empire.EmpirePointBuyoutActivated));

				// The empire banner's buyout button spends the research's price in empire points and completes it at once.
				DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
				Assert.True(treasury.CanBuyoutTechnology(science.ResearchQueue.Peek(), DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, out float price));
				float points = empire.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointStock);
				Assert.True(banner.BuyoutButton.AgeTransform.Visible && banner.BuyoutButton.AgeTransform.Enable);
				banner.SendMessage("OnEmpirePointBuyoutCb", null);
				PlayerLoop.Run(() => science.GetTechnologyState(Second) == ScienceConstructibleElement.State.Researched || ++frames > MaximumFrames);
				Assert.Equal(ScienceConstructibleElement.State.Researched, science.GetTechnologyState(Second));
				Assert.Empty(Queued(science));
				Assert.Equal(points - price, empire.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointStock));

				// One that the empire can't afford: the banner's button is disabled and its click buys nothing; the order is refused.
				Toggle(items.Single(item => item.GuiTechnology.Name == Dear));
				PlayerLoop.Run(() => science.ResearchQueue.Length == 1 || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				points = empire.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointStock);
				Assert.False(treasury.CanBuyoutTechnology(science.ResearchQueue.Peek(), DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, out price));
				Assert.False(banner.BuyoutButton.AgeTransform.Enable);
				banner.SendMessage("OnEmpirePointBuyoutCb", null);
				Assert.Equal(PostOrderResponse.PreprocessingFailure, Buyout(player, science));
				Assert.Equal(new[] { Dear }, Queued(science));
				Assert.Equal(points, empire.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointStock));
				// No error but Gamesight's.
				Assert.Equal(new[] { "(Default) Gamesight API Key is invalid" }, errors);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}

		// A click on a technology of the screen, whose toggle turns on.
		static void Toggle(TechnologyItem2 item)
		{
			item.Toggle.State = true;
			item.SendMessage("OnToggleCb", null);
		}

		static PostOrderResponse? Buyout(PlayerController player, DepartmentOfScience science) =>
			Post(player, new OrderBuyoutTechnology(player.Empire.Index, science.ResearchQueue.Peek().GUID, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, false));

		// The banner's money, manpower and empire point labels; what each shows for the empire's stock and its change a turn.
		static string[] Shown(EmpireBanner banner) => new[] { banner.MoneyLabel.Text, banner.ManpowerLabel.Text, banner.EmpirePointLabel.Text };

		static string[] Stocks(Empire empire) => new[] {
			Stock(empire.GetPropertyValue("EmpireMoneyStock"), empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney)),
			Stock(empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock), empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireManpower)),
			Stock(empire.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointStock), empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireEmpirePoint)) };

		static string Stock(float stock, float net) => string.Format("{0} [{1}]", Gui.FormatAmount(stock, false, true, false), Gui.FormatAmount(net, false, true, true));

		static string[] Queued(DepartmentOfScience science) =>
			science.ResearchQueue.PendingConstructions.Select(construction => construction.ConstructibleElement.Name.ToString()).ToArray();

		static PostOrderResponse? Post(PlayerController player, Order order) => Definitions.Post(player, order, OrderFrames);

		internal static void EndTurn(GameClient client, int turn)
		{
			Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
			int frames = 0;
			PlayerLoop.Run(() => Definitions.TurnBegun(client, turn) || ++frames > MaximumFrames);
			Assert.Equal(turn, client.Game.Turn);
		}
	}
}
